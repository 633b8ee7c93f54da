/*
 * A phase rule that lets the acting side confirm the covered arc of a support weapon during a
 * blocking set-covered-arc event. Test adds an arc-validity check to the base test, Test_UI turns
 * that result into the Commit CA button state, and the command repeats Test before showing a
 * summary and freeing the event.
 */
using UnityEngine;

public class CommitCARule : AbstractPhaseRule {

	private WW2TSetSWCoveredArcEvent setSWCAEvent;

	public CommitCARule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
		priority = 160;
		this.setSWCAEvent = (WW2TSetSWCoveredArcEvent)(ww2tEvent_);
	}

	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			vM.Display("EnableButton", new object[] { "Commit CA"});
			tooltip = "Commit CA";
		} else {
			vM.Display("DisableButton", new object[] { "Commit CA"});
		}
		return canDo;
	}

	public override bool Test(string actor)	{
		canDo = base.Test(actor);
		// The arc tooltip is set only when the base test passed.
		if (canDo && !setSWCAEvent.sw.coveredArc.isValid) {
			tooltip = Tooltip.TOOLTIP_CA_NOT_VALID;
			canDo = false;
		}
		return canDo;
	}

	/// <summary>
	/// This returns false only when the blocking event is the one this rule was built for. The rule
	/// stays usable while its own event blocks and counts as blocked otherwise.
	/// </summary>
	public override bool IsAnyEventBlocking() {
		if (ww2t.scenarioPlayer.GetBlockingEvent() == setSWCAEvent) {
			return false;
		}
		return true;
	}

	public bool Command_CommitCA(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
            ViewEvent viewEvent = new ViewEvent(setSWCAEvent.sw.location);
            viewEvent.AddLine();
            viewEvent.AddValue("Covered Arc Set");
            viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
            viewEvent.AddLine();
            viewEvent.AddValue("Support Weapon # " + setSWCAEvent.sw.id + " in Loc #" + setSWCAEvent.sw.location.id);
            ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });

			setSWCAEvent.Free();
		} else {
			Log();
		}
		return canDo;
	}

	public bool Command_AskCanCommitCA(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

}

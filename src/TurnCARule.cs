/*
 * Implements the phase action that rotates the covered arc of the support weapon named by the
 * event given at construction. Test passes only while that weapon is in the actor's selection, and
 * Command_TurnCA then turns its arc in the requested direction.
 */
using UnityEngine;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class TurnCARule : AbstractPhaseRule {

	private WW2TSetSWCoveredArcEvent setSWCAEvent;

	public TurnCARule (Phase phase_, WW2TEvent ww2tEvent_) : base (phase_)
	{
		priority = 160;
		setSWCAEvent = (WW2TSetSWCoveredArcEvent)ww2tEvent_;
	}

	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Turn CA ->"});
			vM.Display ("EnableButton", new object[]{"Turn CA <-"});
			this.tooltip = "Turn CA";
		} else {
			vM.Display ("DisableButton", new object[]{"Turn CA ->"});
			vM.Display ("DisableButton", new object[]{"Turn CA <-"});
		}
		return d;
	}

	public override bool Test (string actor) {
		canDo = base.Test(actor);
		SupportWeapon sw = null;
		if (canDo) {
			foreach (SupportWeapon selectedSW in ww2t.selection.GetSupportWeapons (actor, actor)) {
				if (selectedSW == setSWCAEvent.sw) {
					sw = setSWCAEvent.sw;
					break;
				}
			}
			if (sw == null) {
				this.tooltip = Tooltip.TOOLTIP_CA_SELECT;
				canDo = false;
			}
		}
		return canDo;
	}
		

	/// <summary>
	/// Returns false only when the scenario's blocking event is this rule's own event, so any other
	/// blocking event makes the rule report itself as blocked.
	/// </summary>
	public override bool IsAnyEventBlocking() {
		if (ww2t.scenarioPlayer.GetBlockingEvent () == setSWCAEvent) {
			return false;
		} else {
			return true;
		}
	}

	public bool Command_TurnCA(string actor, string direction) {
		bool d = Test(actor);
		if (d) {
			// The direction string is handed to Turn unchanged.
			setSWCAEvent.sw.coveredArc.Turn (direction);
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return d;
	}
		
	public bool Command_AskCanTurnCA(string actor, string item) {
		ShowTooltip (actor, item);
		return true;
	}
}

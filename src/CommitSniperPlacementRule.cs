/*
 * A phase rule that ends one side's sniper placement during setup. Test requires the base
 * conditions and, if the side has a sniper, that it is placed. The command clears target hexes,
 * announces the commit and frees the event. It then either queues a blocking sniper setup event
 * for the other side or, after the second side, lifts setup-only concealment for both sides, and
 * finally refreshes the current phase.
 */
using UnityEngine;

public class CommitSniperPlacementRule : AbstractPhaseRule {

	private WW2TSetupSniperEvent setupSniperEvent;

	public CommitSniperPlacementRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
		priority = 160;
		this.setupSniperEvent = (WW2TSetupSniperEvent)(ww2tEvent_);
	}

	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			vM.Display("EnableButton", new object[] { "Commit Sniper"});
			tooltip = "Commit Sniper placement";
		} else {
			vM.Display("DisableButton", new object[] { "Commit Sniper"});
		}
		return canDo;
	}

	public override bool Test(string actor)	{
		canDo = base.Test(actor);
		if (canDo) {
			Sniper sniper = ww2t.scenario.GetSniper(actor);
			// A side with no sniper passes, so it can commit without placing anything.
			if (sniper != null && !sniper.isPlaced) {
				tooltip = Tooltip.TOOLTIP_SETUP_SNIPER_MUST_PLACE;
				canDo = false;
			}
		}
		return canDo;
	}

	public override bool IsAnyEventBlocking() {
		if (ww2t.scenarioPlayer.GetBlockingEvent() == setupSniperEvent) {
			return false;
		}
		return true;
	}

	public bool Command_CommitSniperPlacement(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			setupSniperEvent.placeSniperRule.ClearTargetHexes(actor);
            // The announcement is anchored at the location of hex (0, 0) rather than at the
            // sniper.
            ViewEvent viewEvent = new ViewEvent(ww2t.map.GetHex(0, 0).GetLocation());
            viewEvent.AddLine();
			viewEvent.AddValue("Sniper placement committed by ");
			viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(setupSniperEvent.bySide));
            viewEvent.AddLine();
            vM.Display("ShowEvent", new object[] { viewEvent });

            setupSniperEvent.Free();

			// When the side that set up first commits, the turn passes to the other side with a
			// new sniper event. When the second side commits, actor still flips but no event is
			// queued, so sniper setup ends.
			if (ww2t.scenario.actor == ww2t.scenario.setupFirst) {
				ww2t.scenario.actor = ww2t.scenario.GetOtherSide(ww2t.scenario.actor);
				ww2t.scenario.QueueEvent(new WW2TSetupSniperEvent(WW2TEvent.BLOCKING, ww2t.scenario.actor));
			} else {
				ww2t.scenario.actor = ww2t.scenario.GetOtherSide(ww2t.scenario.actor);
				UnConcealUnitsThatWereConcealedDuringSetup(Scenario.SCENARIO_ATTACKER); 
				UnConcealUnitsThatWereConcealedDuringSetup(Scenario.SCENARIO_DEFENDER); 
			}
			ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
		} else {
			Log();
		}
		return canDo;
	}

	public bool Command_AskCanCommitSniperPlacement(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

	private void UnConcealUnitsThatWereConcealedDuringSetup(string side) {
		foreach(Unit unit in ww2t.scenario.GetUnits(side)) {
			if (unit.IsOnboard() && unit.isConcealedDuringSetup) {
				unit.isConcealedDuringSetup = false;
				vM.Log("Unit # " + unit.id + " was concealed to prevent inspection during setup and becomes visible now");
				unit.Refresh();
			}
		}
	}

}

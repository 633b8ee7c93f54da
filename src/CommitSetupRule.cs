/*
 * Ends the setup step for one side: it announces the commit, frees the setup event, and then
 * either hands setup to the other side or, on the second side's commit, grants concealment to both
 * sides and moves on to sniper setup. The rule is bound to the setup event given at construction,
 * and IsAnyEventBlocking lets it act only while that event is the blocking one.
 * Command_CommitSetup reads and flips ww2t.scenario.actor, so each commit passes the turn to the
 * other side.
 */
using System.Collections.Generic;

using UnityEngine;

public class CommitSetupRule : AbstractPhaseRule {

	private WW2TSetupUnitsEvent setupUnitsEvent;

	public CommitSetupRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
		priority = 160;
		// The cast assumes a setup-units event; this same instance is later compared against the
		// blocking event and freed on commit.
		this.setupUnitsEvent = (WW2TSetupUnitsEvent)(ww2tEvent_);
	}

	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			vM.Display("EnableButton", new object[] { "Commit Setup"});
			tooltip = "Commit setup";
		} else {
			vM.Display("DisableButton", new object[] { "Commit Setup"});
		}
		return canDo;
	}

	public override bool Test(string actor)	{
		canDo = base.Test(actor);
		if (canDo) {
		}
		return canDo;
	}

	public override bool IsAnyEventBlocking() {
		// Returns false only when the blocking event is this rule's own setup event; any other
		// blocking event, or none, counts as blocking.
		if (ww2t.scenarioPlayer.GetBlockingEvent() == setupUnitsEvent) {
			return false;
		}
		return true;
	}

	public bool Command_CommitSetup(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
            ViewEvent viewEvent = new ViewEvent(ww2t.map.GetHex(0, 0).GetLocation());
            viewEvent.AddLine();
            viewEvent.AddValue("Setup committed by ");
			viewEvent.AddValue("by " + ww2t.scenario.GetNationalityBySide(setupUnitsEvent.bySide));
            viewEvent.AddLine();
            vM.Display("ShowEvent", new object[] { viewEvent });

            setupUnitsEvent.Free();

			// First side to commit: its onboard units are unhidden, units not concealed are
			// flagged isConcealedDuringSetup, and setup passes to the other side through a new
			// blocking setup event.
			if (actor == ww2t.scenario.setupFirst) {
				foreach(Unit unit in ww2t.scenario.GetUnits(actor)) {
					if (unit.IsOnboard()) {
						unit.Unhide();
						if (!unit.IsConcealed()) {
							unit.isConcealedDuringSetup = true;
						}
						unit.Refresh();
					}
				}
				ww2t.scenario.actor = ww2t.scenario.GetOtherSide(ww2t.scenario.actor);
				ww2t.scenario.QueueEvent(new WW2TSetupUnitsEvent(WW2TEvent.BLOCKING, ww2t.scenario.actor));
			} else {
				// Second commit, first the side that set up earlier: an onboard unconcealed unit
				// is concealed when no unit has it in LOS, or when no unit of the committing side
				// is within 16 hexes; e.g. a committing unit at distance 16 denies concealment, at
				// 17 it is allowed.
				foreach(Unit unit in ww2t.scenario.GetUnits(ww2t.scenario.GetOtherSide(actor))) {
					if (unit.IsOnboard() && !unit.isConcealed) {
						List<LOSUnit> losUnits = ww2t.scenario.GetListOfUnitsInLOSOf(unit);
						bool canConceal = false;
						if (losUnits.Count == 0) {
							canConceal = true;
						} else {
							bool canCheckForSurprise = true;
							foreach(Unit unitDefender in ww2t.scenario.GetUnits(actor)) {
								if (unitDefender.location.hex.DistanceFrom(unit.location.hex) < 17) {
									canCheckForSurprise = false;
									break;
								}
							}
							if (canCheckForSurprise) {
								canConceal = true;
							}
						}
						if (canConceal) {
							unit.Conceal();
							unit.isConcealedDuringSetup = false;
						}
						unit.Refresh();
					} else if (unit.IsOffboard()) {
						unit.Unhide();
						unit.Conceal();
						unit.Refresh();
					} 
				}

				// The committing side gets the same test against the other side's units; its units
				// that fail are flagged isConcealedDuringSetup instead.
				foreach(Unit unit in ww2t.scenario.GetUnits(actor)) {
					if (unit.IsOnboard()) {
						unit.Unhide();
						if (!unit.IsConcealed()) {
							List<LOSUnit> losUnits = ww2t.scenario.GetListOfUnitsInLOSOf(unit);
							bool canConceal = false;
							if (losUnits.Count == 0) {
								canConceal = true;
							} else {
								bool canCheckForSurprise = true;
								foreach(Unit unitDefender in ww2t.scenario.GetUnits(ww2t.scenario.GetOtherSide(actor))) {
									if (unitDefender.location.hex.DistanceFrom(unit.location.hex) < 17) {
										canCheckForSurprise = false;
										break;
									}
								}
								if (canCheckForSurprise) {
									canConceal = true;
								}
							}
							if (canConceal) {
								unit.Conceal();
							} else {
								unit.isConcealedDuringSetup = true;
							}
						}
						unit.Refresh();
					} else if (unit.IsOffboard()) {
						unit.Unhide();
						unit.Conceal();
						unit.Refresh();
					} 
				}

				// Both sides have committed, so the turn passes again and the blocking sniper
				// setup event follows.
				ww2t.scenario.actor = ww2t.scenario.GetOtherSide(ww2t.scenario.actor);
				ww2t.scenario.QueueEvent(new WW2TSetupSniperEvent(WW2TEvent.BLOCKING, ww2t.scenario.actor));
			}
			ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
		} else {
			Log();
		}
		return canDo;
	}

	public bool Command_AskCanCommitSetup(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

}

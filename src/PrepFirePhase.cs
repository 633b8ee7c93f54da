/*
 * Runs the attacker's prep fire phase. It registers its rules with ww2t, makes the attacker the
 * actor, and sends UI tests to each rule for the GUI actor. Only the attacker can end it, and then
 * EndPhase removes covered arcs except from weapons held by pinned infantry. It also clears the
 * record of buildings mopped up and the line-of-sight display, then moves to the next phase.
 */
using UnityEngine;

public class PrepFirePhase : AbstractPhase
{
	public PrepFirePhase() : base() {
		priority = 160;
	}
	
	public override void IsInitialized() {
		base.IsInitialized();
		// The order of this list is the order in which Test_UI asks the rules to update the
		// interface.
		rules.Add(new PrepFireRule(this));
		rules.Add(new OpportunityFireRule(this));
		rules.Add(new ThrowDCRule(this, null));
		rules.Add(new MopUpRule(this));
		rules.Add(new DisassembleSWRule(this, null));
		rules.Add(new ReassembleSWRule(this, null));
		foreach (Rule rule in rules) {
			ww2t.Add(rule);
		}
	}
	
	public override void StartPhase() {
		ww2t.scenario.actor = ww2t.scenario.attacker;
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log("Prep Fire Phase started");
	}
	
	public override void EndPhase() {
		foreach (Counter counter in ww2t.scenario.counters) {
			if (counter.Is(typeof(SupportWeapon))) {
				SupportWeapon sw = (SupportWeapon) counter;
				if (sw.HasCoveredArc()) {
					// A weapon held by pinned infantry keeps its covered arc; one held by unpinned
					// infantry, or by no one, loses it.
					if (sw.isPossessed) {
						if (!sw.isPossessedByInfantry.isPinned) {
							sw.RemoveSWCoveredArc();
						}
					} else {
						sw.RemoveSWCoveredArc();
					}
				}
			}
		}
		// Mopped-up buildings are tracked only within this phase, so the set is emptied before
		// play moves on.
		ww2t.scenario.buildingsMoppedUp.Clear();
		vM.Display("ClearLineOfSights", null);
		vM.Log("Prep Fire Phase ended");
		ww2t.scenarioPlayer.NextPhase();
	}
	
	public override void Test_UI(string actor) {
		base.Test_UI(actor);
		if (actor == ww2t.guiActor) {
			foreach (Rule rule in rules) {
				rule.Test_UI(actor);
			}
		}
	}
	
	public override bool TestCanEndPhase(string actor) {
		canEndPhase = base.TestCanEndPhase(actor);
		if (canEndPhase) {
			// The defender can't end the attacker's phase, and the attacker can end it only once.
			if (actor == ww2t.scenario.defender) {
				tooltipEndPhase = Tooltip.TOOLTIP_ACTIVE_PLAYER;
				canEndPhase = false;
			} else if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) {
				tooltipEndPhase = AbstractPhase.TOOLTIP_PHASE_ALREADY_ENDED;
				canEndPhase = false;
			}
		}
		return canEndPhase;
	}
	
	public override void EndPhaseCommand(string actor) {
		if (TestCanEndPhase(actor)) {
			if (actor == ww2t.scenario.attacker) {
				ww2t.scenario.attackerHasEndedPhase = true;
			} else {
				ww2t.scenario.defenderHasEndedPhase = true;
			}
			vM.Log("Phase ended for player " + actor);
			vM.Display("DisableButton", new string[] { "End Phase" });
			// Reaching EndPhase needs the attacker's flag; otherwise the UI is refreshed through
			// Test_UI.
			if (ww2t.scenario.attackerHasEndedPhase) {
				EndPhase();
			} else {
				Test_UI(actor);
			}
		} else {
			vM.Log(tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh() {
		vM.Display("EnableScenarioPrepFireMenu", new string[] { ww2t.guiActor });
		base.Refresh();
	}
}

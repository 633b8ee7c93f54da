/*
 * Runs the phase in which the defender acts. It registers its rules with ww2t and makes the
 * defender the actor, and while the GUI actor is asking it forwards UI tests to every rule. Only
 * the defender can end it, through EndPhaseCommand, which then calls EndPhase. EndPhase clears the
 * fired flags on units and support weapons, drops covered arcs, clears the line-of-sight display
 * and hands over to the next phase.
 */
using UnityEngine;

public class DefensiveFirePhase : AbstractPhase
{
	public DefensiveFirePhase() : base() {
		priority = 140;
	}
	
	public override void IsInitialized() {
		base.IsInitialized();
		// Rules are added after base initialization, and each one is also registered with ww2t;
		// Test_UI visits them in this list order.
		rules.Add(new FinalFireRule(this));
		rules.Add(new ThrowDCRule(this, null));
		rules.Add(new DisassembleSWRule(this, null));
		rules.Add(new ReassembleSWRule(this, null));
		foreach (Rule rule in rules) {
			ww2t.Add(rule);
		}
	}
	
	public override void StartPhase() {
		ww2t.scenario.actor = ww2t.scenario.defender;
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log("Defensive Fire Phase started");
	}
	
	public override void EndPhase() {
		foreach (Counter counter in ww2t.scenario.counters) {
			if (counter.Is(typeof(Unit))) {
				bool refresh = false;
				Unit unit = (Unit) counter;
				// Both fired flags are cleared together, so a unit that fired in either step
				// starts the next phase unfired and is refreshed only when something changed.
				if (unit.hasFirstFired || unit.hasFinalFired) {
					unit.hasFirstFired = false;
					unit.hasFinalFired = false;
					refresh = true;
				}
				if (refresh) {
					unit.Refresh();
				}
			} else if (counter.Is(typeof(SupportWeapon))) {
				SupportWeapon supportWeapon = (SupportWeapon) counter;
				if (supportWeapon.hasFirstFired || supportWeapon.hasFinalFired) {
					supportWeapon.hasFirstFired = false;
					supportWeapon.hasFinalFired = false;
					supportWeapon.Refresh();
				}
				// Here a covered arc is removed from every support weapon that has one, whoever
				// holds it, while the movement and prep fire phases keep the arc of a pinned
				// holder.
				if (supportWeapon.HasCoveredArc()) {
					supportWeapon.RemoveSWCoveredArc();
				}
			}
		}
		vM.Display("ClearLineOfSights", null);
		vM.Log("Defensive Fire Phase ended");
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
			// The attacker can never end this phase, and the defender can end it only once.
			if (actor == ww2t.scenario.attacker) {
				tooltipEndPhase = AbstractPhase.TOOLTIP_CANNOT_END_PHASE;
				canEndPhase = false;
			} else if (actor == ww2t.scenario.defender && ww2t.scenario.defenderHasEndedPhase) {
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
			// Only the defender's flag closes the phase; otherwise the UI is retested so the
			// actor's buttons reflect the new state.
			if (ww2t.scenario.defenderHasEndedPhase) {
				EndPhase();
			} else {
				Test_UI(actor);
			}
		} else {
			vM.Log(tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh() {
		vM.Display("EnableScenarioDefensiveFireMenu", new string[] { ww2t.guiActor });
		base.Refresh();
	}
}

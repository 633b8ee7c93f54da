/// <summary>
/// Runs the rally phase. IsInitialized registers its nine rules with the game. StartPhase makes the
/// attacker act first, clears the per-phase rally, deploy, recombine, repair and recovery attempt
/// records, and resets fire groups. Each side ends the phase once through EndPhaseCommand; once the
/// attacker has ended and the defender has not, play passes to the other player. When both sides
/// have ended, EndPhase clears desperation morale on every infantry, resets
/// attackerFieldPromotionMMC to Counter.NONE and moves to the next phase. Test_UI retests the rules
/// only for the GUI's side.
/// </summary>
public class RallyPhase : AbstractPhase {

	public RallyPhase () : base () {
		priority = 170;
	}

	public override void IsInitialized () {
		base.IsInitialized ();
		
		rules.Add (new RallyRule (this));
		rules.Add (new SelfRallyRule (this));
		rules.Add (new TransferSWRule (this));
		rules.Add (new RecoverSWRule (this));
		rules.Add (new RepairSWRule (this));
		rules.Add (new DeploySquadRule (this));
		rules.Add (new RecombineHalfSquadRule (this));
		rules.Add (new SetupUnitRule (this, null));
		rules.Add (new SetupAssignSWRule (this, null));
		
		foreach (Rule rule in rules) {
			ww2t.Add (rule);
		}
	}

	public override void StartPhase () {
		ww2t.scenario.actor = ww2t.scenario.attacker;
		ww2t.scenario.infantriesAttemptedRally.Clear ();
		ww2t.scenario.infantriesAttemptedDeploy.Clear ();
		ww2t.scenario.infantriesAttemptedRecombine.Clear ();
		ww2t.scenario.infantrySWRepairAttempts.Clear ();
		ww2t.scenario.infantryRecoveryAttempts.Clear ();
		ww2t.scenario.ResetFireGroups ();
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log ("Rally Phase started");
	}
	
	public override void EndPhase () {
		foreach (Counter counter in ww2t.scenario.counters) {
			if (counter.Is (typeof(Infantry))) {
				Infantry infantry = (Infantry)counter;
				// Remove Desperation Morale DM
				if (infantry.isDesperationMorale) {
					infantry.isDesperationMorale = false;
					infantry.Refresh ();
				}
			}
		}
		ww2t.scenario.attackerFieldPromotionMMC = Counter.NONE;
		
		
		vM.Log ("Rally Phase ended");
		ww2t.scenarioPlayer.NextPhase ();
	}
	
	public override void Test_UI (string actor) {
		base.Test_UI (actor);
		if (actor == ww2t.guiActor) {
			foreach (Rule rule in rules) {
				rule.Test_UI (actor);
			}
		}
	}
	
	public override bool TestCanEndPhase (string actor) {
		canEndPhase = base.TestCanEndPhase (actor);
		if (canEndPhase) {
			if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) {
				tooltipEndPhase = AbstractPhase.TOOLTIP_PHASE_ALREADY_ENDED;
				canEndPhase = false;
			} else if (actor == ww2t.scenario.defender && ww2t.scenario.defenderHasEndedPhase) {
				tooltipEndPhase = AbstractPhase.TOOLTIP_PHASE_ALREADY_ENDED;
				canEndPhase = false;
			}
		}
		return canEndPhase;
	}
	
	public override void EndPhaseCommand (string actor) {
		if (TestCanEndPhase (actor)) {
			if (actor == ww2t.scenario.attacker) {
				ww2t.scenario.attackerHasEndedPhase = true;
			} else {
				ww2t.scenario.defenderHasEndedPhase = true;
			}
			vM.Log ("Phase ended for player " + actor);
			vM.Display ("DisableButton", "End Phase");
			
			if (ww2t.scenario.attackerHasEndedPhase && ww2t.scenario.defenderHasEndedPhase) {
				EndPhase ();
			} else {
				if (ww2t.scenario.attackerHasEndedPhase) {
					ww2t.scenario.PassToOtherPlayer (actor);
					ww2t.scenarioPlayer.Test ();
				}
				Test_UI (actor);
			}
		} else {
			UnityEngine.Debug.Log ("tooltip " + tooltipEndPhase);
			vM.Log (tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh () {
		vM.Display ("EnableScenarioRallyMenu", ww2t.guiActor);
		base.Refresh ();
	}
	
}

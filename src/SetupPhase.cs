/// <summary>
/// Runs scenario setup. StartPhase resets every unit's MF and adds a sniper for each side whose
/// sanAttacker or sanDefender is 2 or more. Each sniper goes on the first onboard hex with no
/// player counters, or null if there is none. StartPhase then gives play to setupFirst and queues a
/// blocking order-of-battle inspection. A side ending setup passes play only if it is the current
/// actor. EndPhase hides setup areas: if only one side has onboard units, every hex goes to that
/// side; otherwise each side takes its units' hexes and their buildings unless ContainsEnemyUnit is
/// true.
/// </summary>
public class SetupPhase : AbstractPhase {

	public SetupPhase () : base () {
		priority = 160;
	}

	public override void IsInitialized () {
		base.IsInitialized ();
		foreach (Rule rule in rules) {
			ww2t.Add (rule);
		}
	}

	public override void StartPhase () {
		foreach (Unit unit in ww2t.scenario.GetUnits (ww2t.scenario.attacker)) {
			MovementPhase.ResetUnitMF (unit);
		}
		foreach (Unit unit in ww2t.scenario.GetUnits (ww2t.scenario.defender)) {
			MovementPhase.ResetUnitMF (unit);
		}
		
		CreateSniperCounters ();
		
		ww2t.scenario.actor = ww2t.scenario.setupFirst;	
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;	
		vM.Log ("Setup Phase started");
		ww2t.scenario.QueueEvent (new WW2TInspectScenarioOBEvent (WW2TEvent.BLOCKING, ww2t.scenario.actor));
	}
	
	private void CreateSniperCounters () {
		if (ww2t.scenario.sanAttacker >= 2) {
			Hex hex = GetFirstUnoccupiedHex ();
			Sniper sniper = new Sniper (ww2t.scenario.GetNationalityBySide (ww2t.scenario.attacker), ww2t.scenario.attacker, hex);
			ww2t.scenario.AddSniper (sniper);
			sniper.Refresh ();
		}
		if (ww2t.scenario.sanDefender >= 2) {
			Hex hex = GetFirstUnoccupiedHex ();
			Sniper sniper = new Sniper (ww2t.scenario.GetNationalityBySide (ww2t.scenario.defender), ww2t.scenario.defender, hex);
			ww2t.scenario.AddSniper (sniper);
			sniper.Refresh ();
		}
	}
	
	private Hex GetFirstUnoccupiedHex () {
		Hex hex = null;
		foreach (Hex hexagon in ww2t.map.hexagons) {
			if (!hexagon.IsOffboard ()) {
				if (hexagon.GetPlayerCounters ().Count == 0) {
					hex = hexagon;
					break;
				}
			}
		}
		return hex;
	}
	
	public override void EndPhase () {
		// Remove Setup Areas
		foreach (Counter counter in ww2t.scenario.counters) {
			if (counter.Is (typeof(SetupArea))) {
				counter.Hide ();
			}
		}
		
		vM.Log ("Setting up controlled hexes/locations/buildings at Scenario start...");
		
		// For Battle Hardened we need to fake control of all onboard of opposite side before BH is checked
		bool noAttackerOnBoardUnit = true;
		foreach (Unit unit in ww2t.scenario.GetUnits (Scenario.SCENARIO_ATTACKER)) {
			if (unit.IsOnboard ()) {
				noAttackerOnBoardUnit = false;
				break;
			}
		}
		bool noDefenderOnBoardUnit = true;
		foreach (Unit unit in ww2t.scenario.GetUnits (Scenario.SCENARIO_DEFENDER)) {
			if (unit.IsOnboard ()) {
				noDefenderOnBoardUnit = false;
				break;
			}
		}
		if (noAttackerOnBoardUnit && !noDefenderOnBoardUnit) {
			foreach (Hex hex in ww2t.map.hexagons) {
				hex.SetControl (Scenario.SCENARIO_DEFENDER);
			}
		} else if (noDefenderOnBoardUnit && !noAttackerOnBoardUnit) {
			foreach (Hex hex in ww2t.map.hexagons) {
				hex.SetControl (Scenario.SCENARIO_ATTACKER);
			}
		} else {
		
			// Set controls ONLY for this side (because BH may be unknown)
			foreach (Unit unit in ww2t.scenario.GetUnits (Scenario.SCENARIO_ATTACKER)) {
				if (unit.IsOnboard ()) {
					unit.hex.SetControl (Scenario.SCENARIO_ATTACKER);
					if (unit.location.terrain.Is (typeof (Building))) {
						Building building = (Building)unit.location.terrain;
						if (!building.ContainsEnemyUnit (Scenario.SCENARIO_DEFENDER)) {
							building.SetControl (Scenario.SCENARIO_ATTACKER);
						}
					}
					unit.Refresh ();
				}
			}
		
			foreach (Unit unit in ww2t.scenario.GetUnits (Scenario.SCENARIO_DEFENDER)) {
				if (unit.IsOnboard ()) {
					unit.hex.SetControl (Scenario.SCENARIO_DEFENDER);
					if (unit.location.terrain.Is (typeof (Building))) {
						Building building = (Building)unit.location.terrain;
						if (!building.ContainsEnemyUnit (Scenario.SCENARIO_ATTACKER)) {
							building.SetControl (Scenario.SCENARIO_DEFENDER);
						}
					}
					unit.Refresh ();
				}
			}
		}
		
		vM.Log ("Setup Fire Phase ended");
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
			vM.Log ("Setup finished by " + actor);
			vM.Display ("DisableButton", "End Phase");
			
			if (ww2t.scenario.attackerHasEndedPhase && ww2t.scenario.defenderHasEndedPhase) {
				EndPhase ();
			} else {
				if ((ww2t.scenario.actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase)
				|| (ww2t.scenario.actor == ww2t.scenario.defender && ww2t.scenario.defenderHasEndedPhase)) {
					ww2t.scenario.PassToOtherPlayer (actor);
					ww2t.scenarioPlayer.Test ();
				}
				Test_UI (actor);
			}
		} else {
			vM.Log (tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh () {
		vM.Display ("EnableScenarioSetupMenu", ww2t.guiActor);
		
		base.Refresh ();
	}
	
}

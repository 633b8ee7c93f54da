/// <summary>
/// Runs the rout phase with voluntary break, low crawl and rout rules; the rout rule is given the
/// low crawl rule. StartPhase resets every unit's movement and makes the attacker act first. Each
/// side ends the phase once, and the attacker's end passes play to the other side; when both sides
/// have ended, EndPhase runs. It walks a copy of the counter list and eliminates, with a shown
/// event, each unit still marked mustRout. On units that could rout or low crawled, it clears
/// canRout and resets spent movement. It then clears the rout rule's paths and the moving stacks
/// before moving on.
/// </summary>
public class RoutPhase : AbstractPhase {
	private RoutRule routRule;
	
	public RoutPhase () : base () {
		priority = 120;
	}

	public override void IsInitialized () {
		base.IsInitialized ();
		
		// Voluntary Breaking
		rules.Add (new VoluntaryBreakRule (this));
		// Low Crawl
		LowCrawlRule lowCrawlRule = new LowCrawlRule (this);
		rules.Add (lowCrawlRule);
		// Rout
		routRule = new RoutRule (this, lowCrawlRule);
		rules.Add (routRule);
		
		foreach (Rule rule in rules) {
			ww2t.Add (rule);
		}
	}

	public override void StartPhase () {
		ww2t.scenario.actor = ww2t.scenario.attacker;
		foreach (Counter counter in ww2t.scenario.counters) {
			if (counter.Is (typeof(Unit))) {
				Unit unit = (Unit)counter;
				unit.ResetMovement ();
			}
		}
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log ("Rout Phase started");
	}
	
	public override void EndPhase () {
		foreach (Counter counter in ww2t.scenario.counters.ToArray ()) {
			if (counter.Is (typeof(Unit))) {
				Unit unit = (Unit)counter;
				if (unit.mustRout) {
					vM.Log ("Unit #" + unit.id + " failed to Rout");
					ViewEvent viewEvent = new ViewEvent (unit.location);
					viewEvent.AddLine ();
					viewEvent.AddValue ("Unit #" + unit.id + " failed to Rout", UnityEngine.Color.red);
					viewEvent.AddLine ();
					viewEvent.AddValue ("Eliminated in Location #" + unit.location.id);
					vM.Display ("ShowEvent", viewEvent);
					unit.KillInAction ();
				} else if (unit.canRout || unit.hasLowCrawled) {
					unit.canRout = false;
					if (!unit.isKIA && unit.mfSpent > 0) {
						unit.ResetMovement ();
					}
					unit.Refresh ();
				}
			}
		}
		
		routRule.ClearPaths ();
		
		ww2t.scenario.ResetMovingStacks ();
		
		vM.Log ("Rout Phase ended");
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
			vM.Log (tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh () {
		vM.Display ("EnableScenarioRoutMenu", ww2t.guiActor);
		base.Refresh ();
	}
}

/// <summary>
/// Runs the advancing fire phase, where only the attacker acts and only the attacker may end the
/// phase. IsInitialized registers its fire and demolition charge rules with ww2t, and StartPhase
/// hands control to the attacker. EndPhase walks every counter to clear fire markers and covered
/// arcs, then moves on to the next phase. TestCanEndPhase refuses the defender, a repeated end by
/// the attacker, and any end while the attacker still has an operably placed demolition charge.
/// EndPhaseCommand records the choice in the scenario flags and ends the phase once the attacker
/// has ended.
/// </summary>
public class AdvancingFirePhase: AbstractPhase {

    public AdvancingFirePhase() {
        priority = 130;
    }
	public override void IsInitialized() {
		base.IsInitialized();
		rules.Add(new AdvancingFireRule(this));
		rules.Add(new ResolvePlacedDCRule(this));
		rules.Add(new ThrowDCRule(this, null));
		foreach(Rule r in rules) {
			ww2t.Add(r);
		}
	}
	
	public override void StartPhase() {
		
		ww2t.scenario.actor = ww2t.scenario.attacker;
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log("Advancing Fire Phase started");
		
	}
    
     public override void EndPhase() {
		foreach(Counter c in ww2t.scenario.counters) {
            if(c.Is(typeof(Unit))) {
                bool hasBeenFiring = false; //Enable a true refresh only if necessary by setting to true hasBeenFiring. 
                Unit u = (Unit)c;
                // Both fire flags are cleared together, and the unit is refreshed only when at
                // least one of them was set.
                if(u.hasPrepFired || u.isBoundingFire) {
                    u.hasPrepFired = false;
                    u.isBoundingFire = false;
                    hasBeenFiring = true;
                }

                if(hasBeenFiring) {
                    u.Refresh();
                }
            } else           
            if(c.Is(typeof(SupportWeapon))) {
                SupportWeapon sw = (SupportWeapon)c;
                if(sw.hasPrepFired) {
                    sw.hasPrepFired = false;
                    sw.Refresh();
                }
                // Covered arcs on support weapons are removed whether or not the weapon fired.
                if(sw.HasCoveredArc()) {
                    sw.RemoveSWCoveredArc();
                }
            }
        }

        vM.Display("ClearLineOfSights", null);
		vM.Log("Advancing Fire Phase ended");
		ww2t.scenarioPlayer.NextPhase();
	}
	
	public override void Test_UI(string actor) {
	    base.Test_UI(actor);
		if(actor == ww2t.guiActor) {
			foreach(Rule r in rules) {
				r.Test_UI(actor);
			}
		}
	}
    
    public override bool TestCanEndPhase(string actor) {
		canEndPhase = base.TestCanEndPhase(actor);
		// These two refusals run whatever the base result was, and they overwrite its tooltip.
		if(actor == ww2t.scenario.defender) {
			tooltipEndPhase = TOOLTIP_CANNOT_END_PHASE;
			canEndPhase = false;
		} else if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) { //To prevent two clicks from one side of the PBEM
			tooltipEndPhase = TOOLTIP_PHASE_ALREADY_ENDED;
			canEndPhase = false;
		}
        
        if(canEndPhase) {
			foreach(Counter c in ww2t.scenario.counters) {
                if(c.Is(typeof(DemolitionCharge))) {
                    DemolitionCharge dc = (DemolitionCharge)c;
                    // Any single attacker charge that is operably placed blocks the end. The loop
                    // does not stop early, so the tooltip is set again for each match.
                    if(dc.owner == ww2t.scenario.attacker && dc.isOperablyPlaced) {
                        tooltipEndPhase = Tooltip.TOOLTIP_ADV_RESOLVE_PLACED_DC_BEFORE_END_PHASE;
                        canEndPhase = false;
                    }
                }
            }
        }
        return canEndPhase;
	}
	
	public override void EndPhaseCommand(string actor) {
        if(TestCanEndPhase(actor)) {
			if(actor == ww2t.scenario.attacker) {
				ww2t.scenario.attackerHasEndedPhase = true;
			} else {
				ww2t.scenario.defenderHasEndedPhase = true;
			}
			vM.Log("Phase ended for player " + actor);
			vM.Display("DisableButton", new object[] {"End Phase"});
			
			if(ww2t.scenario.attackerHasEndedPhase) {
				EndPhase();
			} else { // Waiting for the opponent. The GUI.Update should reflect that now the other player can end the phase
				Test_UI(actor);
			}
		} else {
			vM.Log(tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
    public override void Refresh() {
        vM.Display("EnableScenarioAdvancingFireMenu", new object[]{ww2t.guiActor});
        base.Refresh();
    }
}

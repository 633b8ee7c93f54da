/// <summary>
/// Runs the advance phase, in which only the attacker acts and only the attacker may end the phase.
/// IsInitialized builds the rule set and registers it with ww2t. StartPhase hands control to the
/// attacker and resets their units' movement. EndPhase resets and refreshes units flagged as having
/// advanced, clears moving stacks and asks the scenario player for the next phase. While this phase
/// is current, each selection command recomputes movement bonuses through MovementPhase and then
/// lets each rule update the UI for the local GUI actor. EndPhaseCommand checks TestCanEndPhase,
/// records the attacker's choice in the shared scenario flags and calls EndPhase.
/// </summary>
public class AdvancePhase: AbstractPhase {

    public AdvancePhase() {
        priority = 110;
    }

    public override void IsInitialized() {
		base.IsInitialized();
		// The rules are added before the loop below, so they are registered with ww2t together
		// with any rules base.IsInitialized put in the list.
		rules.Add(new AdvanceRule(this));
		rules.Add(new TransferSWRule(this));
        rules.Add(new DropSWRule(this));
        foreach(Rule r in rules) {
			ww2t.Add(r);
		}
	}
	
	public override void StartPhase() {
		
		// The attacker becomes the acting side first, and units are looked up for that same
		// attacker, so the defender's movement state is left as it was.
		ww2t.scenario.actor = ww2t.scenario.attacker;
		foreach(Unit u in ww2t.scenario.GetUnits(ww2t.scenario.attacker)){
            u.ResetMovement();
		}
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log("Advance Phase started");
		
	}
    
     public override void EndPhase() {
		foreach(Unit u in ww2t.scenario.GetUnits(ww2t.scenario.attacker)){
            // Only units that moved in this phase are reset and redrawn, which spares a refresh of
            // every other attacker unit.
            if(u.hasAdvanced) {
                u.ResetMovement();
                u.Refresh();
            }
		}
        
        ww2t.scenario.ResetMovingStacks();
        
		vM.Log("Advance Phase ended");
		// NextPhase comes last so that the cleanup above is done before the following phase
		// starts.
		ww2t.scenarioPlayer.NextPhase();
	}
    
   
    
    // Command GUI.Update Movement from Fire Advance. Look for corresponding method in Fire Advance 
	public override void Command_SelectCounter(string actor, string id) {
        // Commands that arrive while another phase is current are ignored. Bonuses are recomputed
        // for whichever actor sent the command, but the UI is retested only for the local GUI
        // actor.
        if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectHex(string actor, string x_, string y_) {
        if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}

	public override void Command_SelectHexAdd(string actor, string x_, string y_) {
        if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectHexSide(string actor, string x_, string y_, string direction_) {
	if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectHexSideAdd(string actor, string x_, string y_, string direction_) {
	if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectHexVertex(string actor, string x_, string y_, string direction_) {
	if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectHexVertexAdd(string actor, string x_, string y_, string direction_) {
	if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectLocation(string actor, string type) {
	if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectLocationAdd(string actor, string locationID_) {
	if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectPlayerCountersAdd(string actor, string x_, string y_) {
    if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
	}
	public override void Command_SelectPlayerCountersNew(string actor, string x_, string y_) {
    if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
            MovementPhase.GrantMFWouldBeBonuses(ww2t, actor);
            if(actor == ww2t.guiActor) {
                Test_UI(actor);
            }
		}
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
		// The base result can only be narrowed here: the defender is always refused, and so is an
		// attacker who has already ended.
		canEndPhase = base.TestCanEndPhase(actor);
		if(canEndPhase) {
			if(actor == ww2t.scenario.defender) {
				tooltipEndPhase = TOOLTIP_CANNOT_END_PHASE;
				canEndPhase = false;
			} else if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) { //To prevent two clicks from one side of the PBEM
				tooltipEndPhase = TOOLTIP_PHASE_ALREADY_ENDED;
				canEndPhase = false;
			}
		}
        return canEndPhase;
	}
	
	public override void EndPhaseCommand(string actor) {
		// Only the attacker's flag triggers EndPhase. Once that flag is set, a second call is
		// refused by TestCanEndPhase with the already-ended tooltip.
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
			// On refusal, the tooltip chosen by TestCanEndPhase is logged as the error text.
			vM.Log(tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
    
    public override void Refresh() {
        // The advance menu is enabled for the local GUI actor before the base refresh runs.
        vM.Display("EnableScenarioAdvanceMenu", new object[]{ww2t.guiActor});
        base.Refresh();
    }
}

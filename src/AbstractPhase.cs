using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractPhase: AbstractFact, Phase {

	protected static string TOOLTIP_CANNOT_END_PHASE = "You cannot end this phase, wait for the other player";

	protected static string TOOLTIP_PHASE_ALREADY_ENDED = "You already ended that phase, wait for other player";

	// tooltipEndPhase. A message to explain why you cannot end phase
	protected string tooltipEndPhase;

	// canEndPhase
	protected bool canEndPhase;
	// rules. List of rules of the phase.
    
    // You always need a complete list of the rules of the phase to enter and store the phase.
    // Each subphase will build the list, then store the list of rules in the parent phase being built.
	protected List<Rule> rules;
    
    protected AbstractPhase() {}

    // IsInitialized. Initializing rules of the phase
	public override void IsInitialized() {
        rules = new List<Rule>();
    }
	
    // Remove. Remove all rules
    public override void Remove() {
        foreach(Rule r in rules) {
            ww2t.Remove(r);
        }
    }
    // AddRule. Add rule. 
	public void AddRule(AbstractPhaseRule rule) {
		rules.Add(rule);
		ww2t.Add(rule);
	}
	// RemoveRule. Remove rule.
	public void RemoveRule(AbstractPhaseRule rule) {
		rules.Remove(rule);
		ww2t.Remove(rule);
	}
	
	// StartPhase. 
	public abstract void StartPhase();
    
    // EndPhase.
    public abstract void EndPhase();

	// EndPhaseCommand. Actions performed when ending the phase.
	public abstract void EndPhaseCommand(string actor);
	
	// Test_UI. Update the UI. Used by rules to refresh the Game.UI
    // Each rules must implement a test_UI method and call it multiple times. Dirty but necessary.
    // But test_UI must be bounded to the actor in the ww2t facts and to the current phase
	public virtual void Test_UI(string actor) {
		Phase currentPhase = ww2t.scenarioPlayer.GetCurrentPhase();
		if(currentPhase == this) { // this phase is current
			ww2t.inspection.Refresh();
			ww2t.scenarioPlayer.CheckEventQueue();
			ww2t.scenarioPlayer.Test();
			TestCanEndPhase_UI(ww2t.guiActor);
		}
	}
	
	// TestCanEndPhase.
	private bool TestCanEndPhase_UI(string actor) {

		bool result = TestCanEndPhase(actor);
		if(result) {
			vM.Display("EnableButton", new object[]{"End Phase"});
			tooltipEndPhase = "End Phase";
		} else {
			vM.Display("DisableButton", new object[]{"End Phase"});
		}

		return result;
	}
	
    // TestCanEndPhase.
    // The phase cannot end unless all rules has been passed.
    // So all rules should set canEndPhase to false, if the player should not be able to end the phase.
    // TestCanEndPhase is player specific.
	public virtual bool TestCanEndPhase(string actor) {
		bool result = true ;
		
		if(ww2t.scenario.actor != WW2T.ACTOR_BOTH && actor != ww2t.scenario.actor) {
			tooltipEndPhase = Tooltip.TOOLTIP_ACTIVE_PLAYER;
			result = false;
        } 
        
		if(result && ww2t.scenarioPlayer.GetCurrentPhase() != this) {
			tooltipEndPhase = Tooltip.TOOLTIP_PHASE;
			result = false;
        }
         
		if(result && ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady) {
			result = false;
			tooltipEndPhase = Tooltip.TOOLTIP_ON_HOLD_TILL_OTHER_PLAYER_JOINS;
		}
		
		if(result) { //Checking if connection with the client is established
			if(ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_LAN || ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
			
				if(!ww2t.game.net.isConnected) {
					result = false;
					tooltipEndPhase = Tooltip.TOOLTIP_NETWORK_CONNECTION_LOST;
				} else if(!ww2t.scenarioPlayer.isScenarioHashInSync) { //Checking if hash has been sent by the other player
					result = false;
					tooltipEndPhase = Tooltip.TOOLTIP_SCENARIO_HASH_NOT_IN_SYNC;
				}
			}
		}
		
        if(result) { //Checking if any action could delay the player : a blocking event mustbe played
            if(ww2t.scenarioPlayer.GetBlockingEvent() != null) {
				tooltipEndPhase = Tooltip.TOOLTIP_END_PHASE_EVENT_BLOCKING;
				result = false;
			}
        }
		
        return result;
	}
	
	// Command GUI
	public void Command_EndPhase(string actor) {
		
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			
			ww2t.stopExecution = true;
			EndPhaseCommand(actor); // Phases end themselves
			vM.Display("ShowActivePlayerColor", null);
		}
	}
	public void Command_AskCanEndPhase(string actor, string item) {
		
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			vM.Display("ShowToolBarTooltip", new object[]{tooltipEndPhase, item});		
		}
	}
	
	// Refresh. Refresh the active player display and the UI of the phase.
	public virtual void Refresh() {

		vM.Display("ShowActivePlayerColor", null);
		
		// Beeping
		if(ww2t.scenarioPlayer.multiPlayerChoice != Scenario.MULTIPLAYER_TYPE_HOTSEAT) {
			if(ww2t.scenario.actor == ww2t.guiActor || ww2t.scenario.actor == WW2T.ACTOR_BOTH) {
			    ww2t.PlaySound(Tooltip.SOUND_BELL);
			}
		}

		Test_UI(ww2t.guiActor);
	}

	

	// Command GUI.
	// Rules must have their own Command methods and call it if they act on sW. 
	public virtual void Command_SelectCounter(string actor, string id) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectHex(string actor, string x_, string y_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}

	public virtual void Command_SelectHexAdd(string actor, string x_, string y_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectHexSide(string actor, string x_, string y_, string direction_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectHexSideAdd(string actor, string x_, string y_, string direction_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectHexVertex(string actor, string x_, string y_, string direction_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectHexVertexAdd(string actor, string x_, string y_, string direction_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectLocation(string actor, string type) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectLocationAdd(string actor, string locationID_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectPlayerCountersAdd(string actor, string x_, string y_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectPlayerCountersNew(string actor, string x_, string y_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	public virtual void Command_SelectSetupArea(string actor, string id_) {
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this  && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	
    public virtual void Command_DeselectAll(string actor) {
		
		if(ww2t.scenarioPlayer.GetCurrentPhase() == this && actor == ww2t.guiActor) {
            Test_UI(actor);
		}
	}
	
	
}

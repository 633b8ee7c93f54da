/*
 * An event asking a player to abandon the support weapons of an infantry counter so that it can
 * rout. While blocking, it makes its actor the scenario actor and adds an abandon rule to the
 * current phase once. It enables its menu only when that actor is the GUI actor. Free reverses
 * this: it removes the rule, unblocks the event, restores the previous actor and refreshes the
 * phase.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class WW2TAbandonSWEvent : WW2TEvent {
	public string actor;
	public int infantryID;
	[XmlIgnore] public Infantry infantry;
	/// <summary>
	/// These private fields are not serialized, so after a reload the rule is added again on the
	/// first Block.
	/// </summary>
	AbandonSWRule abandonSWRule;
	bool haveRulesBeenAdded;
	
	
	public WW2TAbandonSWEvent() {
		
	}
	
	
	public WW2TAbandonSWEvent(bool isBlocking_, string previousActor_, Infantry infantry_)
		: base(isBlocking_, previousActor_) {
		haveRulesBeenAdded = false;
		// The side that must act is the same as the previous actor.
		actor = previousActor_;
		infantry = infantry_;
		infantryID = infantry.id;
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
		// After loading only infantryID is kept, so the counter is fetched again by ID.
		if (infantry == null) {
			infantry = (Infantry)ww2t.scenario.GetCounterByID(infantryID);
		}
		hasBeenDisplayed = false;
	}
	
	
	public override void Block() {
		if (isBlocking) {
			if (!haveRulesBeenAdded) {
				AddRules();
			}
			ww2t.scenario.actor = actor;
			vM.Display("EnableEventAbandonSW", new object[] {
				(ww2t.scenario.actor == ww2t.guiActor)
			});
			vM.Display("ShowActivePlayerColor", null);
		}
	}


	private void AddRules() {
		abandonSWRule = new AbandonSWRule(ww2t.scenarioPlayer.GetCurrentPhase(), this);
		ww2t.scenarioPlayer.GetCurrentPhase().AddRule(abandonSWRule);
		haveRulesBeenAdded = true;
	}
	
	
	public override void Free() {
		ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule(abandonSWRule);
		ww2t.scenarioPlayer.UnblockEvent(this);
		ww2t.scenario.actor = previousActor;
		ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
	}
	
	
	public override void Display() {
		if (isBlocking) {
			ViewEvent ev = new ViewEvent(infantry.location);
			ev.AddLine();
			ev.AddValue("Abandon SW(s) in order to Rout", Color.white);
			ev.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.cyan);
			ev.AddLine();
			ev.AddValue("Infantry # " + infantry.id, Color.yellow);
			ww2t.game.vM.Display("ShowEventColored", new object[] { 
				ev,
				Color.red
			});
			hasBeenDisplayed = true;
		}
		// Set even when not blocking, so a non-blocking event counts as displayed without showing
		// anything.
		hasBeenDisplayed = true;
	}
}

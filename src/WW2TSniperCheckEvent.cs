/*
 * Requests a sniper check for one side at a given location. The location is kept as an ID, and the
 * Location object is recovered during initialization. When the event blocks, it adds two rules to
 * the current phase once, makes bySide the actor and enables the sniper-check menu. Free removes
 * those rules, unblocks the event, hands the actor role back to the previous actor and refreshes
 * the phase. Display shows the request in red at the stored location.
 */
using UnityEngine;

public class WW2TSniperCheckEvent : WW2TEvent
{	
	public int locationID;
	
	public string againstSide;
	public string bySide;
	
	/// <summary>
	/// Excluded from XML, so after loading this stays null until IsInitialized looks it up from
	/// locationID.
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public Location location;
	
	private DontCheckSniperRule dontCheckSniperRule;
	private CheckSniperRule 	checkSniperRule;

	private bool haveRulesBeenAdded;
	
	public WW2TSniperCheckEvent() : base ()
	{
	}
	
	public WW2TSniperCheckEvent(
								bool isBlocking_,
								string bySide_,
								Location location_,
								string previousActor_
	) : base (isBlocking_, previousActor_)
	{
		// XML readable objects.
		this.locationID = location_.id;

		this.bySide = bySide_;
		
		this.haveRulesBeenAdded = false;
	}
	
	public override void IsInitialized()
	{
		base.IsInitialized();
		
		this.againstSide = ww2t.scenario.GetOtherSide (this.bySide);
		
		// XML recovery.
		this.location = ww2t.map.GetLocationByID (this.locationID);
		
		this.hasBeenDisplayed = false;
	}
	
	public override void Block()
	{
		if (this.isBlocking)
		{
			// The flag stops a second Block from adding the two rules again.
			if (!this.haveRulesBeenAdded)
				this.AddRules();

			ww2t.scenario.actor = this.bySide;
						
			this.vM.Display ("EnableEventSniperCheckMenu", new object[] {(this.bySide == ww2t.guiActor)});
			this.vM.Display ("ShowActivePlayerColor", null);
		}
	}
	
	private void AddRules()
	{
		this.dontCheckSniperRule = new DontCheckSniperRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.dontCheckSniperRule);
		
		this.checkSniperRule = new CheckSniperRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.checkSniperRule);
		
		this.haveRulesBeenAdded = true;
	}

	public override void Free()
	{
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.dontCheckSniperRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.checkSniperRule);
		
		this.ww2t.scenarioPlayer.UnblockEvent(this);
		// Restores the actor passed to the constructor before the refresh, so the phase refresh
		// sees that actor.
		this.ww2t.scenario.actor = this.previousActor;
		
		// Refresh.
		this.ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
	}
	
	public override void Display()
	{
		ViewEvent viewEvent = new ViewEvent (this.location);
		viewEvent.AddLine();
		viewEvent.AddValue ("Sniper Check Request", Color.white);
		viewEvent.AddValue ("for " + this.ww2t.scenario.GetNationalityBySide (this.bySide), Color.cyan);
		viewEvent.AddLine();
		viewEvent.AddValue ("Location #" + this.locationID, Color.yellow);
		viewEvent.AddLine();
		
		ww2t.game.vM.Display ("ShowEventColored", new object[] {viewEvent, Color.red});
		this.hasBeenDisplayed = true;
	}
}

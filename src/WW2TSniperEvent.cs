/*
 * Handles a sniper attack on a location. The static Probe method runs only in the prep fire,
 * movement, defensive fire and advancing fire phases. It checks whether an original DR equals the
 * sniping side's SAN. If it does and that sniper is not pinned, Probe rolls one die and queues
 * this event at the front of the scenario queue. A roll of 1 or 2 makes the event blocking: Block
 * adds two sniper rules once, gives the actor role to the sniping side and enables the sniper
 * menu. Free undoes this and restores the previous actor.
 */
using UnityEngine;

public class WW2TSniperEvent : WW2TEvent
{
	/// <summary>
	/// The sniper-check roll from Probe. Rolls of 1 and 2 are queued as blocking events, and
	/// Display chooses its effect text by whether the roll equals 1.
	/// </summary>
	public int dr;
	
	public int locationID;
	
	public string againstSide;
	public string bySide;
	
	private ForfeitAndPlaceSniperRule forfeitAndPlaceSniperRule;
	private TargetSniperRule targetSniperRule;

	private bool haveRulesBeenAdded;
	
	public WW2TSniperEvent() : base ()
	{
	}
	
	public WW2TSniperEvent(
							bool isBlocking_,
							int dr_,
							Location location_,
							string againstSide_,
							string previousActor_
	) : base (isBlocking_, previousActor_)
	{
		this.dr = dr_;

		// XML readable objects.
		this.locationID = location_.id;
		
		// bySide is not set here; IsInitialized derives it as the other side of againstSide.
		this.againstSide = againstSide_;
		
		this.haveRulesBeenAdded = false;
	}
	
	public override void IsInitialized()
	{
		base.IsInitialized();
	
		this.bySide = ww2t.scenario.GetOtherSide (this.againstSide);
		
		this.hasBeenDisplayed = false;
	}
	
	public override void Block()
	{
		if (this.isBlocking)
		{
			if (!this.haveRulesBeenAdded)
				this.AddRules();
			
			ww2t.scenario.actor = this.bySide;
			
			this.vM.Display ("EnableEventSniperMenu", new object[] {(this.bySide == ww2t.guiActor)});
			this.vM.Display ("ShowActivePlayerColor", null);
		}
	}
	
	private void AddRules()
	{
		this.forfeitAndPlaceSniperRule = new ForfeitAndPlaceSniperRule(
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.forfeitAndPlaceSniperRule);
		
		this.targetSniperRule = new TargetSniperRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.targetSniperRule);
		
		this.haveRulesBeenAdded = true;
	}

	public override void Free()
	{
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.forfeitAndPlaceSniperRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.targetSniperRule);
		
		this.ww2t.scenarioPlayer.UnblockEvent(this);
		this.ww2t.scenario.actor = this.previousActor;
		
		// Refresh.
		this.ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
	}
	
	public override void Display()
	{
		// A blocking event shows the kill text for a roll of 1 and the wound text otherwise. A
		// non-blocking event, which Probe creates for rolls of 3 or more, shows only a plain
		// ineffective notice.
		if (this.isBlocking)
		{
			ViewEvent viewEvent = new ViewEvent (this.ww2t.map.GetLocationByID (this.locationID));
			viewEvent.AddLine();
			viewEvent.AddValue ("Effective Sniper Attack", Color.white);
			viewEvent.AddValue ("by " + this.ww2t.scenario.GetNationalityBySide (this.bySide), Color.cyan);
			viewEvent.AddLine();
			if (this.dr == 1)
				viewEvent.AddValue ("Kills SMC, Sniper; breaks MMC; inflicts DM", Color.yellow);
			else
				viewEvent.AddValue ("Wounds SMC; pins MMC, Sniper; inflicts DM", Color.yellow);
			viewEvent.AddLine();
			viewEvent.AddValue ("Sniper Attack dr " + this.dr, Color.white);
	
			ww2t.game.vM.Display ("ShowEventColored", new object[] {viewEvent, Color.red});
		}
		else
		{
			ViewEvent viewEvent = new ViewEvent (this.ww2t.map.GetLocationByID (this.locationID));
			viewEvent.AddLine();
			viewEvent.AddValue ("Ineffective Sniper Attack", Color.red);
			viewEvent.AddValue ("by " + this.ww2t.scenario.GetNationalityBySide (this.bySide), Color.blue);
			viewEvent.AddLine();
			viewEvent.AddLine();
			viewEvent.AddValue ("Sniper Attack dr " + this.dr);
			
			ww2t.game.vM.Display ("ShowEvent", new object[] {viewEvent});
		}

		this.hasBeenDisplayed = true;
	}
	
	public static void Probe (
				WW2T ww2t,
				string againstSide,
				int originalDR,
				Location location
	)
	{
		// In any other phase, Probe returns without rolling or queueing anything.
		if (ww2t.scenario.phaseName == Scenario.PHASE_NAME_PREP_FIRE
			|| ww2t.scenario.phaseName == Scenario.PHASE_NAME_MOVEMENT
			|| ww2t.scenario.phaseName == Scenario.PHASE_NAME_DEFENSIVE_FIRE
			|| ww2t.scenario.phaseName == Scenario.PHASE_NAME_ADVANCING_FIRE)
		{
			bool rollSniperCheck = false;
			
			string bySide = ww2t.scenario.GetOtherSide(againstSide);

			// The sniper belongs to the side that would fire, so its pinned state is checked only
			// after the SAN match.
			Sniper sniper = ww2t.scenario.GetSniper(bySide);

			// Against the defender, the attacker's SAN applies. For example, with sanAttacker 3,
			// an original DR of 3 triggers the check. A SAN below 2 never triggers one.
			if (againstSide == Scenario.SCENARIO_DEFENDER
					&& originalDR == ww2t.scenario.sanAttacker
					&& ww2t.scenario.sanAttacker >= 2)
				rollSniperCheck = true;
			
			else if (againstSide == Scenario.SCENARIO_ATTACKER
					&& originalDR == ww2t.scenario.sanDefender
					&& ww2t.scenario.sanDefender >= 2)
				rollSniperCheck = true;
			
			// A pinned sniper only logs the match and queues nothing.
			if (rollSniperCheck)
			{
				if (sniper.isPinned)
					ww2t.game.vM.Log ("DR equal SAN number but Sniper is pinned");
				
				else
				{
					int sniperCheckDR = ww2t.dice.Roll(1).sum;
					
					// A roll of 2 queues a blocking event, while a roll of 4 queues a non-blocking
					// one that is only displayed. Both go first in the queue and record the
					// current actor as the previous actor.
					if (sniperCheckDR <= 2)
						ww2t.scenario.QueueEventFirst (new WW2TSniperEvent(
													WW2TEvent.BLOCKING,
													sniperCheckDR,
													location,
													againstSide,
													ww2t.scenario.actor
						));
					
					else
						ww2t.scenario.QueueEventFirst (new WW2TSniperEvent(
													WW2TEvent.NON_BLOCKING,
													sniperCheckDR,
													location,
													againstSide,
													ww2t.scenario.actor
						));
				}
			}
		}
	}
}

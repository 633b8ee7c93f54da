/*
 * Offers the choice of giving up a Sniper attack and placing the Sniper on a highlighted hex
 * instead, using the inherited Test and the sniper and hex state it prepares. The command places
 * the sniper, shows and logs the placement, and frees the event the rule was created with.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForfeitAndPlaceSniperRule : PlaceSniperRule
{
	public ForfeitAndPlaceSniperRule (Phase phase_, WW2TEvent ww2tEvent_) : base(phase_, ww2tEvent_)
	{
		priority = 160;
		// Kept so that the command can free this event once the sniper has been placed.
		this.ww2tEvent = ww2tEvent_;
	}
	
	public override bool Test_UI(string actor)
	{
		bool canDo = Test(actor);
		
		if(canDo)
		{
			vM.Display("EnableButton", 
				new object[] { "Forfeit & Place Sniper"});
			tooltip = "Forfeit Sniper Attack and place Sniper on one of the highlighted hexes";
		}else{
			vM.Display("DisableButton",
				new object[] { "Forfeit & Place Sniper"});
		}
		return canDo;
	}	

	
	public bool Command_ForfeitAndPlaceSniper (string actor)
	{
		bool canDo = Test (actor);
		
		if(canDo)
		{
			// sniper and hex are inherited state that Test has just validated.
			this.sniper.Place(hex.GetLocation());
			
			ViewEvent txt = new ViewEvent(this.sniper.location);
			txt.AddLine();
			txt.AddValue("Sniper forfeited and placed");
			txt.AddValue(this.ww2t.scenario.GetNationalityBySide(sniper.owner), Color.blue);
			txt.AddLine();
			txt.AddValue("To Hex " + sniper.location.hex.x + "," + sniper.location.hex.y);
			
			this.vM.Display("ShowEvent", new object[]{ txt });
			
			this.vM.Log("Sniper Attack forfeited and Sniper placed");
			
			// The event is freed only after a successful placement; on failure it is left in place
			// and only logged.
			this.ww2tEvent.Free ();
		}
		else
		{
			this.Log();
		}
		return canDo;
	}
	
	// Clear target hexes on removal
	public override void Remove ()
	{
		// Target hexes are cleared for both attacker and defender before the base removal runs.
		ClearTargetHexes (ww2t.scenario.attacker);
		ClearTargetHexes (ww2t.scenario.defender);
		
		base.Remove ();
	}

	public bool Command_AskCanForfeitAndPlaceSniper (string actor, string item)
	{
		ShowTooltip (actor, item);
		return true;
	}
}

/*
 * Lets a side lock its SMC in a close combat location that is unresolved and that this side has
 * not yet submitted or locked. The location comes from the GUI actor's first selected location.
 * Command_LockCCSMC_UI passes that location's id as a string through ww2t.Do to Command_LockCCSMC.
 * The command runs Test again with that id and then sets the side's lock flag on the
 * CloseCombatAttack. Test returns the attack it found through its ref parameter, so the command
 * does not look it up a second time.
 */
using UnityEngine;
using System.Collections.Generic;

public class LockCCSMCRule : AbstractPhaseRule
{
	public LockCCSMCRule (Phase phase_) : base(phase_)
	{
		priority = 100;
	}
	
	public override void IsInitialized ()
	{
		base.IsInitialized();
	}	
	
	public override bool Test_UI(string actor)
	{
		CloseCombatAttack closeCombatAttack = null;
		
		List<Location> locations = this.ww2t.selection.GetLocations(this.ww2t.guiActor);
		// An empty id stands for no selected location, which Test reports as not a close combat
		// location.
		string locationId = string.Empty;
		if(locations.Count > 0)
		{
			locationId = locations[0].id.ToString();
		}
		
		bool canDo = Test (actor, locationId, ref closeCombatAttack);
		
		// Lock SMC condition can only be tested in a close combat situation.
		
		if(canDo)
		{
			vM.Display("EnableButton", 
				new object[] { "Lock Leader"});
			tooltip = "Lock SMC status";
		}else{
			vM.Display("DisableButton",
				new object[] { "Lock Leader"});
		}
		return canDo;
	}	
	
	public bool Test (string actor, string locationID, ref CloseCombatAttack ccA)
	{
		canDo = base.Test(actor);
		Location location = null;
		if (canDo)
		{
			if (locationID != string.Empty)
			{
				// The id is parsed back to an int, matching how both UI paths build it from a
				// location id's ToString.
				location = this.ww2t.map.GetLocationByID(int.Parse(locationID));
			}
			
			if (location == null
			    || !this.ww2t.scenario.IsCloseCombatAttackLocation(location))
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NOT_A_CC_LOCATION;
				canDo = false;
			}
		}
		
		if (canDo)
		{
			// Looked up only after the location has been confirmed as a close combat location.
			ccA = this.ww2t.scenario.GetCloseCombatAttack(location);
			
			// The checks are chained with else-if, so a resolved attack is reported ahead of an
			// already submitted one.
			if (ccA.isResolved)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_RESOLVED;
				canDo = false;
			}
			else if (actor == ww2t.scenario.attacker && ccA.isSubmittedByAttacker)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
				canDo = false;
			}
			else if (actor == ww2t.scenario.defender && ccA.isSubmittedByDefender)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
				canDo = false;
			}
			
			if (canDo)
			{
				// An actor that is neither attacker nor defender passes this block with canDo
				// unchanged.
				if (actor == ww2t.scenario.attacker)
				{
					if (ccA.attackerSMCLocked)
					{
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_SMC_ALREADY_LOCKED;
						canDo = false;
					}
				}
				else if (actor == ww2t.scenario.defender)
				{
					if (ccA.defenderSMCLocked)
					{
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_SMC_ALREADY_LOCKED;
						canDo = false;
					}
				}
			}
		}
		return canDo;
	}
	
	public bool Command_LockCCSMC_UI (string actor)
	{
		List<Location> locations = this.ww2t.selection.GetLocations(this.ww2t.guiActor);
		string locationId = string.Empty;
		
		if(locations.Count > 0)
		{
			locationId = locations[0].id.ToString();
		}
		
		// Sends the command through ww2t.Do with the location id as its only argument, so it
		// reaches Command_LockCCSMC as locationID.
		return this.ww2t.Do(actor, "LockCCSMC", new object[]{locationId});
	}
	
	public bool Command_LockCCSMC (string actor, string locationID)
	{
		CloseCombatAttack ccAttack = null;
		bool canDo = Test (actor, locationID, ref ccAttack);
		
		if(canDo)
		{
			ViewEvent txt = new ViewEvent();
			txt.AddLocation(ccAttack.location);
			txt.AddLine();
			txt.AddValue("SMC locked", Color.black);
			txt.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
			txt.AddLine();
			txt.AddValue("CC/Melee location #" + ccAttack.location.id, Color.black);
			vM.Display("ShowEvent", new object[]{ txt });
			
			// Each side locks only its own flag; an actor on neither side changes nothing, though
			// the event has already been shown.
			if (actor == ww2t.scenario.attacker)
			{
				ccAttack.attackerSMCLocked = true;
			}
			else if (actor == ww2t.scenario.defender)
			{
				ccAttack.defenderSMCLocked = true;
			}
			
			this.vM.Log("SMC locked");
			
			this.phase.Test_UI(this.ww2t.guiActor);
		}
		else
		{
			Log();
		}
		
		return canDo;
	}
	
	public bool Command_AskCanLockCCSMC(string actor, string item)
	{
		ShowTooltip(actor, item);
		return true;
	}

}

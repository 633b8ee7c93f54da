/*
 * Tests and carries out a low crawl, in which the selected routing units move one hex. That hex
 * must be adjacent to the rout origin, allowed by RoutRule and consistent with one of its rout
 * paths, and it costs at least 6 MF. Every rout detail comes from the RoutRule set through
 * SetRoutRule, which must be set before Test runs. Test asks it to rebuild the units that can or
 * must rout, the routing units, the target locations and the paths. The command handles support
 * weapons for infantry whose GetPPMFMalus is above zero, then queues a rout event to the chosen
 * hex.
 */
using UnityEngine;
using System.Collections.Generic;

public class LowCrawlRule : AbstractPhaseRule
{
	/// <summary>
	/// Set by Test and passed to the rout event as the movement cost.
	/// </summary>
	public float mfCost;
	private float terrainEntranceCost;
	/// <summary>
	/// The chosen destination hex, set by Test and read by LowCrawlInternal.
	/// </summary>
	private Location location;
	private RoutRule routRule;
	
	public LowCrawlRule (Phase phase_) : base(phase_)
	{
		priority = 121;
	}
	
	public override void IsInitialized ()
	{
		base.IsInitialized();
	}	
	
	public void SetRoutRule (RoutRule routRule_)
	{
		routRule = routRule_;
	}
	
	public override bool Test_UI(string actor)
	{
		bool canDo = Test(actor);
		
		if(canDo)
		{
			vM.Display("EnableButton", 
				new object[] { "Crawl"});
			tooltip = "Low Crawl Unit";
		}else{
			vM.Display("DisableButton",
				new object[] { "Crawl"});
		}
		return canDo;
	}
	
	public override bool Test (string actor)
	{
		// need to setup units that can or must rout in order to determine
		// if low crawling unit is a member of that list
		routRule.SetupUnitsCanOrMustRout();
		
		canDo = base.Test(actor);
		
		if(canDo && ww2t.selection.GetUnits(actor, actor).Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNIT;
			canDo = false;
		}
		if (canDo)
		{
			routRule.SetupRoutingUnits(actor, ref canDo, ref tooltip);
			
			if (routRule.routingUnits.Count == 0)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNIT;
				canDo = false;
			}
		}
		if (canDo)
		{
			// Target locations, entry and MF checks all use only the first routing unit.
			routRule.DetermineTargetLocations(routRule.routingUnits[0]);
			if (routRule.targetLocations.Count == 0)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_NO_ROUT_PATH;
				canDo = false;
			}
		}
		if (canDo && ww2t.selection.GetLocations(actor).Count != 1)
		{
			tooltip = Tooltip.TOOLTIP_ROUT_SELECT_HEX;
			canDo = false;
		}
		if (canDo)
		{
			location = ww2t.selection.GetLocations(actor)[0];
			if (! location.IsADJACENT(routRule.originLocationRout))
			{
				tooltip = Tooltip.TOOLTIP_ROUT_NOT_ADJACENT;
				canDo = false;
			}
		}
		if (canDo && ! routRule.CanEnterLocation(routRule.routingUnits[0], location))
		{
			tooltip = Tooltip.TOOLTIP_ROUT_CLOSER_TO_ENEMY;
			canDo = false;
		}
		if (canDo)
		{
			// The cost is the terrain MF into the chosen hex, but never less than 6. Example: a
			// terrain cost of 2 gives 6, so a unit with 5 MF fails while one with 6 passes.
			mfCost = Mathf.Max(ww2t.terrainChart.GetMF(routRule.routingUnits[0].location, location), 6.0f); 
			if (routRule.routingUnits[0].mf < mfCost)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_NOT_ENOUGH_MF;
				canDo = false;
			}
		}
		if (canDo)
		{
			bool isValidLocation = false;
			// Each path is checked at index 1, with index 0 as the hex it is entered from.
			routRule.pathStep = 1;
			foreach (KeyValuePair<int, List<Location>> location_path in routRule.paths)
			{
				Location pathLocation = location_path.Value[routRule.pathStep];
				float terrainBaseMF = ww2t.terrainChart
					.GetMF(location_path.Value[routRule.pathStep - 1], pathLocation);
				
				if(mfCost >= terrainBaseMF) // Validates only paths that offer sufficient MF
				{				
					// When a path continues past index 1, the chosen hex is accepted if it is
					// adjacent to the path's next hex; a path that ends at index 1 accepts only
					// that exact hex.
					if(location_path.Value.Count > routRule.pathStep + 1)
					{
						if(location.IsADJACENT(location_path.Value[routRule.pathStep + 1]))
						{
							isValidLocation = true;
							break;
						}
					}
					else if (location == pathLocation)
					{
						isValidLocation = true;
						break;
					}
				}
			}
			if (! isValidLocation)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_SELECT_VALID_HEX_IN_PATH;
				canDo = false;
			}
		}
		
		return canDo;
	}
	
	public bool Command_LowCrawl (string actor)
	{
		bool canDo = Test (actor);
		if(canDo)
		{
			LowCrawlInternal(actor);
		}
		else
		{
			Log();
		}
		return canDo;
	}
	
	private void LowCrawlInternal(string actor)
	{
		foreach (Unit routingUnit in routRule.routingUnits)
		{
			if(routingUnit.Is (typeof(Infantry)))
			{
				Infantry routingInfantry = (Infantry)routingUnit;

				if(routingInfantry.GetPPMFMalus() > 0)
				{
					// Infantry with more than one support weapon get a blocking event to choose
					// what to abandon; with exactly one, that weapon is dropped at once.
					if(routingInfantry.supportWeapons.Count > 1)
					{
						ww2t.scenario.QueueEvent(new WW2TAbandonSWEvent(
							WW2TEvent.BLOCKING, actor, routingInfantry));
					}
					else if(routingInfantry.supportWeapons.Count == 1)
					{
						SupportWeapon sw = routingInfantry.supportWeapons[0];
						sw.DropFromInfantry();
						vM.Log("Infantry #" + routingInfantry.id + " abandones SW # " + sw.id + " due to lack of IPC");
					}
				}
			}
		}
		// One non-blocking rout event carries every routing unit, the origin, the chosen hex and
		// mfCost.
		ww2t.scenario.QueueEvent(new WW2TRoutEvent(WW2TEvent.NON_BLOCKING
					,actor, routRule.originLocationRout, location, routRule.routingUnits, mfCost, true));
		phase.Test_UI(ww2t.guiActor);
		
	}
	
	/// <summary>
	/// Always returns true; it only displays the tooltip for the requested item.
	/// </summary>
	public bool Command_AskCanLowCrawl (string actor, string item)
	{
		ShowTooltip (actor, item);
		return true;
	}
	
}

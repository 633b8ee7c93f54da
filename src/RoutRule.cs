/*
 * Decides whether the actor's selected broken units may make one rout step, and queues that step.
 * Each Test first recomputes mustRout, canRout and mf for the broken Infantry of both sides. It
 * then gathers the selected units from one location and searches outward ring by ring, up to six
 * rings, for the nearest enterable Building or Wood. It keeps only the targets with the lowest
 * path cost and checks the chosen hex against the first step of those paths. Command_Rout reruns
 * Test and queues a WW2TRoutEvent from the fields Test left behind: routingUnits,
 * originLocationRout, location and mfCost.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RoutRule : AbstractPhaseRule
{
	/// <summary>
	/// Targets of equal lowest MF cost from the last DetermineTargetLocations; every entry also has
	/// its hex marked with isTarget.
	/// </summary>
	public List<Location> targetLocations;
	/// <summary>
	/// Keyed by target Location id; each list runs from originLocationRout to that target, so index
	/// 0 is the origin and index 1 is the first step.
	/// </summary>
	public Dictionary<int, List<Location>> paths;
	/// <summary>
	/// Index of the path step that Test compares the selected hex against; Test sets it to 1 before
	/// comparing.
	/// </summary>
	public int pathStep;

	/// <summary>
	/// Smallest path cost accepted so far; it is reset to 100 before each search so the first
	/// target found always fits under it.
	/// </summary>
	public float lowestMF;
	/// <summary>
	/// Common location of all routing units, taken from the first selected unit; CanEnterLocation
	/// and the path search measure from it.
	/// </summary>
	public Location originLocationRout;
	public List<Unit> routingUnits;
	/// <summary>
	/// Locations rejected by CanEnterLocation during the current search; the path search never
	/// steps into them.
	/// </summary>
	private List<Location> nonEnterableLocations;
	/// <summary>
	/// MF cost from the first routing unit's location into the selected hex; Test compares it with
	/// the path steps and the rout event carries it.
	/// </summary>
	private float mfCost;
	private float terrainEntranceCost;
	/// <summary>
	/// The single location the actor selected as the rout step.
	/// </summary>
	private Location location;

	private LowCrawlRule lowCrawlRule;


	/// <summary>
	/// Frame numbers from Time.frameCount, stamped when each setup step last ran.
	/// </summary>
	private int lastFrameTestedCanOrMustRoutUnits;
	private int lastFrameTestedLocations;
	private int lastFrameTestedRoutingUnits;

	public RoutRule(Phase phase_, LowCrawlRule lowCrawlRule_) : base(phase_)
	{
		priority = 122;
		lowCrawlRule = lowCrawlRule_;
		// Registers this rule with the low crawl rule, which receives a reference back to it.
		lowCrawlRule.SetRoutRule(this);
		lastFrameTestedCanOrMustRoutUnits = 0;
		lastFrameTestedLocations = 0;
		lastFrameTestedRoutingUnits = 0;
	}

	public override void IsInitialized()
	{
		base.IsInitialized();
	}


	public override bool Test_UI(string actor)
	{
		bool canDo = Test(actor);
		if (canDo)
		{
			vM.Display("EnableButton", "Rout");
			tooltip = "Rout Unit";
		}
		else
		{
			vM.Display("DisableButton", "Rout");
		}
		return canDo;
	}

	public override bool Test(string actor)
	{
		// Flags must be recomputed first, because SetupRoutingUnits reads mustRout, canRout and
		// mfSpent, and the base test may read them too.
		SetupUnitsCanOrMustRout();

		canDo = base.Test(actor); //AbstractPhaseRule.Test()
		if (canDo && ww2t.selection.GetUnits(actor, actor).Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNIT;
			canDo = false;
		}
		if (canDo)
		{
			// Passes this rule's own canDo and tooltip by ref, so a failing unit writes its
			// tooltip straight into the rule.
			SetupRoutingUnits(actor, ref canDo, ref tooltip);
			if (canDo && routingUnits.Count == 0)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNIT;
				canDo = false;
			}
		}
		if (canDo)//Determines the target locations for the rout path.
		{
			lowestMF = 100;
			// Only the first routing unit drives the search; all routing units share its origin,
			// so its results stand for the whole group.
			DetermineTargetLocations(routingUnits[0]);
			if (targetLocations.Count == 0)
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
			if (!location.IsADJACENT(originLocationRout))
			{
				tooltip = Tooltip.TOOLTIP_ROUT_NOT_ADJACENT;
				canDo = false;
			}
		}
		// Entering the hex is tested with the same enemy rules as the search, so a hex outside
		// every path can still be rejected here.
		if (canDo && !CanEnterLocation(routingUnits[0],location))
		{
			tooltip = Tooltip.TOOLTIP_ROUT_CLOSER_TO_ENEMY;
			canDo = false;
		}
		if (canDo)
		{
			// The first routing unit's location equals originLocationRout, so this is the cost of
			// the single step out of the origin.
			mfCost = ww2t.terrainChart.GetMF(routingUnits[0].location, location);
			if(routingUnits[0].mf < mfCost)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_NOT_ENOUGH_MF;
				canDo = false;
			}
		}
		// A hex is valid if it costs the same as a path's first step. It must then either be
		// adjacent to that path's second step or, on a one-step path, be that step itself.
		// Example: path A→B→C with A→B costing 2. A hex costing 2 from A and adjacent to C
		// qualifies even if it is not B.
		if(canDo)
		{
			bool isValidHexInPath = false;
			pathStep = 1;
			foreach(KeyValuePair<int, List<Location>> kvp in paths)
			{
				Location currentLocation = kvp.Value[pathStep];
				float mfCostForMove = ww2t.terrainChart.GetMF(kvp.Value[pathStep - 1], currentLocation);
				if(mfCost == mfCostForMove)
				{
					if(kvp.Value.Count > pathStep + 1)
					{
						if(location.IsADJACENT(kvp.Value[pathStep + 1]))
						{
							isValidHexInPath = true;
							break;
						}
					}else
					{
						if(location == currentLocation)
						{
							isValidHexInPath = true;
							break;
						}
					}
				}
			}
			if(!isValidHexInPath)
			{
				tooltip = Tooltip.TOOLTIP_ROUT_SELECT_VALID_HEX_IN_PATH;
				canDo = false;
			}
		}
		
		return canDo;
	}

	public bool Command_Rout(string actor)
	{
		// Test runs again so that routingUnits, location and mfCost reflect the current selection
		// before they are used.
		bool probe = Test(actor);
		if (probe)
		{
			RoutInternal(actor);
		}
		else
		{
			Log();
		}
		return probe;
	}

	private void RoutInternal(string actor)
	{
		// Infantry with a positive GetPPMFMalus lose support weapons first. Several weapons queue
		// a blocking WW2TAbandonSWEvent, while a single weapon is dropped immediately.
		foreach(Unit u in routingUnits)
		{
			if(u.Is(typeof(Infantry)))
			{
				Infantry unit = (Infantry) u;
				if (unit.GetPPMFMalus() > 0)
				{
					if(unit.supportWeapons.Count > 1)
					{
						ww2t.scenario.QueueEvent(new WW2TAbandonSWEvent(WW2TEvent.BLOCKING, actor, unit));
					}else if(unit.supportWeapons.Count == 1)
					{
						SupportWeapon sw = unit.supportWeapons[0];
						sw.DropFromInfantry();
						vM.Log("Infantry #" + unit.id + " abandones SW # " + sw.id + " due to lack of IPC");
					}
				}
			}
		}
		// Queued after any abandon events. It is built from the fields Test set, so nothing may
		// change them between Test and this call.
		ww2t.scenario.QueueEvent(new WW2TRoutEvent(WW2TEvent.NON_BLOCKING, actor, originLocationRout, location, routingUnits, mfCost, false));
		phase.Test_UI(ww2t.guiActor);
	}

	public void SetupRoutingUnits(string actor, ref bool canDoRef, ref string tooltipRef)
	{
		// The list is rebuilt each call. On the first failing unit the loop stops, and units added
		// before it stay in the list.
		routingUnits = new List<Unit>();
		originLocationRout = null;
		foreach(Unit u in ww2t.selection.GetUnits(actor, actor))
		{
			if (!u.mustRout && !u.canRout)
			{
				tooltipRef = Tooltip.TOOLTIP_ROUT_SELECT_UNITS_TO_ROUT;
				canDoRef = false;
				break;
			}
			if (u.isPinned)
			{
				tooltipRef = Tooltip.TOOLTIP_ROUT_IS_PINNED;
				canDoRef = false;
				break;
			}
			// A unit that has spent 6 or more MF is refused.
			if(u.mfSpent >= 6)
			{
				tooltipRef = Tooltip.TOOLTIP_ROUT_MF_SPENT;
				canDoRef = false;
				break;
			}
			if (originLocationRout == null) //First selected Units origin is used as required origin for others.
			{
				originLocationRout = u.location;
			}else if (originLocationRout != u.location)
			{
				tooltipRef = Tooltip.TOOLTIP_ROUT_SELECT_UNITS_FROM_ONE_LOCATION;
				canDoRef = false;
				break;
			}
			routingUnits.Add(u);
		}
		// Copies the outcome into the rule's own canDo and tooltip, so callers passing other
		// variables still update the rule.
		canDo = canDoRef;
		tooltip = tooltipRef;
		lastFrameTestedRoutingUnits = Time.frameCount;
	}

	public void SetupUnitsCanOrMustRout()
	{
		// Runs both ways, so each side's broken units are judged against the other side's units.
		SetupUnitsCanOrMustRout(ww2t.scenario.attacker, ww2t.scenario.defender);
		SetupUnitsCanOrMustRout(ww2t.scenario.defender, ww2t.scenario.attacker);
		lastFrameTestedCanOrMustRoutUnits = Time.frameCount;
	}

	/// <summary>
	/// For each broken Infantry, the flags are cleared and then rebuilt. It must rout if a known
	/// unbroken Infantry is adjacent. In open ground it must also rout if in normal range of a
	/// known armed unbroken enemy, unless it has low crawled. Otherwise it may rout if it has not
	/// low crawled, is not pinned, and is in desperation morale or has spent MF. Unbroken units are
	/// left untouched.
	/// </summary>
	private void SetupUnitsCanOrMustRout(string routingOwner, string interdictingOwner)
	{
		foreach (Unit u in ww2t.scenario.GetUnits(routingOwner))
		{
			if (u.Is(typeof(Infantry)))
			{
				Infantry unit = (Infantry)u;
				if (unit.isBroken)
				{
					unit.mustRout = false; unit.canRout = false;
					if (IsADJACENTToArmedKnownUnbrokenEnemy(u, interdictingOwner))
					{
						unit.mustRout = true;
					}
					bool unitIsInLOSOfInterdictingUnbrokenArmedUnit = false;
					if (!unit.mustRout && unit.hex.IsOpenGroundForMovement())
					{
						unitIsInLOSOfInterdictingUnbrokenArmedUnit = IsInLOSNormalRangeOfKnownEnemy(u, interdictingOwner);
						if (unitIsInLOSOfInterdictingUnbrokenArmedUnit && !unit.hasLowCrawled)
						{
							unit.mustRout = true;
						}
					}
					if (!unit.mustRout && !unit.hasLowCrawled)
					{
						if ((unit.isDesperationMorale || unit.mfSpent > 0f))
						{
							if (!unit.isPinned)
								unit.canRout = true;
						}
					}
					if (unit.canRout || unit.mustRout)
					{
						if (unit.mfSpent == 0f) //Nobody can/must rout after spending mf/ending move.
						{
							// The allowance is 6 MF, or 3 for a wounded SMC, and is set only while
							// no MF has been spent.
							unit.mf = 6;
							if (unit.Is(typeof(SMC)))
							{
								SMC unitCast = (SMC)unit;
								if (unitCast.isWounded)
									unitCast.mf = 3;
							}
						}
					}
					
					unit.Refresh();
				}
			}
		}
		ww2t.inspection.Refresh();
	}

	/// <summary>
	/// Range is the larger of an MMC's own range and its functioning support weapons' ranges.
	/// Example: MMC range 4 with a weapon of range 6 gives 6, so a unit 5 hexes away counts.
	/// Infantry with no range at all is never counted.
	/// </summary>
	private bool IsInLOSNormalRangeOfKnownEnemy(Unit unit, string enemyNationality)
	{
		bool isInLOSOfUnbrokenArmedUnit = false;
		foreach (LOSUnit losUnit in ww2t.scenario.GetListOfUnitsInLOSOf(unit))
		{
			if (losUnit.unit.IsKnownEnemy()) //Yes, for routing purposes it is required to have the enemy be in LOS and spotted/revealed.
			{
				if (losUnit.unit.Is(typeof(Infantry)))
				{
					Infantry spotter = (Infantry)losUnit.unit;
					float range = 0;
					if(spotter.Is(typeof(MMC)))
					{
						MMC mmc = (MMC)spotter;
						range = mmc.range;
					}
					foreach(SupportWeapon sw in spotter.GetFunctioningSupportWeapons())
					{
						if(sw.GetRange() > range)
						{
							range = sw.GetRange();
						}
					}
					if(range > 0 && range >= unit.hex.DistanceFrom(spotter.hex) && !spotter.isBroken)
					{
						isInLOSOfUnbrokenArmedUnit = true;
					}
				}
			}
		}
		return isInLOSOfUnbrokenArmedUnit;
	}

	/// <summary>
	/// Counts only onboard, known, unbroken Infantry whose location is adjacent to the unit's
	/// location.
	/// </summary>
	private bool IsADJACENTToArmedKnownUnbrokenEnemy(Unit unit, string enemyNationality)
	{
		bool isADJACENTToArmedKnownUnbrokenEnemy = false;
		foreach (Unit u in ww2t.scenario.GetUnits(enemyNationality))
		{
			if (u.IsOnboard() && u.location.IsADJACENT(unit.location) && u.IsKnownEnemy())
			{
				if (u.Is(typeof(Infantry)))
				{
					Infantry enemy = (Infantry)u;
					if (!enemy.isBroken)
					{
						isADJACENTToArmedKnownUnbrokenEnemy = true;
					}
				}
			}
		}
		return isADJACENTToArmedKnownUnbrokenEnemy;
	}

	public void DetermineTargetLocations(Unit u)
	{
		// All search state is reset here, so targets and paths from an earlier Test never mix with
		// this one.
		nonEnterableLocations = new List<Location>();
		paths = new Dictionary<int, List<Location>>();
		lowestMF = 100;
		ClearPaths();
		// nodes[i] holds the center locations in ring i that are enterable and adjacent to a node
		// of ring i-1. A location adjacent to several earlier nodes can appear more than once;
		// AddTargetLocation ignores repeats.
		Dictionary<int, List<Location>> nodes = new Dictionary<int, List<Location>>();
		nodes.Add(0, new List<Location>());
		nodes[0].Add(originLocationRout);
		for (int i = 1; i <= 6; i++)
		{
			nodes.Add(i, new List<Location>());
			List<HexCubeCoord> ring = HexCubeCoord.RING(originLocationRout.hex.cubeCoord, i);
			foreach (HexCubeCoord hcc in ring)
			{
				Hex h = ww2t.map.GetHexByCubeCoord(hcc);
				if (h != null)
				{
					if (!h.GetTerrain().Is(typeof(Offboard)))//cLn.6.e.2
					{
						foreach (Location l in nodes[(i - 1)])
						{
							if (h.IsAdjacent(l.hex))
							{
								foreach (Location k in h.locations)
								{
									if (k.type == Location.TYPE_CENTER)
									{
										if (k.IsADJACENT(l))
										{
											if (CanEnterLocation(u, k))
											{
												nodes[i].Add(k);
												if(k.terrain.Is(typeof(Building)) || k.terrain.Is(typeof(Wood))) //cLn.6.e.3
												{
													AddTargetLocation(k);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Stairwell locations of the origin count as ring-1 nodes and are always offered as
			// targets when enterable.
			if (i == 1)
			{
				if (originLocationRout.HasStairwellUp())
				{
					Location l = originLocationRout.GetStairwellUpLocation();
					if (CanEnterLocation(u, l))
					{
						nodes[i].Add(l);
						AddTargetLocation(l);
					}
				}
				if(originLocationRout.HasStairwellDown())
				{
					Location l = originLocationRout.GetStairwellDownLocation();
					if (CanEnterLocation(u, l))
					{
						nodes[i].Add(l);
						AddTargetLocation(l);
					}
				}
			}
			if (targetLocations.Count > 0) //As soon as a location with building or wood is added, break.
				break;
			else if(nodes[i].Count == 0)
			{
				if(i > 1)//Add every location accumulated at nodes[i-1]
				{
					foreach (Location l in nodes[(i - 1)])
					{
						AddTargetLocation(l);
					}
				}
				// When ring 1 yields nothing, targetLocations stays empty and Test reports no rout
				// path. Six rings with no target also end with none.
				break;
			}
		}
		vM.Display("RefreshRoutPaths", paths);
		lastFrameTestedLocations = Time.frameCount;
	}

	private void AddTargetLocation(Location l)
	{
		if(!targetLocations.Contains(l))
		{
			List<Location> path = new List<Location>();
			float mf = GetMFOfShortestPathAndAddToPath(originLocationRout, l, path);
			// Example: a first target costing 3 sets lowestMF to 3. A later one costing 2 clears
			// the list and replaces it, another costing 2 joins it, and one costing 4 is ignored.
			if (mf < lowestMF) //Only the targets of the lowest MF stay.
			{
				ClearTargetLocations();
				paths.Clear();
			}
			if (mf <= lowestMF)
			{
				l.hex.isTarget = true;
				targetLocations.Add(l);
				paths.Add(l.id, path);
				l.hex.RefreshRoutTarget();
				lowestMF = mf;
			}
		}
	}

	/// <summary>
	/// The location is refused if any opposing unit is in it. Otherwise it is checked against each
	/// known enemy in the unit's LOS, and the first one decides. The location is refused if it is
	/// closer to that enemy than the origin is, or if it is adjacent to that enemy. Refused
	/// locations are recorded for the path search. Requires originLocationRout to be set.
	/// </summary>
	public bool CanEnterLocation(Unit u, Location l)
	{
		bool isInLOSOfArmedUnitOther = false;
		bool isADJACENTToArmedUnitOther = false;
		string uother = Scenario.SCENARIO_DEFENDER;
		if(u.owner == Scenario.SCENARIO_DEFENDER)
		{
			uother = Scenario.SCENARIO_ATTACKER;
		}
		if (l.GetUnits(uother).Count > 0)
		{
			isInLOSOfArmedUnitOther = true;
		}else
		{
			foreach (LOSUnit losUnit in ww2t.scenario.GetListOfUnitsInLOSOf(u))
			{
				if (losUnit.unit.IsKnownEnemy())
				{
					float origindist = originLocationRout.hex.DistanceFrom(losUnit.unit.hex);
					float losdist = l.hex.DistanceFrom(losUnit.unit.hex);
					if (losdist < origindist)
					{
						isInLOSOfArmedUnitOther = true;
						break;
					}
					else if (losUnit.unit.location.IsADJACENT(l))
					{
						isADJACENTToArmedUnitOther = true;
						break;
					}
				}
			}
		}
		bool retval = !isInLOSOfArmedUnitOther && !isADJACENTToArmedUnitOther;
		if (!retval)
		{
			nonEnterableLocations.Add(l);
		}
		return retval;
	}

	/// <summary>
	/// An A* search over center locations, using terrain MF as the step cost and hex distance as
	/// the estimate, limited to 200 expansions. It returns the cost of the last location taken from
	/// the frontier and rebuilds the path backwards from goal through came_from.
	/// </summary>
	private float GetMFOfShortestPathAndAddToPath(Location start, Location goal, List<Location> path)
	{
		float mf = 0;
		//https://www.redblobgames.com/pathfinding/a-star/implementation.html#csharp-astar
		SortedList<float, Location> frontier = new SortedList<float, Location>(new DuplicateKeyComparerLowToHigh<float>());
		frontier.Add(0, start);
		Dictionary<Location, Location> came_from = new Dictionary<Location, Location>();
		came_from.Add(start, null);
		Dictionary<Location, float> cost_so_far = new Dictionary<Location, float>();
		cost_so_far.Add(start, 0);
		int maxCounter = 200; int counter = 0;
		Location current = null;
		while (frontier.Count > 0 && counter < maxCounter)
		{
			counter++;
			// Takes the first entry of the sorted frontier as the next location to expand.
			current = frontier.Values[0];
			frontier.RemoveAt(0);
			if (current.Equals(goal))
			{
				break;
			}
			foreach (Location next in current.GetADJACENTLocations())
			{
				if (next.type == Location.TYPE_CENTER && !nonEnterableLocations.Contains(next))
				{
					float new_cost = cost_so_far[current] + ww2t.terrainChart.GetMF(current, next); //cost
					if (!cost_so_far.ContainsKey(next) || new_cost < cost_so_far[next])
					{
						if (!cost_so_far.ContainsKey(next))
							cost_so_far.Add(next, new_cost);
						else
							cost_so_far[next] = new_cost;
						// Priority is the cost so far plus the remaining hex distance. Example:
						// cost 2 with the goal 3 hexes away gives 5.
						float priority = new_cost + HexCubeCoord.DISTANCE(goal.hex.cubeCoord, next.hex.cubeCoord);
						frontier.Add(priority, next);
						if (came_from.ContainsKey(next))
							came_from[next] = current;
						else
							came_from.Add(next, current);
					}
				}
			}
		}
		if (current != null)
		{
			mf = cost_so_far[current];
			current = goal;
			path.Add(current);
			while (!current.Equals(start)) // note: this will fail if no path was found
			{
				current = came_from[current];
				path.Insert(0, current);
			}
		}
		return mf;
	}

	public void ClearPaths()
	{
		// targetLocations is created on first use; later calls clear the hex marks as well as the
		// list.
		if (targetLocations == null)
		{
			targetLocations = new List<Location>();
		}else
		{
			ClearTargetLocations();
		}
		if(nonEnterableLocations != null)
		{
			nonEnterableLocations.Clear();
		}
		if(paths != null)
		{
			paths.Clear();
			// The view is told only when paths already exists, so the first call before any search
			// sends nothing.
			vM.Display("RefreshRoutPaths", paths);
		}
	}

	private void ClearTargetLocations()
	{
		// Hex marks are removed before the list is emptied, so the map highlighting matches
		// targetLocations.
		foreach (Location l in targetLocations)
		{
			l.hex.isTarget = false;
			l.hex.RefreshRoutTarget();
		}
		targetLocations.Clear();
	}

	/// <summary>
	/// Always returns true; it only shows the tooltip for the item.
	/// </summary>
	public bool Command_AskCanRout(string actor, string item)
	{
		ShowTooltip(actor, item);
		return true;
	}
}

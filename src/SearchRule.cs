/*
 * Checks and carries out a Search by the attacker's selected units. Test checks each unit, totals
 * the drm and stores the units, their shared location, the chosen leader and a moving-stack query
 * in fields. Test_UI shows that drm, and Command_Search re-runs Test so it acts on fresh fields
 * before ending the move, rolling and queuing events.
 */
using UnityEngine;
using System.Collections.Generic;
//13.C
public class SearchRule : AbstractPhaseRule
{
	private List<Unit> movingUnits;
	private List<MMC> mmcs;
	//13.C.9 and 12.11 only one Leader is allowed to be moving and it is eligible for this Search.
	//One MMC is Easy, +1, additional MMCs +2, additional Leaders +2
	private Leader leader;
	/// <summary>
	/// Totalled by Test: a Squad, Squad, HalfSquad and a leader with drm -1 give -1 -2 -1 -1 = -5,
	/// and each exhausted unit adds +1.
	/// </summary>
	private float drm;
	private float leadershipDRM;
	private MovingStackQuery movingStackQuery;
	private Location originLocation;

	public SearchRule(Phase phase_) : base(phase_)
	{
		priority = 180;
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
			vM.Display("EnableButton", "Search");
			tooltip = "Search for hidden Units, ends move, becomes TI, drm " + drm;
		}
		else
		{
			vM.Display("DisableButton", "Search");
		}
		return canDo;
	}

	public override bool Test(string actor)
	{
		canDo = base.Test(actor);
		if (canDo && actor != ww2t.scenario.attacker) //actor is phaser attacker
		{
			tooltip = Tooltip.TOOLTIP_SEARCH_ACTOR;
			canDo = false;
		}
		if (canDo && ww2t.selection.GetUnits(actor, actor).Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_SEARCH_SELECT;
			canDo = false;
		}
		if (canDo)
		{
			// Working state is reset on every Test that reaches this point, so Command_Search
			// never uses units or modifiers from an earlier selection.
			drm = 0;
			leadershipDRM = 0;
			mmcs = new List<MMC>();
			originLocation = null;
			movingUnits = new List<Unit>();
			leader = null;
			foreach (Unit u in ww2t.selection.GetUnits(actor, actor))
			{
				//13.C.3
				if (u.IsOffboard())
				{
					tooltip = Tooltip.TOOLTIP_SEARCH_OFFBOARD;
					canDo = false;
					break;
				}
				//13.C.4
				if (u.isPinned)
				{
					tooltip = Tooltip.TOOLTIP_SEARCH_PINNED;
					canDo = false;
					break;
				}
				//13.C.5
				if (!u.IsInGoodOrder())
				{
					tooltip = Tooltip.TOOLTIP_SEARCH_GOOD_ORDER;
					canDo = false;
					break;
				}
				//13.C.6 - 13.C.8
				if (u.hasMoveEnded || u.GetMFWithWouldBeBonuses() < 1)
				{
					tooltip = Tooltip.TOOLTIP_SEARCH_MF;
					canDo = false;
					break;
				}
				//13.C.10
				if(u.hasPrepFired || u.isBoundingFire)
				{
					tooltip = Tooltip.TOOLTIP_SEARCH_FIRE;
					canDo = false;
					break;
				}
				if (u.isAssaulting)
				{
					tooltip = Tooltip.TOOLTIP_SEARCH_ASSAULTING;
					canDo = false;
					break;
				}
				if (u.Is(typeof(Squad)))
				{
					// The first MMC costs -1 if it is a Squad and 0 if a HalfSquad. Later ones
					// cost -2 per Squad and -1 per HalfSquad, since Count includes both kinds.
					if (mmcs.Count == 0)
					{
						drm -= 1;
					}
					else
					{
						drm -= 2;
					}
					mmcs.Add((MMC)u);
				}
				else if (u.Is(typeof(HalfSquad)))
				{
					if (mmcs.Count > 0)
					{
						drm -= 1;
					}
					mmcs.Add((MMC)u);
				}
				else if (u.Is(typeof(Leader)))
				{
					Leader leaderOther = (Leader)u;
					// Keeps the leader with the lowest leadership drm; on a tie the one met first
					// stays.
					if (leader == null || leaderOther.GetLeadershipDRM() < leader.GetLeadershipDRM())//12.9.2 a
					{
						if(!leaderOther.isPinned)
						{
							leader = leaderOther;
							leadershipDRM = leader.GetLeadershipDRM();
						}
					}
				}
				if (u.isExhausted)
				{
					drm += 1;
				}
				movingUnits.Add(u);
				// All selected units must share one location, which becomes the search location.
				if (originLocation == null)
				{
					originLocation = u.location;
				}
				else if (originLocation != u.location)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_UNITS_FROM_ONE_LOCATION;
					canDo = false;
					break;
				}
			}
			drm += leadershipDRM;
		}
		if (canDo)
		{
			movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
			// A stack mixing new and old units is refused unless only non-movement MF were spent.
			// An unfinished bypass or dash stack also blocks the search.
			if(movingStackQuery.containsNewUnit && movingStackQuery.containsOldUnit && !movingStackQuery.hasSpentNonMovementMFOnly)
			{
				tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
				canDo = false;
			}
			else
			{
				MovingStack mStack = ww2t.scenario.GetLastUnfinishedBypassStack();
				if (mStack != null)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
					canDo = false;
				}else
				{
					mStack = ww2t.scenario.GetLastUnfinishedDashStack();
					if (mStack != null)
					{
						tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
						canDo = false;
					}
				}
			}
		}
		return canDo;
	}

	public bool Command_Search(string actor)
	{
		bool probe = Test(actor);
		if (probe)
		{
			MovingStack mStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, originLocation);
			foreach (Unit u in mStack.GetUnits())
			{
				//13.C.13 MMC ends move and becomes TI
				u.Move(1, originLocation);
				u.TI();
				u.Refresh();
			}
			//Roll
			DiceRoll diceRoll = ww2t.dice.Roll(1);
			int dr = diceRoll.sum;
			int modifiedDR = dr + (int)drm;
			// Clamps the modified roll to 0..6 and subtracts it from 6. A roll of 5 with drm -1
			// gives 4 and target 2. A roll of 4 with drm -5 gives -1, clamped to 0, so target 6.
			int targetNumber = 6 - Mathf.Max(Mathf.Min(modifiedDR, 6), 0);
			mStack.Search(originLocation, 1);
			mStack.SyncUnits(mStack.GetUnits());
			//Spot/Reveal - //13.C.14
			ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(mStack.GetUnits(), true, false);
			concealmentCheck.RequestRevealEvent(mStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));
			// The residual-fire event is non-blocking; the search and MF-spent events queued after
			// it are blocking.
			ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, originLocation));
			//13.C.17 - 20
			ww2t.scenario.QueueEvent(new WW2TSearchEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, originLocation, targetNumber, dr, modifiedDR, (int)drm));
			//13.C.16
			ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Search (MF spent)", originLocation, originLocation, 1));
			ww2t.inspection.InspectPlayerCountersNew(originLocation.hex);
			ww2t.selection.DeselectAllLocations(actor);
			// Refreshes the phase's buttons for the GUI actor after the selection is cleared.
			phase.Test_UI(ww2t.guiActor);
		}
		else
		{
			Log();
		}
		return probe;
	}

	public bool Command_AskCanSearch(string actor, string item)
	{
		ShowTooltip(actor, item);
		return true;
	}

}

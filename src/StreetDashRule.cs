/*
 * Checks and carries out a street dash: the selected stack moves from its location into an
 * adjacent road location on the way to a target two hexes away, paying the MF of both steps. Test
 * validates the actor, the selected units and the two selected locations, and leaves its results
 * in fields that Command_Dash reads after rerunning Test. Command_Dash resolves concealed
 * defenders in the road location, moves the stack into that location or back to its origin,
 * records the dash on the moving stack and queues follow-up events.
 */
using System.Collections.Generic;

using UnityEngine;

public class DashRule : AbstractPhaseRule {
	/// <summary>
	/// Test stores the cost of the last unit it checked; Command_Dash resets it and keeps the
	/// highest individual cost of the move.
	/// </summary>
	public float mfCost;
	private Location roadLocation;
	private Location dashTargetLocation;
	private Location originLocation;
	private List<Unit> movingUnits;
	private List<Unit> defenderUnits;
	private MovingStackQuery movingStackQuery;
	/// <summary>
	/// Set by Test from the road location's defenders; an empty road location leaves the first flag
	/// false and the second true.
	/// </summary>
	private bool locationContainsConcealedUnit;
	private bool locationContainsDummyStack;

	public DashRule(Phase phase_) : base(phase_) {
		priority = 150;
	}

	public override void IsInitialized() {
		base.IsInitialized();
	}

	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			vM.Display("EnableButton", new object[] { "Street Dash"});
			tooltip = "Dash across the street at full MF cost";
		} else {
			vM.Display("DisableButton", new object[] { "Street Dash"});
		}
		return canDo;
	}

	public override bool Test(string actor)	{
		canDo = base.Test(actor);
		// Only the attacker may dash.
		if (canDo && actor != ww2t.scenario.attacker) {
			tooltip = Tooltip.TOOLTIP_MOVEMENT_PLAYER;
			canDo = false;
		}
		if (canDo) {
			movingUnits = new List<Unit>();
			originLocation = null;
			// All selected units must share one onboard location, which becomes originLocation,
			// and each must still be free to move; the first failing unit sets the tooltip and
			// ends the loop.
			foreach(Unit unit in ww2t.selection.GetUnits(actor, actor)) {
				if (unit.IsOffboard()) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
					canDo = false;
					break;
				} else if (originLocation == null) {
					originLocation = unit.location;
				} else if (originLocation != unit.location) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_UNITS_FROM_ONE_LOCATION;
					canDo = false;
					break;
				}
				if (unit.hasMoveEnded) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_MOVE_ENDED;
					canDo = false;
					break;
				} else if (unit.isPinned) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PINNED;
					canDo = false;
					break;
				} else if (unit.hasPrepFired) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PREP_FIRED;
					canDo = false;
					break;
				}
				else if (unit.isBoundingFire) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_BOUNDING_FIRE;
					canDo = false;
					break;
				} else if (!unit.IsInGoodOrder()) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_GOOD_ORDER;
					canDo = false;
					break;
				} else if (unit.isTemporarilyImmobilized) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_TI;
					canDo = false;
					break;
				} else if (unit.isAssaulting) {
					tooltip = Tooltip.TOOLTIP_DASH_ASSAULTING;
					canDo = false;
					break;
				} else if (unit.Is(typeof(MMC))) {
					MMC mmc = (MMC)unit;
					if (mmc.mfSpent > mmc.smokePlacedMF) {
						tooltip = Tooltip.TOOLTIP_DASH_MF_SPENT;
						canDo = false;
						break;
					}
				} else {
					if (unit.mfSpent > 0) {
						tooltip = Tooltip.TOOLTIP_DASH_MF_SPENT;
						canDo = false;
						break;
					}
				}
				movingUnits.Add(unit);
			}
			if (canDo && movingUnits.Count == 0) {
				tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_MOVEABLE_UNIT;
				canDo = false;
			}
		}
		if (canDo) {
			roadLocation = null;
			dashTargetLocation = null;
			// A selected location adjacent to the origin must be the single road location, and any
			// other selected location becomes the single dash target; a second one of either kind,
			// or a missing one, fails.
			foreach(Location location in ww2t.selection.GetLocations(actor)) {
				if (location.IsADJACENT(originLocation)) {
					if (!location.hex.IsRoad()) {
						tooltip = Tooltip.TOOLTIP_DASH_ROAD_LOCATION;
						canDo = false;
						break;
					} else if (roadLocation != null) {
						tooltip = Tooltip.TOOLTIP_DASH_ROAD_LOCATION_SELECT;
						canDo = false;
						break;
					} else {
						roadLocation = location;
					}
				} else {
					if (dashTargetLocation != null) {
						tooltip = Tooltip.TOOLTIP_DASH_ROAD_LOCATION_SELECT;
						canDo = false;
						break;
					} else {
						dashTargetLocation = location;
					}
				}
			}
			if (roadLocation == null || dashTargetLocation == null) {
				tooltip = Tooltip.TOOLTIP_DASH_ROAD_LOCATION_SELECT;
				canDo = false;
			}
		}
		if (canDo) {
			// The road hex must lie between origin and target: it is adjacent to the target, and
			// origin-to-target is exactly 2.
			if (!roadLocation.IsADJACENT(dashTargetLocation) || originLocation.hex.DistanceFrom(dashTargetLocation.hex) != 2) {
				tooltip = Tooltip.TOOLTIP_DASH_ROAD_LOCATION_SELECT;
				canDo = false;
			}
		}
		if (canDo) {
			// The road location may hold only concealed defenders; the dummy flag stays true only
			// when every concealed defender is a Dummy.
			defenderUnits = roadLocation.GetUnits(ww2t.scenario.defender);
			locationContainsConcealedUnit = false;
			locationContainsDummyStack = true;
			foreach(Unit unit in defenderUnits) {
				if (unit.IsConcealed()) {
					locationContainsConcealedUnit = true;
					if (!unit.Is(typeof(Dummy))) {
						locationContainsDummyStack = false;
					}
				} else {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_ENEMY_UNITS_IN_LOCATION;
					canDo = false;
					break;
				}
			}
		}
		if (canDo) {
			// Concealed defenders in the target location do not block the dash; any unconcealed
			// one does.
			foreach(Unit unit in dashTargetLocation.GetUnits(ww2t.scenario.defender)) {
				if (!unit.IsConcealed())	{
					tooltip = Tooltip.TOOLTIP_DASH_ENEMY_UNITS_IN_LOCATION;
					canDo = false;
					break;
				}
			}
		}
		if (canDo) {
			movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
			// New and old units may not move together unless only non-movement MF has been spent,
			// and an unfinished bypass or dash stack also prevents a new dash.
			if (movingStackQuery.containsNewUnit && movingStackQuery.containsOldUnit && !movingStackQuery.hasSpentNonMovementMFOnly) {
				tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
				canDo = false;
			} else {
				MovingStack movingStack = ww2t.scenario.GetLastUnfinishedBypassStack();
				if (movingStack != null) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
					canDo = false;
				} else {
					movingStack = ww2t.scenario.GetLastUnfinishedDashStack();
					if (movingStack != null) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
						canDo = false;
					}
				}
			}

		}
		if (canDo) {
			foreach(Unit unit in movingUnits) {
				// Each unit needs MF into the road location plus MF into the target plus both
				// stacking factors; e.g. terrain costs of 1 and 1 with no stacking factor require
				// 2, compared against the unit's MF with would-be bonuses.
				float mfRoadLocationStackingFactor = roadLocation.stackingLimit.SimulateAddCounter(unit);
				float mfTargetLocationStackingFactor = dashTargetLocation.stackingLimit.SimulateAddCounter(unit);
				mfCost = ww2t.terrainChart.GetMF(unit.location, roadLocation) 
						+ ww2t.terrainChart.GetMF(roadLocation, dashTargetLocation)
						+ mfRoadLocationStackingFactor + mfTargetLocationStackingFactor
						;
				if (unit.GetMFWithWouldBeBonuses() < mfCost) {
					tooltip = Tooltip.TOOLTIP_DASH_NOT_ENOUGH_MF + " MF required: " + mfCost;
					canDo = false;
					break;
				}
			}
		}
		return canDo;
	}

	public bool Command_Dash(string actor) {
		// Rerunning Test refreshes every field used below from the current selection.
		bool canDo = Test(actor);
		if (canDo) {
			mfCost = 0;
			float mfIndividual = 0;
			MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, originLocation);
			bool isMovingDummyStack = false;
			bool hideDummyStack = false;
			bool retreatNormalStack = false;
			Location destination = roadLocation;
			// A dummy stack that moves in loses its concealment; a real stack that meets only
			// dummies reveals them; a real stack that meets any real concealed unit is forced back
			// to its origin.
			if (locationContainsConcealedUnit) {
				if (movingStack.IsDummyStack()) {
					isMovingDummyStack = true;
				} else if (locationContainsDummyStack) {
					hideDummyStack = true;
				} else {
					retreatNormalStack = true;
					destination = originLocation;
				}
			}
			// Each unit pays terrain MF to the destination plus the road location's stacking
			// factor, even when the destination is the origin.
			foreach(Unit unit in movingStack.GetUnits()) {
				float mfRoadLocationStackingFactor = roadLocation.stackingLimit.SimulateAddCounter(unit);
				mfIndividual = ww2t.terrainChart.GetMF(unit.location, destination) 
						+ mfRoadLocationStackingFactor
						;
				// A forced-back unit also pays MF into the road location and is charged at least
				// its full MF with would-be bonuses; e.g. a total of 3 for a unit with 4 MF
				// becomes 4.
				if (retreatNormalStack) {
					mfIndividual += ww2t.terrainChart.GetMF(unit.location, roadLocation);
					mfIndividual = Mathf.Max(mfIndividual, unit.GetMFWithWouldBeBonuses());
				}
				unit.Move(mfIndividual, destination);
				if (isMovingDummyStack) {
					unit.Unconceal();
				}
				mfCost = Mathf.Max(mfIndividual, mfCost);
			}
			movingStack.Dash(originLocation, destination, dashTargetLocation, mfCost);
			movingStack.SyncUnits(movingStack.GetUnits());
			// A moving dummy stack only gets the entered-enemy-location event and skips the
			// concealment checks and the queued events.
			if (isMovingDummyStack) {
				MovementRule.ShowEnteredEnemyOccupiedLocationEvent(ww2t, actor, originLocation, destination);
			} else {
				if (hideDummyStack) {
					foreach(Unit unit in defenderUnits) {
						unit.Unconceal();
					}
					MovementRule.ShowDummyStackRemovedEvent(ww2t, ww2t.scenario.defender, destination);
				} else if (retreatNormalStack) {
					MovementRule.ShowForcedBackEvent(ww2t, actor, destination, defenderUnits);
				} 
				// Concealment loss and reveal requests are applied before the units are synced
				// again and the residual firepower and MF expenditure events are queued.
				ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
				concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
				concealmentCheck.RequestRevealEvent(movingStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));
				movingStack.SyncUnits(movingStack.GetUnits());
				ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, destination));
				ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Street Dash", originLocation, destination, mfCost));
			}
			ww2t.inspection.InspectPlayerCountersNew(destination.hex);
			// Clearing the selected locations means the next dash needs a fresh road and target
			// pick before Test can pass.
			ww2t.selection.DeselectAllLocations(actor);
			phase.Test_UI(ww2t.guiActor);
		} else {
			Log();
		}
		return canDo;
	}

	public bool Command_AskCanDash(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

}

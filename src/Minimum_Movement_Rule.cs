/*
 * Implements the minimum move command, in which an attacker stack at one location moves to a
 * single adjacent location and then ends its movement. Test validates the selection and, as it
 * goes, stores the target, origin, moving units, defender units, stack query and concealment flags
 * in fields. Command_MinimumMove calls Test again so those fields are current before it reads
 * them. The move then goes offboard, enters a dummy or concealed stack, or is forced back to the
 * origin, and the static event helpers on MovementRule report which one happened.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MinimumMovementRule : AbstractPhaseRule {
	/// <summary>
	/// Largest per-unit MF cost of the last performed minimum move; reset to zero at the start of
	/// each command and raised by every moved unit.
	/// </summary>
	public float mfCost = 0;

	// Internal performance data
	Location location;
	/// <summary>
	/// Location of the first selected counter; every other selected counter must share it, and it
	/// becomes the target when the stack is forced back.
	/// </summary>
	Location originLocation;
	List<Unit> movingUnits;
	List<Unit> defenderUnits;
	MovingStackQuery movingStackQuery;
	/// <summary>
	/// Both flags are set by Test from the defender units at the target; the dummy flag stays true
	/// unless a concealed non-Dummy unit is found, so it only matters when a concealed unit is
	/// present.
	/// </summary>
	bool locationContainsConcealedUnit;
	bool locationContainsDummyStack;


	public MinimumMovementRule(Phase phase_) : base(phase_) {
		priority = 150;
	}

	public override void IsInitialized() {
		base.IsInitialized();
	}

	// Tests whether the command can be performed and displays GUI elements accordingly.
	public override bool Test_UI(string actor) {
		bool pretest = Test(actor);
		if (pretest) {
			vM.Display("EnableButton", "Minimum Move"); // 'Button' is the name of the object.
			tooltip = "Minimum Move infantry for MF cost all";
		} else vM.Display("DisableButton", "Minimum Move");

		return pretest;
	}

	// Tests whether the command can be performed.
	public override bool Test(string actor) {
		canDo = base.Test(actor);

		// This check runs even if the base test already failed, so its tooltip can replace the one
		// set by the base test.
		if (actor != ww2t.scenario.attacker) {
			tooltip = Tooltip.TOOLTIP_MOVEMENT_PLAYER;
			canDo = false;
		}

		// Check whether the actor selected some units and hex(es).
		if (canDo) {
			if (ww2t.selection.GetPlayerCounters(actor, actor).Count == 0  ||  ww2t.selection.GetLocations(actor).Count != 1) {
				tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_HEX_AND_STACK;
				canDo = false;
			}
		}

		// Check data integrity and necessary conditions.
		if (canDo) {
			// Test both checks the command and fills the fields that Command_MinimumMove later
			// reads, so these are reassigned on every call.
			location = ww2t.selection.GetLocations(actor)[0];

			List<PlayerCounter> playerCounters = ww2t.selection.GetPlayerCounters(actor, actor);
			movingUnits = new List<Unit>();
			originLocation = null;
			foreach (PlayerCounter pc in playerCounters) {
				if (pc.IsOffboard()  &&  !pc.IsSetupTurn()) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
					canDo = false;
					break;
				}

				// The first counter fixes the origin and must be adjacent to the selected
				// location; later counters are only compared against it.
				if (originLocation == null) {
					originLocation = pc.location;
					if (!originLocation.IsADJACENT(location)) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_HEX_ADJACENT;
						canDo = false;
						break;
					}
				} else if (originLocation != pc.location) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_UNITS_FROM_ONE_LOCATION;
					canDo = false;
					break;
				}

				// Support weapons are only checked for possession and are never added to
				// movingUnits.
				if (pc.Is(typeof(SupportWeapon))) {
					SupportWeapon supportWeapon = (SupportWeapon)pc;
					if (!supportWeapon.isPossessed) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_SW_UNPOSSESSED;
						canDo = false;
						break;
					}
				} else if (pc.Is(typeof(Unit))) {
					Unit unit = (Unit)pc;
					if (unit.hasMoveEnded) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_MOVE_ENDED;
						canDo = false;
						break;
					}
					if (unit.isPinned) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PINNED;
						canDo = false;
						break;
					}
					if (unit.hasPrepFired) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PREP_FIRED;
						canDo = false;
						break;
					}
					if (unit.isBoundingFire) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_BOUNDING_FIRE;
						canDo = false;
						break;
					}
					if(unit.isAssaulting){
						tooltip = Tooltip.TOOLTIP_MINIMUM_MOVE_NO_ASSAULT;
						canDo = false;
						break;
					}
					// Good order and temporary immobilization are checked only for Infantry here.
					if (unit.Is(typeof(Infantry))) {
						Infantry inf = (Infantry)unit;
						if (!inf.IsInGoodOrder()) {
							tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_GOOD_ORDER;
							canDo = false;
							break;
						}
						if (inf.isTemporarilyImmobilized) {
							tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_TI;
							canDo = false;
							break;
						}
					}

					// A minimum move needs a unit that has spent no MF yet and has at least 1 MF,
					// whatever the actual terrain cost into the target is.
					if (unit.mfSpent > 0) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_ALREADY_SPENT_MF;
						canDo = false;
						break;
					}
					if (unit.GetMFWithWouldBeBonuses() < 1) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_NEEDS_ONE_MF;
						canDo = false;
						break;
					}

					movingUnits.Add(unit);
				}
			}

			// A selection made only of support weapons passes the loop but leaves no unit to move.
			if (canDo && movingUnits.Count == 0) {
				tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_MOVEABLE_UNIT;
				canDo = false;
			}
		}


		if (canDo) {
			defenderUnits = location.GetUnits(ww2t.scenario.defender);
			locationContainsConcealedUnit = false;
			// Starts true so that a location whose concealed units are all Dummy counts as a dummy
			// stack; e.g. two concealed Dummy units leave it true, while one concealed non-Dummy
			// unit sets it false.
			locationContainsDummyStack = true;

			foreach (Unit defenderUnit in defenderUnits) {
				if (defenderUnit.IsConcealed()) {
					locationContainsConcealedUnit = true;
					if (!defenderUnit.Is(typeof(Dummy))) locationContainsDummyStack = false;
				} else {
					// No overstacking possible with discovered enemy units.
					tooltip = Tooltip.TOOLTIP_MOVEMENT_ENEMY_UNITS_IN_LOCATION;
					canDo = false;
					break;
				}
			}
		}

		if (canDo) {
			// Unlike MovementRule.Test, mixing old and new units is always refused here, and any
			// unfinished bypass or dash stack blocks the command.
			movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
			if (movingStackQuery.containsNewUnit  &&  movingStackQuery.containsOldUnit) {
				tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
				canDo = false;
			} else {
					MovingStack unfinishedBypassStack = ww2t.scenario.GetLastUnfinishedBypassStack();
					if (unfinishedBypassStack != null) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
						canDo = false;
					} else {
						MovingStack unfinishedDashStack = ww2t.scenario.GetLastUnfinishedDashStack();
						if (unfinishedDashStack != null) {
							tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
							canDo = false;
						}
					}
			}
		}
		return canDo;
	}

	// Performs the command.
	public bool Command_MinimumMove(string actor) {
		// Rerunning Test refreshes the cached fields, so the command never acts on a selection
		// that changed since the last UI test.
		bool pretest = Test(actor);
		if (pretest) {
			mfCost = 0f; // Set mfCost to zero
			float unitMfCost = 0f; //set w.r.t individual unit and hex costs
			MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, originLocation);
			bool entersEnemyDummyStack = false;
			bool entersDiscoveredEnemyStack = false;
			bool forcedBack = false;
			bool movesOffboard = false;
			Location targetLocation = location;




			// Only one outcome is chosen. Leaving the board takes precedence; otherwise a
			// concealed defender at the target decides between unconcealing a dummy mover,
			// removing a defender dummy stack, or being forced back to the origin.
			if (!originLocation.hex.IsOffboard() && targetLocation.hex.IsOffboard()) {
				movesOffboard = true;
			} else if (locationContainsConcealedUnit) {
				if (movingStack.IsDummyStack()) {
					entersEnemyDummyStack = true;
				} else if (locationContainsDummyStack) {
					entersDiscoveredEnemyStack = true;
				} else {
					forcedBack = true;
					targetLocation = originLocation;
				}
			}

			foreach (Unit unit in movingStack.GetUnits()) {
				// Get new unit MF cost...
				StackingLimit newLocationSL = location.stackingLimit; //need to make new local SL variable so we can run simulate and get unit MF cost
				// The stacking cost is simulated at the selected location even when the target has
				// been reset to the origin.
				float newSimulatedLoc = newLocationSL.SimulateAddCounter(unit);
			 	unitMfCost = ww2t.terrainChart.GetMF(unit.location, targetLocation) + newSimulatedLoc;



				// A forced-back unit pays the MF into the origin plus the MF into the refused
				// location, and at least its full MF; e.g. costs 1 and 2 with no stacking cost and
				// 4 MF give max(3, 4) = 4.
				if (forcedBack) {
					unitMfCost += ww2t.terrainChart.GetMF(unit.location, location);
					//Required MF should not be less than the maximum MF of the moving group units.
					unitMfCost = Mathf.Max(unitMfCost, unit.GetMFWithWouldBeBonuses());
				}

				unit.Move(unitMfCost, targetLocation);

				if (movesOffboard) {
					unit.RemoveFromPlay();
				} else if (entersEnemyDummyStack) {
					unit.Unconceal();
				}

				// Unlike a regular move, every unit is pinned, exhausted and marked as having
				// ended its move.
				unit.Pin();

				unit.Exhaust();
				unit.hasMoveEnded = true;
				unit.Refresh();

				// Get the new required MF as something in there keeps accumulating SL requirements.
				mfCost = Mathf.Max(unitMfCost, mfCost);
			}
			// The stack is charged the largest per-unit cost; e.g. units costing 2 and 3 give an
			// mfCost of 3.
			movingStack.Move(targetLocation, mfCost);
			movingStack.SyncUnits(movingStack.GetUnits());

			if (movesOffboard) {
				MovementRule.ShowMovedOffboardEvent(ww2t, actor, originLocation, targetLocation);
			} else if (entersEnemyDummyStack) {
				MovementRule.ShowEnteredEnemyOccupiedLocationEvent(ww2t, actor, location, targetLocation);
			} else {
				// Dummy stacks are deleted when the defender enters the hex
				if (entersDiscoveredEnemyStack) {
					// When the target held only Dummy defenders, all of them are unconcealed
					// before the removal event is shown.
					foreach (Unit defenderUnit in defenderUnits) {
						defenderUnit.Unconceal();
					}
					MovementRule.ShowDummyStackRemovedEvent(ww2t, ww2t.scenario.defender, location);
				} else if (forcedBack) {
					MovementRule.ShowForcedBackEvent(ww2t, actor, targetLocation, defenderUnits);
				}

				// Concealment loss is checked only after the units reach their target, and the
				// stack is synced again afterwards.
				ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
				concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
				concealmentCheck.RequestRevealEvent(movingStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));

        		movingStack.SyncUnits(movingStack.GetUnits());

				// The blocking MF expenditure event carries the command name and the final mfCost.
				ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, targetLocation));
				ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Minimum Move", originLocation, targetLocation, mfCost));
			}

			// Runs for every outcome, including offboard moves: it refreshes the inspected hex,
			// clears the location selection and re-tests the phase buttons.
			ww2t.inspection.InspectPlayerCountersNew(targetLocation.hex);
			ww2t.selection.DeselectAllLocations(actor);
			phase.Test_UI(ww2t.guiActor);
		}
		else Log();

		return pretest;
	}

	// Sets the message in the tooltip window
	public bool Command_AskCanMinimumMove(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}
}

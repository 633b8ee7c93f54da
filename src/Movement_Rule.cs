/*
 * Implements the regular move command, in which an attacker stack steps from one location to an
 * adjacent one. Each unit pays the terrain MF plus the cost its target's stacking limit would add
 * for it. Test validates the selection and stores the target, origin, moving units, defender
 * units, stack query and concealment flags in fields, which Command_Move reads after running Test
 * again. A pending bypass or dash stack limits which stack may continue and where it may go. The
 * static Show…Event helpers build the result panels and are also called by MinimumMovementRule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MovementRule : AbstractPhaseRule {
	/// <summary>
	/// Set by Test to the cost of the last unit it checked, which Test_UI shows in the tooltip;
	/// Command_Move resets it and stores the largest per-unit cost of the performed move.
	/// </summary>
	public float mfCost = 0;
	
	// Internal performance data
	Location location;
	Location originLocation;
	List<Unit> movingUnits;
	List<Unit> defenderUnits;
	MovingStackQuery movingStackQuery;
	/// <summary>
	/// Filled by Test from the target's defender units; the dummy flag starts true and turns false
	/// for any concealed non-Dummy unit, so it only matters when a concealed unit is present.
	/// </summary>
	bool locationContainsConcealedUnit;
	bool locationContainsDummyStack;


	public MovementRule(Phase phase_) : base(phase_) {
		priority = 150;
	}

	public override void IsInitialized() {
		base.IsInitialized();
	}

	// Tests whether the command can be performed and displays GUI elements accordingly.
	public override bool Test_UI(string actor) {
		bool pretest = Test(actor);
		if (pretest) {
			vM.Display("EnableButton", "Move"); // 'Button' is the name of the object.
			// mfCost comes from the Test call above, so it reflects the last unit checked, not
			// necessarily the highest cost in the stack.
			tooltip = "Move infantry for MF cost " + mfCost;
		} else vM.Display("DisableButton", "Move");
		
		return pretest;
	}
	
	// Tests whether the command can be performed.
	public override bool Test(string actor) {
		canDo = base.Test(actor);

		if (canDo  &&  actor != ww2t.scenario.attacker) {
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
			location = ww2t.selection.GetLocations(actor)[0];

			List<PlayerCounter> playerCounters = ww2t.selection.GetPlayerCounters(actor, actor);
			movingUnits = new List<Unit>();
			// Reset so that a failed selection does not show an old cost.
			mfCost = 0;
			originLocation = null;
			foreach (PlayerCounter pc in playerCounters) {
				if (pc.IsOffboard()  &&  !pc.IsSetupTurn()) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
					canDo = false;
					break;
				}

				// The first counter fixes the origin and must be adjacent to the selected
				// location; later counters must share that origin.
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

				if (pc.Is(typeof(SupportWeapon))) {
					SupportWeapon supportWeapon = (SupportWeapon)pc;
					if (!supportWeapon.isPossessed) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_DESELECT_UNPOSSESSED_SUPPORT_WEAPON;
						canDo = false;
						break;
					}
				} else if (pc.Is(typeof(Unit))) {
					// Any unit or SW counter in the hex must be 'eligible'.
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
					if (!unit.IsInGoodOrder()) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_GOOD_ORDER;
						canDo = false;
						break;
					}
					if (unit.isTemporarilyImmobilized) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_TI;
						canDo = false;
						break;
					}

					// Cost is terrain MF from the unit's location into the target plus what the
					// stacking limit would add; e.g. 2 terrain MF and 1 added gives 3, refused if
					// the unit has fewer than 3 MF with bonuses.
					StackingLimit newLocationSl = location.stackingLimit;
					float added = newLocationSl.SimulateAddCounter(unit);
					mfCost = ww2t.terrainChart.GetMF(unit.location, location) + added;
					// not using  mfSpent
					if (unit.GetMFWithWouldBeBonuses() < mfCost) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_NOT_ENOUGH_MF + " MF: " + mfCost;
						canDo = false;
						break;
					}

					// An assaulting unit must still have MF left after this move (e.g. 4 MF
					// against a cost of 4 is refused) and may not have passed any location before.
					if(unit.isAssaulting){
						if(unit.GetMFWithWouldBeBonuses() - mfCost == 0){
							tooltip = Tooltip.TOOLTIP_ASSAULT_MF_REMAINING;
							canDo = false;
							break;
						}
						if(unit.differentLocationsPassed.Count >= 1){
							tooltip = Tooltip.TOOLTIP_ASSAULT_ONE_LOCATION;
							canDo = false;
							break;
						}
					}
					
					movingUnits.Add(unit);
				}
			}
			
			// A selection made only of support weapons passes the loop but leaves no unit to move.
			if (canDo  &&  movingUnits.Count == 0) {
				tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_MOVEABLE_UNIT;
				canDo = false;
			}
		}
		
		
		if (canDo) {
			defenderUnits = location.GetUnits(ww2t.scenario.defender);
			locationContainsConcealedUnit = false;
			locationContainsDummyStack    = true;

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
			movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
			// Old and new units may be mixed only when the query reports that only non-movement MF
			// were spent.
			if (movingStackQuery.containsNewUnit  &&  movingStackQuery.containsOldUnit && !movingStackQuery.hasSpentNonMovementMFOnly) {
				// All units in the MovingStack must be either 'old' or 'new' units.
				tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
				canDo = false;
			} else {
				// If a MovingStack is pending due to a BYPASS, it may not be continued using a different movement command.
				MovingStack unfinishedBypassStack = ww2t.scenario.GetLastUnfinishedBypassStack();
				if (unfinishedBypassStack != null) {
					// With a bypass pending, new units are refused. A stack that bypassed in its
					// last move may continue only as a whole, or as a sub-stack that merely leaves
					// out units incapable of movement, and only into a hex returned by
					// BypassRule.GetEnterableHexesFromBypass.
					if (movingStackQuery.containsNewUnit) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
						canDo = false;
					} else if (movingStackQuery.movingStack.HasBypassedDuringLastMove()) {
						// Skip check if this is a continuation of a bypass movement
						if (movingStackQuery.isSubStack  &&  !movingStackQuery.isSubStackButOnlyWithoutUnitsIncapableOfMovement) {
							tooltip = Tooltip.TOOLTIP_BYPASS_STACK_SPLIT;
							canDo = false;
						} else {
							// The enterable hexes are derived from the pending stack's last
							// location, the direction of its last bypassed hex side and the
							// direction of its last bypass.
							List<Hex> enterableHexes = BypassRule.GetEnterableHexesFromBypass(ww2t, unfinishedBypassStack.GetLastLocation().hex,
							                                                                 unfinishedBypassStack.GetDirectionOfLastBypassedHexSide(),
							                                                                 unfinishedBypassStack.GetDirectionOfLastBypass());
							if (!enterableHexes.Contains(location.hex)) {
								tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_ENTERABLE_HEXES;
								canDo = false;
							}
						}
					}
				} else {
					// If a MovingStack is pending due to a DASH, it may not be continued using a different movement command.
					MovingStack unfinishedDashStack = ww2t.scenario.GetLastUnfinishedDashStack();
					if (unfinishedDashStack != null) {
						// Dash follows the same pattern as bypass, except that the target must be
						// the location whose id is stored at index 2 of dashLocations.
						if (movingStackQuery.containsNewUnit) {
							tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
							canDo = false;
						} else if (movingStackQuery.movingStack.HasDashedDuringLastMove()) {
							// Skip check if this is a continuation of a dash movement
							if ( movingStackQuery.isSubStack  &&  !movingStackQuery.isSubStackButOnlyWithoutUnitsIncapableOfMovement) {
								tooltip = Tooltip.TOOLTIP_DASH_STACK_SPLIT;
								canDo = false;
							} else if (movingStackQuery.movingStack.dashLocations[2] != location.id) {
								tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_ENTERABLE_LOC;
								canDo = false;
							}
						}
					}
				}
			}
		}
		return canDo;
	}

	// Performs the command.
	public bool Command_Move(string actor) {
		bool pretest = Test(actor);
		if (pretest) {
			mfCost = 0;  // global mfCost...
			float unitMfCost = 0;//set w.r.t individual unit and hex costs
			MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, originLocation);
			bool entersEnemyDummyStack = false;
			bool entersDiscoveredEnemyStack = false;
			bool forcedBack = false;
			bool movesOffboard = false;
			Location targetLocation = location;

			// Only one outcome is chosen: an offboard move wins, otherwise a concealed defender
			// decides between unconcealing a dummy mover, removing a defender dummy stack, or
			// being forced back to the origin.
			if (!originLocation.hex.IsOffboard()  &&  targetLocation.hex.IsOffboard()) {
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

			// Read before any unit or the stack is moved; when true, each unit's move is ended
			// right after it moves.
			bool hasDashedDuringLastMove = movingStack.HasDashedDuringLastMove();

			// Each unit has its own mf cost
			foreach (Unit unit in movingStack.GetUnits()) {
				// Costs are recomputed per unit rather than reused from Test, because the target
				// may have changed to the origin; the stacking cost is still simulated at the
				// selected location.
				StackingLimit newLocationSl = location.stackingLimit;
				float added = newLocationSl.SimulateAddCounter(unit);
				unitMfCost = ww2t.terrainChart.GetMF(unit.location, targetLocation) + added;

				// A forced-back unit pays the MF into the origin plus the MF into the refused
				// location, and at least its full MF; e.g. 1 + 2 with 4 MF gives 4.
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
				if(hasDashedDuringLastMove){
					unit.EndMove();
					unit.Refresh();
				}

				// Get the new required MF as something in there keeps accumulating SL requirements.
				mfCost = Mathf.Max(unitMfCost, mfCost);
			}

			// The stack records the largest per-unit cost; e.g. unit costs 2 and 3 give 3, and the
			// same value goes into the MF expenditure event.
			movingStack.Move(targetLocation, mfCost);
			movingStack.SyncUnits(movingStack.GetUnits());

			if (movesOffboard) {
				ShowMovedOffboardEvent(ww2t, actor, originLocation, targetLocation);
			} else if (entersEnemyDummyStack) {
				ShowEnteredEnemyOccupiedLocationEvent(ww2t, actor, location, targetLocation);
			} else {
				// Dummy stacks are deleted when the defender enters the hex
				if (entersDiscoveredEnemyStack) {
					foreach (Unit defenderUnit in defenderUnits) {
						defenderUnit.Unconceal();
					}
					ShowDummyStackRemovedEvent(ww2t, ww2t.scenario.defender, location);
				} else if (forcedBack) {
					ShowForcedBackEvent(ww2t, actor, targetLocation, defenderUnits);
				}
				
				ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
				concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
				concealmentCheck.RequestRevealEvent(movingStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));

        		movingStack.SyncUnits(movingStack.GetUnits()); //sync after table manipulation by concealmetcheck - causes unit SL to display on loc counter

				// These events are queued only when the stack neither left the board nor entered
				// as a dummy stack.
				ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, targetLocation));
				ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Move", originLocation, targetLocation,mfCost));
			}

			// Runs for every outcome: it refreshes the inspected hex, clears the location
			// selection and re-tests the phase buttons.
			ww2t.inspection.InspectPlayerCountersNew(targetLocation.hex);
			ww2t.selection.DeselectAllLocations(actor);
			phase.Test_UI(ww2t.guiActor);
		}
		else Log();

		return pretest;
	}

	// Sets the message in the tooltip window
	public bool Command_AskCanMove(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

	/// <summary>
	/// Shows the forced-back panel. Each unit picked by dice.RandomSelectUnits is unconcealed and
	/// its id listed only if it is still concealed; picks that are already unconcealed are skipped
	/// silently.
	/// </summary>
	public static void ShowForcedBackEvent(WW2T ww2t, string actor, Location targetLocation, List<Unit> units) {
		ViewEvent viewEvent = new ViewEvent(targetLocation);
		viewEvent.AddLine();
		viewEvent.AddValue("Moving Stack forced back", Color.red);
		viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
		viewEvent.AddLine();
		viewEvent.AddValue("Tried to enter enemy occupied location");
		viewEvent.AddLine();
		viewEvent.AddValue("Random Selected Defender Unit(s) losing concealment:");
		viewEvent.AddLine();
		foreach (Unit defenderUnit in ww2t.dice.RandomSelectUnits(units)) {
			if (defenderUnit.IsConcealed()) {
				defenderUnit.Unconceal();
				defenderUnit.Refresh();
				viewEvent.AddValue("#" + defenderUnit.id + " ");
			}
		}
		viewEvent.AddLine();
		ww2t.game.vM.Display("ShowEvent", viewEvent);
	}

	/// <summary>
	/// The panel is placed at the origin and names the target hex coordinates and the target
	/// location id.
	/// </summary>
	public static void ShowMovedOffboardEvent(WW2T ww2t, string actor, Location location, Location targetLocation) {
		ViewEvent viewEvent = new ViewEvent(location);
		viewEvent.AddLine();
		viewEvent.AddValue("Move to Offbard location", Color.red);
		viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
		viewEvent.AddLine();
		viewEvent.AddValue("Unit(s) removed from play");
		viewEvent.AddLine();
		viewEvent.AddValue("Hex " + targetLocation.hex.x + "," + targetLocation.hex.y + " Loc #" + targetLocation.id);
		ww2t.game.vM.Display("ShowEvent", viewEvent);
	}

	/// <summary>
	/// The panel is placed at the first location argument; both callers pass the selected target
	/// for both arguments.
	/// </summary>
	public static void ShowEnteredEnemyOccupiedLocationEvent(WW2T ww2t, string actor, Location location, Location targetLocation) {
		ViewEvent viewEvent = new ViewEvent(location);
		viewEvent.AddLine();
		viewEvent.AddValue("Dummy stack removed", Color.red);
		viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
		viewEvent.AddLine();
		viewEvent.AddValue("Entered enemy occupied location");
		viewEvent.AddLine();
		viewEvent.AddValue("Hex " + targetLocation.hex.x + "," + targetLocation.hex.y + " Loc #" + targetLocation.id);
		ww2t.game.vM.Display("ShowEvent", viewEvent);
	}

	/// <summary>
	/// Only displays the panel, since the callers unconceal the dummy units themselves and pass the
	/// defender side as actor, so that the panel shows the defender's nationality.
	/// </summary>
	public static void ShowDummyStackRemovedEvent(WW2T ww2t, string actor, Location location) {
		ViewEvent viewEvent = new ViewEvent(location);
		viewEvent.AddLine();
		viewEvent.AddValue("Enemy Dummy stack removed", Color.red);
		viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
		viewEvent.AddLine();
		viewEvent.AddValue("Enemy entered location");
		ww2t.game.vM.Display("ShowEvent", viewEvent);
	}
}

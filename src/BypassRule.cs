/*
 * Validates and carries out an infantry bypass move around a wood or building hex, and resolves a
 * sniper check. BypassRule.Test checks the attacker's selected stack, the target hex, the chain of
 * selected open-ground hexsides and each unit's movement factors. It stores the origin, target,
 * ordered hexsides, direction and cost in fields, and Command_Bypass calls Test again before
 * reading them. CheckSniperRule.Test gathers eligible infantry at the event location into a dice
 * roll modifier. Command_CheckSniper then rolls two dice against it, may kill or pin the enemy
 * sniper, makes the participants TI and frees the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class BypassRule : AbstractPhaseRule {
	/// <summary>
	/// Bypass cost in MF. Test sets it for the tooltip, and Command_Bypass recomputes it as the
	/// largest cost any moving unit paid.
	/// </summary>
	private float mfCost = 0;
	/// <summary>
	/// Smallest MF any moving unit keeps after paying the bypass cost. Test starts it at 100 so
	/// that the first unit's remainder replaces it.
	/// </summary>
	private float mfLeft = 0;
	/// <summary>
	/// Set to 1 when one or two hexsides are selected and to 2 when three are.
	/// </summary>
	private float terrainEntranceCost = 0;
	private Location originLocation;
	private Location targetLocation;
	private List<Unit> movingUnits;
	private Hex hex;
	/// <summary>
	/// Either -1 or +1, the way the hexside chain turns away from the side facing the origin. It
	/// picks the rotated exit hex and is passed to the moving stack.
	/// </summary>
	private int bypassDirection = 0;
	private HexSide hexSideStartingAdjacent;
	/// <summary>
	/// Selected hexsides rebuilt as a chain that starts at the side touching the origin-facing
	/// side.
	/// </summary>
	private List<HexSide> hexSidesOrdered;
	private MovingStackQuery movingStackQuery;

	public BypassRule(Phase phase_) : base(phase_) {
		priority = 150;
	}
	public override void IsInitialized()  {    base.IsInitialized();
	}
	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if(canDo) {
			vM.Display("EnableButton", new object[] {"Bypass"});
			tooltip = "Move infantry for MF cost " + mfCost;
		}
		else {
			vM.Display("DisableButton", new object[] {"Bypass"});
		}
		return canDo;
	}
	/// <summary>
	/// Runs as a series of stages, each skipped once canDo is false, and the first failing stage
	/// leaves its tooltip. Because it overwrites the shared fields, Command_Bypass must call it
	/// immediately before using them.
	/// </summary>
	public override bool Test(string actor) {
		canDo = base.Test(actor);
		if(canDo && actor != ww2t.scenario.attacker) {			tooltip = Tooltip.TOOLTIP_BYPASS_PHASE;
			canDo = false;
		}
		if(canDo) {
			if(ww2t.selection.GetPlayerCounters(actor, actor).Count == 0 || ww2t.selection.GetAttackerHex() == null) {
				tooltip = Tooltip.TOOLTIP_BYPASS_SELECT_STACK;
				canDo = false;
			}
		}
		if(canDo) {
			hex = ww2t.selection.GetAttackerHex();
			// Origin is taken from the first selected counter, and the unit loop below rejects any
			// counter at a different location.
			originLocation = ww2t.selection.GetPlayerCounters(actor, actor)[0].location;
			if(!hex.IsBuilding() && !hex.IsWood()) {
				tooltip =  Tooltip.TOOLTIP_BYPASS_TERRAIN;
				canDo = false;
			}
		}
		if(canDo) {
			// Targets the hex's base location when it has one and its external location otherwise.
			// Either way the origin must be adjacent to it.
			if(hex.ContainsLocation(Location.TYPE_BASE)) {
				targetLocation = hex.GetLocation(Location.TYPE_BASE);
			}
			else {
				targetLocation = hex.GetLocation(Location.TYPE_EXTERNAL);
			}
			if(!originLocation.IsADJACENT(targetLocation)) {
				//trying to bypass where there is no bypass route
				tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_HEX_ADJACENT;
				canDo = false;
			}
		}
		if(canDo) {
			List<HexSide> selectedHexSides = ww2t.selection.GetHexSides(actor);
			List<HexSide> hexSidesUnordered = new List<HexSide>();

			if(selectedHexSides.Count == 0) {
				canDo = false;
			}
			else {
				// The chain may never include this origin-facing side, but one selected side must
				// touch it.
				HexSide hexSideTowardsOldLocation = hex.GetHexSideTowardsAdjacentHex(originLocation.hex);
				bool startingAdjacentFound = false;
				foreach(HexSide hexSide in selectedHexSides) {
					if(hexSide.hex != hex) {
						canDo = false;
						break;
					}
					if(!hexSide.terrain.Is(typeof(OpenGround))) {
						canDo = false;
						break;
					}
					if(hexSide.direction == hexSideTowardsOldLocation.direction) {
						canDo = false;
						break;
					}
					// The first selected side touching the origin-facing side becomes the chain's
					// start.
					if(!startingAdjacentFound && hexSide.IsAdjacent(hexSideTowardsOldLocation)) {
						startingAdjacentFound = true;
						hexSideStartingAdjacent = hexSide;
						// Example: origin-facing side 2 and start side 1 give rotation -1, so
						// bypassDirection is -1. Sides 0 and 5 give 5 (the numbering wraps), also
						// -1. Any other difference gives +1.
						int rotation = (int)hexSideStartingAdjacent.direction - (int)hexSideTowardsOldLocation.direction;
						bypassDirection = (rotation == -1 || rotation == 5 ? -1 : +1);
					}
					if(hexSidesUnordered.Count > 0) {
						//each selected hexside must be adjacent to the previous one
						if(!hexSide.IsAdjacent(hexSidesUnordered[hexSidesUnordered.Count-1])) {
							canDo = false;
							break;
						}
					}
					hexSidesUnordered.Add(hexSide);
				}
				if(canDo && !startingAdjacentFound) {
					canDo = false;
				}
				if(canDo) {
					// More than three sides fails. Example: two contiguous sides cost 1 MF and
					// three cost 2.
					if(hexSidesUnordered.Count > 3) {
						canDo = false;
					}
					else {
						if(hexSidesUnordered.Count <= 2) {
							terrainEntranceCost = 1;
						}
						else {
							terrainEntranceCost = 2;
						}
					}
				}
			}

			//order hexsides such that they can be reverse-hexsides when coming back
			if(canDo) {
				hexSidesOrdered = new List<HexSide>();

				hexSidesOrdered.Add(hexSideStartingAdjacent);

				AddUnorderedHexSidesToOrderedList(hexSidesOrdered, hexSidesUnordered);
			}
			else {
				// Every hexside failure ends here, including an empty selection.
				tooltip = Tooltip.TOOLTIP_BYPASS_HEXSIDES;	
			}
		}
		if(canDo) {
			List<PlayerCounter> playerCounters = ww2t.selection.GetPlayerCounters(actor, actor);
			movingUnits = new List<Unit>();
            mfCost = 0;
            mfLeft = 100;

			foreach(PlayerCounter playerCounter in playerCounters) {
				if(playerCounter.IsOffboard() && !playerCounter.IsSetupTurn()) {
					tooltip =  Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
					canDo = false;
					break;
				}
				if(originLocation != playerCounter.location) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_UNITS_FROM_ONE_LOCATION;
					canDo = false;
					break;
				}
				// Support weapons only have to be possessed. They are never added to movingUnits,
				// so they don't affect MF. Counters of other types pass with no checks.
				if(playerCounter.Is(typeof(SupportWeapon))) {
					SupportWeapon supportWeapon = (SupportWeapon)playerCounter;
					if(!supportWeapon.isPossessed) {
						tooltip =  Tooltip.TOOLTIP_MOVEMENT_DESELECT_UNPOSSESSED_SUPPORT_WEAPON;
						canDo = false;
						break;
					}
				}
				else if(playerCounter.Is(typeof(Unit))) {
					Unit unit = (Unit)playerCounter;
					if(unit.hasMoveEnded) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_MOVE_ENDED;
						canDo = false;
						break;
					}
					if(unit.isPinned) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PINNED;
						canDo = false;
						break;
					}
					if(unit.hasPrepFired) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PREP_FIRED;
						canDo = false;
						break;
					}
					if(unit.isBoundingFire) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_BOUNDING_FIRE;
						canDo = false;
						break;
					}	
					if(unit.isAssaulting) {
						tooltip =  Tooltip.TOOLTIP_BYPASS_NO_ASSAULT;
						canDo = false;
						break;
					}
					if(unit.Is(typeof(Infantry))) {
						Infantry infantry = (Infantry)unit;
						if(!infantry.IsInGoodOrder()) {
							tooltip =  Tooltip.TOOLTIP_MOVEMENT_UNIT_GOOD_ORDER;
							canDo = false;
							break;
						}
						if(infantry.isTemporarilyImmobilized) {
							tooltip =  Tooltip.TOOLTIP_MOVEMENT_UNIT_TI;
							canDo = false;
							break;
						}
					}
					// Every unit pays the same cost, so after the loop mfCost equals
					// terrainEntranceCost.
					mfCost = terrainEntranceCost;
					if(unit.GetMFWithWouldBeBonuses() < mfCost) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_NOT_ENOUGH_MF + " MF: " + mfCost;
						canDo = false;
						break;
					}
					// Example: units with 4 and 6 MF paying 2 keep 2 and 4, so mfLeft becomes 2.
					mfLeft = Mathf.Min(unit.GetMFWithWouldBeBonuses() - mfCost, mfLeft);
					movingUnits.Add(unit);
				}
			}
			if(canDo) {
				if(movingUnits.Count == 0) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_MOVEABLE_UNIT;
					canDo = false;
				}
			}
			if(canDo) {
				movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
				// A stack can't mix new and old units, and any unfinished bypass or dash stack
				// blocks a new bypass.
				if(movingStackQuery.containsNewUnit && movingStackQuery.containsOldUnit) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
					canDo = false;
				}
				else {
					MovingStack bypassStack = ww2t.scenario.GetLastUnfinishedBypassStack();
					if(bypassStack != null) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
						canDo = false;
					}
					else {
						MovingStack dashStack = ww2t.scenario.GetLastUnfinishedDashStack();
						if(dashStack != null) {
							tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
							canDo = false;
						}
					}
				}
			}
			if(canDo) {
				// The stack must keep enough MF to enter the cheapest of the three hexes reachable
				// after the bypass. Example: with mfLeft 1 and costs 1, 2 and 2, the minimum is 1,
				// so the bypass passes.
				List<Hex> hexesToCheck = GetEnterableHexesFromBypass(ww2t, hex, hexSidesOrdered[hexSidesOrdered.Count-1].direction, bypassDirection);
				float smallestMFOfNextMove = 100;
				foreach(Hex hexToCheck in hexesToCheck) {
					smallestMFOfNextMove =
						Mathf.Min(
							smallestMFOfNextMove,
							ww2t.terrainChart.GetMF(targetLocation, hexToCheck.GetLocation())
						);
				}
				if(smallestMFOfNextMove > mfLeft) {
					tooltip = Tooltip.TOOLTIP_BYPASS_MF_AFTER;
					canDo = false;
				}
			}
		}
		return canDo;
	}

	/// <summary>
	/// Returns three hexes: the bypass hex itself, the hex beyond the last chain side, and the hex
	/// one 60-degree step further in bypassDirection. Example: last side direction 2 with
	/// bypassDirection +1 passes an angle of 180.
	/// </summary>
	public static List<Hex> GetEnterableHexesFromBypass(WW2T ww2t, Hex bypassHex, Direction directionOfLastHexSide, int bypassDirection) {
		List<Hex> hexes = new List<Hex>();

		hexes.Add(bypassHex);
		
		Hex hexStraight = ww2t.map.GetHexInDirectionOfHex(bypassHex, directionOfLastHexSide);
		hexes.Add(hexStraight);

		Hex hexRotated = ww2t.map.GetHexInDirectionOfHex(bypassHex, Map.GetDirectionOfRotation((int)directionOfLastHexSide * 60f + 60f * bypassDirection));
		hexes.Add(hexRotated);
	
		return hexes;
	}
	public bool Command_Bypass(string actor) {
		// Re-running Test refreshes every field read below from the current selection.
		bool canDo = Test(actor);
		if (canDo) {			mfCost = 0;
			float mfAfterHop = 0;
			MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, originLocation);
			
			foreach (Unit movingUnit in movingStack.GetUnits()) {
				// mfAfterHop keeps the last unit's cost for the log line, while mfCost keeps the
				// maximum.
				mfAfterHop = terrainEntranceCost;
				movingUnit.Move( mfAfterHop, targetLocation);
				mfCost = Mathf.Max(mfAfterHop, mfCost);
			}

			// The stack records the ordered hexsides and the direction so the bypass can be
			// continued later.
			movingStack.Bypass(targetLocation, hexSidesOrdered, bypassDirection, mfCost);
			
			ww2t.inspection.InspectPlayerCountersNew(hex);
			ww2t.selection.DeselectAllLocations(actor);

			vM.Log("Infantry Bypassed, MF: " + mfAfterHop);


			// Concealment loss and reveal checks run for the moved units against the other side.
			ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
			concealmentCheck.RequestRevealEvent(
				movingStack.GetUnits(),
				actor,
				ww2t.scenario.GetOtherSide(actor));

			movingStack.SyncUnits(movingStack.GetUnits());

			// A non-blocking residual firepower event is queued at the bypass hex, followed by a
			// blocking MF expenditure event covering origin to target.
			ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, hex.GetLocation()));
			ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Bypass Move", originLocation, targetLocation, mfCost));



			phase.Test_UI(ww2t.guiActor);
		}
		else {
			Log();
		}
		return canDo;
	}
	/// <summary>
	/// Always returns true and only shows the tooltip for the item.
	/// </summary>
	public bool Command_AskCanBypass(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

	/// <summary>
	/// Each pass walks the remaining sides in list order and appends any side adjacent to the
	/// current tail, which moves as sides are appended. The others go into a new list, and the
	/// method recurses on it until a pass gets an empty list. Example: ordered [A], unordered [C,
	/// B] with chain A-B-C: pass one keeps C and appends B, and pass two appends C.
	/// </summary>
	private void AddUnorderedHexSidesToOrderedList(List<HexSide> hexSidesOrdered, List<HexSide> hexSidesUnordered) {			
		if(hexSidesUnordered.Count > 0) {
			List<HexSide> hexSidesRemainingUnordered = new List<HexSide>();
			foreach(HexSide hexSideUnordered in hexSidesUnordered) {
				if(!hexSidesOrdered.Contains(hexSideUnordered)) {
					if(hexSideUnordered.IsAdjacent(hexSidesOrdered[hexSidesOrdered.Count-1])) {
						hexSidesOrdered.Add(hexSideUnordered);
					}
					else {
						hexSidesRemainingUnordered.Add(hexSideUnordered);
					}
				}
			}
			AddUnorderedHexSidesToOrderedList(hexSidesOrdered, hexSidesRemainingUnordered);
		}
	}
}
public class CheckSniperRule : AbstractPhaseRule {
	/// <summary>
	/// The constructor casts the event, so passing any other event type throws
	/// InvalidCastException.
	/// </summary>
	private WW2TSniperCheckEvent sniperCheckEvent;
	private DRM drm;
	/// <summary>
	/// Participants found by Test. Command_CheckSniper makes them TI.
	/// </summary>
	private List<Infantry> infantries;

	public CheckSniperRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
		priority = 160;
		this.sniperCheckEvent = (WW2TSniperCheckEvent)ww2tEvent_;
	}
	public override bool Test_UI(string actor) {
		bool canDo= Test(actor);
		if(canDo) {
			vM.Display("EnableButton", new object[] {"Check Sniper"});
			tooltip = "Check Sniper and become TI with DRM " + drm.result;
		}
		else {
			vM.Display("DisableButton", new object[] {"Check Sniper"});
		}
		return canDo;
	}
	/// <summary>
	/// Builds a fresh DRM and participant list on every call. Squads add -2 and half squads add -1.
	/// </summary>
	public override bool Test(string actor) {
		canDo = base.Test(actor);
		if(canDo) {
			drm = new DRM();
			int lowestLeadershipDRM = 0;
			infantries = new List<Infantry>();
			foreach(Unit unit in sniperCheckEvent.location.GetUnits(sniperCheckEvent.bySide)) {
				if(unit.Is(typeof(Infantry))) {
					Infantry infantry = (Infantry)unit;
					// Only unmoved, unfired, unpinned, non-TI infantry in good order take part.
					if(!infantry.isTemporarilyImmobilized && !infantry.isPinned && infantry.IsInGoodOrder() && !infantry.hasMoved && !infantry.hasFired) {
						if(unit.Is(typeof(Leader))) {
							Leader leader = (Leader)unit;
							// Tracks the lowest leadership DRM, with the first positive value
							// replacing the starting 0. Example: leaders with +1 then -1 give 1,
							// then -1.
							if(lowestLeadershipDRM == 0 && leader.GetLeadershipDRM() > 0) {
								lowestLeadershipDRM = leader.GetLeadershipDRM();
							}
							lowestLeadershipDRM = Mathf.Min(lowestLeadershipDRM, leader.GetLeadershipDRM());
						}
						else if(unit.Is(typeof(Squad))) {
							drm.AddModifier(DRModifier.SNIPER_CHECK_PARTICIPATING_HS_EQUIV(-2));
						}
						else if(unit.Is(typeof(HalfSquad))) {
							drm.AddModifier(DRModifier.SNIPER_CHECK_PARTICIPATING_HS_EQUIV(-1));
						}
						infantries.Add(infantry);
					}
				}
			}
			if(lowestLeadershipDRM != 0) {
				// Leadership counts only when more than one infantry takes part, and the leader
				// itself counts toward that number.
				if(infantries.Count > 1) {
					drm.SetModifier(DRModifier.LEADERSHIP(lowestLeadershipDRM));
				}
			}
		}
		return canDo;
	}
	/// <summary>
	/// Only this rule's own sniper check event leaves it unblocked, while any other blocking event
	/// blocks it.
	/// </summary>
	public override bool IsAnyEventBlocking() {
		if(ww2t.scenarioPlayer.GetBlockingEvent() == sniperCheckEvent) {
			return false;
		}
		return true;
	}
	public bool Command_CheckSniper(string actor) {
		bool canDo = Test(actor);
		if(canDo) {			DiceRoll diceRoll = ww2t.dice.Roll(2);

			int dieRollFinal = diceRoll.sum + (int)drm.result;

			ViewEvent viewEvent = new ViewEvent(sniperCheckEvent.location);
			viewEvent.AddLine();
			viewEvent.AddValue("Sniper Check");
			viewEvent.AddValue("by " + ww2t.scenario.GetNationalityBySide(sniperCheckEvent.bySide));
			viewEvent.AddLine();
			viewEvent.AddValue("OriginalDR " + diceRoll.sum + " DRM " + drm.result + " = ");
			viewEvent.AddValue("" + dieRollFinal, Color.red);
			viewEvent.AddLine();
			// Example: a roll of 5 with DRM -3 gives 2, which kills the enemy sniper. A final 3
			// pins the sniper, and 4 or more has no effect.
			if(dieRollFinal <= 2) {
				ww2t.scenario.GetSniper(sniperCheckEvent.againstSide).KillInAction();
				viewEvent.AddValue("Enemy Sniper KIA, SAN -1");
			}
			else if(dieRollFinal == 3) {
				ww2t.scenario.GetSniper(sniperCheckEvent.againstSide).Pin();
				viewEvent.AddValue("Enemy Sniper pinned for remainder of Player Turn");
			}
			else {
				viewEvent.AddValue("No result");
			}
			viewEvent.AddLine();
			viewEvent.AddValue("All participating Infantry become TI");
			
			// Every participant becomes TI, whatever the roll.
			foreach(Infantry infantry in infantries) {
				infantry.TI();
				infantry.Refresh();
			}

			vM.Display("ShowEvent", new object[] { viewEvent});

			ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
			List<Unit> affectedGroundUnits = new List<Unit>(infantries.ToArray());
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(affectedGroundUnits, true, false);
			// Reveal is requested for the side that acted before the event.
			concealmentCheck.RequestRevealEvent(
				affectedGroundUnits,
				sniperCheckEvent.previousActor,
				ww2t.scenario.GetOtherSide(actor));

			// The event is freed only after a successful resolution.
			sniperCheckEvent.Free();
		}
		else {
			Log();
		}
		return canDo;
	}
	public bool Command_AskCanCheckSniper(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}
}

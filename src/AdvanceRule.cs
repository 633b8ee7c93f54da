/*
 * Lets the attacker advance selected units from one location into a single adjacent selected
 * location. Test checks the selected units one by one and stops at the first refusal: offboard
 * outside setup, not from the shared adjacent origin, already advanced, pinned, broken,
 * temporarily immobilized, short of MF, or already exhausted when this move would exhaust it.
 * Units that pass go into advancingUnits. Command_Advance reruns Test and moves the moving stack
 * built from those units. It then handles exits to offboard, reveals defender dummies at the
 * destination and checks concealment in open ground before refreshing the phase UI.
 */
using System;
using System.Collections.Generic;

public class AdvanceRule : AbstractPhaseRule {
	/// <summary>
	/// After Test this holds the last checked unit's cost; after Command_Advance it holds the
	/// largest cost paid by any moved unit.
	/// </summary>
	public float mfCost;
	
	private Location location;
	private Location originLocation;
	private List<Unit> advancingUnits;

	public AdvanceRule (Phase phase_) : base (phase_) {
		priority = 110;
	}

	public override void IsInitialized () {
		base.IsInitialized ();
	}

	public override bool Test_UI (string actor) {
		bool canDo = Test (actor);
		if (canDo) {
			vM.Display ("EnableButton", "Advance");
			tooltip = "Advance Unit (even into enemy Location)";
		} else {
			vM.Display ("DisableButton", "Advance");
		}
		return canDo;
	}
	
	public override bool Test (string actor) {
		canDo = base.Test (actor);
		// This runs after base.Test, so for the defender this tooltip replaces whatever the base
		// check set.
		if (actor != ww2t.scenario.attacker) {
			tooltip = Tooltip.TOOLTIP_ACTIVE_PLAYER;
			canDo = false;
		}
		
		// && binds tighter than ||, so a location count other than one fails even when canDo is
		// already false, overwriting the tooltip; an empty unit selection fails only while canDo
		// is still true.
		if (canDo && ww2t.selection.GetUnits (actor, actor).Count == 0 || ww2t.selection.GetLocations (actor).Count != 1) {
			tooltip = Tooltip.TOOLTIP_ADVANCE_SELECT_HEX_AND_STACK;
			canDo = false;
		}
		if (canDo) {
			location = ww2t.selection.GetLocations (actor) [0];
			mfCost = 0;
			originLocation = null;
			this.advancingUnits = new List<Unit> ();
			foreach (Unit unit in ww2t.selection.GetUnits (actor, actor)) {
				if (unit.IsOffboard () && !unit.IsSetupTurn ()) {
					tooltip = Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
					canDo = false;
					break;
				}
				// The first unit fixes the origin, which must be adjacent to the target; each
				// later unit must stand in that same origin.
				if (originLocation == null) {
					originLocation = unit.location;
					if (!originLocation.IsADJACENT(location)) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_SELECT_HEX_ADJACENT;
						canDo = false;
						break;
					}
				} else if (originLocation != unit.location) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_SELECT_UNITS_FROM_ONE_LOCATION;
					canDo = false;
					break;
				}
				if (unit.hasAdvanced) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_UNIT_ALREADY_ADVANCED;
					canDo = false;
					break;
				}
				if (unit.isPinned) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_UNIT_PINNED;
					canDo = false;
					break;
				}
				if (!unit.IsInGoodOrder ()) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_UNIT_BROKEN;
					canDo = false;
					break;
				}
				if (unit.isTemporarilyImmobilized) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_UNIT_TI;
					canDo = false;
					break;
				}
				StackingLimit stackingLimit = location.stackingLimit;
				float malus = stackingLimit.SimulateAddCounter (unit);
				// The cost is the terrain chart's MF from origin to target plus the stacking malus
				// this unit would add there, for example 2 for terrain plus 1 for the malus gives
				// 3.
				this.mfCost = ww2t.terrainChart.GetMF (unit.location, location) + malus;
				bool toExhaust = false;
				if (this.mfCost > unit.GetMFWithWouldBeBonuses ()) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_MF;
					canDo = false;
					break;
				}
				// A move exhausts the unit when it costs 4 or more, or exactly all of its MF. Cost
				// 3 against 3 MF exhausts; cost 3 against 4 MF does not.
				if (this.mfCost >= 4f || this.mfCost == unit.GetMFWithWouldBeBonuses ()) {
					toExhaust = true;
				}
				if (toExhaust && unit.isExhausted) {
					tooltip = Tooltip.TOOLTIP_ADVANCE_UNIT_CX;
					canDo = false;
					break;
				}
				this.advancingUnits.Add (unit);
			}
			if (canDo && this.advancingUnits.Count == 0) {
				tooltip = Tooltip.TOOLTIP_ADVANCE_SELECT_MOVEABLE_UNIT;
				canDo = false;
			}
		}
		return canDo;
	}
	
	// COMMANDS
	public bool Command_Advance (String actor) {
		// Rerunning Test refreshes location, originLocation and advancingUnits, which the steps
		// below rely on.
		bool canDo = Test (actor);
		if (canDo) {
			this.mfCost = 0;
			float mfCost = 0;
			// The units moved below come from the moving stack built from advancingUnits and the
			// origin.
			MovingStackQuery query = ww2t.scenario.QueryMovingStack (this.advancingUnits);
			MovingStack movingStack = ww2t.scenario.GetMovingStack (query, this.advancingUnits, this.originLocation);

			// offboards
			bool movingOffboard = false;
			// Only a move from an onboard origin into an offboard location counts as an exit;
			// those units are removed from play after moving.
			if (!this.originLocation.hex.IsOffboard () && this.location.hex.IsOffboard ()) {
				movingOffboard = true;
			}

			foreach (Unit unit in movingStack.GetUnits()) {
				StackingLimit stackingLimit = this.location.stackingLimit;
				float malus = stackingLimit.SimulateAddCounter (unit);
				// The cost is recomputed for each unit with the same formula Test used, so
				// exhaustion is decided against each unit's own MF.
				mfCost = ww2t.terrainChart.GetMF (unit.location, this.location) + malus;
				unit.hasAdvanced = true;
				if (mfCost >= 4f || mfCost == unit.GetMFWithWouldBeBonuses () ) {
					unit.Exhaust ();
				}
				unit.Move (mfCost, this.location);
				if (movingOffboard) {
					unit.RemoveFromPlay ();
				}
				// The stack advances with the largest cost any of its units paid: unit costs of 2
				// and 3 give 3.
				this.mfCost = UnityEngine.Mathf.Max (mfCost, this.mfCost);
			}
			movingStack.Advance (this.location, this.mfCost);
			movingStack.SyncUnits (movingStack.GetUnits());
			if (movingOffboard) {
				MovementRule.ShowMovedOffboardEvent (ww2t, actor, this.originLocation, this.location);
			} else {
				// manage Dummies
				bool hadDummyOfflineReveal = false;
				// Every defender dummy at the destination is unconcealed, and one removal event is
				// shown if any were found.
				foreach (Unit unit2 in location.GetUnits (ww2t.scenario.defender)) {
					if (unit2.Is (typeof(Dummy))) {
						unit2.Unconceal ();
						hadDummyOfflineReveal = true;
					}
				}
				if (hadDummyOfflineReveal) {
					MovementRule.ShowDummyStackRemovedEvent (ww2t, ww2t.scenario.defender, this.location);
				}
			}
			
			// Concealment is checked:
			// - the destination Location is Open Ground (Concealment can be lost in Locations where there is Concealment terrain)
			// - enemies are in LOS of the good order enemy unit (broken does not count) (except if adjacent location)
			if (this.location.hex.IsOpenGroundForMovement ()) {
				ConcealmentCheck concealmentCheck = new ConcealmentCheck (ww2t);
				concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit (movingStack.GetUnits (), true, true);
				concealmentCheck.RequestRevealEvent (movingStack.GetUnits (), actor, ww2t.scenario.GetOtherSide (actor));
				movingStack.SyncUnits (movingStack.GetUnits ());
			}

			ww2t.inspection.InspectPlayerCountersNew (this.location.hex);	
			ww2t.selection.DeselectAllLocations (actor);
			this.phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return canDo;
	}

	public bool Command_AskCanAdvance (String actor, String item) {
		ShowTooltip (actor, item);
		return true;
	}
}

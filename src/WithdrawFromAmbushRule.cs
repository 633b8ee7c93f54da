/*
 * Implements the action by which the side holding ambush status leaves a close combat for an
 * adjacent location. Test requires exactly two selected locations, one of them a close combat
 * location, and stores that close combat and the other location as the target. It then checks for
 * enemy units at the target, adjacency and pinned units. Command_WithdrawFromAmbush moves the
 * actor's units out, frees both sides from melee, resolves and removes the close combat and shows
 * an event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class WithdrawFromAmbushRule : AbstractPhaseRule {

	/// <summary>
	/// Holds the highest single-unit movement cost of the last withdrawal; it is reset to zero at
	/// the start of each command.
	/// </summary>
	public float mfCost;
	private float terrainEntranceCost;

	private Location targetLocation;
	private CloseCombatAttack ccA;

	public WithdrawFromAmbushRule (Phase phase_) : base (phase_)
	{
		priority = 100;
	}

	public override void IsInitialized() {
		base.IsInitialized ();
	}
		
	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Withdraw from Ambush"});
			this.tooltip = "Withdraw immediately into ADJACENT location";
		} else {
			vM.Display ("DisableButton", new object[]{"Withdraw from Ambush"});
		}
		return d;
	}

	public override bool Test (string actor) {
		canDo = base.Test(actor);
		if (canDo) {
			if (ww2t.selection.GetLocations (actor).Count != 2) {
				this.tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_SELECTION;
				canDo = false;
			}
		}
		if (canDo) {
			ccA = null;
			// The first selected location is checked first, so if both are close combat locations,
			// the first becomes the combat and the second the target.
			if (ww2t.scenario.IsCloseCombatAttackLocation (ww2t.selection.GetLocations (actor) [0])) {
				ccA = ww2t.scenario.GetCloseCombatAttack (ww2t.selection.GetLocations (actor) [0]);
				targetLocation = ww2t.selection.GetLocations (actor) [1];
			} else if (ww2t.scenario.IsCloseCombatAttackLocation (ww2t.selection.GetLocations (actor) [1])) {
				ccA = ww2t.scenario.GetCloseCombatAttack (ww2t.selection.GetLocations (actor) [1]);
				targetLocation = ww2t.selection.GetLocations (actor) [0];
			}
			if (ccA == null) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_LOCATION;
				canDo = false;
			} else if (ccA.sideWithAmbushStatus != actor) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_AMBUSH;
				canDo = false;
			}
		}
		if (canDo) {
			List<Unit> enemyUnitsAtTargetLocation = targetLocation.GetUnits(actor == ww2t.scenario.attacker ? ww2t.scenario.defender : ww2t.scenario.attacker);
			if (enemyUnitsAtTargetLocation.Count > 0) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_ENEMY;
				canDo = false;
			}
		}
		if (canDo) {
			// The entrance cost is stored before the adjacency check, but the command uses it only
			// after the whole test has passed.
			terrainEntranceCost = ww2t.terrainChart.GetMF(ccA.location, targetLocation);
			if (!ccA.location.IsADJACENT(targetLocation)) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_ADJACENT;
				canDo = false;
			}
		}
		if (canDo) {
			foreach (Unit unit in ccA.GetUnits (actor)) {
				if (unit.isPinned) {
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_PINNED;
					canDo = false;
					break;
				}
			}
		}
		return canDo;
	}

	public bool Command_WithdrawFromAmbush(string actor) {
		bool d = Test(actor);
		if (d) {
			mfCost = 0;
			float unitCost = 0;
			foreach (Unit unit in ccA.GetUnits (actor)) {
				float stackingLimitSimulateAddCost = targetLocation.stackingLimit.SimulateAddCounter (unit);
				// Each unit pays the terrain cost plus whatever the target's stacking limit
				// reports for adding that unit. For example, a terrain cost of 2 plus a stacking
				// cost of 2 reaches 4 and exhausts the unit.
				unitCost = terrainEntranceCost + stackingLimitSimulateAddCost;
				if (unitCost >= 4) {
					unit.Exhaust ();
				}
				unit.mustCC = false;
				unit.isInMelee = false;
				unit.Move (unitCost, targetLocation);
				mfCost = Mathf.Max (unitCost, mfCost);
			}
			// The enemy units left in the location are also released from melee obligations and
			// refreshed.
			foreach (Unit unit in ccA.GetUnits(actor == ww2t.scenario.attacker ? ww2t.scenario.defender : ww2t.scenario.attacker)) {
				unit.mustCC = false;
				unit.isInMelee = false;
				unit.Refresh ();
			}
			ww2t.inspection.InspectPlayerCountersNew (targetLocation.hex);
			ww2t.selection.DeselectAllLocations (actor);
			ccA.isResolved = true;
			ww2t.scenario.RemoveCloseCombatAttack (ccA);
			ViewEvent viewEvent = new ViewEvent ();
			viewEvent.AddLocation (targetLocation);
			viewEvent.AddLine ();
			viewEvent.AddValue ("Withdraw from Ambush", Color.black);
			viewEvent.AddValue (ww2t.scenario.GetNationalityBySide (actor), Color.blue);
			viewEvent.AddLine ();
			viewEvent.AddValue ("To hex " + targetLocation.hex.x + "," + targetLocation.hex.y, Color.black);
			vM.Display ("ShowEvent", new object[]{viewEvent});
			vM.Log ("Units withdrawn from Close Combat");
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return d;
	}

	public bool Command_AskCanWithdrawFromAmbush(string actor, string item) {
		ShowTooltip (actor, item);
		return true;
	}
}

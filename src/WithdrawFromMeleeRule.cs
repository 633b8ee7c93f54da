/*
 * Implements marking units to withdraw from melee, without moving them. Test accepts units that
 * are unpinned, not already withdrawing and all in melee at one close combat location, together
 * with a selected adjacent location that holds no enemy units. It stores the units, the close
 * combat and the target. Command_WithdrawFromMelee flags each unit with the target id,
 * recalculates the close combat odds and refreshes its view.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class WithdrawFromMeleeRule : AbstractPhaseRule {

	private Location targetLocation;
	private List<Unit> units;
	private CloseCombatAttack ccA;

	public WithdrawFromMeleeRule (Phase phase_) : base (phase_)
	{
		priority = 100;
	}

	public override void IsInitialized() {
		base.IsInitialized ();
	}
		
	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Withdraw from Melee"});
			this.tooltip = "Mark Unit to withdraw from Melee after all attacks have been resolved";
		} else {
			vM.Display ("DisableButton", new object[]{"Withdraw from Melee"});
		}
		return d;
	}

	public override bool Test (string actor) {
		canDo = base.Test(actor);
		if (canDo) {
			if (ww2t.selection.GetUnits (actor, actor).Count == 0) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_SELECTION;
				canDo = false;
			}
		}
		if (canDo) {
			ccA = null;
			units = new List<Unit> ();
			foreach (Unit unit in ww2t.selection.GetUnits (actor, actor)) {
				if (unit.isPinned) {
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_PINNED;
					canDo = false;
					break;
				}
				if (unit.isWithdrawingFromMelee) {
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_ALREADY;
					canDo = false;
					break;
				}
				Location location = unit.location;
				// The first unit standing in a close combat location fixes ccA, and every later
				// unit must share that location.
				if (ccA == null) {
					if (ww2t.scenario.IsCloseCombatAttackLocation (location)) {
						ccA = ww2t.scenario.GetCloseCombatAttack (location);
					}
				} else if (unit.location != ccA.location) {
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_ONE_LOCATION;
					canDo = false;
					break;
				} if (ccA == null || !unit.isInMelee) {
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_LOCATION;
					canDo = false;
					break;
				}
				units.Add (unit);
			}
		}
		if (canDo && ww2t.selection.GetLocations (actor).Count == 0) {
			tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_LOCATION_ADJACENT;
			canDo = false;
		}
		if (canDo) {
			targetLocation = null;
			// Locations equal to the close combat location are skipped. The first other adjacent
			// location is taken and ends the loop, but a non-adjacent one met earlier has already
			// set canDo to false, and the loop does not undo that.
			foreach (Location location in ww2t.selection.GetLocations(actor)) {
				if (location != ccA.location) {
					targetLocation = location;
					if (ccA.location.IsADJACENT (targetLocation)) {
						break;
					} else {
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_LOCATION_ADJACENT;
						canDo = false;
					}
				}
			}
			// Reached when every selected location is the close combat location itself.
			if (targetLocation == null) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WITHDRAWEL_LOCATION_ADJACENT;
				canDo = false;
			}
		}
		if (canDo) {
			List<Unit> enemyUnitsAtTargetLocation = targetLocation.GetUnits (actor == ww2t.scenario.attacker ? ww2t.scenario.defender : ww2t.scenario.attacker);
			if (enemyUnitsAtTargetLocation.Count > 0) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_AMBUSH_WITHDRAWEL_ENEMY;
				canDo = false;
			}
		}
		return canDo;
	}

	public bool Command_WithdrawFromMelee(string actor) {
		bool d = Test(actor);
		if (d) {
			ViewEvent viewEvent = new ViewEvent ();
			viewEvent.AddLocation (targetLocation);
			viewEvent.AddLine ();
			viewEvent.AddValue ("Withdraw from Melee", Color.black);
			viewEvent.AddValue (ww2t.scenario.GetNationalityBySide (actor), Color.blue);
			viewEvent.AddLine ();
			viewEvent.AddValue ("To hex " + targetLocation.hex.x + "," + targetLocation.hex.y, Color.black);
			foreach (Unit unit in units) {
				// Units are only flagged with the target id here; this command moves nothing.
				unit.isWithdrawingFromMelee = true;
				unit.withdrawToLocation = targetLocation.id;
				unit.Refresh ();
				viewEvent.AddLine ();
				viewEvent.AddValue ("Unit #" + unit.id, Color.blue);
			}
			vM.Display ("ShowEvent", new object[]{viewEvent});
			vM.Log ("Units marked for withdrawel");
			// Odds are recalculated after the flags are set, and then the close combat view for
			// its location is refreshed.
			ccA.CalculateOdds ();
			vM.Display ("RefreshCCView", new object[]{ccA.location});
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return d;
	}


    public bool Command_AskCanWithdrawFromMelee(string actor, string item)
    {
        ShowTooltip(actor, item);
        return true;
    }
}

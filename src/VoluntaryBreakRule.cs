/*
 * Implements the phase action that breaks selected infantry voluntarily. Test checks every
 * selected unit and collects the infantry into a list. Command_VoluntaryBreak re-runs Test, breaks
 * each collected unit, then refreshes the phase UI.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class VoluntaryBreakRule : AbstractPhaseRule {

	private List<Infantry> voluntaryBreakingInfantry;

	public VoluntaryBreakRule (Phase phase_) : base (phase_)
	{
		priority = 120;
	}

	public override void IsInitialized() {
		base.IsInitialized ();
	}
		
	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Break"});
			this.tooltip = "Voluntary break Unit to allow for Rout";
		} else {
			vM.Display ("DisableButton", new object[]{"Break"});
		}
		return d;
	}

	public override bool Test (string actor) {
		canDo = base.Test(actor);
		if (canDo) {
			// An empty selection fails here, before the list is rebuilt.
			if (ww2t.selection.GetUnits (actor, actor).Count == 0) {
				this.tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNIT_TO_BREAK;
				canDo = false;
			}
		}
		if (canDo) {
			voluntaryBreakingInfantry = new List<Infantry>();
			foreach (Unit unit in ww2t.selection.GetUnits(actor, actor)) {
				if (unit.IsOffboard ()) {
					this.tooltip = Tooltip.TOOLTIP_OFFBOARD;
					canDo = false;
					break;
				}
				// A non-infantry unit fails with the same tooltip as an already broken one. A
				// single failing unit rejects the whole selection, so no unit is broken while
				// others are refused.
				if (unit.Is (typeof(Infantry))) {
					Infantry infantry = (Infantry)unit;
					if (infantry.isBroken) {
						this.tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNBROKEN_UNITS;
						canDo = false;
						break;
					}
					voluntaryBreakingInfantry.Add (infantry);
				} else {
					this.tooltip = Tooltip.TOOLTIP_ROUT_SELECT_UNBROKEN_UNITS;
					canDo = false;
					break;
				}
			}
		}
		return canDo;
	}

	public bool Command_VoluntaryBreak(string actor) {
		bool d = Test(actor);
		if (d) {
			foreach (Infantry infantry in voluntaryBreakingInfantry) {
				infantry.Break ();
			}
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return d;
	}
		
	public bool Command_AskCanVoluntaryBreak(string actor, string item) {
		ShowTooltip (actor, item);
		return true;
	}
}

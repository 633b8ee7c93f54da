/*
 * A phase rule that toggles concealment on the actor's selected units during setup. Each newly
 * concealed location costs one concealment point from the setup area the units share. Test
 * validates the selection and caches the units, the locations that gain concealment and the
 * locations that may lose it. The command uses those cached lists, so it must follow a successful
 * Test. Points are refunded when a location ends up with none of the actor's units concealed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ConcealUnitRule : AbstractPhaseRule {

	private WW2TSetupUnitsEvent setupUnitsEvent;
	private List<Location> locationsAddConcealment;
	private List<Location> locationsRemoveConcealment;
	private List<Unit> units;
	private SetupArea setupArea;
	public static string CONCEAL_UNIT  = "ConcealUnit";

	public ConcealUnitRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
		priority = 160;
		this.setupUnitsEvent = (WW2TSetupUnitsEvent)(ww2tEvent_);
	}

	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			vM.Display("EnableButton", new object[] { "(Un-)Conceal Unit"});
			tooltip = "(Un-)Conceal selected Unit(s) for 1 Concealment Point per Location";
		} else {
			vM.Display("DisableButton", new object[] { "(Un-)Conceal Unit"});
		}
		return canDo;
	}

	public override bool Test(string actor)	{
		canDo = base.Test(actor);	
		if (canDo) {
			if (ww2t.selection.GetUnits(actor, actor).Count == 0) {
				tooltip = Tooltip.TOOLTIP_SETUP_CONCEAL_SELECT_UNITS;
				canDo = false;
			}
		}
		if (canDo) {
			locationsAddConcealment = new List<Location>();
			locationsRemoveConcealment = new List<Location>();
			setupArea = null;
			units = new List<Unit>();
			foreach(Unit unit in ww2t.selection.GetUnits(actor, actor)) {
				if (!ww2t.terrainChart.IsConcealment(unit.location)) {
					tooltip = Tooltip.TOOLTIP_SETUP_CONCEAL_TERRAIN;
					canDo = false;
					break;
				}
				if (setupArea == null) {
					setupArea = unit.setupCondition.setupArea;
				} else if (setupArea != unit.setupCondition.setupArea) {
					tooltip = Tooltip.TOOLTIP_SETUP_CONCEAL_SETUP_AREA;
					canDo = false;
					break;
				}
				if (unit.Is(typeof(Dummy))) {
					tooltip = Tooltip.TOOLTIP_SETUP_CONCEAL_NO_DUMMY;
					canDo = false;
					break;
				}
				units.Add(unit);
				// A location costs a point only if this unit is unconcealed and the area has not
				// already recorded the location. For example, three unconcealed units in one fresh
				// hex add that hex once, costing one point.
				if (!unit.IsConcealed() && !setupArea.locationsWithConcealedUnits.Contains(unit.location.id) && !locationsAddConcealment.Contains(unit.location)) {
					locationsAddConcealment.Add(unit.location);
				} else if (unit.IsConcealed() && !locationsRemoveConcealment.Contains(unit.location)) {
					locationsRemoveConcealment.Add(unit.location);
				}
			}
		}
		// Pending refunds from locationsRemoveConcealment are not credited before this check.
		if (canDo && locationsAddConcealment.Count > setupArea.concealmentPoints) {
			tooltip = Tooltip.TOOLTIP_SETUP_CONCEAL_POINTS;
			canDo = false;
		}
		return canDo;
	}

	public override bool IsAnyEventBlocking() {
		if (ww2t.scenarioPlayer.GetBlockingEvent() == setupUnitsEvent) {
			return false;
		}
		return true;
	}

	public bool Command_ConcealUnit(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			foreach (Unit unit in units) {
				if (unit.IsConcealed())	{
					unit.Unconceal();
				} else {
					unit.Conceal();
				}
				unit.Refresh();
			}
			setupArea.concealmentPoints -= locationsAddConcealment.Count;
			foreach (Location l in locationsAddConcealment) {
				setupArea.locationsWithConcealedUnits.Add(l.id);
			}
			foreach (Location l in locationsRemoveConcealment) {
				bool anyConcealed = false;
				// This runs after the toggles, so a location is freed only when all the actor's
				// units there ended up unconcealed. For example, selecting one of two concealed
				// units leaves the location charged.
				foreach(Unit unit in l.GetUnits(actor)) {
					if (unit.IsConcealed()) {
						anyConcealed = true;
						break;
					}
				}
				if (!anyConcealed) {
					setupArea.concealmentPoints++;
					setupArea.locationsWithConcealedUnits.Remove(l.id);
				}
			}
			setupArea.Refresh();
			// Only the GUI player's buttons are re-tested, since the point total changed.
			if (actor == ww2t.guiActor) {
				phase.Test_UI(ww2t.guiActor);
			} 
		} else {
			Log();
		}
		return canDo;
	}

	public bool Command_AskCanConcealUnit(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MopUpRule : AbstractPhaseRule {
	// Internal performance data
	List<MMC> mmcs;
	Building building;
	List<Location> uncontrolledGroundLevelLocations;
	List<Unit> enemyUnits;


	public MopUpRule(Phase phase_) : base(phase_) {
		priority = 180;
	}

	public override void IsInitialized() {
		base.IsInitialized();
	}

	// Tests whether the command can be performed and displays GUI elements accordingly.
	public override bool Test_UI(string actor) {
		bool pretest = Test(actor);
		if (pretest) {
			vM.Display("EnableButton", "Mop Up Building"); // 'Button' is the name of the object.
			tooltip = "Mop Up building, becomes TI";
		} else vM.Display("DisableButton", "Mop Up Building");

		return pretest;
	}

	// Tests whether the command can be performed.
	public override bool Test(string actor) {
		canDo = base.Test(actor);

		if (canDo  &&  actor != ww2t.scenario.attacker) {
			tooltip =  Tooltip.TOOLTIP_MOPUP_ACTOR;
			canDo = false;
		}

		if (canDo  &&  ww2t.selection.GetUnits(actor, actor).Count == 0) {
			tooltip = Tooltip.TOOLTIP_MOPUP_SELECT;
			canDo = false;
		}

		if (canDo) {
			// All selected units must be 'eligible'.
			mmcs = new List<MMC>();
			building = null;
			foreach (Unit unit in ww2t.selection.GetUnits(actor, actor)) {
				if (unit.IsOffboard()) {
					tooltip = Tooltip.TOOLTIP_MOPUP_OFFBOARD;
					canDo = false;
					break;
				}
				if (unit.isPinned) {
					tooltip = Tooltip.TOOLTIP_MOPUP_PINNED;
					canDo = false;
					break;
				}
				if (!unit.IsInGoodOrder()) {
					tooltip = Tooltip.TOOLTIP_MOPUP_GOOD_ORDER;
					canDo = false;
					break;
				}
				if (unit.hasPrepFired || unit.isBoundingFire) {
					tooltip = Tooltip.TOOLTIP_MOPUP_FIRE;
					canDo = false;
					break;
				}
				if (!unit.Is(typeof(MMC))) {
					tooltip = Tooltip.TOOLTIP_MOPUP_MMC;
					canDo = false;
					break;
				}

				// All units must be of the same building.
				if (!unit.location.terrain.Is(typeof(Building))) {
					tooltip = Tooltip.TOOLTIP_MOPUP_NOT_IN_BUILDING;
					canDo = false;
					break;
				}
				mmcs.Add((MMC)unit);
				Building building_ = (Building)unit.location.terrain;

				if (building == null) {
					building = building_;
				} else if (building != building_) {
					tooltip = Tooltip.TOOLTIP_MOPUP_SAME_BUILDING;
					canDo = false;
					break;
				}
			}
		}


		if (canDo) {
			// The building can't be mopped up if...

			// ... if it's a one-hex building.
			if (building.locations.Count == 1) {
				tooltip = Tooltip.TOOLTIP_MOPUP_MULTI_LOC_BUILDING;
				canDo = false;
			}
		}
		if (canDo) {
			// ... if it is already cleared.
			if (ww2t.scenario.buildingsMoppedUp.Contains(building.id)) {
				tooltip = Tooltip.TOOLTIP_MOPUP_BUILDING_ALREADY;
				canDo = false;
			}
		}



		if (canDo) {
			uncontrolledGroundLevelLocations = new List<Location>();
			enemyUnits = new List<Unit>();

			//  the Attacker won't mop it if there are enemy units in it at the moment...
			foreach (Location location in building.locations) {
				if (location.ContainsEnemyUnit(ww2t.scenario.defender)) {
					// ...and it's not a Dummy stack.
					foreach (Unit enemyUnit in location.GetUnits(ww2t.scenario.defender)) {
						if (!enemyUnit.IsConcealed() && !enemyUnit.isBroken && !enemyUnit.IsHidden()) {
							tooltip = Tooltip.TOOLTIP_MOPUP_ENEMY_UNIT;
							canDo = false;
							break;
						}
						enemyUnits.Add(enemyUnit);
					}
					if (!canDo) break;
				}

				if (location.IsOnGroundLevel() && location.IsControlledBy(ww2t.scenario.defender)) {
					uncontrolledGroundLevelLocations.Add(location);
				}
			}
		}


		// The Attacker must select infantry in the building.
		if (canDo) {
			foreach (MMC mmc in mmcs) {
				bool isInRangeOfControlledLocation = false;
				foreach (Location controlledLocation in uncontrolledGroundLevelLocations) {
					if (mmc.location.hex.DistanceFrom(controlledLocation.hex) <= 2) {
						isInRangeOfControlledLocation = true;
						break;
					}
				}
				if (!isInRangeOfControlledLocation) {
					tooltip = Tooltip.TOOLTIP_MOPUP_DISTANCE;
					canDo = false;
					break;
				}
			}
		}
		return canDo;
	}

	// Performs the command.
	public bool Command_MopUp(string actor) {
		bool pretest = Test(actor);
		if (pretest) {
			foreach (MMC mmc in mmcs) {
				mmc.TI();
				mmc.Refresh();
			}

			// Remove all broken Defender units (that aren't hidden).
			bool defenderHasConcealedOrHiddenUnit = false;
			List<Unit> brokenUnits = new List<Unit>();
			foreach (Unit enemyUnit in enemyUnits) {
				if (enemyUnit.Is(typeof(Dummy))) {
					enemyUnit.Unconceal();
					vM.Log("Removed Dummy Unit # " + enemyUnit.id);
				} else if (enemyUnit.IsConcealed()) {
					defenderHasConcealedOrHiddenUnit = true;
				} else if (enemyUnit.IsHidden()) {
					enemyUnit.Unhide();
					enemyUnit.Conceal();
					enemyUnit.Refresh();
					defenderHasConcealedOrHiddenUnit = true;
					vM.Log("Hidden Unit # " + enemyUnit.id + " now concealed");
				} else if(enemyUnit.isBroken){
					brokenUnits.Add(enemyUnit);
				}
			}

			ViewEvent viewEvent = new ViewEvent(mmcs[0].location);
			viewEvent.AddLine();
			viewEvent.AddValue("Mop Up building");
			viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(ww2t.scenario.attacker), Color.blue);
			viewEvent.AddLine();

			if (!defenderHasConcealedOrHiddenUnit) {
				// remove broken enemy from play as stated in 14.3 Mop Up clear
				foreach (Unit brokenUnit in brokenUnits) {
					brokenUnit.KillInAction();
					vM.Log("Removed broken enemy Unit # " + brokenUnit.id);
				}
				building.SetControl(ww2t.scenario.attacker);
				viewEvent.AddValue("Building # " + building.id + " under control");
			} else {
				viewEvent.AddValue("Still concealed enemy Units remaining");
			}

			ww2t.game.vM.Display("ShowEvent", viewEvent);
			ww2t.scenario.buildingsMoppedUp.Add(building.id);
			phase.Test_UI(ww2t.guiActor);
		} else Log();

		return pretest;
	}

	// Sets the message in the tooltip window
	public bool Command_AskCanMopUp(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}
}

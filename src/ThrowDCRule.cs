using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class ThrowDCRule : AbstractPhaseRule {

	private FireAttack fireAttack;
	private FireGroup fireGroup;
	private DemolitionCharge dc;
	private Location location;
	private Infantry throwingInfantry;
	private int phaseCase;
	private float elevationDelta;
	private MovingStack movingStack;

	private static int PHASE_CASE_PREPFIRE = 0;
	private static int PHASE_CASE_ADVANCINGFIRE = 1;
	private static int PHASE_CASE_DEFENSIVEFIRE = 2;
	private static int PHASE_CASE_FIRSTFIRE = 3;

	public ThrowDCRule (Phase phase_, WW2TEvent ww2tEvent_) : base (phase_)
	{
		priority = 160;
		ww2tEvent = ww2tEvent_;
	}

	public override void IsInitialized() {
		base.IsInitialized ();
	}
		
	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Throw Demolition Charge"});
			this.tooltip = fireAttack.GetFireAttackTooltip(fireGroup);
		} else {
			vM.Display ("DisableButton", new object[]{"Throw Demolition Charge"});
		}
		return d;
	}
		
	public override bool Test (string actor) {
		canDo = base.Test(actor);
		if (canDo) {
			phaseCase = PHASE_CASE_PREPFIRE;
			if (ww2t.scenarioPlayer.GetCurrentPhase () == ww2t.scenarioPlayer.advancingFirePhase) {
				phaseCase = PHASE_CASE_ADVANCINGFIRE;
			} else if (ww2t.scenarioPlayer.GetCurrentPhase () == ww2t.scenarioPlayer.defensiveFire) {
				phaseCase = PHASE_CASE_DEFENSIVEFIRE;
			} else if (ww2t.scenarioPlayer.GetCurrentPhase () == ww2t.scenarioPlayer.infantryMovement) {
				phaseCase = PHASE_CASE_FIRSTFIRE;
			}
		}
		if (canDo) {
			if (
				((phaseCase == PHASE_CASE_PREPFIRE || phaseCase == PHASE_CASE_ADVANCINGFIRE) && actor != ww2t.scenario.attacker)
				|| ((phaseCase == PHASE_CASE_FIRSTFIRE || phaseCase == PHASE_CASE_DEFENSIVEFIRE) && actor != ww2t.scenario.defender)
			) {
				// Only the owning player can select counters!
				this.tooltip = Tooltip.TOOLTIP_THROW_DC_PHASE;
				canDo = false;
			}
		}
		if (canDo) {
			if (ww2t.selection.GetPlayerCounters (actor, actor).Count != 1
				|| ww2t.selection.GetLocations (actor).Count != 1) {
				// You can only select one counter in one location
				this.tooltip = Tooltip.TOOLTIP_THROW_DC_SELECT_HEX_AND_LOCATION;
				canDo = false;
			}
		}
		if (canDo) {
			location = ww2t.selection.GetLocations (actor) [0];
		}
		// FIRST FIRE SPECIAL CASE !!!
		if (canDo && phaseCase == PHASE_CASE_FIRSTFIRE) {
			movingStack = ww2t.scenario.GetLastMovingStackAtLocation (location);
			// Test if Stack has moved into and ended in this hexside
			if (movingStack == null || movingStack.hasMoveEnded == true) {
				tooltip = Tooltip.TOOLTIP_FIRST_FIRE_SELECT_LOC_2;
				canDo = false;
			} else if (movingStack.GetUnits().Count == 0) {
				tooltip = Tooltip.TOOLTIP_FIRST_FIRE_NO_UNITS_LEFT;
				canDo = false;
			}
			if (canDo && movingStack.IsOffboard ()) {
				// It's not on the board anymore!
				tooltip = Tooltip.TOOLTIP_FIRST_FIRE_OFFBOARD;
				canDo = false;
			}
		}
		if (canDo) {
			// No DC Defined yet.
			dc = null;
			canDo = false;
			fireGroup = new FireGroup(ww2t, ww2t.scenario.phaseName);
			PlayerCounter playerCounter = ww2t.selection.GetPlayerCounters (actor, actor) [0];
			if (playerCounter.Is (typeof(DemolitionCharge))) {
				dc = (DemolitionCharge)playerCounter;
				canDo = true;
				if (!dc.isPossessed) {
					this.tooltip = Tooltip.TOOLTIP_PLACE_DC_UNPOSSESSED;
					canDo = false;
				} else if (dc.IsOffboard ()) {
					// It's not on the board anymore!
					this.tooltip = Tooltip.TOOLTIP_THROW_DC_OFFBOARD;
					canDo = false;
				}
			}
		}
		if (canDo) {
			// If the selected DC has a owning infantry, set throwingInfantry to it
			throwingInfantry = dc.isPossessedByInfantry;
			if (!throwingInfantry.IsInGoodOrder ()) {
				// Not in good order to throw DC
				this.tooltip = Tooltip.TOOLTIP_ATTACKING_UNIT_NOT_IN_GOOD_ORDER;
				canDo = false;
			} else if (throwingInfantry.isPinned) {
				// Not in good order to throw DC
				this.tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PINNED;
				canDo = false;
			} else {
				// Test for normal throwing rules
				float distance = throwingInfantry.location.hex.DistanceFrom (location.hex);
				if (distance > 1) {
					// Hex too far
					this.tooltip = Tooltip.TOOLTIP_PLACE_DC_ADJACENT;
					canDo = false;
				} else {
					// Check for level case
					elevationDelta = throwingInfantry.location.level - location.level;
					if (elevationDelta <= -1) {
						// Target above throwing unit in level -> you can't in TRC
						this.tooltip = Tooltip.TOOLTIP_THROW_DC_LEVEL;
						canDo = false;
					} else if (distance == 0 && throwingInfantry.location.terrain.Is (typeof(Building))) {
						// Special case -> you can always in a adjacent level location throw DC
						if (elevationDelta == 1 && throwingInfantry.location.HasStairwellDown ()) {
							// In a Buidling throwing down a stairway not blocked an allowed
						} else if (elevationDelta >= 1 && throwingInfantry.location.hex.HasOpenGroundHexSide ()) {
							// In a buildings level higher than target and throwing down because of open ground
						} else {
							this.tooltip = Tooltip.TOOLTIP_THROW_DC_BUILDING;
							canDo = false;
						}
					} else {
						// everything allright, let's throw it.
					}
				}
			}
		}
		if (canDo) {
			// This does not actually exist beyond placed DCs, but you get an idea if it was placed by a CX or Elite unit.
			if (throwingInfantry.isExhausted) {
				dc.ownerWasCX = true;
			}
			if (throwingInfantry.Is (typeof(MMC))) {
				MMC mmc = (MMC)throwingInfantry;
				if (mmc.clazz == MMC.CLAZZ_ELITE) {
					dc.ownerWasElite = true;
				}
			}
			if (throwingInfantry.nationality != dc.nationality) {
				dc.dcWasCaptured = true;
			}
			if (phaseCase == PHASE_CASE_PREPFIRE) {
				// PREPFIRE SPECIAL CASE !!!
				if (throwingInfantry.hasPrepFired) {
					this.tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
					canDo = false;
				} else if (throwingInfantry.isBoundingFire) {
					this.tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_IS_BOUNDING;
					canDo = false;
				}
			} else if (phaseCase == PHASE_CASE_ADVANCINGFIRE) {
				// Advancing Fire SPECIAL CASE !!!
				if (throwingInfantry.hasPrepFired) {
					this.tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
					// AFTER ADVANCING FIRE BOUNDING IS OK
					canDo = false;
				}
			} else if (phaseCase == PHASE_CASE_DEFENSIVEFIRE) {
				// Final Fire SPECIAL CASE !!!
				if (throwingInfantry.hasFinalFired) {
					this.tooltip = Tooltip.TOOLTIP_FINAL_FIRE_DEFENDER_UNIT_HAS_FINAL_FIRED;
					canDo = false;
				}
			} else if (phaseCase == PHASE_CASE_FIRSTFIRE) {
				// FIRST FIRE SPECIAL CASE !!!
				if (throwingInfantry.hasFirstFired) {
					this.tooltip = Tooltip.TOOLTIP_DEFENDER_UNIT_HAS_FIRST_FIRED;
					canDo = false;
				}
			}
		}
		if (canDo) {
			fireAttack = new FireAttack (ww2t, FireAttackType.ThrownDC);
			if (phaseCase == PHASE_CASE_FIRSTFIRE || phaseCase == PHASE_CASE_DEFENSIVEFIRE) {
				fireAttack.SetupAttackedUnitsInDCLocation(actor, movingStack, location, ww2t.scenario.attacker, ref canDo, ref tooltip);
			} else {
				fireAttack.SetupAttackedUnitsInDCLocation(actor, null, location, ww2t.scenario.defender, ref canDo, ref tooltip);
			}
		}
		if (canDo) {
			fireGroup.AddSupportWeapon (this.dc, ref canDo, ref tooltip, fireAttack);
		}
		if (canDo) {
			fireGroup.TestValidity (ref canDo, ref tooltip, fireAttack);
		}
		if (canDo) {
			// Determine target TEM for the first target location in the attack.
			fireAttack.DetermineTEM(fireGroup);
		}
		return canDo;
	}

	public bool Command_ThrowDC(string actor) {
		bool d = Test(actor);
		if (d) {
			string actorToFire = ww2t.scenario.attacker;
			if (phaseCase == PHASE_CASE_DEFENSIVEFIRE || phaseCase == PHASE_CASE_FIRSTFIRE) {
				actorToFire = ww2t.scenario.defender;
			}
			fireAttack.ExecuteDC (fireGroup, actorToFire);
			if (phaseCase == PHASE_CASE_FIRSTFIRE) {
				// Physical Firepower (at least Residual) needs to be left
				foreach (KeyValuePair<Location,FireAttackTargetLocation> pair in fireAttack.fireAttackTarget.fireAttackTargetLocations) {
					FireAttack.LeaveResidualFirepower (ww2t, pair.Value.GetHighestIFTFPResult (), movingStack.GetLastLocation ().hex.GetLocation ());
				}
			}
			// Defender can continue in DC throw rules...
			if (elevationDelta <= 1 && fireAttack.breakdownSupportWeapons.Count == 0) {
				canDo = true;
				fireAttack = new FireAttack (ww2t, FireAttackType.ThrownDC);
				if (phaseCase == PHASE_CASE_FIRSTFIRE || phaseCase == PHASE_CASE_DEFENSIVEFIRE) {
					fireAttack.SetupAttackedUnitsInDCLocation(actor, movingStack, throwingInfantry.location, ww2t.scenario.defender, ref canDo, ref tooltip);
				} else {
					fireAttack.SetupAttackedUnitsInDCLocation(actor, null, throwingInfantry.location, ww2t.scenario.attacker, ref canDo, ref tooltip);
				}
				fireGroup = new FireGroup(ww2t, ww2t.scenario.phaseName);
				fireGroup.AddSupportWeapon (this.dc, ref canDo, ref tooltip, fireAttack);
				fireAttack.DetermineTEM(fireGroup);
				fireGroup.drm.SetModifier (DRModifier.THROWN_DC (3));
				fireAttack.ExecuteDC (fireGroup, actorToFire);
			}
			throwingInfantry.UseSupportWeapon (dc);
			foreach (Infantry tempInfantry in fireGroup.infantryLosingInherentFirepower) {
				tempInfantry.LoseInherentFirepower ();
			}
			dc.Destroy();
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return d;
	}
		
	public bool Command_AskCanThrowDC(string actor, string item) {
		ShowTooltip (actor, item);
		return true;
	}
}

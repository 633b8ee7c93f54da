/*
 * Decides whether one selected infantry unit may try to pick up one unpossessed support weapon in
 * its own location, then resolves the attempt with a single die that must come out under 6 after
 * modifiers. Test checks the selection and phase and stores the infantry, the weapon and the DRM
 * in fields; in the Movement Phase it also stores the moving-stack query and unit list.
 * Command_RecoverSW calls Test again right before acting and relies on those fields. Each tried
 * infantry/weapon pair goes into the scenario's infantryRecoveryAttempts, which Test consults to
 * refuse repeats. In the Movement Phase an attempt also spends one MF through the moving stack and
 * queued events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RecoverSWRule : AbstractPhaseRule {

    private Infantry recoveringInfantry;
    private SupportWeapon recoveredSupportWeapon;
    /// <summary>
    /// Rebuilt by every Test; holds the CX modifier when the infantry is exhausted, and its result
    /// is both shown in the tooltip and added to the die roll.
    /// </summary>
    private DRM drm;

    /// <summary>
    /// Set only by a Movement Phase Test and read by Command_RecoverSW to obtain the moving stack,
    /// so they are valid only right after a passing Test.
    /// </summary>
    private MovingStackQuery movingStackQuery;
    private List<Unit> movingUnits;

    public RecoverSWRule(Phase phase_) : base(phase_) {
        this.priority = (int)RulePriority.NORMAL + 60;
    }

    public override void IsInitialized() {
        base.IsInitialized();
    }

    public override bool Test_UI(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            vM.Display("EnableButton", "Recover Support Weapon");
            // drm.result is safe to read here because a passing Test has just rebuilt drm.
            this.tooltip = "Recover with dr < 6 with DRM " + this.drm.result + ", MF 1 in Movement Phase";
        } else {
            vM.Display("DisableButton", "Recover Support Weapon");
        }
        return canDo;
    }

    public override bool Test(string actor) {

        this.canDo = base.Test(actor);

        // Only the scenario's attacker may recover a weapon.
        if ((canDo) && (actor != ww2t.scenario.attacker)) {
            this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_PLAYER;
            this.canDo = false;
        }

        if ((canDo) && (ww2t.selection.GetPlayerCounters(actor).Count == 0)) {
            this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_SELECT_INFANTRY_UNIT_AND_SW;
            this.canDo = false;
        }

        if (canDo) {
            List<PlayerCounter> playerCounters = ww2t.selection.GetPlayerCounters(actor);
            this.recoveringInfantry = null;
            this.recoveredSupportWeapon = null;
            this.drm = new DRM();
            // The loop accepts exactly one infantry and one support weapon; a second of either, or
            // any offboard counter, rejects, while counters of other types are skipped.
            foreach (PlayerCounter pc in playerCounters) {
                if (pc.IsOffboard()) {
                    this.tooltip = Tooltip.TOOLTIP_OFFBOARD;
                    this.canDo = false;
                    break;
                }
                if (pc.Is(typeof(Infantry))) {
                    if (this.recoveringInfantry != null) {
                        this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_SELECT_INFANTRY_UNIT_AND_SW;
                        this.canDo = false;
                        break;
                    }
                    this.recoveringInfantry = (Infantry)pc;
                    if (this.recoveringInfantry.isExhausted) {
                        this.drm.SetModifier(DRModifier.CX());
                    }
                    // MF, order and assault checks apply only in the Movement Phase; in any other
                    // phase an exhausted unit only picks up the CX modifier.
                    if (this.phase.GetType() == typeof(MovementPhase)) {
                        // movement phase: check MF availability
                        if (this.recoveringInfantry.GetMFWithWouldBeBonuses() < 1) {
                            this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_MF;
                            this.canDo = false;
                            break;
                        }
                        if ((this.recoveringInfantry.isPinned) || (!this.recoveringInfantry.IsInGoodOrder())) {
                            this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_GOOD_ORDER;
                            this.canDo = false;
                            break;
                        }
                        // An assaulting unit must keep an MF after paying the recovery's one MF:
                        // with 1 MF, 1 - 1 == 0 rejects, with 2 MF it passes.
                        if ((this.recoveringInfantry.isAssaulting) && (this.recoveringInfantry.GetMFWithWouldBeBonuses() - 1 == 0)) {
                            this.tooltip = Tooltip.TOOLTIP_ASSAULT_MF_REMAINING;
                            this.canDo = false;
                            break;
                        }
                    }
                } else if (pc.Is(typeof(SupportWeapon))) {
                    if (this.recoveredSupportWeapon != null) {
                        this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_SELECT_INFANTRY_UNIT_AND_SW;
                        this.canDo = false;
                        break;
                    }
                    this.recoveredSupportWeapon = (SupportWeapon)pc;
                    if (this.recoveredSupportWeapon.isPossessed) {
                        this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_MUST_BE_UNPOSSESSED;
                        this.canDo = false;
                        break;
                    }
                }
            } // for
            if (canDo) {
                // Reached when the selection lacked one of the two counter types.
                if ((this.recoveringInfantry == null) || (this.recoveredSupportWeapon == null)) {
                    this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_SELECT_INFANTRY_UNIT_AND_SW;
                    this.canDo = false;
                }
            }
            if ((canDo) && (this.recoveringInfantry.location != this.recoveredSupportWeapon.location)) {
                this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_LOCATION;
                this.canDo = false;
            }
            if (canDo) {
                // The key is (infantry id, weapon id), so the same infantry may still try a
                // different weapon, but never the same one twice while the pair stays recorded.
                KeyPair attemptKeyPair = new KeyPair(this.recoveringInfantry.id, this.recoveredSupportWeapon.id);
                if (ww2t.scenario.infantryRecoveryAttempts.Contains(attemptKeyPair)) {
                    this.tooltip = Tooltip.TOOLTIP_RECOVER_SW_SELECT_UNUSED_INFANTRY;
                    this.canDo = false;
                }
            }

            if ((this.phase.GetType() == typeof(MovementPhase)) && canDo) {
                this.movingUnits = new List<Unit>();
                movingUnits.Add(this.recoveringInfantry);
                this.movingStackQuery = ww2t.scenario.QueryMovingStack(this.movingUnits);
                // A stack mixing new and old units is refused unless it has spent only
                // non-movement MF.
                if ((this.movingStackQuery.containsNewUnit) && (this.movingStackQuery.containsOldUnit) && (!this.movingStackQuery.hasSpentNonMovementMFOnly)) {
                    this.tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
                    this.canDo = false;
                } else {
                    // An unfinished bypass or dash stack blocks the recovery until that move ends.
                    MovingStack movingStack = ww2t.scenario.GetLastUnfinishedBypassStack();
                    if (movingStack != null) {
                        this.tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
                        this.canDo = false;
                    } else {
                        if (movingStackQuery.isSubStack) {
                            // This clears the flag on the stored query, which Command_RecoverSW
                            // later passes to GetMovingStack.
                            movingStackQuery.isSubStack = false;
                        }
                        movingStack = ww2t.scenario.GetLastUnfinishedDashStack();
                        if (movingStack != null) {
                            this.tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
                            this.canDo = false;
                        }
                    }
                }
            }
        }
        return this.canDo;
    }

    public bool Command_RecoverSW(string actor) {
        // Test runs again so the stored fields match the current selection and phase.
        bool canDo = Test(actor);
        if (canDo) {
            ViewEvent viewEvent = new ViewEvent(this.recoveringInfantry.location);
            viewEvent.AddLine();
            viewEvent.AddValue("Recover SW", Color.black);
            viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
            viewEvent.AddLine();
            KeyPair attemptKeyPair = new KeyPair(this.recoveringInfantry.id, this.recoveredSupportWeapon.id);
            // The pair is recorded before the roll, so a failed attempt also counts against a
            // retry.
            ww2t.scenario.infantryRecoveryAttempts.Add(attemptKeyPair);

            DiceRoll diceRoll = ww2t.dice.Roll(1);

            int unmodifiedDR = diceRoll.sum;
            // For example, a dr of 5 with a DRM result of +1 gives 6, which fails; the same dr
            // with no modifier gives 5 and succeeds.
            float modifiedDR = unmodifiedDR + this.drm.result;

            // The sign is picked from drm.result and the magnitude printed separately, so -1 reads
            // " -1" and 0 reads " +0".
            viewEvent.AddValue(recoveringInfantry.GetType().ToString() + " #" + recoveringInfantry.id + "  dr " + unmodifiedDR + (drm.result < 0? " -" : " +") + Mathf.Abs(drm.result) + " DRM = ", Color.black);
            viewEvent.AddValue("" + modifiedDR, Color.black);
            viewEvent.AddLine();

            if (modifiedDR < 6) {
                recoveredSupportWeapon.RecoverByInfantry(recoveringInfantry);
                viewEvent.AddValue("Successfully recovered SW # " + recoveredSupportWeapon.id, Color.red);
                vM.Log("SW recovered by infantry: " + this.recoveringInfantry.id +
                " with original/final dr of " + unmodifiedDR + "/" + modifiedDR);
            } else {
                viewEvent.AddValue("Recovery failed of SW # " + recoveredSupportWeapon.id, Color.red);
                vM.Log("SW recovery attempt failed with " +
                	"original/final dr of " + unmodifiedDR + "/" + modifiedDR);
            }
            ww2t.game.vM.Display("ShowEvent", viewEvent);
            if (this.phase.GetType() == typeof(MovementPhase)) {
                // In the Movement Phase the attempt costs 1 MF whatever the outcome: the unit
                // moves in place, the stack records the recovery, and concealment is checked for
                // the whole stack.
                MovingStack movingStack = ww2t.scenario.GetMovingStack(this.movingStackQuery, this.movingUnits, this.recoveringInfantry.location);
                this.recoveringInfantry.Move(1, this.recoveringInfantry.location);
                this.recoveringInfantry.Refresh();
                movingStack.RecoverSW(this.recoveringInfantry.location, 1);
                ww2t.inspection.Refresh();
                ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
                concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
                concealmentCheck.RequestRevealEvent(movingStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));
                // The residual-firepower event is non-blocking while the MF-expenditure event
                // blocks, both queued for the attacker at the unit's location.
                ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(
                	          WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, this.recoveringInfantry.location));
                ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(
                	WW2TEvent.BLOCKING, ww2t.scenario.attacker, 
                	"Recover SW (MF spent)",
                	this.recoveringInfantry.location, this.recoveringInfantry.location, 1));
            } else {
                // defensive phase: no need for MovingStack
                List<Unit> movingUnits = new List<Unit>();
                movingUnits.Add(this.recoveringInfantry);
                // Outside the Movement Phase no MF is spent; only the infantry itself is checked
                // for concealment loss, using a local list that shadows the field.
                ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
                concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingUnits, true, false);
                concealmentCheck.RequestRevealEvent(movingUnits, actor, ww2t.scenario.GetOtherSide(actor));
            }
            // Re-evaluates the phase's UI so buttons reflect the new state.
            phase.Test_UI(ww2t.guiActor);
        } else {
            this.Log();
        }  
        return canDo;        
    }

    public bool Command_AskCanRecoverSW(string actor, string item) {
        // Always returns true; it only shows the tooltip for the item.
        this.ShowTooltip(actor, item);
        return true;
    }
}

/*
 * Lets one selected infantry unit try to repair a malfunctioned support weapon that it possesses,
 * using one die against the weapon's repair number. Test collects the infantry and weapon from the
 * actor's own selected counters into fields. It counts the infantry's earlier entries in the
 * scenario's infantrySWRepairAttempts and rejects a repeated pair or a unit past its attempt
 * limit. Command_RepairSW calls Test again, rolls, and appends the pair whatever the result.
 * Test_UI wraps Test to enable or disable the button.
 */
using UnityEngine;
using System.Collections.Generic;

public class RepairSWRule : AbstractPhaseRule {

    private Infantry repairingInfantry;
    private SupportWeapon repairedSupportWeapon;
    /// <summary>
    /// Number of recorded attempts by this infantry on any weapon; reset by every Test.
    /// </summary>
    private int repairAttempts;

    public RepairSWRule(Phase phase_) : base(phase_) {
        this.priority = (int)RulePriority.NORMAL + 60;
    }

    public override void IsInitialized() {
        base.IsInitialized();

    }

    public override bool Test_UI(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            vM.Display("EnableButton", "Repair Support Weapon");
            this.tooltip = "Repair SW with dr <= Repair Number";
        } else {
            vM.Display("DisableButton", "Repair Support Weapon");
        }
        return canDo;
    }

    public override bool Test(string actor) {

        this.canDo = base.Test(actor);

        if ((canDo) && (ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)) {
            this.tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_UNIT_IN_POSSESSION_OF_SW;
            this.canDo = false;
        }

        if (canDo) {
            List<PlayerCounter> playerCounters = ww2t.selection.GetPlayerCounters(actor, actor);
            this.repairingInfantry = null;
            this.repairedSupportWeapon = null;
            this.repairAttempts = 0;
            // Only infantry counters drive the choice; a weapon is found through the infantry's
            // supportWeapons, so a selected weapon that this infantry does not possess is never
            // picked.
            foreach (PlayerCounter pc in playerCounters) {
                if (pc.IsOffboard()) {
                    this.tooltip = Tooltip.TOOLTIP_OFFBOARD;
                    this.canDo = false;
                    break;
                }                
                if (pc.Is(typeof(Infantry))) {
                    if (this.repairingInfantry != null) {
                        this.tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_UNIT_IN_POSSESSION_OF_SW;
                        this.canDo = false;
                        break;
                    }
                    this.repairingInfantry = (Infantry)pc;
                    if (this.repairingInfantry.supportWeapons.Count == 0) {
                        this.tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_UNIT_IN_POSSESSION_OF_SW;
                        this.canDo = false;
                        break;
                    }
                    // The first selected weapon in the infantry's list is taken; if it is not
                    // malfunctioned the rule rejects, and the inner break only leaves this loop.
                    foreach (SupportWeapon sw in this.repairingInfantry.supportWeapons) {
                        if (ww2t.selection.IsPlayerCounterSelected(actor, sw)) {
                            if (!sw.isMalfunctioned) {
                                this.tooltip = Tooltip.TOOLTIP_REPAIR_SW_SELECT_MALFUNCTIONED_SW;
                                this.canDo = false;
                                break;
                            }
                            this.repairedSupportWeapon = sw;
                            break;
                        }
                    } // foreach
                    if (!canDo) { // condition not met in foreach
                        break;
                    }
                    if (this.repairedSupportWeapon == null) {
                        this.tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_A_SW_AND_ITS_POSSESSING_UNIT;
                        this.canDo = false;
                        break;
                    }
                }
            } // foreach
        }

        if (canDo) {
            if ((this.repairingInfantry == null) || (this.repairedSupportWeapon == null)) {
                this.tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_UNIT_IN_POSSESSION_OF_SW;
                this.canDo = false;
            }
        }        

        if (canDo) {
            // Every entry for this infantry adds to the count; the scan stops early only on the
            // same pair, which rejects anyway.
            foreach (KeyPair attemptKeyPair in ww2t.scenario.infantrySWRepairAttempts) {
                if (attemptKeyPair.x == this.repairingInfantry.id) {
                     this.repairAttempts++;
                     if (attemptKeyPair.y == this.repairedSupportWeapon.id) {
                        this.tooltip = Tooltip.TOOLTIP_REPAIR_SW_ALREADY_TRIED;
                        this.canDo = false;
                        break;
                     }
                }
            }
        }

        if (canDo) {
            bool condition = false;
            // A Squad is refused after 2 recorded attempts, a HalfSquad or SMC after 1; other
            // infantry types get no limit here. For example, a squad that tried weapon A may try
            // weapon B (count 1), but not a third weapon.
            if (this.repairingInfantry.Is(typeof(Squad))) {
                if (this.repairAttempts >= 2) {
                    condition = true;
                }
            } else if (this.repairingInfantry.Is(typeof(HalfSquad))
                || this.repairingInfantry.Is(typeof(SMC))) {
                if (this.repairAttempts >= 1) {
                    condition = true;
                }
            }
            if (condition) {
                this.tooltip = Tooltip.TOOLTIP_REPAIR_SW_TOO_MANY_REPAIR_ATTEMPTS;
                this.canDo = false;
            }
        }

        return this.canDo;
    }
    public bool Command_RepairSW(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            DiceRoll diceRoll = ww2t.dice.Roll(1);
            int repairRoll = diceRoll.sum;
            vM.Log("Repair attempt for Support Weapon #" + this.repairedSupportWeapon.id + " with dr " + repairRoll);
            // With repair number 2: a roll of 2 repairs, 4 fails, 6 destroys; the repair branch
            // comes first, so a repair number of 6 or more turns a 6 into a repair.
            if (repairRoll <= this.repairedSupportWeapon.repairNumber) {
                repairedSupportWeapon.Repair();
                vM.Log("Support Weapon # " + this.repairedSupportWeapon.id + " repaired successfully");
            } else if (repairRoll == 6) {
                repairedSupportWeapon.Destroy();
                vM.Log("Support Weapon # " + this.repairedSupportWeapon.id + " destroyed in repair attempt");
            } else {
                vM.Log("Repair attempt failed");
            }
            // The pair is recorded after any outcome, including a destroyed weapon.
            ww2t.scenario.infantrySWRepairAttempts.Add(new KeyPair(this.repairingInfantry.id, this.repairedSupportWeapon.id));
            phase.Test_UI(ww2t.guiActor);
        } else {
            // A refused command logs the tooltip that Test left as the reason.
            vM.Log(this.tooltip, Game.LOG_TYPE_ERROR);
        }  
        return canDo;   
    }

    public bool Command_AskCanRepairSW(string actor, string item) {
        // Always returns true; it only shows the tooltip for the item.
        this.ShowTooltip(actor, item);
        return true;
    }
}

/*
 * Resolves an attack by an operably placed demolition charge against the defender's units in the
 * charge's location. Test runs a chain of checks, each one only while canDo still holds. On
 * success it leaves fireAttack, fireGroup and dc filled in, with the terrain effect already worked
 * out. Command_ResolvePlacedDC runs Test again, then uses those fields to carry out the attack and
 * destroy the charge. Test_UI builds its tooltip from the same cached fields, so they must come
 * from the Test call just made.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResolvePlacedDCRule : AbstractPhaseRule {

    private FireAttack fireAttack;
    private FireGroup fireGroup;
    private DemolitionCharge dc;

    public ResolvePlacedDCRule(Phase phase_) : base(phase_) {
        this.priority = (int)RulePriority.NORMAL + 10;
    }

    public override void IsInitialized() {
        base.IsInitialized();

    }

    public override bool Test_UI(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            vM.Display("EnableButton", "Resolve Placed Demolition Charge");
            this.tooltip = this.fireAttack.GetFireAttackTooltip(this.fireGroup);
        } else {
            vM.Display("DisableButton", "Resolve Placed Demolition Charge");
        }
        return canDo;
    }

    public override bool Test(string actor) {

        this.canDo = base.Test(actor);

        // Only the scenario's attacker may resolve a charge.
        if ((actor != ww2t.scenario.attacker)) {
            this.tooltip = Tooltip.TOOLTIP_ADV_FIRE_PLAYER;
            this.canDo = false;
        }

        if ((canDo) && (ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)) {
            this.tooltip = Tooltip.TOOLTIP_ADV_FIRE_DC_SELECT;
            this.canDo = false;
        }

        if (canDo) {
            this.dc = null;
            this.fireGroup = new FireGroup(ww2t, ww2t.scenario.phaseName);
            List<SupportWeapon> sws = ww2t.selection.GetSupportWeapons(actor, actor);
            canDo = false;
            // The first operably placed charge wins. A charge that is not placed is still kept in
            // dc, but the search goes on.
            foreach (SupportWeapon sw in sws) {
                if (sw.Is(typeof(DemolitionCharge))) {
                    this.dc = (DemolitionCharge)sw;
                    if (this.dc.isOperablyPlaced) {
                       canDo = true;
                       break;
                    }
                }
            }
            if (!canDo) {
                this.tooltip = Tooltip.TOOLTIP_ADV_FIRE_DC_NOT_OPERABLY_PLACED;
                this.canDo = false;
            }
        }

        if (canDo) {
            this.fireAttack = new FireAttack(ww2t, FireAttackType.PlacedDC);
            // Gathers the defender's units in the charge's location. The call may clear canDo and
            // set the tooltip through its ref arguments.
            this.fireAttack.SetupAttackedUnitsInDCLocation(actor, null, this.dc.location, ww2t.scenario.defender, ref canDo, ref tooltip);
        }

        if (canDo) {
            this.fireGroup.AddSupportWeapon(this.dc, ref canDo, ref tooltip, this.fireAttack);
        }

        // If adding the charge left the group with no support weapons, the selection is rejected.
        if ((canDo) && (fireGroup.sws.Count == 0)) {
            this.tooltip = Tooltip.TOOLTIP_ADV_FIRE_DC_SELECT;
            this.canDo = false;
        }

        if (canDo) {
            fireGroup.TestValidity(ref canDo, ref this.tooltip, this.fireAttack);
        }

        if (canDo) {
            // The terrain effect is set here, during Test, so that the attack run by the command
            // already has it.
            fireAttack.DetermineTEM(fireGroup);
        }

        return this.canDo;
    }

    public bool Command_ResolvePlacedDC(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            // Executes the attack before the charge is destroyed, while the charge is still in the
            // group.
            fireAttack.ExecuteDC(fireGroup, ww2t.scenario.attacker);
            this.dc.Destroy();
            phase.Test_UI(ww2t.guiActor);
        } else {
            this.Log();
        }
        return canDo;        
    }

    public bool Command_AskCanResolvePlacedDC(string actor, string item) {
        this.ShowTooltip(actor, item);
        return true;
    }
}

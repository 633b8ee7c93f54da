/*
 * Marks the attacker's selected units as bounding fire so they can fire fully later. Test checks
 * the base rule, that the actor is the scenario attacker and that something is selected. It then
 * checks each selected Infantry unit and rebuilds opportunityFireUnits, which
 * Command_OpportunityFire then uses. The command re-runs Test before acting, so the list always
 * matches the current selection. Test_UI enables or disables the button from the same result.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpportunityFireRule : AbstractPhaseRule
{
    /// <summary>
    /// Filled by Test and read by Command_OpportunityFire; holds every selected unit checked so
    /// far, not only Infantry, so it is partial when Test fails midway.
    /// </summary>
    private List<Unit> opportunityFireUnits;
    /** Constructor(1) */
    public OpportunityFireRule(Phase phase_)
        : base(phase_)
    {
        this.priority = 160;
    }

    /** Overrides super.IsInitialized */
    public override void IsInitialized()
    {
        base.IsInitialized();
    }

    /** Overrides super.Test_UI */
    public override bool Test_UI(string actor)
    {
        bool result = Test(actor);
        if (result)
        {
            vM.Display("EnableButton", new object[] { "Opportunity Fire" });
            // Set only on success, replacing any refusal text Test left in tooltip.
            this.tooltip = "Mark Unit(s) with Bounding Fire so they can fully fire in Advancing Fire Phase";
        }
        else
            vM.Display("DisableButton", new object[] { "Opportunity Fire" });
        return result;
    }

    /** Overrides super.Test */
    public override bool Test(string actor)
    {
        canDo = base.Test(actor);

        // Only the scenario attacker may use this; other actors are refused with an explanatory
        // tooltip.
        if (canDo && actor != ww2t.scenario.attacker)
        {
            this.tooltip = Tooltip.TOOLTIP_OPPORTUNITY_FIRE_PLAYER;
            canDo = false;
        }

        // Checks the actor's own selection; an empty selection is refused here rather than passing
        // with an empty list.
        if (canDo && ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
        {
            this.tooltip = Tooltip.TOOLTIP_OPPORTUNITY_FIRE_SELECT;
            canDo = false;
        }


        if (canDo)
        {
            // A fresh list on every Test so units from an earlier selection never carry over.
            this.opportunityFireUnits = new List<Unit>();
            List<Unit> selectedUnits = ww2t.selection.GetUnits(actor, actor);

            foreach (Unit u in selectedUnits)
            {
                // Non-Infantry units skip the capability checks and are added unconditionally.
                if (u.Is(typeof(Infantry)))
                {
                    Infantry infantry = (Infantry)u;
                    // The helper writes its refusal reason straight into this.tooltip; the first
                    // failing unit stops the loop.
                    if (!this.InfantryIsCapableOfFiring(infantry, ref this.tooltip))
                    {
                        canDo = false;
                        break;
                    }
                }

                this.opportunityFireUnits.Add(u);
            }
        }

        return canDo;
    }

    /// <summary>
    /// Checks run in a fixed order and only the first failure is reported, e.g. a unit that has
    /// prep fired and is not in good order gets the prep-fired tooltip.
    /// </summary>
    private bool InfantryIsCapableOfFiring(Infantry infantry, ref string tooltip)
    {
        bool canDo = true;

        if (infantry.hasPrepFired)
        {
            tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
            canDo = false;
        }

        else if (infantry.isBoundingFire)
        {
            tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_IS_BOUNDING;
            canDo = false;
        }

        else if (!infantry.IsInGoodOrder())
        {
            tooltip = Tooltip.TOOLTIP_ADV_FIRE_ATTACKER_UNIT_NOT_IN_GOOD_ORDER;
            canDo = false;
        }

        else if (infantry.IsOffboard())
        {
            tooltip = Tooltip.TOOLTIP_OFFBOARD;
            canDo = false;
        }

        else if (infantry.isTemporarilyImmobilized)
        {
            tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
            canDo = false;
        }

        return canDo;
    }

    /** Called by the button 'Opportunity Fire' */
    public bool Command_OpportunityFire(string actor)
    {
        // Re-tested so the flags below apply to the current, validated selection.
        bool result = Test(actor);

        if (result)
        {
            foreach (Unit infantry in this.opportunityFireUnits)
            {
                // Flags each unit as bounding fire and clears its exhausted state before redrawing
                // it.
                infantry.isBoundingFire = true;
                infantry.isExhausted = false;
                infantry.Refresh();
            }

            /** Conceal Checks */
            ConcealmentCheck conceal = new ConcealmentCheck(ww2t);
            // Marking units can affect concealment, so loss and reveal checks run against the
            // other side.
            conceal.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(this.opportunityFireUnits, true, false);
            conceal.RequestRevealEvent(this.opportunityFireUnits, actor, ww2t.scenario.GetOtherSide(actor));

            vM.Log("Unit marked as Bounding Fire");

            // Phase buttons are refreshed because marked units now fail the bounding check in
            // Test.
            this.phase.Test_UI(ww2t.guiActor);
        }
        else
            this.Log();

        return result;
    }

    /** Called by fireWorkflowManager.ShowButtonToolTip */
    public bool Command_AskCanOpportunityFire(string actor, string item)
    {
        this.ShowTooltip(actor, item);
        return true;
    }
}

/*
 * Lets the attacker place a demolition charge into one selected location from an adjacent infantry
 * unit that possesses it. Test finds the DC among the selected support weapons and checks its
 * possessor's state. It computes the MF cost as terrain plus stacking and checks the moving-stack
 * state. It also caches location, dc, placingInfantry, mfCost, movingUnits and movingStackQuery.
 * Command_PlaceDC re-runs Test and reuses those cached values to spend MF, mark the DC and run
 * concealment checks. It then queues residual-fire and MF-expenditure events and refreshes the
 * phase UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceDCRule : AbstractPhaseRule
{
    /// <summary>
    /// Set by Test to the cost for the last DC checked, shown in the tooltip; Command_PlaceDC
    /// recomputes it as the highest cost over the moving stack.
    /// </summary>
    public float mfCost;
    private Location location;

    private Infantry placingInfantry;
    private List<Unit> movingUnits;
    private DemolitionCharge dc;
    private MovingStackQuery movingStackQuery;

    /** Constructor(1) */
    public PlaceDCRule(Phase phase_)
        : base(phase_)
    {
        this.priority = 150;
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
            vM.Display("EnableButton", new object[] { "Place Demolition Charge" });
            // mfCost here is the value Test just computed.
            this.tooltip = "Place DC for MF " + mfCost;
        }
        else
            vM.Display("DisableButton", new object[] { "Place Demolition Charge" });
        return result;
    }

    /** Overrides super.Test */
    public override bool Test(string actor)
    {
        canDo = base.Test(actor);

        if (canDo && actor != ww2t.scenario.attacker)
        {
            tooltip = Tooltip.TOOLTIP_PLACE_DC;
            canDo = false;
        }

        if (canDo)
        {
            // Requires at least one own counter selected and exactly one selected location.
            if (this.ww2t.selection.GetPlayerCounters(actor, actor).Count == 0 || this.ww2t.selection.GetLocations(actor).Count != 1)
            {
                tooltip = Tooltip.TOOLTIP_PLACE_DC_SELECT_HEX_AND_LOCATION;
                canDo = false;
            }
        }

        if (canDo)
        {
            // Cached values are reset on each pass, so a DC or infantry unit from an earlier Test
            // cannot carry over.
            this.location = ww2t.selection.GetLocations(actor)[0];
            this.mfCost = 0;
            this.dc = null;
            this.placingInfantry = null;

            List<SupportWeapon> sws = ww2t.selection.GetSupportWeapons(actor, actor);
            foreach (SupportWeapon sw in sws)
            {
                // The offboard check applies to every selected support weapon, not only DCs,
                // because it comes before the type check.
                if (sw.IsOffboard() && !sw.IsSetupTurn())
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
                    canDo = false;
                    break;
                }

                if (sw.Is(typeof(DemolitionCharge)))
                {
                    this.dc = (DemolitionCharge)sw;

                    if (!this.dc.isPossessed)
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_DC_UNPOSSESSED;
                        canDo = false;
                        break;
                    }
                }
                else
                    continue;

                /** one dc per location */
                if (dc.isIntendedToPlace)
                {
                    tooltip = Tooltip.TOOLTIP_PLACE_DC_ALREADY;
                    canDo = false;
                    break;
                }

                // If several DCs are selected, each is checked in turn, and the last one that
                // passes sets dc, placingInfantry and mfCost.
                this.placingInfantry = this.dc.isPossessedByInfantry;

                /** placingInfantry adjacent to location ? */
                if (!this.placingInfantry.location.IsADJACENT(this.location))
                {
                    tooltip = Tooltip.TOOLTIP_PLACE_DC_ADJACENT;
                    canDo = false;
                    break;
                }

                if (this.placingInfantry.hasMoveEnded)
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_MOVE_ENDED;
                    canDo = false;
                    break;
                }

                if (this.placingInfantry.isPinned)
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PINNED;
                    canDo = false;
                    break;
                }

                if (this.placingInfantry.isTemporarilyImmobilized)
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_TI;
                    canDo = false;
                    break;
                }

                if (this.placingInfantry.hasPrepFired)
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PREP_FIRED;
                    canDo = false;
                    break;
                }

                if (this.placingInfantry.isBoundingFire)
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_BOUNDING_FIRE;
                    canDo = false;
                    break;
                }

                if (!this.placingInfantry.IsInGoodOrder())
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_GOOD_ORDER;
                    canDo = false;
                    break;
                }

                StackingLimit stackingLimit = this.location.stackingLimit;
                // The cost is the terrain MF from the infantry's location into the target plus the
                // stacking cost; for example, terrain 2 plus stacking 1 gives 3.
                float stackMfCost = stackingLimit.SimulateAddCounter(this.placingInfantry);
                this.mfCost = ww2t.terrainChart.GetMF(this.placingInfantry.location, this.location) + stackMfCost;

                // Compared against MF that counts would-be bonuses.
                if (this.placingInfantry.GetMFWithWouldBeBonuses() < this.mfCost)
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_NOT_ENOUGH_MF + " MF: " + this.mfCost;
                    canDo = false;
                    break;
                }

                if (this.placingInfantry.isAssaulting)
                {
                    /** If both DC placement and movement, can not full move and place */
                    if (this.placingInfantry.GetMFWithWouldBeBonuses() - mfCost == 0)
                    {
                        // An assaulting unit must keep some MF after placing: with 4 MF and a cost
                        // of 4 it is rejected. It is also rejected once it has passed through any
                        // other location.
                        tooltip = Tooltip.TOOLTIP_ASSAULT_MF_REMAINING;
                        canDo = false;
                        break;
                    }
                    else if (placingInfantry.differentLocationsPassed.Count >= 1)
                    {
                        tooltip = Tooltip.TOOLTIP_ASSAULT_ONE_LOCATION;
                        canDo = false;
                        break;
                    }
                }
            }

            if (canDo)
            {
                // Reached when no DC was among the selected support weapons.
                if (this.dc == null || this.placingInfantry == null)
                {
                    tooltip = Tooltip.TOOLTIP_PLACE_DC_SELECT_HEX_AND_LOCATION;
                    canDo = false;
                }
            }

            if (canDo)
            {
                // The moving stack is queried with only the placing infantry.
                movingUnits = new List<Unit>();
                movingUnits.Add(placingInfantry);

                movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
                // Old and new units may not move together unless only non-movement MF has been
                // spent.
                if (movingStackQuery.containsNewUnit && movingStackQuery.containsOldUnit && !(movingStackQuery.hasSpentNonMovementMFOnly))
                {
                    tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
                    canDo = false;
                }
                else
                {
                    // An unfinished bypass or dash stack blocks placement.
                    MovingStack lastBypassStack = ww2t.scenario.GetLastUnfinishedBypassStack();
                    if (lastBypassStack != null)
                    {
                        tooltip = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
                        canDo = false;
                    }
                    else
                    {
                        MovingStack lastDashStack = ww2t.scenario.GetLastUnfinishedDashStack();
                        if (lastDashStack != null)
                        {
                            tooltip = Tooltip.TOOLTIP_MOVEMENT_DASH_NOT_ENDED;
                            canDo = false;
                        }
                    }
                }
            }
        }

        return canDo;
    }

    /** Called by the button 'Place Demolition Charge' */
    public bool Command_PlaceDC(string actor)
    {
        bool result = Test(actor);
        if (result)
        {
            // The stack from GetMovingStack may hold more units than placingInfantry, so each unit
            // is charged its own cost and mfCost becomes the highest of them.
            mfCost = 0;
            float newStackMfCost = 0;

            MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, placingInfantry.location);

            foreach (Unit u in movingStack.GetUnits())
            {
                StackingLimit stackingLimit = location.stackingLimit;
                float stackMfCost = stackingLimit.SimulateAddCounter(u);
                newStackMfCost = ww2t.terrainChart.GetMF(u.location, location) + stackMfCost;

                // Each unit is moved with placingInfantry.location as the destination, so MF is
                // spent without changing hex.
                u.Move(newStackMfCost, placingInfantry.location);
                u.Refresh();
                mfCost = Mathf.Max(newStackMfCost, mfCost);
            }

            // isIntendedToPlace set here makes later Tests reject this DC with the already-placed
            // tooltip.
            dc.placedLocation = location.id;
            dc.isIntendedToPlace = true;

            // Owner details are recorded on the DC: an exhausted owner, an elite MMC owner, and a
            // captured DC when the owner's nationality differs.
            if (placingInfantry.isExhausted)
                dc.ownerWasCX = true;

            if (dc.isPossessedByInfantry.Is(typeof(MMC)))
            {
                MMC placingMMC = (MMC)dc.isPossessedByInfantry;

                if (placingMMC.clazz == MMC.CLAZZ_ELITE)
                    dc.ownerWasElite = true;
            }

            if (dc.isPossessedByInfantry.nationality != dc.nationality)
                dc.dcWasCaptured = true;

            dc.Refresh();

            // The stack spends mfCost placing into this.location while staying in the infantry's
            // location.
            movingStack.PlaceDC(placingInfantry.location, this.location, this.mfCost);

            ww2t.inspection.InspectPlayerCountersNew(this.location.hex);
            ww2t.selection.DeselectAllLocations(actor);

            ConcealmentCheck conceal = new ConcealmentCheck(ww2t);
            conceal.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
            conceal.RequestRevealEvent(movingStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));

            // Residual firepower is queued non-blocking at the target location, and the MF
            // expenditure is queued blocking at the infantry's location.
            ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, this.location));
            ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Place DC (MF spent)", this.placingInfantry.location, this.placingInfantry.location, this.mfCost));

            // Re-tests the phase so buttons reflect the new state.
            this.phase.Test_UI(ww2t.guiActor);
        }
        else
            this.Log();

        return result;
    }

    /** Called by fireWorkflowManager.ShowButtonToolTip */
    public bool Command_AskCanPlaceDC(string actor, string item)
    {
        // Shows the tooltip left by the last Test and always returns true.
        this.ShowTooltip(actor, item);
        return true;
    }
}

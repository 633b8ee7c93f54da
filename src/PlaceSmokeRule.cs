/*
 * Lets one attacking MMC, during movement, try to throw a smoke grenade into its own Location or a
 * nearby one. Test validates the actor, a single selected MMC and a single selected Location. It
 * then computes the MF cost, checks remaining MF and checks the moving-stack constraints. It
 * stores placingMMC, movingUnits, targetLocation, isSameLocation and movingStackQuery for
 * Command_PlaceSmoke, which re-runs Test first. The command charges the MF, rolls one die against
 * smokePlacementExponent, places the smoke or refreshes existing smoke, and queues the
 * residual-firepower and MF-expenditure events.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceSmokeRule : AbstractPhaseRule
{
    /// <summary>
    /// Holds only the placing MMC; used to query and build its moving stack.
    /// </summary>
    private List<Unit> movingUnits;
    private MMC placingMMC;
    private MovingStackQuery movingStackQuery;
    private Location targetLocation;
    private bool isSameLocation;

    /** Constructor(1) */
    public PlaceSmokeRule(Phase phase_)
        : base(phase_)
    {
        priority = 180;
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
            vM.Display("EnableButton", new object[] { "Place Smoke" });
            // placingMMC is set here because Test succeeded.
            this.tooltip = "Attempt to place Smoke grenade on dr<=" + this.placingMMC.smokePlacementExponent;
        }
        else
            vM.Display("DisableButton", new object[] { "Place Smoke" });
        return result;
    }

    /** Overrides super.Test */
    public override bool Test(string actor)
    {
        canDo = base.Test(actor);

        if (canDo && actor != ww2t.scenario.attacker)
        {
            this.tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_ACTOR;
            canDo = false;
        }

        // Exactly one unit must be selected, so the loop below sees at most one.
        if (canDo && this.ww2t.selection.GetUnits(actor, actor).Count != 1)
        {
            this.tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_SELECT;
            canDo = false;
        }

        if (canDo)
        {
            // Reset so an MMC from an earlier call cannot slip past the null check below.
            this.placingMMC = null;
            movingUnits = new List<Unit>();

            List<Unit> selectedUnits = this.ww2t.selection.GetUnits(actor, actor);

            foreach (Unit u in selectedUnits)
            {
                if (u.Is(typeof(MMC)))
                {
                    MMC mmc = (MMC)u;

                    // An exponent of 0 means no smoke capability; otherwise it is the highest die
                    // roll that succeeds.
                    if (mmc.smokePlacementExponent == 0)
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_CAPABILITY;
                        canDo = false;
                        break;
                    }

                    if (u.IsOffboard())
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_OFFBOARD;
                        canDo = false;
                        break;
                    }

                    if (u.isPinned)
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_PINNED;
                        canDo = false;
                        break;
                    }

                    if (!u.IsInGoodOrder())
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_GOOD_ORDER;
                        canDo = false;
                        break;
                    }

                    if (u.hasMoveEnded)
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_MF;
                        canDo = false;
                        break;
                    }

                    if (u.hasPrepFired || u.isBoundingFire)
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_FIRE;
                        canDo = false;
                        break;
                    }

                    if (mmc.smokePlacedMF > 0)
                    {
                        tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_HAS_PLACED;
                        canDo = false;
                        break;
                    }

                    placingMMC = mmc;
                    this.movingUnits.Add(placingMMC);
                }

            }

            // Still null means the single selected unit was not an MMC.
            if (placingMMC == null)
            {
                tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_SELECT;
                canDo = false;
            }
        }

        if (canDo && ww2t.selection.GetLocations(actor).Count != 1)
        {
            tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_SELECT_LOC;
            canDo = false;
        }

        // Stays 0 when an earlier check already failed.
        float mfCost = 0f;
        if (canDo)
        {
            isSameLocation = false;
            this.targetLocation = this.ww2t.selection.GetAttackerLocation();

            // Cost is 1 MF for the MMC's own Location and 2 MF for an adjacent one. A same-hex
            // Location also costs 2 MF when the MMC is in a Building in a hex with an open-ground
            // hexside and the target is exactly one level lower, e.g. MMC at level 1 and target at
            // level 0. Any other target is refused.
            if (this.placingMMC.location == this.targetLocation)
            {
                isSameLocation = true;
                mfCost = 1f;
            }
            else if (this.placingMMC.location.IsADJACENT(this.targetLocation))
                mfCost = 2f;
            else
                if (this.placingMMC.hex == this.targetLocation.hex && placingMMC.location.terrain.Is(typeof(Building))
                    && placingMMC.location.hex.HasOpenGroundHexSide() && placingMMC.location.level - this.targetLocation.level == 1)
                mfCost = 2f;
            else
            {
                tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_LOC;
                canDo = false;
            }
        }

        if (canDo)
        {
            // E.g. 2 MF left and cost 2 passes this check, but an assaulting MMC is then refused
            // because it would end with 0 MF.
            if (placingMMC.GetMFWithWouldBeBonuses() < mfCost)
            {
                tooltip = Tooltip.TOOLTIP_PLACE_SMOKE_MF_LEFT;
                canDo = false;
            }
            else
            {
                if (placingMMC.isAssaulting)
                {
                    if (placingMMC.GetMFWithWouldBeBonuses() - mfCost == 0)
                    {
                        tooltip = Tooltip.TOOLTIP_ASSAULT_MF_REMAINING;
                        canDo = false;
                    }
                }
            }
        }

        if (canDo)
        {
            movingStackQuery = ww2t.scenario.QueryMovingStack(movingUnits);
            // Old and new units may not share a moving stack unless only non-movement MF has been
            // spent.
            if (movingStackQuery.containsNewUnit && movingStackQuery.containsOldUnit && !(movingStackQuery.hasSpentNonMovementMFOnly))
            {
                tooltip = Tooltip.TOOLTIP_MOVEMENT_STACK_OLD_AND_NEW;
                canDo = false;
            }
            else
            {
                // An unfinished bypass or dash stack must end before smoke can be placed.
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

        return canDo;
    }

    /** Called by the button 'Place Smoke' */
    public bool Command_PlaceSmoke(string actor)
    {
        bool result = Test(actor);
        if (result)
        {
            MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, movingUnits, placingMMC.location);

            // Recomputed from isSameLocation; the adjacent and one-level-down cases both cost 2.
            float mfCost = isSameLocation ? 1f : 2f;

            Location placementLocation = targetLocation;

            // MF is charged at the MMC's own Location on both the unit and its moving stack,
            // whatever the target.
            placingMMC.PlaceSmokeGrenade(mfCost, placingMMC.location);
            placingMMC.Refresh();
            movingStack.PlaceSmoke(placingMMC.location, mfCost);

            movingStack.SyncUnits(movingStack.GetUnits());

            ViewEvent viewEvent = new ViewEvent(placingMMC.location);
            viewEvent.AddLine();
            viewEvent.AddValue("Place Smoke", Color.black);
            viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
            viewEvent.AddLine();
            viewEvent.AddValue("Throwing MMC #" + placingMMC.id + " in Loc #" + placingMMC.location.id);
            viewEvent.AddLine();
            // One die. A 6 always fails and ends movement, whatever the exponent. A result up to
            // the exponent succeeds, and anything else fails with MF still spent.
            DiceRoll roll = ww2t.dice.Roll(1);
            int originalDr = roll.sum;
            viewEvent.AddValue("Original dr " + originalDr);

            if (originalDr == 6)
            {
                viewEvent.AddValue("Failed, Movement ended");
                placingMMC.EndMove();
            }
            else if (originalDr <= placingMMC.smokePlacementExponent)
            {
                viewEvent.AddValue("Succeeded");

                // Smoke thrown to a higher level rolls back on a second die of 4 to 6. E.g.
                // exponent 3, first roll 2 and height roll 5 puts the smoke in the thrower's own
                // Location.
                if (this.targetLocation.level > this.placingMMC.location.level)
                {
                    DiceRoll heightRoll = ww2t.dice.Roll(1);
                    int heightDr = heightRoll.sum;
                    if (heightDr > 3)
                    {
                        placementLocation = placingMMC.location;
                        viewEvent.AddLine();
                        viewEvent.AddValue("Rolled back into Location #" + placingMMC.location.id);
                    }
                }

                // A Location keeps a single grenade counter; existing smoke has its strength set
                // back to 3 instead of a second counter being added.
                if (placementLocation.GetSmokeGrenade() != null)
                {
                    placementLocation.GetSmokeGrenade().strength = 3;
                    placementLocation.GetSmokeGrenade().Refresh();
                }
                else
                {
                    SmokeGrenade smokeGrenade = new SmokeGrenade(placementLocation.id);
                    ww2t.scenario.AddCounter(smokeGrenade);
                }
            }
            else
                viewEvent.AddValue("Failed");

            ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });

            // Throwing smoke can cost concealment, so the whole moving stack is checked against
            // the other side.
            ConcealmentCheck conceal = new ConcealmentCheck(ww2t);
            conceal.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(movingStack.GetUnits(), true, false);
            conceal.RequestRevealEvent(movingStack.GetUnits(), actor, ww2t.scenario.GetOtherSide(actor));

            // Residual fire is non-blocking, while the MF-expenditure event blocks and carries the
            // cost charged above.
            ww2t.scenario.QueueEvent(new WW2TResidualFirepowerEvent(WW2TEvent.NON_BLOCKING, ww2t.scenario.attacker, placingMMC.location));
            ww2t.scenario.QueueEvent(new WW2TMFExpenditureInMovementPhaseEvent(WW2TEvent.BLOCKING, ww2t.scenario.attacker, "Place Smoke (MF spent)", placingMMC.location, placingMMC.location, mfCost));


            ww2t.inspection.InspectPlayerCountersNew(placingMMC.location.hex);
            // Selected locations are cleared, so another attempt needs a new target selected.
            ww2t.selection.DeselectAllLocations(actor);

            this.phase.Test_UI(ww2t.guiActor);
        }
        else
            this.Log();

        return result;
    }

    /** Called by fireWorkflowManager.ShowButtonToolTip */
    public bool Command_AskCanPlaceSmoke(string actor, string item)
    {
        this.ShowTooltip(actor, item);
        return true;
    }
}

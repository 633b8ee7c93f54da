/*
 * Lets the attacker search from the searching stack's origin location. It can also search any
 * selected adjacent hexes, up to the number the search event allows. Test checks the actor and the
 * selection and rebuilds the list of hexes to search. Test_UI turns that result into the button
 * state and tooltip. Command_PerformSearch re-runs Test and, for defender units in those hexes,
 * reveals concealed ones and lowers hidden ones to concealed. It then may roll a casualty dr
 * against the moving stack and runs concealment checks on it. IsInitialized must run before Test,
 * because Test reads the origin hex from location.
 */
using UnityEngine;
using System.Collections.Generic;

public class PerformSearchRule : AbstractPhaseRule
{
    /// <summary>
    /// Origin location resolved in IsInitialized; its hex is always the first entry of
    /// searchedHexes.
    /// </summary>
    private Location location;
    private WW2TSearchEvent ww2tSearchEvent;
    /// <summary>
    /// Rebuilt by each Test that gets past the selection checks: the origin hex first, then the
    /// selected adjacent hexes in selection order. Command_PerformSearch reads it right after its
    /// own Test call.
    /// </summary>
    private List<Hex> searchedHexes;

    /** Constructor(2) */
    public PerformSearchRule(Phase phase_, WW2TEvent ww2tEvent_)
        : base(phase_)
    {
        this.priority = 180;
        this.ww2tEvent = ww2tEvent_;
        // The event must be a WW2TSearchEvent, or this cast throws InvalidCastException.
        this.ww2tSearchEvent = (WW2TSearchEvent)ww2tEvent_;
    }

    /** Overrides super.IsInitialized */
    public override void IsInitialized()
    {
        base.IsInitialized();
        this.location = ww2t.map.GetLocationByID(this.ww2tSearchEvent.originLocationID);
    }

    /** Overrides super.Test_UI */
    public override bool Test_UI(string actor)
    {
        bool result = Test(actor);
        if (result)
        {
            vM.Display("EnableButton", new object[] { "Perform Search" });
            this.tooltip = "Perform search to reveal concealed Units";
        }
        else
            vM.Display("DisableButton", new object[] { "Perform Search" });
        return result;
    }

    /** Overrides super.Test */
    public override bool Test(string actor)
    {
        // Later checks run only while canDo is still true, so the tooltip holds the first failing
        // reason.
        this.canDo = base.Test(actor);

        if (this.canDo && actor != ww2t.scenario.attacker)
        {
            this.tooltip = Tooltip.TOOLTIP_SEARCH_ACTOR;
            this.canDo = false;
        }

        // If the event allows searching other hexes, at least one location must be selected. With
        // an allowance of zero, no selection is needed and only the origin hex is searched.
        if (this.canDo && this.ww2tSearchEvent.searchableHexesOtherThanOwn > 0 && this.ww2t.selection.GetLocations(actor).Count == 0)
        {
            this.tooltip = Tooltip.TOOLTIP_PERFORM_SEARCH_HEXES + this.ww2tSearchEvent.searchableHexesOtherThanOwn;
            this.canDo = false;
        }

        if (this.canDo)
        {
            this.searchedHexes = new List<Hex>();
            this.searchedHexes.Add(this.location.hex);
            List<Location> locations = this.ww2t.selection.GetLocations(actor);

            foreach (Location location in locations)
            {
                // This else branch fires for a hex that is not adjacent and also for a hex already
                // in the list, such as a second location in the same hex. Both cases get the
                // adjacency tooltip.
                if (this.location.hex.IsAdjacent(location.hex) && !this.searchedHexes.Contains(location.hex))
                {
                    // Count - 1 is the number of other hexes already accepted, checked before
                    // adding. With an allowance of 2 and two hexes added, Count is 3, so 2 == 2
                    // and a third adjacent hex fails.
                    if (this.ww2tSearchEvent.searchableHexesOtherThanOwn == this.searchedHexes.Count - 1)
                    {
                        this.tooltip = Tooltip.TOOLTIP_PERFORM_SEARCH_HEX_COUNT + this.ww2tSearchEvent.searchableHexesOtherThanOwn;
                        this.canDo = false;
                        break;

                    }
                    else
                        this.searchedHexes.Add(location.hex);
                }
                else
                {
                    this.tooltip = Tooltip.TOOLTIP_PERFORM_SEARCH_HEX_ADJACENT;
                    this.canDo = false;
                    break;
                }
            }
        }

        return this.canDo;
    }

    /** Called by the button 'Perform Search' */
    public bool Command_PerformSearch(string actor)
    {
        bool result = Test(actor);
        if (result)
        {
            // Built only from good-order concealed MMCs, in the order they are met. The first
            // squad gives -1 and each later squad -2. A half-squad gives -1 only if an MMC is
            // already counted. Squad, squad, half-squad gives -1 -2 -1 = -4; half-squad then squad
            // gives 0 -2 = -2.
            int searchDrm = 0;

            // Set only from a concealed leader. A leader already visible can become selectedLeader
            // without changing this value.
            int leadershipDrm = 0;
            List<MMC> groundMMCs = new List<MMC>();
            Leader selectedLeader = null;

            foreach (Hex hex in this.searchedHexes)
            {
                List<Unit> unitsOnHex = hex.GetUnits(ww2t.scenario.defender);

                foreach (Unit unit in unitsOnHex)
                {
                    if (unit.IsConcealed())
                    {
                        if (unit.IsInGoodOrder())
                        {
                            if (unit.Is(typeof(Squad)))
                            {
                                if (groundMMCs.Count == 0)
                                    searchDrm--;
                                else
                                    searchDrm -= 2;

                                groundMMCs.Add((MMC)unit);
                            }
                            else if (unit.Is(typeof(HalfSquad)))
                            {
                                if (groundMMCs.Count > 0)
                                    searchDrm--;

                                groundMMCs.Add((MMC)unit);
                            }
                            else if (unit.Is(typeof(Leader)))
                            {
                                Leader leaderUnit = (Leader)unit;
                                // The leader with the lowest leadership DRM is preferred, and
                                // pinned leaders are never selected.
                                if (selectedLeader == null || leaderUnit.GetLeadershipDRM() < selectedLeader.GetLeadershipDRM())
                                {
                                    if (!leaderUnit.isPinned)
                                    {
                                        selectedLeader = leaderUnit;
                                        leadershipDrm = selectedLeader.GetLeadershipDRM();
                                    }
                                }
                            }
                        }

                        // Every concealed defender unit in a searched hex is revealed, whether or
                        // not it was in good order.
                        unit.Unconceal();
                        unit.Refresh();
                        vM.Log("Concealed enemy Unit #" + unit.id + " revealed due to Search");
                    }
                    else if (unit.IsHidden())
                    {
                        // Hidden units drop one step to concealed rather than being fully
                        // revealed.
                        unit.Unhide();
                        unit.Conceal();
                        unit.Refresh();
                        vM.Log("Hidden enemy Unit #" + unit.id + " now concealed due to Search");
                    }
                    else if (unit.IsInGoodOrder())
                    {
                        // Visible good-order MMCs count toward groundMMCs, so a roll can happen,
                        // but they add nothing to searchDrm.
                        if (unit.Is(typeof(Squad)) || unit.Is(typeof(HalfSquad)))
                        {
                            groundMMCs.Add((MMC)unit);
                        }
                        else if (unit.Is(typeof(Leader)))
                        {
                            Leader leaderUnit = (Leader)unit;
                            if (selectedLeader == null || leaderUnit.GetLeadershipDRM() < selectedLeader.GetLeadershipDRM())
                                if (!leaderUnit.isPinned)
                                    selectedLeader = leaderUnit;
                        }
                    }
                }
            }

            // The dr is rolled only if a good-order MMC or an unpinned leader was found; otherwise
            // the search just reveals.
            if (groundMMCs.Count > 0 || selectedLeader != null)
            {
                int finalDrm = 0;
                // With only a leader present, finalDrm stays 0 and leadershipDrm is not applied.
                if (groundMMCs.Count > 0)
                    finalDrm = searchDrm + leadershipDrm;

                DiceRoll roll = ww2t.dice.Roll(1);
                int searchCRDR = roll.sum;
                int finalCRDR = searchCRDR + finalDrm;

                // Casualties happen on a final result of 1 or less. For example, dr 3 with drm -2
                // gives 1, so the searching stack takes casualty reduction.
                if (finalCRDR <= 1)
                {
                    // A copy of the stack's units is taken; non-null units returned by
                    // CasualtyReduction are appended, and the list is handed to SyncUnits.
                    List<Unit> searchingUnits = new List<Unit>(ww2tSearchEvent.GetMovingStack().GetUnits());
                    List<Unit> selectedUnits = ww2t.dice.RandomSelectUnits(ww2tSearchEvent.GetMovingStack().GetUnits());

                    // Iterates a snapshot array of the randomly chosen units.
                    foreach (Unit su in selectedUnits.ToArray())
                    {
                        Infantry revealed = su.CasualtyReduction(false);
                        if (revealed != null)
                            searchingUnits.Add(revealed);
                    }

                    ww2tSearchEvent.GetMovingStack().SyncUnits(searchingUnits);

                    ViewEvent viewEvent = new ViewEvent(location);
                    viewEvent.AddLine();
                    viewEvent.AddValue("Search Casualty dr");
                    viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(ww2t.scenario.defender), Color.blue);
                    viewEvent.AddLine();
                    viewEvent.AddValue("dr " + searchCRDR + " + " + finalDrm + " (drm) = " + finalCRDR);
                    viewEvent.AddLine();
                    viewEvent.AddValue("Units CR");
                    foreach (Unit u in selectedUnits)
                    {
                        viewEvent.AddValue(" #" + u.id);
                    }

                    ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
                }
                else
                {
                    ViewEvent viewEvent = new ViewEvent(location);
                    viewEvent.AddLine();
                    viewEvent.AddValue("Search Casualty dr");
                    viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(ww2t.scenario.defender), Color.blue);
                    viewEvent.AddLine();
                    viewEvent.AddValue("dr " + searchCRDR + " + " + finalDrm + " (drm) = " + finalCRDR);
                    viewEvent.AddLine();
                    viewEvent.AddValue("No effect");

                    ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
                }
            }

            // Whatever the dr result, the searching stack then goes through concealment-loss
            // checks and a reveal request against the other side.
            ConcealmentCheck conceal = new ConcealmentCheck(ww2t);
            List<Unit> revealingUnits = new List<Unit>(ww2tSearchEvent.GetMovingStack().GetUnits());

            conceal.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(revealingUnits, true, false);
            conceal.RequestRevealEvent(revealingUnits, this.ww2tSearchEvent.previousActor, ww2t.scenario.GetOtherSide(actor));

            // The search event is freed only on success; a failed Test just logs.
            ww2tEvent.Free();
        }
        else
            this.Log();

        return result;
    }

    /** Called by fireWorkflowManager.ShowButtonToolTip */
    public bool Command_AskCanPerformSearch(string actor, string item)
    {
        // Shows the tooltip left by the last Test and always returns true.
        this.ShowTooltip(actor, item);
        return true;
    }
}

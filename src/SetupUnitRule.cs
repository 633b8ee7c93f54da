using System.Collections.Generic;
using UnityEngine;

public class SetupUnitRule : AbstractPhaseRule
{
    List<Unit> units;
    Location location;
    SetupArea setupArea;
    bool subtractConcealmentPoint;
    bool addConcealmentPoint;
    
    public SetupUnitRule(Phase phase_, WW2TEvent ww2tEvent_): base(phase_)
    {
        priority = 160; // after most other rules, makes us last option
        ww2tEvent = ww2tEvent_;
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
    }

    public override bool Test_UI(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            ww2t.vM.Display("EnableButton", "Setup Unit");
            tooltip = "Setup Unit in designated Location";
        }
        else
        {
            ww2t.vM.Display("DisableButton", "Setup Unit");
        }
        return canDo;
    }

    public override bool Test(string actor)
    {
        canDo = base.Test(actor);
        if (canDo && ww2t.selection.GetUnits(actor, actor).Count == 0)
        {
            tooltip = Tooltip.TOOLTIP_SELECT_COUNTERS_TO_SETUP;
            canDo = false;
        }
        if (canDo && ww2t.selection.GetLocations(actor).Count != 1)
        {
            tooltip = Tooltip.TOOLTIP_SELECT_LOCATION_TO_SETUP;
            canDo = false;
        }
        setupArea = null;
        if (canDo)
        {
            location = ww2t.selection.GetLocations(actor)[0];
            setupArea = ww2t.selection.GetSetupArea(actor);
            if (setupArea == null)
            {
                tooltip = Tooltip.TOOLTIP_SELECT_LOCATION_IN_SETUP_AREA;
                canDo = false;
            }
        }
        bool containsConcealed = false;
        if (canDo)
        {
            units = new List<Unit>();
            foreach (Unit unit in ww2t.selection.GetUnits(actor, actor))
            {
                if (unit.setupCondition.setupAreaID != setupArea.id || !setupArea.hexes.Contains(location.hex))
                {
                    tooltip = Tooltip.TOOLTIP_SELECT_LOCATION_IN_VALID_SETUP_AREA;
                    canDo = false;
                    break;
                }
                if (ww2t.scenarioPlayer.GetCurrentPhase() != ww2t.scenarioPlayer.setupPhase && unit.IsOnboard())
                {
                    tooltip = Tooltip.TOOLTIP_SETUP_ONBOARD;
                    canDo = false;
                    break;
                }

                units.Add(unit);
                if (!containsConcealed && unit.IsConcealed())
                {
                    containsConcealed = true;
                }
            }
        }
        if (ww2t.scenarioPlayer.GetCurrentPhase() == ww2t.scenarioPlayer.setupPhase)
        {
            bool getsSplit = false;
            if (canDo && containsConcealed)
            {
                foreach (Unit unit in units)
                {
                    foreach (Unit unit_nu in unit.location.GetUnits(actor))
                    {
                        if (units.IndexOf(unit_nu) == -1 && unit_nu.IsConcealed())
                        {
                            getsSplit = true;
                            break;
                        }
                    }
                }
            }
            addConcealmentPoint = false;
            if (canDo && containsConcealed)
            {
                foreach (Unit unit in location.GetUnits(actor))
                {
                    if (units.IndexOf(unit) == -1 && unit.IsConcealed())
                    {
                        addConcealmentPoint = true;
                        break;
                    }
                }
            }
            subtractConcealmentPoint = false;
            if (canDo && containsConcealed && getsSplit)
            {
                subtractConcealmentPoint = true;
                if (setupArea.concealmentPoints == 0 && !addConcealmentPoint)
                {
                    tooltip = Tooltip.TOOLTIP_SETUP_SPLIT_CONCEALED;
                    canDo = false;
                }
            }
        }

        if (canDo)
        {
            StackingLimit stackingLimit = location.stackingLimit;
            if (stackingLimit.WouldBeOverstackedWhenAdded(units))
            {
                tooltip = Tooltip.TOOLTIP_SETUP_OVERSTACKED;
                canDo = false;
            }
        }
        return canDo;
    }

    public bool Command_SetupUnit(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            foreach (Unit unit in units)
            {
                unit.SetLocation(location);
                if (unit.Is(typeof(Infantry)))
                {
                    Infantry infantry = (Infantry)unit;
                    foreach (SupportWeapon sw in infantry.supportWeapons)
                    {
                        sw.SetLocation(location);
                    }
                }
            }
            if (subtractConcealmentPoint && !addConcealmentPoint)
            {
                setupArea.concealmentPoints -= 1;
                setupArea.Refresh();
            }
            if (addConcealmentPoint && !subtractConcealmentPoint)
            {
                setupArea.concealmentPoints += 1;
                setupArea.Refresh();
            }

            if (actor == ww2t.guiActor)
            {
                ww2t.inspection.InspectPlayerCountersNew(ww2t.selection.GetHex(actor));
            }

            phase.Test_UI(ww2t.guiActor);
        }
        else
        {
            Log();
        }

        return canDo;
    }

    public bool Command_AskCanSetupUnit(string actor, string item)
    {
        ShowTooltip(actor, item);
        return true;
    }

}

using System.Collections.Generic;

public class SetupAssignSWRule : AbstractPhaseRule
{
    List<SupportWeapon> assignedSWs;
    Infantry infantry;
    SetupArea setupArea;
    
    public SetupAssignSWRule(Phase phase_, WW2TEvent ww2tEvent_)
        : base(phase_)
    {
        priority = 160; // after most other rules, makes us last option
        ww2tEvent = ww2tEvent_;
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
    }

    public override bool IsAnyEventBlocking()
    {
        if (ww2tEvent != null && ww2t.scenarioPlayer.GetBlockingEvent() == ww2tEvent) 
        {
            return false;
        }
        return base.IsAnyEventBlocking();
    }

    public override bool Test_UI(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            ww2t.vM.Display("EnableButton", "Setup Assign Support Weapon");
            tooltip = "Select one or more SW and Infantry to assign to";
        }
        else
        {
            ww2t.vM.Display("DisableButton", "Setup Assign Support Weapon");
        }
        return canDo;
    }

    public override bool Test(string actor)
    {
        canDo = base.Test(actor);

        if (canDo)
        {
            List<PlayerCounter> playerCounters = ww2t.selection.GetPlayerCounters(actor, actor);
            assignedSWs = new List<SupportWeapon>();
            infantry = null;
            setupArea = null;
            foreach (PlayerCounter playerCounter in playerCounters)
            {
                if (playerCounter.Is(typeof(Infantry)))
                {
                    if (ww2t.scenarioPlayer.GetCurrentPhase() != ww2t.scenarioPlayer.setupPhase 
                        && playerCounter.IsOnboard())
                    {
                        tooltip = Tooltip.TOOLTIP_SETUP_ONBOARD;
                        canDo = false;
                        break;
                    }
                    else if (infantry != null) // selected more than 1 infantry
                    {
                        tooltip = Tooltip.TOOLTIP_SETUP_ASSIGN_SW_ONE_INFANTRY;
                        canDo = false;
                        break;
                    }
                    infantry = (Infantry)playerCounter;
                    if (setupArea == null)
                    {
                        setupArea = infantry.setupCondition.setupArea;
                    }
                    else if (infantry.setupCondition.setupArea != setupArea)
                    {
                        tooltip = Tooltip.TOOLTIP_SETUP_ASSIGN_SW_SETUP_AREA;
                        canDo = false;
                        break;
                    }
                }
                if (playerCounter.Is(typeof(SupportWeapon)))
                {
                    SupportWeapon sw = (SupportWeapon)playerCounter;
                    if (ww2t.scenarioPlayer.GetCurrentPhase() != ww2t.scenarioPlayer.setupPhase
                        && playerCounter.IsOnboard())
                    {
                        tooltip = Tooltip.TOOLTIP_SETUP_ONBOARD;
                        canDo = false;
                        break;
                    }

                    if (setupArea == null)
                    {
                        setupArea = sw.setupCondition.setupArea;
                    }
                    else if (sw.setupCondition.setupArea != setupArea)
                    {
                        tooltip = Tooltip.TOOLTIP_SETUP_ASSIGN_SW_SETUP_AREA;
                        canDo = false;
                        break;
                    }
                    assignedSWs.Add(sw);
                }
            }
        }

        if (canDo)
        {
            if (infantry == null || assignedSWs.Count == 0)
            {
                tooltip = Tooltip.TOOLTIP_SETUP_SELECT_ASSIGN_SW;
                canDo = false;
            }
        }
        return canDo;
    }

    public bool Command_SetupAssignSW(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            foreach (SupportWeapon sw in assignedSWs)
            {
                sw.TransferFromInfantryToInfantry(infantry);
                if (sw.location != infantry.location)
                {
                    sw.SetLocation(infantry.location);
                }
            }
            ww2t.vM.Log("SWs assigned");
            phase.Test_UI(ww2t.guiActor);
        }
        else
        {
            Log();
        }

        return canDo;
    }

    public bool Command_AskCanSetupAssignSW(string actor, string item)
    {
        ShowTooltip(actor, item);
        return true;
    }
}

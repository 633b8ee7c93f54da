public class StopLogFileRule : AbstractRule
{
    public StopLogFileRule() : base()
    {
        priority = 160; // after most other rules, makes us last option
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
            ww2t.vM.Display("EnableButton", "Stop Log");
            tooltip = "Stop Log";
        }
        else
        {
            ww2t.vM.Display("DisableButton", "Stop Log");
        }
        return canDo;
    }

    public override bool Test(string actor)
    {
        canDo = true;
        if (ww2t.ww2tmode != WW2TMode.Scenario)
        {
            tooltip = Tooltip.TOOLTIP_NOT_IN_SCENARIO_MODE;
            canDo = false;
        }
        if (!ww2t.isLogWrittenToDisk)
        {
            tooltip = Tooltip.TOOLTIP_LOG_IS_NOT_WRITTEN;
            canDo = false;
        }
        return canDo;
    }

    public bool Command_StopLogFile(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            ww2t.vM.Log("Stopped writing to log file...");
            ww2t.StopLogFile(actor);
            ww2t.scenarioPlayer.Test();
        }
        else
        {
            ww2t.vM.Log(tooltip, Game.LOG_TYPE_ERROR);
        }
        return canDo;
    }

    public bool Command_AskCanStopLogFile(string actor, string item)
    {
        ww2t.vM.Display("ShowToolBarTooltip", tooltip, item);
        return true;
    }
}

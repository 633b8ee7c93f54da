using UnityEngine;

/// <summary>
/// Gives an "Exit Play" button that is allowed only in Scenario or ScenarioPlayer mode. Unlike the
/// phase rules it derives from AbstractRule and takes no phase. When allowed, the command hides the
/// close combat inspector and closes the scenario player; otherwise it logs the tooltip as an
/// error.
/// </summary>
public class ExitPlayRule : AbstractRule {

    // constructor
    public ExitPlayRule ()
    {
        priority = 160;
    }

    public override void IsInitialized ()
    {
        base.IsInitialized ();
    }

    public override bool Test_UI (string actor)
    {
        bool retVal;
        
        retVal = Test (actor);
        if (retVal) {
            vM.Display("EnableButton", "Exit Play");
            tooltip = "Exit Play";
        }
        else {
            vM.Display("DisableButton", "Exit Play");
        }
        return retVal;
    }

    public override bool Test(string actor)
    {
        // Starts allowed, and only the mode check below can refuse it.
        canDo = true;
        // only in scenario modes
        if (ww2t.ww2tmode != WW2TMode.Scenario && ww2t.ww2tmode != WW2TMode.ScenarioPlayer)
        {
            tooltip = Tooltip.TOOLTIP_NOT_IN_SCENARIO_MODE;
            canDo = false;
        }
        return canDo;
    }

    public bool Command_ExitPlay(string actor)
    {
        bool retVal;
        
        retVal = Test(actor);
        if (retVal)
        {
            vM.Log("Exiting Player...");
            // The inspector is deactivated before the player is closed.
            vM.closeCombatInspector.SetActive(false);
            ww2t.CloseScenarioPlayer();
        }
        else
        {
            vM.Log(tooltip, Game.LOG_TYPE_ERROR);
        }
        return retVal;
    }
    
    public bool Command_AskCanExitGame(string actor, string item)
    {
        // Shows the tooltip on the toolbar through Display rather than ShowTooltip, using whatever
        // text the last test set.
        vM.Display("ShowToolBarTooltip", tooltip, item);
        return true;
    }
}

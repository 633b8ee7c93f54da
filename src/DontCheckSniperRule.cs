/*
 * Offers a "Skip Check" button tied to one event. When the base test passes, the command releases
 * that event with no further checks of its own, playing a sound only when the acting side is the
 * GUI's actor; otherwise it logs the current tooltip as an error.
 */
using UnityEngine;

// popup during sniper check
public class DontCheckSniperRule : AbstractPhaseRule
{
    // constructor
    public DontCheckSniperRule (Phase phase_, WW2TEvent ww2tEvent_)
        : base (phase_)
    {
        // Kept so Command_DontCheckSniper can free this same event.
        ww2tEvent = ww2tEvent_;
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
            // The button is enabled or disabled on each UI test according to the base test alone.
            vM.Display("EnableButton", "Skip Check");
            tooltip = "Skip Sniper Check";
        }
        else {
            vM.Display("DisableButton", "Skip Check");
        }
        return retVal;
    }

    public override bool Test(string actor)
    {
        canDo = base.Test(actor);
        return canDo;
    }

    public bool Command_DontCheckSniper (string actor)
    {
        bool retVal;

        retVal = Test (actor);
        if (retVal) {
            // play sound
            if(actor == ww2t.guiActor)
            {
                ww2t.game.PlaySound (2);
            }
            // release event
            ww2tEvent.Free ();
        } else {
            vM.Log (tooltip, Game.LOG_TYPE_ERROR);
        }
        return retVal;
    }
    
    public bool Command_AskCanDontCheckSniper (string actor, string item)
    {
        ShowTooltip (actor, item);
        return true;
    }
}

/*
 * Offers a "Skip Reveal" button tied to one event. When the base test passes, the command frees
 * that event without revealing anything, playing a sound only for the GUI's actor; on failure the
 * tooltip is logged as an error.
 */
using UnityEngine;

public class DontRevealUnitRule : AbstractPhaseRule
{
    // constructor
    public DontRevealUnitRule (Phase phase_, WW2TEvent ww2tEvent_)
        : base (phase_)
    {
        // Stored so Command_DontRevealUnit frees the event this rule was built for.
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
            // Enabled or disabled purely from the base test result.
            vM.Display("EnableButton", "Skip Reveal");
            tooltip = "Do not reveal a Unit";
        }
        else {
            vM.Display("DisableButton", "Skip Reveal");
        }
        return retVal;
    }

    public override bool Test(string actor)
    {
        canDo = base.Test(actor);
        return canDo;
    }

    public bool Command_DontRevealUnit (string actor)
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
    
    public bool Command_AskCanDontRevealUnit (string actor, string item)
    {
        ShowTooltip (actor, item);
        return true;
    }
}

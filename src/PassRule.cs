/*
 * Passes play to the other player. Test adds no condition beyond the base rule. On success the
 * command plays a sound for the local GUI player and frees the event supplied to the constructor.
 * On failure it logs the tooltip as an error.
 */
using UnityEngine;

public class PassRule : AbstractPhaseRule
{
    /** Constructor(2) */
    public PassRule(Phase phase_, WW2TEvent ww2tEvent_)
        : base(phase_)
    {
        // Stored so Command_Pass can release it later.
        ww2tEvent = ww2tEvent_;
        priority = 160;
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
            vM.Display("EnableButton", new object[] { "Pass" });
            this.tooltip = "Pass to other Player [P]";
        }
        else
            vM.Display("DisableButton", new object[] { "Pass" });
        return result;
    }

    /** Overrides super.Test */
    public override bool Test(string actor)
    {
        // No extra checks; the base rule alone decides whether passing is allowed.
        canDo = base.Test(actor);

        return canDo;
    }

    /** Called by the button 'Pass' */
    public bool Command_Pass(string actor)
    {
        bool result = Test(actor);

        if (result)
        {
            // The sound plays only when the local GUI player is the one passing.
            if (actor == ww2t.guiActor)
                ww2t.game.PlaySound(2);

            // Freeing the held event completes the pass.
            ww2tEvent.Free();
        }
        else
            vM.Log(tooltip, Game.LOG_TYPE_ERROR);

        return result;
    }

    /** Called by fireWorkflowManager.ShowButtonToolTip */
    public bool Command_AskCanPass(string actor, string item)
    {
        ShowTooltip(actor, item);
        return true;
    }
}

/*
 * Lets the current player pass on behalf of the other player. Test allows a refusal from the base
 * rule to be overridden when its only reason is the active-player tooltip. The pass is allowed
 * only in hotseat play or when the log is read from disk. The command frees the event supplied to
 * the constructor.
 */
using UnityEngine;

public class PassOtherPlayerRule : AbstractPhaseRule
{
    /** Constructor(2) */
    public PassOtherPlayerRule(Phase phase_, WW2TEvent ww2tEvent_)
        : base(phase_)
    {
        // The event that Command_PassOtherPlayer releases to hand over play.
        this.ww2tEvent = ww2tEvent_;
        this.priority = 160;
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
            vM.Display("EnableButton", new object[] { "Pass other Player" });
            this.tooltip = "Pass FOR other Player [P]";
        }
        else
            vM.Display("DisableButton", new object[] { "Pass other Player" });
        return result;
    }

    /** Overrides super.Test */
    public override bool Test(string actor)
    {
        canDo = base.Test(actor);

        // A base refusal for not being the active player is exactly what this rule exists to get
        // past, so it is turned back into success.
        if (!canDo && tooltip == Tooltip.TOOLTIP_ACTIVE_PLAYER)
            canDo = true;

        // Outside hotseat, passing for the opponent is allowed only while replaying a log read
        // from disk.
        if (canDo && ww2t.scenarioPlayer.multiPlayerChoice != Scenario.MULTIPLAYER_TYPE_HOTSEAT && !ww2t.isLogReadFromDisk)
        {
            tooltip = Tooltip.TOOLTIP_PASS_OTHER_PLAYER;
            canDo = false;
        }

        return canDo;
    }

    /** Called by the button 'Pass other Player' */
    public bool Command_PassOtherPlayer(string actor)
    {
        bool result = Test(actor);

        if (result)
        {
            // The sound plays only for the player at this GUI.
            if (actor == ww2t.guiActor)
                ww2t.game.PlaySound(2);

            // Freeing the held event is what completes the pass.
            ww2tEvent.Free();
        }
        else
            vM.Log(tooltip, Game.LOG_TYPE_ERROR);

        return result;
    }

    /** Called by fireWorkflowManager.ShowButtonToolTip */
    public bool Command_AskCanPassOtherPlayer(string actor, string item)
    {
        this.ShowTooltip(actor, item);
        return true;
    }
}

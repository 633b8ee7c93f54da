public class SendMessageRule : AbstractRule
{
    public SendMessageRule()
        : base()
    {
        priority = 160; // after most other rules, makes us last option
    }

    public static string SEND_MESSAGE = "SendMessage";
    public static string SEND_MESSAGE_M = "M";

    public override void IsInitialized()
    {
        base.IsInitialized();
    }

    public override bool Test_UI(string actor)
    {
        bool canDo = Test(actor);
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
        if (canDo && ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT)
        {
            tooltip = Tooltip.TOOLTIP_PASS_IS_HOTSEAT;
            canDo = false;
        }
        return canDo;
    }

    public bool Command_M(string actor, string message)
    {
        return Command_SendMessage(actor, message);
    }

    public bool Command_SendMessage(string actor, string message)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            string prefix = "You said: ";
            if (actor != ww2t.guiActor)
            {
                prefix = "Other Player said: ";
            }
            ww2t.vM.Log(prefix + message, Game.LOG_TYPE_MESSAGE);
        }
        else
        {
            ww2t.vM.Log(tooltip, Game.LOG_TYPE_ERROR);
        }
        return canDo;
    }
}

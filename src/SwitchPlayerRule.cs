public class SwitchPlayerRule : AbstractRule
{
    public SwitchPlayerRule()
        : base()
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
            ww2t.vM.Display("EnableButton", "Switch Player");
            tooltip = "Switch Player [TAB]";
        }
        else
        {
            ww2t.vM.Display("DisableButton", "Switch Player");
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
        if (canDo && ww2t.scenarioPlayer.multiPlayerChoice != Scenario.MULTIPLAYER_TYPE_HOTSEAT)
        {
            tooltip = Tooltip.TOOLTIP_NOT_HOTSEAT;
            canDo = false;
        }
        return canDo;
    }

    public bool Command_SwitchPlayer(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            foreach (HexSide hexSide in ww2t.selection.GetHexSides(ww2t.scenario.attacker))
            {
                ww2t.vM.Display("DeselectHexSide", hexSide, ww2t.scenario.attacker);
            }
            foreach (HexSide hexSide in ww2t.selection.GetHexSides(ww2t.scenario.defender))
            {
                ww2t.vM.Display("DeselectHexSide", hexSide, ww2t.scenario.defender);
            }
            foreach (HexVertex hexVertex in ww2t.selection.GetHexVertices(ww2t.scenario.attacker))
            {
                ww2t.vM.Display("DeselectHexVertex", hexVertex, ww2t.scenario.attacker);
            }
            foreach (HexVertex hexVertex in ww2t.selection.GetHexVertices(ww2t.scenario.defender))
            {
                ww2t.vM.Display("DeselectHexVertex", hexVertex, ww2t.scenario.defender);
            }
            foreach (Hex hex in ww2t.selection.GetHexes(ww2t.scenario.attacker))
            {
                ww2t.vM.Display("DeselectSourceHex", hex, ww2t.scenario.attacker);
            }
            foreach (Hex hex in ww2t.selection.GetHexes(ww2t.scenario.defender))
            {
                ww2t.vM.Display("DeselectSourceHex", hex, ww2t.scenario.defender);
            }
            ww2t.guiActor = ww2t.scenario.GetOtherSide(ww2t.guiActor);

            ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
            ww2t.scenarioPlayer.Test();

            ww2t.inspection.Clear();
            ww2t.vM.Display("SwitchPlayer", null);

            foreach (Counter counter in ww2t.scenario.counters)
            {
                counter.Refresh();
            }

            foreach (Hex hex in ww2t.selection.GetHexes(ww2t.scenario.attacker))
            {
                hex.Select(ww2t.scenario.attacker);
            }
            foreach (Hex hex in ww2t.selection.GetHexes(ww2t.scenario.defender))
            {
                hex.Select(ww2t.scenario.defender);
            }
            foreach (HexSide hexSide in ww2t.selection.GetHexSides(ww2t.scenario.attacker))
            {
                ww2t.vM.Display("SelectHexSide", hexSide, ww2t.scenario.attacker);
            }
            foreach (HexSide hexSide in ww2t.selection.GetHexSides(ww2t.scenario.defender))
            {
                ww2t.vM.Display("SelectHexSide", hexSide, ww2t.scenario.defender);
            }
            foreach (HexVertex hexVertex in ww2t.selection.GetHexVertices(ww2t.scenario.attacker))
            {
                ww2t.vM.Display("SelectHexVertex", hexVertex, ww2t.scenario.attacker);
            }
            foreach (HexVertex hexVertex in ww2t.selection.GetHexVertices(ww2t.scenario.defender))
            {
                ww2t.vM.Display("SelectHexVertex", hexVertex, ww2t.scenario.defender);
            }
        }
        else
        {
            ww2t.vM.Log(tooltip, Game.LOG_TYPE_ERROR);
        }
        return canDo;
    }

    public bool Command_AskCanSwitchPlayer(string actor, string item)
    {
        ww2t.vM.Display("ShowToolBarTooltip", tooltip, item);
        return true;
    }

}

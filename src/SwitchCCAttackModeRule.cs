public class SwitchCCAttackModeRule : AbstractPhaseRule
{
    public SwitchCCAttackModeRule(Phase phase_)
        : base(phase_)
    {
        priority = 100;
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
            tooltip = "Switch Attack Mode";
        }
        return canDo;
    }

    public bool Test(string actor, string x_, string y_, string locationType, string rowIx_, ref CloseCombatAttack ccA, ref int rowIx)
    {
        canDo = base.Test(actor);

        Hex hex = null;
        if (canDo)
        {
            hex = ww2t.map.GetHex(x_, y_);
            if (hex == null)
            {
                tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_INVALID_HEX;
                canDo = false;
            }
        }

        Location location = null;
        if (canDo)
        {
            location = hex.GetLocation(locationType);
            if (location == null || !ww2t.scenario.IsCloseCombatAttackLocation(location))
            {
                tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NOT_A_CC_LOCATION;
                canDo = false;
            }
        }

        if (canDo)
        {
            ccA = ww2t.scenario.GetCloseCombatAttack(location);
            if (ccA.isResolved)
            {
                tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_RESOLVED;
                canDo = false;
            }
            else if (actor == ww2t.scenario.attacker && ccA.isSubmittedByAttacker)
            {
                tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
                canDo = false;
            }
            else if (actor == ww2t.scenario.defender && ccA.isSubmittedByDefender)
            {
                tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
                canDo = false;
            }
        }
        if (canDo)
        {
            try
            {
                rowIx = int.Parse(rowIx_);
                bool defines_row_ix_ = true;
                if (actor == ww2t.scenario.attacker)
                {
                    if (rowIx >= ccA.attackerGroupsOfAttacker.Count)
                    {
                        defines_row_ix_ = false;
                    }
                }
                else if (actor == ww2t.scenario.defender)
                {
                    if (rowIx >= ccA.defenderGroupsOfDefender.Count)
                    {
                        defines_row_ix_ = false;
                    }
                }
                if (!defines_row_ix_)
                {
                    tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ROW_NOT_EXISTS;
                    canDo = false;
                }
            }
            catch (System.Exception ex)
            {
                // otherwise no valid unit
                tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NO_VALID_ROW_UNIT;
                canDo = false;
                Game.DefNull(ex);
            }
        }

        return canDo;
    }

    public bool Command_SwitchCCAttackMode(string actor, string x_, string y_, string locationType, string rowIx_)
    { // use this in command queue
        int rowIx = 0;
        CloseCombatAttack ccA = null;
        bool canDo = Test(actor, x_, y_, locationType, rowIx_, ref ccA, ref rowIx);
        if (canDo)
        {
            if (actor == ww2t.scenario.attacker)
            {
                ccA.attackerGroupsOfAttacker[rowIx].isAttacking = !ccA.attackerGroupsOfAttacker[rowIx].isAttacking;
            }
            else if (actor == ww2t.scenario.defender)
            {
                ccA.defenderGroupsOfDefender[rowIx].isAttacking = !ccA.defenderGroupsOfDefender[rowIx].isAttacking;
            }
            ccA.CalculateOdds();

            ww2t.vM.Display("RefreshCCView", ccA.location);
            ww2t.vM.Log("Switched Close Combat Attack Mode");

            phase.Test_UI(ww2t.guiActor);
        }
        else
        {
            Log();
        }
        return canDo;
    }
}

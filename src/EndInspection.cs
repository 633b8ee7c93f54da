/*
 * Ends an order-of-battle inspection popup and queues what comes next. If the ending side is the
 * one that sets up first, scenario.actor passes to the other side with a fresh inspection event.
 * Otherwise units of both sides are hidden again with their MF reset, and a setup event is queued
 * for the other side. IsAnyEventBlocking is overridden so the inspection event itself does not
 * block this rule.
 */
using UnityEngine;

public class EndInspectionRule: AbstractPhaseRule
{
    /// <summary>
    /// Cast in the constructor, so building the rule with any other event type throws
    /// InvalidCastException.
    /// </summary>
    private WW2TInspectScenarioOBEvent inspectScenarioEvent;

    // constructor
    public EndInspectionRule (Phase phase_, WW2TEvent ww2tEvent_) : base (phase_)
    {
        priority = 160;
        inspectScenarioEvent = (WW2TInspectScenarioOBEvent)ww2tEvent_;
    }

    public override bool Test_UI (string actor)
    {
        bool retVal;
		
        retVal = Test(actor);
        if (retVal)
        {
            vM.Display("EnableButton", "End Inspection");
            tooltip = "End Inspection";
        }
        else
        {
            vM.Display("DisableButton", "End Inspection");
        }
        return retVal;
    }

    public override bool Test(string actor)
    {
        canDo = base.Test(actor);
        return canDo;
    }

    public override bool IsAnyEventBlocking ()
    {
        // Returns false only when the blocking event is this rule's own inspection event; any
        // other result counts as blocking.
        if (ww2t.scenarioPlayer.GetBlockingEvent () == inspectScenarioEvent) {
            return false;
        }
        return true;
    }

    public bool Command_EndInspection(string actor)
    {
        bool retVal;
        ViewEvent ve;
		
        retVal = Test(actor);
        if (retVal)
        {
            // set up ViewEvent
            ve = new ViewEvent(ww2t.map.GetHex(0, 0).GetLocation());
            ve.AddLine();
            ve.AddValue("Inspection finished by ");
            ve.AddValue("by " + ww2t.scenario.GetNationalityBySide(inspectScenarioEvent.bySide));
            ve.AddLine();
            vM.Display("ShowEvent", ve);
            // The current inspection event is freed before the next event is queued.
            inspectScenarioEvent.Free();
            // queue next inspect or pre battle setup
            if (actor == ww2t.scenario.setupFirst)
            {
                ww2t.scenario.actor = ww2t.scenario.GetOtherSide(ww2t.scenario.actor);
                ww2t.scenario.QueueEvent(new WW2TInspectScenarioOBEvent(WW2TEvent.BLOCKING, ww2t.scenario.actor));
            }
            else
            {
                // Viewing the order of battle left units shown, so each side's units are hidden
                // and their MF reset before setup starts.
                foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.attacker))
                {
                    // undo hiding caused by viewing OOB
                    u.Hide();
                    // reset MF
                    MovementPhase.ResetUnitMF(u);
                    u.Refresh();
                }
                foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.defender))
                {
                    // undo hiding caused by viewing OOB
                    u.Hide();
                    MovementPhase.ResetUnitMF(u);
                    u.Refresh();
                }
                // Control passes to the other side before its setup event is queued.
                ww2t.scenario.actor = ww2t.scenario.GetOtherSide(ww2t.scenario.actor);
                ww2t.scenario.QueueEvent(new WW2TSetupUnitsEvent(WW2TEvent.BLOCKING, ww2t.scenario.actor));
            }
            // doesn't ask any phase, because it is a popup event
            ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
        }
        else {
            Log();
        }
        return retVal;
    }

    public bool Command_AskCanEndInspection(string actor, string item)
    {
        ShowTooltip(actor, item);
        return true;
    }
}

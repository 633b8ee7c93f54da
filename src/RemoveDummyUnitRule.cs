/*
 * Removes selected dummy counters during unit setup and gives one concealment point back to each
 * dummy's setup area. Test checks that the selection holds only dummies and caches them in the
 * dummies list. Command_RemoveDummyUnit runs Test again first, so the list it walks matches the
 * current selection. The rule is only available while its own setup-units event is the scenario's
 * blocking event.
 */
using UnityEngine;
using System.Collections.Generic;

public class RemoveDummyUnitRule : AbstractPhaseRule {
    public static string REMOVE_DUMMY = "RemoveDummyUnit";
    private WW2TSetupUnitsEvent setupUnitsEvent;
    private List<Dummy> dummies;

    /// <summary>
    /// The event argument must be a WW2TSetupUnitsEvent, or the cast throws.
    /// </summary>
    public RemoveDummyUnitRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
        this.priority = (int)RulePriority.NORMAL + 40;
        this.setupUnitsEvent = (WW2TSetupUnitsEvent)ww2tEvent_;
    }

    public override bool Test_UI(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            vM.Display("EnableButton", "Remove Dummy Unit");
            this.tooltip = "Create Dummy Unit for 1 Concealment Point";
        } else {
            vM.Display("DisableButton", "Remove Dummy Unit");
        }
        return canDo;
    }

    public override bool Test(string actor) {

        this.canDo = base.Test(actor);

        // An empty selection fails here, so the loop below cannot succeed with zero units.
        if ((canDo) && (ww2t.selection.GetUnits(actor, actor).Count == 0)) {
            this.tooltip = Tooltip.TOOLTIP_SETUP_DUMMY_SELECT;
            this.canDo = false;
        }

        if (canDo) {
            this.dummies = new List<Dummy>();
            // One non-dummy in the selection rejects the whole action, even if dummies were
            // already added to the list before the break.
            foreach (Unit unit in ww2t.selection.GetUnits(actor, actor)) {
                if (unit.Is(typeof(Dummy))) {
                    this.dummies.Add((Dummy)unit);
                } else {
                    this.tooltip = Tooltip.TOOLTIP_SETUP_DUMMY_SELECT;
                    this.canDo = false;
                    break;
                }
            }
        }

        return this.canDo;
    }

    /// <summary>
    /// Returns false only when this rule's own event is blocking, so the rule is usable during that
    /// event and blocked at all other times.
    /// </summary>
    public override bool IsAnyEventBlocking() {
        if (ww2t.scenarioPlayer.GetBlockingEvent() == this.setupUnitsEvent) {
            return false;
        } else {
            return true;
        }
    }

    public bool Command_RemoveDummyUnit(string actor) {
        bool canDo = Test(actor);
        if (canDo) {

            // Each dummy adds one point to its own area, so removing three dummies from one area
            // adds three points there.
            foreach (Dummy dummy in this.dummies) {
                dummy.setupCondition.setupArea.concealmentPoints++;
                dummy.setupCondition.setupArea.Refresh();
                ww2t.scenario.RemoveCounter(dummy);
            }
            ww2t.inspection.Refresh();
            ww2t.selection.DeselectAllPlayerCounters(actor);
            if (actor == ww2t.guiActor) {
                phase.Test_UI(ww2t.guiActor);
            }
        } else {
            this.Log();
        }  
        return canDo;   
    }

    public bool Command_AskCanRemoveDummyUnit(string actor, string item) {
        this.ShowTooltip(actor, item);
        return true;
    }
}

/*
 * Lets the revealing actor of a reveal-unit event show one of the event's revealable units, which
 * lifts concealment from an enemy unit. Test requires exactly one selected unit that is in the
 * event's revealableUnits list and is not a dummy, and stores it in unitToReveal.
 * Command_RevealUnit runs Test again, unconceals the event's unitToUnconceal, and shows a view
 * event describing the revealed unit and its support weapons. It then frees the event. The rule is
 * only available while its own event is the blocking event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RevealUnitRule : AbstractPhaseRule {
    private WW2TRevealUnitEvent revealUnitEvent;
    private DRM drm;
    private List<Infantry> infantries;
    private Unit unitToReveal;


    /// <summary>
    /// The event argument must be a WW2TRevealUnitEvent, or the cast throws.
    /// </summary>
    public RevealUnitRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
        this.priority = (int)RulePriority.NORMAL + 40;
        this.revealUnitEvent = (WW2TRevealUnitEvent)ww2tEvent_;
    }

    public override bool Test_UI(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            vM.Display("EnableButton", "Reveal Unit");
            this.tooltip = "Reveal one of the highlighted Units temporarily to unconceal Enemy units(s)";
        } else {
            vM.Display("DisableButton", "Reveal Unit");
        }
        return canDo;
    }

    public override bool Test(string actor) {

        this.canDo = base.Test(actor);

        if ((canDo) && (actor != this.revealUnitEvent.revealingActor)) {
            this.tooltip = Tooltip.TOOLTIP_ACTIVE_PLAYER;
            this.canDo = false;
        }

        // Exactly one unit must be selected. Zero or two selected units both fail.
        if ((canDo) && (ww2t.selection.GetUnits(actor, actor).Count != 1)) {
            this.tooltip = Tooltip.TOOLTIP_REVEAL_UNIT_SELECTION;
            this.canDo = false;
        }

        // Cleared before the checks, so a failed test leaves no unit from an earlier call.
        this.unitToReveal = null;

        if (canDo) {
            // Because of the single-unit check, this loop runs once. Membership is checked before
            // the dummy check, so a dummy outside the list gets the selection tooltip.
            foreach (Unit unit in ww2t.selection.GetUnits(actor, actor)) {
                if (!this.revealUnitEvent.revealableUnits.Contains(unit)) {
                    this.tooltip = Tooltip.TOOLTIP_REVEAL_UNIT_SELECTION;
                    this.canDo = false;
                    break;
                }
                if (unit.Is(typeof(Dummy))) {
                    this.tooltip = Tooltip.TOOLTIP_REVEAL_UNIT_DUMMY;
                    this.canDo = false;
                    break;
                }
                this.unitToReveal = unit;
            }
        }

        return this.canDo;
    }

    public override bool IsAnyEventBlocking() {
        if (ww2t.scenarioPlayer.GetBlockingEvent() == this.revealUnitEvent) {
            return false;
        } else {
            return true;
        }
    }

    public bool Command_RevealUnit(string actor) {
        bool canDo = Test(actor);
        if (canDo) {
            // The unit made visible is the event's target, not the unit being revealed. The
            // revealed unit's details only appear in the view event below.
            this.revealUnitEvent.unitToUnconceal.Unconceal();
            this.revealUnitEvent.unitToUnconceal.Refresh();
                        
            ViewEvent viewEvent = new ViewEvent(this.unitToReveal.location);
            viewEvent.AddLine();
            viewEvent.AddValue("Unit revealed temp.");
            viewEvent.AddValue("by " + ww2t.scenario.GetNationalityBySide(actor), Color.blue);
            viewEvent.AddLine();
            viewEvent.AddValue("Location #" + this.unitToReveal.location.id);
            viewEvent.AddLine();
            // Starts empty, so a unit that is neither a leader nor an MMC adds an empty value
            // line.
            string valueToDisplay = string.Empty;
            if (this.unitToReveal.Is(typeof(Leader))) {
                Leader leader = (Leader)this.unitToReveal;
                valueToDisplay += "Leader #" + leader.id + " " + leader.morale + " " + leader.GetLeadershipDRM();
            } else if (this.unitToReveal.Is(typeof(MMC))) {
                MMC mmc = (MMC)this.unitToReveal;
                valueToDisplay += "MMC #" + mmc.id + " Class " + mmc.clazz + " " + mmc.fp + "-" + mmc.range + "-" + mmc.morale;
            }
            viewEvent.AddValue(valueToDisplay);
            // Each support weapon carried by an infantry unit gets its own line with id, type,
            // firepower and range.
            if (this.unitToReveal.Is(typeof(Infantry))) {
                Infantry infantry = (Infantry)this.unitToReveal;
                if (infantry.supportWeapons.Count > 0) {
                    foreach (SupportWeapon sw in infantry.supportWeapons) {
                        viewEvent.AddLine();
                        viewEvent.AddValue("SW #" + sw.id + " " + sw.GetType() + " " + sw.GetFP() + "-" + sw.GetRange());
                    }
                }
            }
            vM.Display("ShowEvent", viewEvent);

            // The event is freed only on success. A failed attempt leaves it in place for another
            // try.
            this.revealUnitEvent.Free();
        } else {
            this.Log();
        }
        return canDo;
    }

    public bool Command_AskCanRevealUnit(string actor, string item) {
        this.ShowTooltip(actor, item);
        return true;
    }
}

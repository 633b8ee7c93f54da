/*
 * Lets one side place a sniper against the other. The event is created with bySide and an empty
 * previousActor, and IsInitialized derives againstSide from bySide through GetOtherSide. When the
 * event is blocking, Block adds the place and commit rules to the current phase once. It then
 * makes bySide the actor and enables the setup menu for that side. Display prompts the player to
 * commit. Free removes both rules and unblocks the event, but does not reset the actor.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class WW2TSetupSniperEvent : WW2TEvent
{
    public string againstSide;
    public string bySide;

    // Rules
    [XmlIgnore]
    public PlaceSniperRule placeSniperRule;
    /// <summary>
    /// This rule is added together with placeSniperRule in AddRules and removed with it in Free.
    /// </summary>
    private CommitSniperPlacementRule commitSniperPlacementRule;
    private bool haveRulesBeenAdded;

    public WW2TSetupSniperEvent()
    {
    }

    public WW2TSetupSniperEvent(
        bool isBlocking_,
        string bySide_) : base(isBlocking_, String.Empty)
    {
        bySide = bySide_;
        haveRulesBeenAdded = false;
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
        // againstSide is always recomputed from bySide here, so its stored value is not relied on.
        againstSide = ww2t.scenario.GetOtherSide(bySide);
        hasBeenDisplayed = false;
    }

    public override void Block()
    {
        if (isBlocking)
        {
            if (!haveRulesBeenAdded)
            {
                AddRules();
            }
            // bySide becomes the actor whatever the actor was before. The menu accepts input only
            // when bySide is the GUI actor.
            ww2t.scenario.actor = bySide;
            vM.Display("EnableEventSetupSniperMenu", new object[] { bySide == ww2t.guiActor });
            vM.Display("ShowActivePlayerColor", null);
        }
    }

    private void AddRules()
    {
        placeSniperRule = new PlaceSniperRule(ww2t.scenarioPlayer.GetCurrentPhase(), this);
        ww2t.scenarioPlayer.GetCurrentPhase().AddRule(placeSniperRule);
        commitSniperPlacementRule = new CommitSniperPlacementRule(ww2t.scenarioPlayer.GetCurrentPhase(), this);
        ww2t.scenarioPlayer.GetCurrentPhase().AddRule(commitSniperPlacementRule);
        haveRulesBeenAdded = true;
    }

    public override void Free()
    {
        ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule(placeSniperRule);
        ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule(commitSniperPlacementRule);
        // The actor set in Block stays in place after Free.
        ww2t.scenarioPlayer.UnblockEvent(this);
    }

    public override void Display()
    {
        // The view is anchored at the location of hex 0,0 rather than at any unit's location.
        ViewEvent viewEvent = new ViewEvent(ww2t.map.GetHex(0, 0).GetLocation());
        viewEvent.AddLine();
        viewEvent.AddValue("Place Sniper", Color.white);
        viewEvent.AddValue("by " + ww2t.scenario.GetNationalityBySide(bySide), Color.cyan);
        viewEvent.AddLine();
        viewEvent.AddValue("Commit to continue", Color.yellow);
        ww2t.game.vM.Display("ShowEventColored", new object[] { viewEvent, Color.red });
        hasBeenDisplayed = true;
    }
}

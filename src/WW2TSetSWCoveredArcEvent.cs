/*
 * A blocking event in which one side sets a support weapon's covered arc so that it covers the
 * attacked target locations. The weapon and the locations are stored as IDs for serialization and
 * are resolved in IsInitialized when their references are null. Block adds a TurnCARule and a
 * CommitCARule to the current phase once, hands control to the setting actor and enables the
 * matching UI. Free removes both rules, unblocks the event, restores the previous actor and
 * refreshes the phase.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class WW2TSetSWCoveredArcEvent : WW2TEvent
{
    public int swID;
    public List<int> coveredLocationIDs;
    [XmlIgnore]
    public SupportWeapon sw;

    /// <summary>
    /// The list is private and not serialized, so it is null after loading until IsInitialized
    /// rebuilds it from coveredLocationIDs.
    /// </summary>
    private List<Location> coveredLocations;
    private TurnCARule turnCARule;
    private CommitCARule commitCARule;
    /// <summary>
    /// This flag is not serialized and starts false after loading. It keeps repeated Block calls
    /// from adding the rules twice.
    /// </summary>
    private bool haveRulesBeenAdded;
    public string settingCAActor;

    public WW2TSetSWCoveredArcEvent()
    {

    }

    public WW2TSetSWCoveredArcEvent(
        bool isBlocking_, 
        string previousActor_, 
        string settingCAActor_,
        SupportWeapon sw_,
        Dictionary<Location, FireAttackTargetLocation> attackedLocations_) : base(isBlocking_, previousActor_)
    {
        haveRulesBeenAdded = false;
        settingCAActor = settingCAActor_;
        sw = sw_;
        swID = sw.id;
        coveredLocations = new List<Location>();
        coveredLocationIDs = new List<int>();
        // Only the dictionary keys are kept, in enumeration order. The FireAttackTargetLocation
        // values are dropped.
        foreach (KeyValuePair<Location, FireAttackTargetLocation> kv in attackedLocations_)
        {
            coveredLocations.Add(kv.Key);
            coveredLocationIDs.Add(kv.Key.id);
        }
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
        if (sw == null)
        {
            sw = (SupportWeapon)ww2t.scenario.GetCounterByID(swID);
        }
        if (coveredLocations == null)
        {
            coveredLocations = new List<Location>();
            foreach (int id in coveredLocationIDs)
            {
                coveredLocations.Add(ww2t.map.GetLocationByID(id));
            }
        }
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
            // Control moves to the side setting the arc. Free later restores previousActor.
            ww2t.scenario.actor = settingCAActor;
            vM.Display("EnableEventSetSWCoveredArc", new object[] { (ww2t.scenario.actor == ww2t.guiActor) });
            vM.Display("ShowActivePlayerColor", null);
        }
    }

    private void AddRules()
    {
        turnCARule = new TurnCARule(ww2t.scenarioPlayer.GetCurrentPhase(), this);
        ww2t.scenarioPlayer.GetCurrentPhase().AddRule(turnCARule);
        commitCARule = new CommitCARule(ww2t.scenarioPlayer.GetCurrentPhase(), this);
        ww2t.scenarioPlayer.GetCurrentPhase().AddRule(commitCARule);
        haveRulesBeenAdded = true;
    }

    public override void Free()
    {
        // The rules are removed from the phase current at this point, which must be the phase
        // Block added them to.
        ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule(turnCARule);
        ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule(commitCARule);
        ww2t.scenarioPlayer.UnblockEvent(this);
        ww2t.scenario.actor = previousActor;
        ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
    }

    public override void Display()
    {
        if (isBlocking)
        {
            // The view is anchored at the first covered location, so the list must not be empty.
            // An empty list throws ArgumentOutOfRangeException here.
            ViewEvent viewEvent = new ViewEvent(ww2t.map.GetLocationByID(coveredLocationIDs[0]));
            viewEvent.AddLine();
            viewEvent.AddValue("Set Covered Arc", Color.white);
            viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(settingCAActor), Color.cyan);
            viewEvent.AddLine();
            viewEvent.AddValue("Support Weapon # " + sw.id + " in Loc #" + sw.location.id, Color.yellow);
            viewEvent.AddLine();
            viewEvent.AddValue("So it covers the target Locations(s)");
            foreach (Location location in coveredLocations)
            {
                viewEvent.AddValue(" #" + location.id);
            }
            ww2t.game.vM.Display("ShowEventColored", new object[] { viewEvent, Color.red });
            hasBeenDisplayed = true;
        }
        // A non-blocking event shows no view but is still marked as displayed.
        hasBeenDisplayed = true;
    }
}

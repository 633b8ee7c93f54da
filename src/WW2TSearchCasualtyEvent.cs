/*
 * Shows a search for concealed units by the stack that last moved into a location, using dr values
 * and a searchable-hex count passed in by the caller. IsInitialized looks up the location and that
 * moving stack from the stored ID. While blocking, Block adds a PerformSearchRule to the current
 * phase once and enables the search menu, without changing the actor. Free removes the rule,
 * unblocks the event, restores previousActor and refreshes the phase.
 */
using System.Xml.Serialization;
using UnityEngine;

public class WW2TSearchCasualtyEvent : WW2TEvent
{
    public int originLocationID;
    public int searchableHexesOtherThanOwn;
    public int originalDr;
    public int drm;
    public int finalDr;

    private PerformSearchRule performSearchRule;
    private bool haveRulesBeenAdded;

    private MovingStack movingStack;
    private Location originLocation;
    
    public WW2TSearchCasualtyEvent()
    {

    }

    public WW2TSearchCasualtyEvent(
        bool isBlocking_,
        string previousActor_,
        Location originLocation_,
        int searchableHexesOtherThanOwn_,
        int originalDr_,
        int finalDr_,
        int drm_) : base(isBlocking_, previousActor_)
    {
        originLocationID = originLocation_.id;
        originLocation = originLocation_;
        // finalDr is taken as given, not computed from originalDr and drm here. Display prints all
        // three values as stored.
        originalDr = originalDr_;
        finalDr = finalDr_;
        drm = drm_;
        searchableHexesOtherThanOwn = searchableHexesOtherThanOwn_;
        // The flag stops AddRules from adding the search rule more than once across repeated Block
        // calls.
        haveRulesBeenAdded = false;
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
        originLocation = ww2t.map.GetLocationByID(originLocationID);
        // Display loops over this stack's units, so a blocking event needs a moving stack at the
        // origin.
        movingStack = ww2t.scenario.GetLastMovingStackAtLocation(originLocation);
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
            // The actor is not changed here. The menu is enabled for input only if the current
            // actor is the GUI actor.
            vM.Display("EnableEventSearchMenu", new object[] { (ww2t.scenario.actor == ww2t.guiActor) });
        }
    }

    private void AddRules()
    {
        performSearchRule = new PerformSearchRule(ww2t.scenarioPlayer.GetCurrentPhase(), this);
        ww2t.scenarioPlayer.GetCurrentPhase().AddRule(performSearchRule);
        haveRulesBeenAdded = true;
    }

    public override void Free()
    {
        ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule(performSearchRule);
        ww2t.scenarioPlayer.UnblockEvent(this);
        ww2t.scenario.actor = previousActor;
        ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
    }

    public override void Display()
    {
        if (isBlocking)
        {
            ViewEvent viewEvent = new ViewEvent(originLocation);
            viewEvent.AddLine();
            viewEvent.AddValue("Search for concealed Units (1 MF)", Color.white);
            viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(ww2t.scenario.attacker), Color.blue);
            viewEvent.AddLine();
            // With originalDr 3 and drm 1 from the caller, and finalDr 4, this prints "dr 3 + 1
            // (drm) = 4".
            viewEvent.AddValue("dr " + originalDr + " + " + drm + " (drm) = " + finalDr);
            viewEvent.AddLine();
            // The count leaves out the occupied hex, which the label adds back: a count of 2
            // prints "Searchable Hexes: 2 + occupied Hex".
            viewEvent.AddValue("Searchable Hexes: " + searchableHexesOtherThanOwn + " + occupied Hex");
            viewEvent.AddLine();
            viewEvent.AddValue("Units");
            foreach (Unit unit in movingStack.GetUnits())
            {
                viewEvent.AddValue(" #" + unit.id);
            }
            ww2t.game.vM.Display("ShowEventColored", new object[] { viewEvent, Color.red });
            hasBeenDisplayed = true;
        }
    }
}

/*
 * Runs a morale check on the units at a leader's location whose morale is below the leader's, then
 * shows the results in an event view. The constructor keeps only the leader's ID, so IsInitialized
 * must run before Display to resolve the leader and its location. Free only refreshes the current
 * phase.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class WW2TLLMCEvent : WW2TEvent
{
    public int originLocationID;
    public int leaderID;

    private Location location;
    private Leader leader;
    
    public WW2TLLMCEvent()
    {

    }

    public WW2TLLMCEvent(
        bool isBlocking_,
        string previousActor_,
        Leader leader_) : base(isBlocking_, previousActor_)
    {
        leaderID = leader_.id;
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
        // The leader is looked up whether or not it is KIA, and its location comes from the
        // leader's own locationID.
        leader = (Leader)ww2t.scenario.GetUnitKIAOrNotByID(leaderID);
        location = ww2t.map.GetLocationByID(leader.locationID);
        hasBeenDisplayed = false;
    }

    public override void Free()
    {
        ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
    }

    public override void Display()
    {
        List<Unit> sourceUnits = new List<Unit>();
        List<Unit> enemyUnits = new List<Unit>();
        // When the attacker's leader has moved during the movement phase, the candidates are the
        // units of the last moving stack at the location. If there is no such stack, the list
        // stays empty. In any other case the candidates are all units of the leader's own side at
        // the location.
        if (ww2t.scenario.phaseName == Scenario.PHASE_NAME_MOVEMENT && leader.owner == ww2t.scenario.attacker && leader.hasMoved)
        {
            MovingStack movingStack = ww2t.scenario.GetLastMovingStackAtLocation(location);
            if (movingStack != null)
            {
                enemyUnits = movingStack.GetUnits();
            }
        }
        else
        {
            enemyUnits = location.GetUnits(leader.owner);
        }
        foreach (Unit unit in enemyUnits)
        {
            // The comparison is strict. With a leader morale of 8, a unit with morale 7 is checked
            // and a unit with morale 8 is not.
            if (unit.GetMorale() < leader.GetMorale())
            {
                sourceUnits.Add(unit);
            }
        }
        // Only a negative leadership DRM carries over, and it becomes positive: -2 gives 2, while
        // 0 or +1 gives 0.
        int mcDrm = (leader.GetLeadershipDRM() < 0) ? Mathf.Abs(leader.GetLeadershipDRM()) : 0;
        MoraleCheck moraleCheck = new MoraleCheck(sourceUnits, mcDrm, false);

        ViewEvent viewEvent = new ViewEvent(location);
        viewEvent.AddLine();
        viewEvent.AddValue("LLMC");
        viewEvent.AddValue("by " + ww2t.scenario.GetNationalityBySide(leader.owner), Color.blue);
        viewEvent.AddLine();
        viewEvent.AddValue("Units failed MC");
        foreach (Unit unit in sourceUnits)
        {
            viewEvent.AddValue("#" + unit.id + " ");
        }
        viewEvent.AddLine();
        // These four counts are read from the MoraleCheck built above.
        viewEvent.AddValue("KIA " + moraleCheck.unitsEliminated.ToString(), Color.red);
        viewEvent.AddValue("CR " + moraleCheck.unitsReduced.ToString(), Color.red);
        viewEvent.AddValue("Broken " + moraleCheck.unitsBroken.ToString(), Color.red);
        viewEvent.AddValue("Pinned " + moraleCheck.unitsPinned.ToString(), Color.red);
        ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
        hasBeenDisplayed = true;
    }
}

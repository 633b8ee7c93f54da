/*
 * Moves a group of units from an origin location to a destination at a given MF cost, either as a
 * rout or as a low crawl. Location and unit references are rebuilt from their IDs in
 * IsInitialized. Display performs the move: it gets a MovingStack for the units, moves each unit
 * and then the stack, and for a rout runs interdiction morale checks in open ground. It then syncs
 * the stack with the unit list and refreshes inspection and selection. Free restores the previous
 * actor and refreshes the phase.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class WW2TRoutEvent : WW2TEvent
{
    public int originLocationID;
    public int locationID;
    public string actor;
    public List<int> routingUnitIDs;
    public float mfCost;
    public bool isLowCrawl;

    private Location originLocation;
    private Location location;
    private List<Unit> routingUnits;

    public WW2TRoutEvent()
    {
    }

    public WW2TRoutEvent(
        bool isBlocking_, 
        string previousActor_,
        Location originLocation_,
        Location location_,
        List<Unit> routingUnits_,
        float mfCost_,
        bool isLowCrawl_) : base(isBlocking_, previousActor_)
    {
        originLocationID = originLocation_.id;
        locationID = location_.id;
        // The moving side is taken to be the actor who was active before this event.
        actor = previousActor_;
        routingUnits = routingUnits_;
        isLowCrawl = isLowCrawl_;
        mfCost = mfCost_;

        routingUnitIDs = new List<int>();
        foreach (Unit unit in routingUnits)
        {
            routingUnitIDs.Add(unit.id);
        }
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
        originLocation = ww2t.map.GetLocationByID(originLocationID);
        location = ww2t.map.GetLocationByID(locationID);

        // The unit list is private and not serialized, so after loading it is rebuilt from
        // routingUnitIDs.
        if (routingUnits == null)
        {
            routingUnits = new List<Unit>();
            foreach (int id in routingUnitIDs)
            {
                routingUnits.Add((Unit)ww2t.scenario.GetCounterByID(id));
            }
        }
        
    }

    public override void Free()
    {
        ww2t.scenario.actor = previousActor;
        ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
    }

    public override void Display()
    {
        // The stack is found by a query on these units and is tied to the origin location.
        MovingStackQuery movingStackQuery = ww2t.scenario.QueryMovingStack(routingUnits);
        MovingStack movingStack = ww2t.scenario.GetMovingStack(movingStackQuery, routingUnits, originLocation);
        // Each unit is moved on its own first, and then the stack as a whole is moved with the
        // same cost and destination.
        foreach (Unit unit in movingStack.GetUnits())
        {
            if (isLowCrawl)
            {
                unit.LowCrawl(mfCost, location);
            }
            else
            {
                unit.Rout(mfCost, location);
            }
        }
        if (isLowCrawl)
        {
            movingStack.LowCrawl(location, mfCost);
        }
        else
        {
            movingStack.Rout(location, mfCost);
        }
        if (!isLowCrawl)
        {
            // The opposing side is whichever of attacker and defender is not the moving actor.
            string enemyNationality = (actor == ww2t.scenario.attacker) ? ww2t.scenario.defender : ww2t.scenario.attacker;
            // Interdiction is tested only for a rout, and only when the stack's last location
            // counts as open ground for movement.
            if (movingStack.GetLastLocation().hex.IsOpenGroundForMovement())
            {
                foreach (Unit unit in movingStack.GetUnits())
                {
                    if (IsInterdicted(unit, enemyNationality))
                    {
                        if (unit.Is(typeof(Infantry)))
                        {
                            ViewEvent viewEvent = new ViewEvent(unit.location);
                            viewEvent.AddLine();
                            viewEvent.AddValue("Interdiction!");
                            viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(enemyNationality), Color.blue);
                            viewEvent.AddLine();
                            vM.Log("Infantry is interdicted in Open Ground, must pass NMC");
                            // The morale check is taken with a DRM of 0.
                            MoraleCheckResult moraleCheckResult = unit.MoraleCheck(0);
                            viewEvent.AddValue("MC original/final DR " + moraleCheckResult.originalDR + "/" + moraleCheckResult.finalDR);
                            viewEvent.AddLine();
                            // A final DR equal to the unit's broken morale pins it. For example, a
                            // brokenMorale of 7 with a final DR of 7 gives a pin. If instead the
                            // unit is KIA or can no longer be found by its ID, a casualty
                            // reduction line is added. Any other outcome adds no result line.
                            if (moraleCheckResult.finalDR == unit.brokenMorale)
                            {
                                unit.isPinned = true;
                                unit.Refresh();
                                viewEvent.AddValue("Unit #" + unit.id + " is Pinned");
                            }
                            else if (unit.isKIA || ww2t.GetCounterByID(unit.id) == null)
                            {
                                viewEvent.AddValue("Unit #" + unit.id + " suffers Casualty Reduction");
                            }
                            // One view is shown for each interdicted Infantry unit.
                            ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
                        }
                    }
                }
            }
        }
        movingStack.SyncUnits(routingUnits);
        // For the GUI player, the counters in the destination hex are inspected. Otherwise
        // inspection is just refreshed.
        if (actor == ww2t.guiActor)
        {
            ww2t.inspection.InspectPlayerCountersNew(location.hex);
        }
        else
        {
            ww2t.inspection.Refresh();
        }
        ww2t.selection.DeselectAllLocations(actor);
        hasBeenDisplayed = true;
    }

    /// <summary>
    /// Returns true at the first unbroken Infantry unit in the LOS list that has LOS to the unit
    /// with a hindrance DRM of 0 and is within its longest range. That range is the MMC range
    /// raised by any longer functioning support weapon. For example, an MMC range of 4 and a weapon
    /// range of 6 at distance 5 means interdicted. Infantry that is not an MMC and has no weapons
    /// has range 0, so it only counts at distance 0.
    /// </summary>
    private bool IsInterdicted(Unit unit, string enemyNationality)
    {
        bool interdicted = false;
        List<LOSUnit> losUnits = ww2t.scenario.GetListOfUnitsInLOSOf(unit);
        foreach (LOSUnit losUnit in losUnits)
        {
            if (!losUnit.unit.isBroken)
            {
                // A new line of sight is computed from the viewer's location to the unit's
                // location.
                LineOfSight losLocation = new LineOfSight(ww2t, losUnit.unit.location, unit.location);
                if (losLocation.hasLOS && losLocation.hindranceDRM == 0f && losUnit.unit.Is(typeof(Infantry)))
                {
                    Infantry infantry = (Infantry)losUnit.unit;
                    float maxRange = 0f;
                    if (infantry.Is(typeof(MMC)))
                    {
                        MMC mmc = (MMC)infantry;
                        maxRange = mmc.range;
                    }
                    foreach (SupportWeapon supportWeapon in infantry.GetFunctioningSupportWeapons())
                    {
                        if (supportWeapon.GetRange() > maxRange)
                        {
                            maxRange = supportWeapon.GetRange();
                        }
                    }
                    if (losUnit.unit.hex.DistanceFrom(unit.hex) <= maxRange)
                    {
                        interdicted = true;
                        break;
                    }
                }
            }
        }
        return interdicted;
    }
}

/*
 * Decides which concealed units lose concealment because a good-order enemy can see them, and
 * records, for each unit it checks, the concealed units that saw it.
 * CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit fills that shared dictionary, and
 * RequestRevealEvent reads it afterwards to queue reveal events for the entries that are not
 * empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ConcealmentCheck
{
    private WW2T ww2t;
    /// <summary>
    /// Maps each checked concealed unit to the concealed viewers that saw it. The list is emptied
    /// when that unit loses concealment.
    /// </summary>
    private Dictionary<Unit,List<Unit>> unitsInLOSOfConcealedEnemyUnits;

    public ConcealmentCheck(WW2T ww2t_)
    {
        ww2t = ww2t_;
        unitsInLOSOfConcealedEnemyUnits = new Dictionary<Unit, List<Unit>>();
    }

    public void CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(List<Unit> units, bool limitTo16Hexes, bool losMustBeUnobstructed = false)
    {
        //>> Rules 1-4-6
        List<LOSUnit> losUnits;        
        foreach (Unit u in units)
        {
            if (u.IsConcealed())
            {
                // Assaulting units not on open ground do not need further check
                if (!u.isAssaulting || (u.isAssaulting && u.location.hex.IsOpenGroundForMovement()))
                {
                    // Assaulting units need LOS with no hindrance, even when the caller allows
                    // hindrance.
                    bool unitLOSMustBeUnobstructed = losMustBeUnobstructed || u.isAssaulting; // 11.3.3

                    List<Unit> unitsInLOS = new List<Unit>();
                    // Dictionary.Add throws if the unit is already a key, so a unit can be checked
                    // only once per instance.
                    unitsInLOSOfConcealedEnemyUnits.Add(u, unitsInLOS);

                    losUnits = ww2t.scenario.GetListOfUnitsInLOSOf(u);
                    foreach (LOSUnit lou in losUnits)
                    {
                        if (lou.unit.IsOnboard())
                        {
                            // A Dummy counts as a viewer even when it is not in good order.
                            if (lou.unit.IsInGoodOrder() || lou.unit.Is(typeof(Dummy)))
                            {
                                if (!limitTo16Hexes || (limitTo16Hexes && u.hex.DistanceFrom(lou.unit.hex) <= 16))
                                {
                                    if (!unitLOSMustBeUnobstructed || (unitLOSMustBeUnobstructed && !lou.isLOSWithHindrance))
                                    {
                                        // The first qualifying viewer that is not concealed strips
                                        // concealment and ends the scan. Clear drops the concealed
                                        // viewers found before it, and viewers after it are never
                                        // looked at.
                                        if (!lou.unit.IsConcealed())
                                        {
                                            u.Unconceal();
                                            u.Refresh();
                                            unitsInLOS.Clear();
                                            ww2t.game.vM.Log("Unit # " + u.id + " loses its concealment");
                                            break;
                                        }

                                        unitsInLOS.Add(lou.unit);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void RequestRevealEvent(List<Unit> units, string previousActor, string revealingActor)
    {
        foreach (KeyValuePair<Unit, List<Unit>> entry in unitsInLOSOfConcealedEnemyUnits)
        {
            // Entries are skipped if their unit lost concealment or no concealed viewer saw it, so
            // only concealed units seen by concealed viewers get an event.
            if (entry.Key.IsConcealed() && entry.Value.Count > 0 && units.Contains(entry.Key))
            {
                ww2t.scenario.QueueEventFirst(new WW2TRevealUnitEvent(WW2TEvent.BLOCKING, previousActor, revealingActor, entry.Key.location, entry.Key, entry.Value));
            }
        }
    }
}

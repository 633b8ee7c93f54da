    /*
     * Decides whether a unit in good order gains concealment from its terrain, the units in its
     * line of sight and unbroken units of the other side within distance 16. GainsConcealment
     * picks the case, and where a roll is needed it calls ConcealmentDr. That method sums one die
     * with leadership, terrain, hindrance and unit-size modifiers through a DRM, and a total above
     * 5 denies concealment.
     */
    using UnityEngine;

    public class ConcealmentLossGain : AbstractFact
    {
        public override void IsInitialized()
        {
        }

        /// <summary>
        /// Concealment is granted with no roll when nothing has line of sight and the unit is in
        /// concealment terrain, or when nothing has line of sight and no unbroken enemy is within
        /// distance 16.
        /// </summary>
        public bool GainsConcealment(Unit unit)
        {
            bool canGainConcealment = true;

            //>> Rule 27.1
            if (unit.IsInGoodOrder())
            {
                bool isConcealmentTerrain = ww2t.terrainChart.IsConcealment(unit.location);

                if (ww2t.scenario.GetListOfUnitsInLOSOf(unit).Count > 0)
                {
                    if (isConcealmentTerrain)
                    {
                        // Any unbroken unit in line of sight within distance 16 denies concealment
                        // before any roll is made.
                        foreach (LOSUnit lou in ww2t.scenario.GetListOfUnitsInLOSOf(unit))
                        {
                            if (!lou.unit.isBroken && lou.unit.hex.DistanceFrom(unit.hex) <= 16)
                            {
                                canGainConcealment = false;
                                break;
                            }
                        }                        

                        if (canGainConcealment)
                        {
                            if (ConcealmentDr(unit) > 5)
                            {
                                canGainConcealment = false;
                            }
                        }
                    }
                    else
                    {
                        canGainConcealment = false;
                    }
                }
                else if (!isConcealmentTerrain)
                {
                    // Range check
                    bool goodOrderEnemyUnitInMarkerRange = false;
                    foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.GetOtherSide(unit.owner)))
                    {
                        if (!u.isBroken && u.hex.DistanceFrom(unit.hex) <= 16)
                        {
                            goodOrderEnemyUnitInMarkerRange = true;
                            break;
                        }
                    }

                    if (goodOrderEnemyUnitInMarkerRange)
                    {
                        if (ConcealmentDr(unit) > 5)
                        {
                            canGainConcealment = false;
                        }
                    }
                }
            }

            else
            {
                canGainConcealment = false;
            }

            return canGainConcealment;
        }

        /// <summary>
        /// Uses the lowest leadership DRM among unpinned leaders of the same owner in the unit's
        /// location, or 0 when there is none. Example: roll 4, leader -1, TEM 1, hindrance, size 2
        /// gives 4-1-1-1+2 = 3.
        /// </summary>
        private int ConcealmentDr(Unit unit)
        {
            Leader bestLeader = null;

            foreach (Unit u in unit.location.GetUnits(unit.owner))
            {
                if (u.Is(typeof(Leader)))
                {
                    Leader l = (Leader)u;
                    if (bestLeader == null || l.GetLeadershipDRM() < bestLeader.GetLeadershipDRM())
                    {
                        if (!l.isPinned)
                        {
                            bestLeader = l;
                        }
                    }
                }
            }

            int concealmentDR = 0;

            //>> Rule 27.2.3, similiar to Rule 26.2.2
            DiceRoll diceRoll = ww2t.dice.Roll(1);
            int DR = diceRoll.sum;

            DRM drm = new DRM();
            drm.SetModifier(DRModifier.LEADERSHIP(bestLeader != null ? bestLeader.GetLeadershipDRM() : 0));
            drm.SetModifier(DRModifier.TEM(-ww2t.terrainChart.GetTEM(unit.location)));
            // AddModifier folds the hindrance -1 into the TEM entry set just above, whereas
            // SetModifier would overwrite the negated TEM.
            drm.AddModifier(DRModifier.TEM(ww2t.terrainChart.IsHindrance(unit.location) ? -1 : 0));
            drm.SetModifier(DRModifier.UNIT_SIZE_NUMBER(unit.GetSizeNumber()));

            concealmentDR = DR + (int)drm.result;

            return concealmentDR;
        }
    }

/*
 * Decides whether one map location can see another, and adds up the hindrance modifier along that
 * sight line. Each constructor fills the endpoints, the hex distance and the world positions, then
 * runs TestLOS. TestLOS linecasts across the terrain colliders and walks the hits from the origin
 * outward. For each hit it asks IsLOSBlocked whether an obstacle, a smoke level or a terrain
 * hindrance level sits high enough to matter. Results are left in public fields for the caller:
 * hasLOS, obstaclePoint, hindranceDRM and hindrancePoint. The side-list constructor first cuts the
 * line short where it crosses a listed side of the target hex.
 */
using System.Collections.Generic;
using UnityEngine;

// %%%%% DIVERSE CLASSES %%%%%
public class LineOfSight
{
    public Location from;
    public Location to;
    /// <summary>
    /// Running sum of inherent terrain hindrance and other (smoke) hindrance strengths. Only hits
    /// met while the line is still open are added.
    /// </summary>
    public float hindranceDRM;
    public bool hasLOS;
    public float distance;
    /// <summary>
    /// Where the line stopped. It is the linecast hit point of the blocking obstacle, or
    /// fromWorldPos when the line fails a same-hex rule, a building level rule or the side
    /// crossing. It is left untouched while hasLOS is true.
    /// </summary>
    public Vector2 obstaclePoint;
    /// <summary>
    /// Hit point at which hindranceDRM first became positive; it keeps its default value if no
    /// hindrance is met.
    /// </summary>
    public Vector2 hindrancePoint;

    public Vector2 fromWorldPos;
    public Vector2 toWorldPos;

    /// <summary>
    /// Ensures hindrancePoint records only the first hindering hit, not later ones.
    /// </summary>
    private bool hasHindrancePointBeenSet;

    private WW2T ww2t;

    /// <summary>
    /// Hex centre to hex centre test. Passing true makes TestLOS ignore obstacles in both the
    /// origin hex and the target hex.
    /// </summary>
    public LineOfSight(WW2T ww2t_, Location from_, Location to_) {

        ww2t = ww2t_;

        from = from_;

        to = to_;

        distance = from.hex.DistanceFrom(to.hex);

        fromWorldPos = from.hex.worldPos;
        toWorldPos = to.hex.worldPos;

        hindranceDRM = 0;
        hasHindrancePointBeenSet = false;

        TestLOS(true);

    }

    /// <summary>
    /// The end point is a given world position rather than the target hex centre. Passing false
    /// means obstacles inside the target hex count, and only the origin hex is skipped.
    /// </summary>
    public LineOfSight(WW2T ww2t_, Location from_, Location to_, Vector2 toWorldPos_) {

        ww2t = ww2t_;

        from = from_;

        to = to_;

        distance = from.hex.DistanceFrom(to.hex);

        fromWorldPos = from.hex.worldPos;
        toWorldPos = toWorldPos_;

        hindranceDRM = 0;
        hasHindrancePointBeenSet = false;

        TestLOS(false);
    }

    /// <summary>
    /// Each listed side index i is the edge from vertex i to vertex i+1 of the target hex. The
    /// first edge the from-to segment crosses becomes the new end point, and TestLOS(true) runs on
    /// the shortened line. If no edge is crossed, including when the list is empty, LOS is denied
    /// at the origin.
    /// </summary>
    public LineOfSight(WW2T ww2t_, Location from_, Location to_, List<int> bypassedHexSides) {

        ww2t = ww2t_;

        from = from_;

        to = to_;

        distance = from.hex.DistanceFrom(to.hex);

        fromWorldPos = from.hex.worldPos;
        toWorldPos = to.hex.worldPos;

        hindranceDRM = 0;

        hasHindrancePointBeenSet = false;

        bool found = false;

        foreach(int hexSideIndex in bypassedHexSides) {

            HexVertex leftHexVertex = to.hex.GetHexVertexByIndex(hexSideIndex);
            // Side 5 wraps round, so it joins vertex 5 to vertex 0.
            int rightIndex = hexSideIndex + 1;
            if(rightIndex > 5)
                rightIndex = 0;
            HexVertex rightHexVertex = to.hex.GetHexVertexByIndex(rightIndex);
            Vector2 intersectionPoint = Vector2.zero;

            found = LineIntersection.DoIntersect(fromWorldPos, toWorldPos, leftHexVertex.worldPos, rightHexVertex.worldPos, ref intersectionPoint);

            if(found) {
                // update toWorldPos
                toWorldPos = intersectionPoint;

                // distance stays the hex-to-hex count set above; only the world end point moved to
                // the crossing.
                TestLOS(true);

                break;
            }
        }

        if(!found) {
            hasLOS = false;
            obstaclePoint = fromWorldPos;
        }

    }

    /// <summary>
    /// Starts from hasLOS = true and only ever clears it. Same-hex pairs (distance 0) see each
    /// other only when they are the same location or IsADJACENT holds. Other pairs are ordered so
    /// that fromHigher has the greater level. A pair inside one building must share a level, and a
    /// factory building switches on factory rules. Finally the linecast hits are scanned for
    /// obstacles and hindrances.
    /// </summary>
    private void TestLOS(bool toHexExcluded) {

        hasLOS = true;

        if(distance == 0) {
            // in the same hex but not to itself !!!
            if(from != to && !from.IsADJACENT(to)) {
                hasLOS = false;
                obstaclePoint = fromWorldPos;
            }
        }
        else {

            Location fromHigher = from;
            Location toLower = to;

            // Example: from level 2 and to level 0 gives 2, which keeps the order; from 0 and to 1
            // gives -1, which swaps the pair and sets isReversed.
            int levelDifference = from.level - to.level;

            bool isSameLevel = false;
            bool isReversed = false;

            bool doFactoryBuildingRulesApply = false;

            if(levelDifference == 0) {

                isSameLevel = true;

            }
            else if(levelDifference < 0) {

                fromHigher = to;
                toLower = from;

                isReversed = true;
            }

            // same building, determine if in factory or not
            if(from.terrain.Is(typeof(Building)) && from.terrain == to.terrain) {

                // in the same level, LOS can be checked

                if(!isSameLevel) {

                    hasLOS = false;
                    obstaclePoint = fromWorldPos;
                }

                if(from.terrain.Is(typeof(FactoryBuilding))) {
                    doFactoryBuildingRulesApply = true;
                }
            }

            if(hasLOS) {

                // now we check the line of sight
                RaycastHit2D[] hits = Physics2D.LinecastAll(fromWorldPos, toWorldPos, 1 << Game.LAYER_MASK_MAP_TERRAIN);

                float hitDistance = 0;
                Hex previousHex = null;

                foreach(RaycastHit2D hit in hits) {
                    Location hitLocation = hit.transform.GetComponent<TerrainLinecastIdentifier>().location;

                    // Measured in hexes from the origin hex, not in world units; IsLOSBlocked
                    // compares it with the hex count in distance.
                    hitDistance = from.hex.DistanceFrom(hitLocation.hex);

                    // True only when the hit location shares its level with both endpoints; the
                    // obstacle test uses it.
                    bool isSameHexLocation = hitLocation.level == from.level && hitLocation.level == to.level;

                    // only used for TerrainHindrance...
                    // not elegant 100%
                    float fromErrorFix = isReversed ? distance - hitDistance : hitDistance;

                    bool isObstacle = hitLocation.terrain.IsObstacle(ww2t, doFactoryBuildingRulesApply, isSameHexLocation);

                    if(isObstacle) {

                        // With toHexExcluded, obstacles in both end hexes are skipped; without it,
                        // only those in the origin hex are skipped.
                        if((toHexExcluded && hitLocation.hex != from.hex && hitLocation.hex != to.hex) || (!toHexExcluded && hitLocation.hex != from.hex)) {

                            float obstacleHeight = Mathf.Floor(hitLocation.hex.GetObstacleHeight());

                            if(IsLOSBlocked(fromHigher, toLower, hitDistance, isReversed, fromErrorFix, obstacleHeight)) {
                                obstaclePoint = hit.point;
                                hasLOS = false;
                                // The first blocking obstacle ends the scan, so hindrances beyond
                                // it are never added to hindranceDRM.
                                break;
                            }
                        }
                    }

                    // hindrances
                    // no need if LOS has been blocked
                    if(hasLOS) {

                        // are there any other hindrances?
                        float fromOtherHindranceCount = 0;

                        // the first hit is the starting hex
                        // no need to check if there are hindrances for the SAME hex
                        if(previousHex != hitLocation.hex && hitLocation.hex.HasOtherTerrainHindrance(doFactoryBuildingRulesApply)) {

                            // check all locations
                            foreach(Location location in hitLocation.hex.locations) {

                                // Every location in the hit hex is checked, not just the hit one.
                                // previousHex keeps a hex's smoke from being counted again for
                                // consecutive hits in the same hex.
                                if(location.HasOtherHindrance()) {

                                    float obstacleLevel = location.GetOtherTerrainHindranceLevel();

                                    if(IsLOSBlocked(fromHigher, toLower, hitDistance, isReversed, fromErrorFix, obstacleLevel)) {

                                        // the location matching the origin location is source of hindrance
                                        fromOtherHindranceCount += location.GetOtherTerrainHindranceStrength(location == from);
                                    }
                                }
                            }

                        }

                        // Inherent terrain hindrance is evaluated per hit. The hex's strength
                        // method is told whether the hit location is the origin or the target.
                        float fromTerrainHindranceCount = 0;

                        if(hitLocation.IsInherentTerrainHindrance(doFactoryBuildingRulesApply)) {

                            float obstacleLevel = hitLocation.GetInherentTerrainHindranceLevel(doFactoryBuildingRulesApply);

                            if(IsLOSBlocked(fromHigher, toLower, hitDistance, isReversed, fromErrorFix, obstacleLevel)) {

                                fromTerrainHindranceCount = hitLocation.hex.GetInherentTerrainHindranceStrength(
                                    doFactoryBuildingRulesApply, 
                                    hitLocation == from, 
                                    hitLocation == to
                                    );
                            }
                        }

                        hindranceDRM += fromTerrainHindranceCount + fromOtherHindranceCount;

                        if(!hasHindrancePointBeenSet && hindranceDRM > 0) {
                            hindrancePoint = hit.point;
                            hasHindrancePointBeenSet = true;
                        }
                    }

                    // Remembers the hex of this hit, so the next hit in the same hex skips the
                    // other-hindrance check.
                    if(previousHex != hitLocation.hex)
                        previousHex = hitLocation.hex;
                }
            }
        }
    }
    /// <summary>
    /// losLength is the hit's hex distance from the origin, and higherToLowerLOSLength is that
    /// distance measured from the higher location. Both ends at or above the obstacle level never
    /// block. Both exactly 0.1 below it always block. Otherwise the code compares distances against
    /// a reach that grows with obstacle level and distance.
    /// </summary>
    private bool IsLOSBlocked(Location fromHigher, Location toLower, float losLength, bool isReversed, float higherToLowerLOSLength, float obstacleLevel) {

        bool isBlocked = false;

        // A negative value means that location lies below the obstacle's level.
        float fromHigherHeightFromObstacle = fromHigher.level - obstacleLevel;
        float toLowerHeightFromObstacle = toLower.level - obstacleLevel;

        if(fromHigherHeightFromObstacle >= 0 && toLowerHeightFromObstacle >= 0) {
            // one unit located on top of obstacle or both units located above obstacle
        }
        else if(fromHigherHeightFromObstacle == -0.1f && toLowerHeightFromObstacle == -0.1f) {
            // both units occupy the same level/terrain (e.g. road or grain)
            isBlocked = true;
        }
        else {

            // Reach in hexes from the lower location, never below 1. Example: obstacle 1, length
            // 3, levels 2 and 0 give 2 + 0 - 2 - 0 + 1 = 1. With distance 6 and no reversal, a hit
            // 5 hexes out blocks (5 + 1 >= 6), but a hit 3 hexes out does not.
            float heightDifferenceDistance = Mathf.Max(2 * obstacleLevel + Mathf.Floor(higherToLowerLOSLength / 5) - fromHigher.level - toLower.level + 1, 1);

            // When reversed the lower location is the origin, so losLength itself is compared.
            // Otherwise the hit's remaining distance to the target is compared, by way of
            // losLength + reach >= distance.
            bool isToLowerQualifiedForHindrance = isReversed ? heightDifferenceDistance >= losLength : losLength + heightDifferenceDistance >= distance;

            // one or both of the units located beneath an obstacle
            if((fromHigherHeightFromObstacle < 0 && toLowerHeightFromObstacle < 0) || isToLowerQualifiedForHindrance) {
                isBlocked = true;
            }
        }

        return isBlocked;
    }
}

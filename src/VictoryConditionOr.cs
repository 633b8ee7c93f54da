/*
 * Boolean victory condition that passes when any listed condition passes, and reports the combined
 * locations of every listed condition.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionOr : AVictoryConditionBool {
    
    //Any one condition must be true to pass
    public List<AVictoryConditionBool> orConditions;

    public VictoryConditionOr() { }

    //constructor that passes list of Or conditions
    public VictoryConditionOr(List<AVictoryConditionBool> orConditions_) {
        orConditions = orConditions_;
    }

    public override bool Test(WW2T ww2t) {
        bool test = false;
        // Stops at the first passing condition, so later ones are not tested; an empty list yields
        // false.
        foreach (AVictoryConditionBool condition in orConditions) {
            if (condition.Test(ww2t)) {
                test = true;
                break;
            }
        }

        return test;
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        List<Location> locs = new List<Location>();
        foreach (AVictoryConditionBool condition in orConditions) {
            // Locations are gathered from all conditions, whether or not they pass.
            locs.AddRange(condition.GetLocations(ww2t));
        }

        return locs;
    }
}

/*
 * Boolean victory condition that is true when the first numeric condition's value is at least the
 * second's, both evaluated against the same game state.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionGreaterEquals : AVictoryConditionBool {

    public AVictoryConditionNumber conditionA;
    public AVictoryConditionNumber conditionB;

    public VictoryConditionGreaterEquals() { }

    public VictoryConditionGreaterEquals(AVictoryConditionNumber conditionA_, AVictoryConditionNumber conditionB_) {
        conditionA = conditionA_;
        conditionB = conditionB_;
    }

    public override bool Test(WW2T ww2t) {
        // Both sides are recomputed on each test, and equal values pass, for example 10 >= 10.
        return conditionA.Compute(ww2t) >= conditionB.Compute(ww2t);
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        List<Location> locs = new List<Location>();
        locs.AddRange(conditionA.GetLocations(ww2t));
        locs.AddRange(conditionB.GetLocations(ww2t));
        return locs;
    }
}

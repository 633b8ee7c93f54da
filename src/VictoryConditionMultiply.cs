/*
 * Numeric victory condition that scales another numeric condition's value by a fixed integer
 * factor and reports that condition's locations unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionMultiply : AVictoryConditionNumber {

    public AVictoryConditionNumber multiplyCondition;
    public int factor;

    public VictoryConditionMultiply() { }

    public VictoryConditionMultiply(int factor_, AVictoryConditionNumber multiplyCondition_) {
        factor = factor_;
        multiplyCondition = multiplyCondition_;
    }

    public override int Compute(WW2T ww2t) {
        // For example, an inner value of 3 with a factor of 2 gives 6.
        return multiplyCondition.Compute(ww2t) * factor;
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        return multiplyCondition.GetLocations(ww2t);
    }
}

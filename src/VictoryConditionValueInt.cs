/*
 * Numeric victory condition that always returns a fixed integer, acting as a constant operand, and
 * has no locations.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionValueInt : AVictoryConditionNumber {
	
    public int value;

    public VictoryConditionValueInt() { }

    public VictoryConditionValueInt(int value_) {
        value = value_;
    }

    override public int Compute(WW2T ww2t) {
        return value;
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        return new List<Location>();
    }
}

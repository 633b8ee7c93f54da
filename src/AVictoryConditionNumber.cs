using System.Collections.Generic;
using System.Xml.Serialization;

// A number that victory conditions compare.
[XmlInclude(typeof(VictoryConditionMultiply))]
[XmlInclude(typeof(VictoryConditionValueInt))]
[XmlInclude(typeof(AVictoryConditionObjectiveNumber))]
public abstract class AVictoryConditionNumber {

    public abstract int Compute(WW2T ww2t);

    public abstract List<Location> GetLocations(WW2T ww2t);
}

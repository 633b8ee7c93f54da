using System.Collections.Generic;
using System.Xml.Serialization;

// A victory condition that holds or not; Scenario.victoryCondition tests whether the scenario attacker won.
// The XmlIncludes let scenario files name the concrete conditions (xsi:type).
[XmlInclude(typeof(VictoryConditionGreaterEquals))]
[XmlInclude(typeof(VictoryConditionOr))]
[XmlInclude(typeof(AVictoryConditionObjectiveBool))]
public abstract class AVictoryConditionBool {

    public abstract bool Test(WW2T ww2t);

    public abstract List<Location> GetLocations(WW2T ww2t);
}

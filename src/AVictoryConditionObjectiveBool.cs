using System.Collections.Generic;
using System.Xml.Serialization;

// A condition on the map for one side (player: scenarioAttacker or scenarioDefender); data holds its
// arguments, e.g. the hex x, y or the terrainID of a building.
[XmlInclude(typeof(VictoryConditionObjectiveControlBuilding))]
[XmlInclude(typeof(VictoryConditionObjectiveControlHex))]
public abstract class AVictoryConditionObjectiveBool : AVictoryConditionBool {

    public string player;
    public List<object> data;
}

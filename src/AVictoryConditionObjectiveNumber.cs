using System.Collections.Generic;
using System.Xml.Serialization;

// A number counted for one side (player: scenarioAttacker or scenarioDefender); data holds its arguments.
[XmlInclude(typeof(VictoryConditionObjectiveUnbrokenSquadEquivalent))]
public abstract class AVictoryConditionObjectiveNumber : AVictoryConditionNumber {

    public string player;
    public List<object> data;
}

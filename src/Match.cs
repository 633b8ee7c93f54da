using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;


// Match. A match keeps the current scenario/game and a reference to the last scenario/game saved under this Match.
// When reloading a match, you reload a scenario/game, not the Match.
public class Match : AbstractFact {
    // name. Match name. Attribute for saving.
    public string name;
	
	//scenarioName. Scenario name that is loaded in the match
	public string scenarioName;
	
	// lastAutosave. Scenario.SaveGame name of the last autosaved game
	public string lastAutosave;
	
	// lastSave. Scenario.SaveGame name of the last saved game
	public string lastSave;

	// hostRole. Tell who the host is (Attacker or Defender)
	public string hostRole;
	
	// scenario. Scenario being played
	[XmlIgnore]
	public Scenario scenario;
	// scenarioFileName. File name of the scenario to load. It is not scenarioMD5 which is used for version control of the scenario
	[XmlIgnore]
	public string scenarioFileName;
	
	[XmlIgnore]
	public bool isTransient;
	
    public Match() {
		isTransient = false;
    }
	
	public Match(string name_, string scenarioName_, string hostRole_, bool isClient_) {
		name = name_;
		scenarioName = scenarioName_;
		hostRole = hostRole_;
		lastAutosave = string.Empty;
		lastSave = string.Empty;
		isTransient = isClient_;
	}

    public Match(string name_, string scenarioName_, string hostRole_) {
		name = name_;
		scenarioName = scenarioName_;
		hostRole = hostRole_;
		lastAutosave = string.Empty;
		lastSave = string.Empty;
		isTransient = false;
	}
	 
    public override void IsInitialized() {
		base.IsInitialized();
        // Only scenario is a fact
		ww2t.scenario = scenario;
        ww2t.Add(scenario);
    }
    
    public override void Remove() {
        ww2t.Remove(scenario);
    }


    // SaveMatchAs. Save match after changing its name
    public static void SaveAs(Match match, string name, ViewManager vM, ref string scenarioMD5) {

		match.name = name;
		Match.Save(match, vM, ref scenarioMD5, false);
	}
	
	// Save. Save match. Works within ww2t, no game UI.
	public static void Save(Match match, ViewManager vM, ref string scenarioMD5, bool isAutosave) {
       
        vM.Log("Saving Match...");
        //saveName. Name used for save. Prepare it, even if it is not to be used (when saving a match). Save scenario => save name of scenario in match
        string saveName = string.Empty;
        
        if(match.scenario != null) {
            string actorArchive = match.scenario.attacker == WW2T.ACTOR_ATTACKER ? "a": "d";
            saveName = match.name + "_" + match.scenario.name + "_" + match.scenario.turn + "_" + match.scenario.phaseName.Replace(' ','_') + "_" + actorArchive + "_" + match.scenario.commandIndex;
            saveName = saveName.Trim();
			// Saving game
			
			Scenario.SaveScenario(match.scenario, isAutosave ? Game.CONFIG[Game.CONFIG_DIR_AUTOSAVE] :
                                  Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], 
                                  saveName, vM, ref scenarioMD5);
        }
		
		if(!match.isTransient) {
			
			if(isAutosave) {
				match.lastAutosave = saveName;
			} else {
				match.lastSave = saveName;
			}
				
			// Saving match according to hotseat or network mode
			if(vM.game.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
				vM.game.ww2t.webService.SaveMatch(match.name, match.lastSave, match.lastAutosave);
			} else {
				string s = Game.SerializeObject(match, new XmlSerializer(typeof(Match)));
                using (StreamWriter sw = new StreamWriter(Game.CONFIG[Game.CONFIG_DIR_MATCHES] + match.name)){
					sw.Write(s);
				}

			}
		}

        vM.Log("Match saved");
		
    }
    
     // Load. Load match. Works within ww2t. No game UI.
	public static Match Load(ViewManager vM, string name, ref string scenarioMD5, bool fromAutosave) {

        vM.Log("Loading Match... ");
        string resultSerializedMatch;
		
		using (StreamReader sr = new StreamReader(Path.Combine(Game.CONFIG[Game.CONFIG_DIR_MATCHES], name))){
			resultSerializedMatch = sr.ReadToEnd();
		}

		Match resultMatch = (Match)Game.DeserializeObject(resultSerializedMatch, new XmlSerializer(typeof(Match)));
		
		resultMatch.scenarioFileName = resultMatch.scenarioName;
		string fileDirectory = Game.CONFIG[Game.CONFIG_DIR_SCENARIOS];
		if(resultMatch.lastSave != string.Empty) { //If there is a save, scenarioName is not used. It is used only when loading the match from scratch
			resultMatch.scenarioFileName = resultMatch.lastSave;
			fileDirectory = Game.CONFIG[Game.CONFIG_DIR_SCENARIOS];
		}
		
		if(fromAutosave && resultMatch.lastAutosave != string.Empty) {
			resultMatch.scenarioFileName = resultMatch.lastAutosave;
			fileDirectory = Game.CONFIG[Game.CONFIG_DIR_AUTOSAVE];
		}
		
		 // Only scenarios are facts
        resultMatch.scenario = Scenario.LoadScenario(resultMatch.scenarioFileName, vM, ref scenarioMD5, fileDirectory);
		
        vM.Log("Match loaded");
		return resultMatch;
    }
}

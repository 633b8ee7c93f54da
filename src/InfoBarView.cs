/*
 * Builds the info bar as a row of text labels under this object's transform, recreated from
 * prefabs on every mode or phase change. Each Enable method first clears the old labels, adds one
 * label per item in a fixed list, writes text and colours, then appends a spacer. Menu modes use
 * the short list with blank scenario and phase; every scenario phase rebuilds the long list from
 * the shared game state under vM.game.ww2t. SetInfoBarInput must run before any Enable method,
 * because it creates the label dictionary that Clear and AddLabels use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InfoBarView : AbstractView {
    /// <summary>
    /// No method calls SetLabel with this key, so the label keeps this text, which AddLabels gives
    /// it as its initial value.
    /// </summary>
    public const string TEXT_VERSION="WW2T\nv0.1.61a";
    public const string TEXT_MODE="Mode";
	public const string TEXT_MATCH="Match";
	public const string TEXT_SCENARIO="Scenario";
	public const string TEXT_TURN="Turn";
	public const string TEXT_PHASE="Phase";
	public const string TEXT_ATTACKER="Attacker";
	public const string TEXT_DEFENDER="Defender";
	public const string TEXT_VICTORY="Attacker wins";
	public const string TEXT_PLAYER="Player";
    public GameObject infoBarTextPrefab;
    public GameObject uiSpacerPrefab;
    private InfoBarInput infoBarInput;
    private Image backgroundImage;
    /// <summary>
    /// Keys are the item strings above; Dictionary.Add throws on a duplicate key, so Clear must
    /// empty it before labels are added again.
    /// </summary>
    private Dictionary<string, Text> labels;
    private GameObject spacer;

    /// <summary>
    /// Array order sets the order in which labels are parented, and so their order in the bar.
    /// </summary>
    private static string[] ITEMS_MAIN={
        TEXT_VERSION,
        TEXT_MODE,
        TEXT_SCENARIO,
        TEXT_PHASE
    };
    private static string[] ITEMS_RALLY={
        TEXT_VERSION,
        TEXT_MODE,
        TEXT_MATCH,
        TEXT_SCENARIO,
        TEXT_TURN,
        TEXT_PHASE,
        TEXT_ATTACKER,
        TEXT_DEFENDER,
        TEXT_VICTORY,
        TEXT_PLAYER
    };
    // COLORS
    private static Color COLOR_ACTIVE_PLAYER=new Color(Color.green.r, Color.green.g, Color.green.b, 0.4f);
    private static Color COLOR_INACTIVE_PLAYER=new Color(Color.red.r, Color.red.g, Color.red.b, 0.4f);
    private static Color COLOR_NON_SCENARIO=new Color(Color.white.r, Color.white.g, Color.white.b, 0.4f);
    private void Awake(){
        // If the panel path is not found, Find returns null and GetComponent throws here.
        backgroundImage = GameObject.Find("Canvas/Layout/Panel InfoBar").GetComponent<Image>();
	}
    public void SetInfoBarInput(InfoBarInput iI){
		infoBarInput=iI;
		labels=new Dictionary<string, Text>();
    }
    // ---------------------------------------------
	// GUI creation and disposal
	public void EnableMainMenu(){
        // Clearing first is required, since AddLabels would throw when it adds keys that are still
        // present.
        Clear();
        // Only the main menu hides these three panels held by vM.
        vM.fileInspector.SetActive(false);
        vM.webService.SetActive(false);
        vM.createMatch.SetActive(false);
        AddLabels(ITEMS_MAIN);
        SetLabel(TEXT_MODE, "Mode\nMenu", Color.white);
        SetLabel(TEXT_SCENARIO, string.Empty, Color.white);
        SetLabel(TEXT_PHASE, string.Empty, Color.white);
        AddSpacer();
    }
    public void EnableScenarioPlayerMenu(){
        Clear();
        AddLabels(ITEMS_MAIN);
        SetLabel(TEXT_MODE, "Mode\nScenario Player", Color.white);
        SetLabel(TEXT_SCENARIO, string.Empty, Color.white);
        SetLabel(TEXT_PHASE, string.Empty, Color.white);
        AddSpacer();
    }
    public void EnableScenarioEditorMenu(){
        Clear();
        AddLabels(ITEMS_MAIN);
        SetLabel(TEXT_MODE, "Mode\nScenario Editor", Color.white);
        SetLabel(TEXT_SCENARIO, string.Empty, Color.white);
        SetLabel(TEXT_PHASE, string.Empty, Color.white);
        AddSpacer();
    }
    public void EnableMapEditorMenu(){
        Clear();
        AddLabels(ITEMS_MAIN);
        SetLabel(TEXT_MODE, "Mode\nMap Editor", Color.white);
        SetLabel(TEXT_SCENARIO, string.Empty, Color.white);
        SetLabel(TEXT_PHASE, string.Empty, Color.white);
        AddSpacer();
    }
	private void SetScenarioLabels(){
		Clear();
        AddLabels(ITEMS_RALLY);
		SetLabel(TEXT_MODE, "Mode\nScenario", Color.white);
		// Unlike the menu modes, scenario mode fills every label except the version from live
		// scenario state.
		SetLabel(TEXT_MATCH, "Match\n"+vM.game.ww2t.match.name, Color.white);
        SetLabel(TEXT_SCENARIO, "Scenario\n"+vM.game.ww2t.scenario.name, Color.white);
		// Turn is shown from 1: turn 0 with maxTurns 6 and commandIndex 3 reads "Turn\n1 of 6
		// (3)".
		SetLabel(TEXT_TURN, "Turn\n"+(vM.game.ww2t.scenario.turn+1)+" of "+vM.game.ww2t.scenario.maxTurns+" ("+vM.game.ww2t.scenario.commandIndex+")", Color.white);
		SetLabel(TEXT_PHASE, "Phase\n"+vM.game.ww2t.scenario.phaseName, Color.white);
		// If the attacker side is the scenario's attacker, sanAttacker is shown; otherwise
		// sanDefender. The defender line below applies the mirror rule.
		SetLabel(TEXT_ATTACKER, "Attacker\n"+vM.game.ww2t.scenario.GetNationalityBySide(vM.game.ww2t.scenario.attacker)+" {SAN "+(vM.game.ww2t.scenario.attacker==Scenario.SCENARIO_ATTACKER? vM.game.ww2t.scenario.sanAttacker: vM.game.ww2t.scenario.sanDefender)+"}", Color.white);
		SetLabel(TEXT_DEFENDER, "Defender\n"+vM.game.ww2t.scenario.GetNationalityBySide(vM.game.ww2t.scenario.defender)+" {SAN "+(vM.game.ww2t.scenario.defender==Scenario.SCENARIO_DEFENDER? vM.game.ww2t.scenario.sanDefender: vM.game.ww2t.scenario.sanAttacker)+"}", Color.white);
		// The victory condition is tested on every rebuild, so the label reflects the state at the
		// time of the call.
		bool isVictory=vM.game.ww2t.scenario.victoryCondition.Test(vM.game.ww2t);
		SetLabel(TEXT_VICTORY, "Attacker wins\n"+(isVictory? "Yes": "No"), Color.white);
		SetLabel(TEXT_PLAYER, "Player\n"+vM.game.ww2t.scenario.GetNationalityBySide(vM.game.ww2t.guiActor), Color.white);
    }
    /// <summary>
    /// All phase methods produce the same bar; what differs by phase comes from scenario.phaseName.
    /// </summary>
    public void EnableScenarioSetupMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioRallyMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioPrepFireMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioMovementMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioDefensiveFireMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioAdvancingFireMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioRoutMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioAdvanceMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
    public void EnableScenarioCloseCombatMenu(string actor){
        SetScenarioLabels();
        AddSpacer();
    }
	// ---------------------------------------------
    // PLAYER SWITCHING
	public void SwitchPlayer(){
        // Only updates the text, so the TEXT_PLAYER label must exist; after a menu-mode rebuild
        // this lookup throws KeyNotFoundException.
        labels[TEXT_PLAYER].text="Player\n"+vM.game.ww2t.scenario.GetNationalityBySide(vM.game.ww2t.guiActor);
	}
	// ---------------------------------------------
    // LABELS: Add, Clear and Set
    private void AddSpacer(){
        // Added after the labels, so the spacer is the last child in the bar.
        spacer=(GameObject)UnityEngine.Object.Instantiate(uiSpacerPrefab);
        spacer.transform.SetParent(this.transform,false);
    }
    private void AddLabels(string[] items){
		foreach(string item in items){
			// Parenting with worldPositionStays false keeps the prefab's local layout values.
			GameObject temp=(GameObject)UnityEngine.Object.Instantiate(infoBarTextPrefab);
			Text tempText=temp.GetComponent<Text>();
			labels.Add(item, tempText);	
			temp.transform.SetParent(this.transform,false);
			temp.GetComponent<Text>().text=item;
		}
    }
    private void Clear(){
		foreach(KeyValuePair<string, Text> temp in labels){
            // Destroy takes effect at the end of the frame, but labels.Clear removes the
            // references at once, so new labels with the same keys can be added in the same frame.
            UnityEngine.Object.Destroy(temp.Value.gameObject);
        }
        labels.Clear();
        UnityEngine.Object.Destroy(spacer);
    }
    private void SetLabel(string item, string text, Color color){
        // Throws KeyNotFoundException if item is not in the current label set.
        labels[item].text=text;
        labels[item].color=color;
    }
    /// <summary>
    /// Rebuilds the scenario labels, then tints the panel: white outside scenario mode; red if the
    /// GUI actor's side has already ended the phase, or if neither that actor nor ACTOR_BOTH is the
    /// scenario's current actor; green otherwise.
    /// </summary>
    public void ShowActivePlayerColor(){
        if (vM.game.ww2t.ww2tmode==WW2TMode.Scenario){
            SetScenarioLabels();
            bool phaseEnded=false;
            if (vM.game.ww2t.guiActor==vM.game.ww2t.scenario.attacker && vM.game.ww2t.scenario.attackerHasEndedPhase){
                phaseEnded=true;
            } else if (vM.game.ww2t.guiActor==vM.game.ww2t.scenario.defender && vM.game.ww2t.scenario.defenderHasEndedPhase){
                phaseEnded=true;
            }
            if (!phaseEnded){
                if (vM.game.ww2t.scenario.actor==vM.game.ww2t.guiActor || vM.game.ww2t.scenario.actor==WW2T.ACTOR_BOTH){
                    backgroundImage.color=COLOR_ACTIVE_PLAYER;
                } else {
                    backgroundImage.color=COLOR_INACTIVE_PLAYER;
                }
            } else {
                backgroundImage.color=COLOR_INACTIVE_PLAYER;
            }
        } else {
            backgroundImage.color=COLOR_NON_SCENARIO;
        }
    }
    // ---------------------------------------------
    // LOGGING
    public override void Log(string output){
    }
    public override void Log(string output, int logType){
    }
}

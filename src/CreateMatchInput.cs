using UnityEngine;
using UnityEngine.UI;

public class CreateMatchInput : MonoBehaviour, InputInterface {
    public InputField inputFieldCreateMatchScenario;

    private InputManager iM;
    private CreateMatchView createMatchView;
    private InputField inputFieldCreateMatchName;
    private Button buttonCreateMatchRoleAttacker;
    private Button buttonCreateMatchRoleDefender;

    private static bool DONT_LOG = false;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
        }

    public void SetCreateMatchView(CreateMatchView createMatchView_) {
        createMatchView = createMatchView_;
        }

    // Called once, the first time the panel is shown (it is active then).
    public void SetInputFields() {
        string dialogName = "/Canvas/Layout/Center/Center/Spacer/Create Match/Create Match Dialog";
        inputFieldCreateMatchName = GameObject.Find(dialogName + "/Match Name Input").GetComponent<InputField>();
        inputFieldCreateMatchScenario = GameObject.Find(dialogName + "/Scenario Input").GetComponent<InputField>();
        buttonCreateMatchRoleAttacker = GameObject.Find(dialogName + "/Role Attacker").GetComponent<Button>();
        buttonCreateMatchRoleDefender = GameObject.Find(dialogName + "/Role Defender").GetComponent<Button>();
        buttonCreateMatchRoleAttacker.GetComponentInChildren<Text>().text = "Attacker";
        buttonCreateMatchRoleDefender.GetComponentInChildren<Text>().text = "Defender";
        buttonCreateMatchRoleAttacker.onClick.AddListener(() => CreateMatchSelectAttacker());
        buttonCreateMatchRoleDefender.onClick.AddListener(() => CreateMatchSelectDefender());
        }

    public void ResetCreateMatchInput() {
        inputFieldCreateMatchName.text = string.Empty;
        inputFieldCreateMatchScenario.text = string.Empty;
        CreateMatchSelectAttacker();
        }

    public void CreateMatchSelectAttacker() {
        createMatchView.playerTypeSelected = Scenario.SCENARIO_ATTACKER;
        buttonCreateMatchRoleAttacker.interactable = false;
        buttonCreateMatchRoleDefender.interactable = true;
        }

    public void CreateMatchSelectDefender() {
        createMatchView.playerTypeSelected = Scenario.SCENARIO_DEFENDER;
        buttonCreateMatchRoleAttacker.interactable = true;
        buttonCreateMatchRoleDefender.interactable = false;
        }

    public void OnPointerEnter(string item) {
        }

    public void OnPointerExit(string item) {
        }

    public void Clicked(string item) {
        switch (item) {
            case CreateMatchView.BUTTON_SELECT_SCENARIO:
                iM.ww2t.game.vM.fileInspector.SetActive(true);
                iM.ww2t.game.vM.Display("EnableScenarioSelectMenu", new object[]{ Game.CONFIG[Game.CONFIG_DIR_SCENARIOS] });
                break;
            case CreateMatchView.BUTTON_CREATE_MATCH:
                CreateMatch();
                break;
            case CreateMatchView.BUTTON_CANCEL:
                iM.ww2t.game.vM.createMatch.SetActive(false);
                iM.ww2t.game.vM.fileInspector.SetActive(true);
                iM.ww2t.game.vM.Display("EnableMatchLoadMenu", new object[]{ Game.CONFIG[Game.CONFIG_DIR_MATCHES] });
                break;
            }
        }

    // The match is saved under its name; with no name typed, the scenario's name is used.
    private void CreateMatch() {
        string scenarioName = inputFieldCreateMatchScenario.text.Trim();
        string matchName = inputFieldCreateMatchName.text.Trim();
        if (matchName == string.Empty) {
            matchName = scenarioName;
            }
        if (scenarioName != string.Empty) {
            iM.ww2t.game.vM.createMatch.SetActive(false);
            iM.ww2t.Do(WW2T.ACTOR_ENGINE, "CreateMatch", new object[]{ matchName, scenarioName, createMatchView.playerTypeSelected }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, true);
            }
        }
    }

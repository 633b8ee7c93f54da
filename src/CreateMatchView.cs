/*
 * Builds the create-match navigation buttons, forwards their clicks to CreateMatchInput, and
 * copies a chosen file name into the scenario field. SetCreateMatchInput must run before
 * EnableCreateMatchMenu, because it creates the buttons dictionary. The first
 * EnableCreateMatchMenu then finds the navigation section and sets up the input fields, and later
 * calls skip that step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreateMatchView : AbstractView {
    public const string BUTTON_CREATE_MATCH = "Create Match";
    public const string BUTTON_SELECT_SCENARIO = "Select Scenario";
    public const string BUTTON_CANCEL = "Cancel";
    public GameObject createMatchButtonPrefab;
    public string playerTypeSelected;

    /// <summary>
    /// Buttons are parented in this order, so this is their order in the navigation section.
    /// </summary>
    private static string[] BUTTONS = {BUTTON_CANCEL, BUTTON_SELECT_SCENARIO, BUTTON_CREATE_MATCH};

    private CreateMatchInput createMatchInput;
    private Dictionary<string, Button> buttons;
    private InputManager inputManager;
    private Transform navigationSection;
    private bool isFirstTimeCalled;

    private void Awake() {
        }

    public void SetCreateMatchInput(CreateMatchInput createMatchInput_) {
        createMatchInput = createMatchInput_;
        buttons = new Dictionary<string, Button>();
        isFirstTimeCalled = true;
        }

    public void EnableCreateMatchMenu() {
        // Destroys the previous buttons first; without this, AddButtons would add keys that
        // already exist in the dictionary and throw.
        Reset();
        if (isFirstTimeCalled) {
            string navName = "/Canvas/Layout/Center/Center/Spacer/Create Match";
            navigationSection = GameObject.Find(navName + "/Navigation").transform;
            createMatchInput.SetInputFields();
            isFirstTimeCalled = false;
            }
        AddButtons(BUTTONS);
        createMatchInput.ResetCreateMatchInput();
        }

    public void FileSelected(string filename) {
        // A selection that arrives while this view's GameObject is inactive leaves the scenario
        // field unchanged.
        if (this.gameObject.activeSelf) {
            vM.fileInspector.SetActive(false);
            createMatchInput.inputFieldCreateMatchScenario.text = filename;
            }
        }

    private void AddButtons(string[] items) {
        foreach (string item in items) {
            GameObject go = Instantiate(createMatchButtonPrefab);
            Button button = go.GetComponent<Button>();
            buttons.Add(item, button);
            go.transform.SetParent(navigationSection, false);
            go.GetComponentInChildren<Text>().text = item;
            string id = item;
            // Each button's listener passes its own label to Clicked, and its ButtonEventHandler
            // gets the same label.
            button.onClick.AddListener(() => createMatchInput.Clicked(id));
            go.GetComponent<ButtonEventHandler>().Initialize(createMatchInput, item);
            }
        }

    private void Reset() {
        RemoveButtons();
        }


    private void RemoveButtons() {
        foreach (KeyValuePair<string, Button> kvp in buttons) {
            Destroy(kvp.Value.gameObject);
            }
        buttons.Clear();
        }

    /// <summary>
    /// Labels with no current button are ignored rather than throwing.
    /// </summary>
    public void DisableButton(string item) {
        if (buttons.ContainsKey(item)) {
            buttons[item].interactable = false;
            }
        }

    public void EnableButton(string item) {
        if (buttons.ContainsKey(item)) {
            buttons[item].interactable = true;
            }
        }

    public override void Log(string output) {
        }

    public override void Log(string output, int logType) {
        }
    }

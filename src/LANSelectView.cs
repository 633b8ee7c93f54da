/*
 * Builds the LAN role-selection dialog: Awake finds fixed scene objects by path and wires the two
 * role buttons to the input object, and SetLANSelectInput must run before the other public methods
 * because it creates the button dictionary. EnableScenarioLANSelectMenu rebuilds the OK and Cancel
 * buttons from a prefab under the navigation bar and presets the role. Select then swaps which
 * role button can be pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class LANSelectView : AbstractView
{
    public const string BUTTON_OK = "OK";
    public const string BUTTON_CANCEL = "Cancel";


    /// <summary>
    /// Each entry becomes one navigation button keyed by its label, so a duplicate entry would make
    /// Dictionary.Add throw.
    /// </summary>
    private static string[] BUTTONS = { BUTTON_OK, BUTTON_CANCEL };

    public GameObject lanSelectButtonPrefab;
    /// <summary>
    /// Holds the role value last passed to Select, or the default set by
    /// EnableScenarioLANSelectMenu.
    /// </summary>
    public string playerTypeSelected;
    private LANSelectInput lanSelectInput;
    private Dictionary<string, Button> buttons;
    private InputManager inputManager;
    private Transform navigationBar;

    private Button attackerButton;
    private Button defenderButton;



    // Methods
    // ------------------------------------------------------------

    void Awake()
    {
        // If any path is missing, Find returns null and the following member access throws.
        string path = "/Canvas/Layout/Center/Center/Spacer/LAN Role Select";
        navigationBar = GameObject.Find(path+"/Navigation").transform;
        attackerButton = GameObject.Find(path+"/LAN Role Dialog/LAN Type/Type Attacker").GetComponent<Button>();
        defenderButton = GameObject.Find(path+"/LAN Role Dialog/LAN Type/Type Defender").GetComponent<Button>();

        // The lambdas read the lanSelectInput field at click time, so the input may be assigned
        // after Awake, but a click before SetLANSelectInput throws.
        attackerButton.onClick.AddListener(() => lanSelectInput.SelectAttacker());
        defenderButton.onClick.AddListener(() => lanSelectInput.SelectDefender());
    }

    public void SetLANSelectInput(LANSelectInput lanSelectInput_)
    {
        this.lanSelectInput = lanSelectInput_;
        this.buttons = new Dictionary<string, Button>();
    }
    public void EnableScenarioLANSelectMenu()
    {
        // Destroying the previous buttons first keeps repeated calls from stacking buttons or
        // adding an existing key.
        Reset();
        AddButtons(BUTTONS);
        // Matches what Select does for the preset role: that role's button is disabled and the
        // other enabled.
        attackerButton.interactable = false;
        defenderButton.interactable = true;
        playerTypeSelected = Scenario.SCENARIO_ATTACKER;

    }

    private void Reset()
    {
        RemoveButtons();
    }

    private void AddButtons(string[] items)
    {
        foreach (string s in items)
        {
            GameObject newButton = GameObject.Instantiate(lanSelectButtonPrefab);
            Button button = newButton.GetComponent<Button>();
            buttons.Add(s, button);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position.
            newButton.transform.SetParent(navigationBar, false);

            newButton.GetComponentInChildren<Text>().text = s;
            String tmp = s;
            // Both Clicked and the event handler receive the button's own label as its key.
            button.onClick.AddListener(() => lanSelectInput.Clicked(tmp));
            newButton.GetComponent<ButtonEventHandler>().Initialize(lanSelectInput, tmp);
        }
    }
    private void RemoveButtons()
    {
        foreach (KeyValuePair<string, Button> kvp in buttons)
        {
            // Destroy takes effect later in the frame, but the dictionary is cleared at once so
            // the same keys can be added again immediately.
            GameObject.Destroy(kvp.Value.gameObject);
        }
        buttons.Clear();
    }

    public void DisableButton(string item)
    {
        // Labels with no button are ignored.
        if (buttons.ContainsKey(item))
        {
            buttons[item].interactable = false;
        }
    }
    public void EnableButton(string item)
    {
        if (buttons.ContainsKey(item))
        {
            buttons[item].interactable = true;
        }
    }

    public void Select(string playerTypeSelected_)
    {
        playerTypeSelected = playerTypeSelected_;
        // Any value other than this constant is treated as the other role.
        if (playerTypeSelected == Scenario.SCENARIO_ATTACKER)
        {
            defenderButton.interactable = true;
            attackerButton.interactable = false;
        }
        else
        {
            defenderButton.interactable = false;
            attackerButton.interactable = true;
        }
    }


    /// <summary>
    /// Both Log overrides are empty, so messages sent to this view are dropped.
    /// </summary>
    public override void Log(string output)
    {

    }

    public override void Log(string output, int logType)
    {

    }
}

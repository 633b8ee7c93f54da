/*
 * Lists the files of a directory as clickable lines that show each name and last write time, under
 * a navigation bar whose buttons depend on which menu is opened. Each Enable...Menu call clears
 * the previous listing and buttons, adds its own button set and lists directoryPath. Clicks on
 * buttons and lines go to FileExplorerInput. SelectFile then records the chosen name, fills the
 * input field, enables the load buttons and passes the name on through vM. SetFileExplorerInput
 * must run before any menu opens, because it creates the button dictionary and the line list.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FileExplorerView : AbstractView {
    public const string BUTTON_LOAD = "Load";
    public const string BUTTON_LOAD_AUTOSAVE = "Load from Autosave";
    public const string BUTTON_CREATE = "Create";
    public const string BUTTON_CANCEL = "Cancel";
    public const string BUTTON_LOAD_LOG = "Load Log";
    public const string BUTTON_WRITE_LOG = "Start Log";
    public const string BUTTON_SAVE_MATCH_AS = "Save Match As";
    public GameObject fileExplorerButtonPrefab;
    public GameObject fileExplorerLinePrefab;
    public GameObject fileExplorerColumnPrefab;
    public string fileSelected;
    public InputField inputField;

    /// <summary>
    /// Each array is the button set and button order for one menu, with Cancel first in all of
    /// them.
    /// </summary>
    private static string[] ITEMS_LOAD_MATCH = {BUTTON_CANCEL, BUTTON_LOAD, BUTTON_LOAD_AUTOSAVE, BUTTON_CREATE};
    private static string[] ITEMS_LOAD_SCENARIO = {BUTTON_CANCEL, BUTTON_LOAD};
    private static string[] ITEMS_SELECT_SCENARIO = {BUTTON_CANCEL};
    private static string[] ITEMS_LOAD_LOG = {BUTTON_CANCEL, BUTTON_LOAD_LOG};
    private static string[] ITEMS_WRITE_LOG = {BUTTON_CANCEL, BUTTON_WRITE_LOG};
    private static string[] ITEMS_SAVE_MATCH_AS = {BUTTON_CANCEL, BUTTON_SAVE_MATCH_AS};
    private FileExplorerInput fileExplorerInput;
    private Dictionary<string, Button> buttons;
    private InputManager inputManager;
    private Transform navigationBar;
    private Transform scrollRect;
    private string directoryPath;
    private List<string> filesOfDirectory;
    /// <summary>
    /// Line objects of the current listing; Reset destroys them when a menu reopens.
    /// </summary>
    private List<GameObject> lines;

    private void Awake() {
        string navName = "/Canvas/Layout/Center/Center/Spacer/File Inspector";
        navigationBar = GameObject.Find(navName + "/File Inspector Navigation").transform;
        scrollRect = GameObject.Find(navName + "/File Inspector Background/Scroll Rect File Inspector/Scroll Rect Content").transform;
        inputField = GameObject.Find(navName + "/File Inspector Input").GetComponent<InputField>();
        }

    public void SetFileExplorerInput(FileExplorerInput fileExplorerInput_) {
        fileExplorerInput = fileExplorerInput_;
        buttons = new Dictionary<string, Button>();
        lines = new List<GameObject>();
        }

    public void EnableMatchLoadMenu(string directoryPath_) {
        // Every menu hides the close-combat inspector before showing the listing.
        vM.closeCombatInspector.SetActive(false);
        Reset();
        AddButtons(ITEMS_LOAD_MATCH);
        // Load and Load from Autosave stay disabled until SelectFile enables them.
        vM.Display("DisableButton", new object[]{BUTTON_LOAD});
        vM.Display("DisableButton", new object[]{BUTTON_LOAD_AUTOSAVE});
        directoryPath = directoryPath_;
        DisplayDirectory();
        }

    public void EnableLogLoadMenu(string directoryPath_) {
        vM.closeCombatInspector.SetActive(false);
        Reset();
        AddButtons(ITEMS_LOAD_LOG);
        vM.Display("DisableButton", new object[]{BUTTON_LOAD});
        directoryPath = directoryPath_;
        DisplayDirectory();
        }

    public void EnableLogWriteMenu(string directoryPath_) {
        vM.closeCombatInspector.SetActive(false);
        Reset();
        AddButtons(ITEMS_WRITE_LOG);
        directoryPath = directoryPath_;
        DisplayDirectory();
        }

    public void EnableSaveMatchAsMenu(string directoryPath_) {
        vM.closeCombatInspector.SetActive(false);
        Reset();
        AddButtons(ITEMS_SAVE_MATCH_AS);
        directoryPath = directoryPath_;
        DisplayDirectory();
        }

    public void EnableScenarioLoadMenu(string directoryPath_) {
        vM.closeCombatInspector.SetActive(false);
        Reset();
        AddButtons(ITEMS_LOAD_SCENARIO);
        directoryPath = directoryPath_;
        DisplayDirectory();
        }

    public void EnableScenarioSelectMenu(string directoryPath_) {
        vM.closeCombatInspector.SetActive(false);
        Reset();
        AddButtons(ITEMS_SELECT_SCENARIO);
        directoryPath = directoryPath_;
        DisplayDirectory();
        }

    private void DisplayDirectory() {
        // GetFiles returns only files directly in directoryPath, not those in subdirectories, and
        // throws if the directory does not exist.
        string[] files = Directory.GetFiles(directoryPath);
        foreach (string file in files) {
            Transform lineTransform = Instantiate(fileExplorerLinePrefab).transform;
            lines.Add(lineTransform.gameObject);
            lineTransform.SetParent(scrollRect, false);
            Transform columnTransform0 = Instantiate(fileExplorerColumnPrefab).transform;
            string filename = Path.GetFileName(file);
            // A file's position in filesOfDirectory matches its line's position in the listing.
            filesOfDirectory.Add(filename);
            columnTransform0.GetComponent<Text>().text = filename;
            columnTransform0.SetParent(lineTransform, false);
            // The write time from File.GetLastWriteTime is local time and is shown in the default
            // DateTime.ToString format of the current culture.
            System.DateTime time = File.GetLastWriteTime(file);
            Transform columnTransform00 = Instantiate(fileExplorerColumnPrefab).transform;
            columnTransform00.GetComponent<Text>().text = time.ToString();
            columnTransform00.SetParent(lineTransform, false);
            Button button = lineTransform.GetComponent<Button>();
            // The line's button reports this index, e.g. the third file listed reports 2, which
            // SelectFile maps back to its name.
            int ix = filesOfDirectory.Count - 1;
            button.onClick.AddListener(() => fileExplorerInput.Selected(ix));
            }
        }

    private void Reset() {
        RemoveButtons();
        // Starts a new empty list so the indices of the new listing begin at 0 again.
        filesOfDirectory = new List<string>();
        foreach (GameObject go in lines) {
            Destroy(go);
            }
        // Also clears any name that was typed or selected in the previous menu.
        inputField.text = string.Empty;
        }

    private void AddButtons(string[] items) {
        foreach (string item in items) {
            GameObject go = Instantiate(fileExplorerButtonPrefab);
            Button button = go.GetComponent<Button>();
            // Add throws on a repeated label, so the earlier buttons must be removed first, which
            // Reset does.
            buttons.Add(item, button);
            go.transform.SetParent(navigationBar, false);
            go.GetComponentInChildren<Text>().text = item;
            string id = item;
            button.onClick.AddListener(() => fileExplorerInput.Clicked(id));
            go.GetComponent<ButtonEventHandler>().Initialize(fileExplorerInput, item);
            }
        }

    public void SelectFile(int ix) {
        // ix comes from a line button of the current listing, so it indexes filesOfDirectory.
        fileSelected = filesOfDirectory[ix];
        inputField.text = fileSelected;
        vM.Display("EnableButton", new object[]{BUTTON_LOAD});
        vM.Display("EnableButton", new object[]{BUTTON_LOAD_AUTOSAVE});
        vM.Display("FileSelected", new object[]{fileSelected}); 
        }

    private void RemoveButtons() {
        foreach (KeyValuePair<string, Button> kvp in buttons) {
            Destroy(kvp.Value.gameObject);
            }
        buttons.Clear();
        }

    /// <summary>
    /// Changes only buttons of the current menu and ignores other labels.
    /// </summary>
    public void DisableButton(string item) {
        if (buttons.ContainsKey(item)) {
            buttons[item].interactable = false;
            }
        }

    /// <summary>
    /// Ignores labels with no button in the current menu, e.g. Load from Autosave outside the match
    /// load menu.
    /// </summary>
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

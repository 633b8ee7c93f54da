/*
 * Builds and switches the web service menu screens: login, registration, a logged-in match list,
 * match creation, and detail pages for a match or an application. SetWebServiceInput must come
 * first, then EnableWebServiceMenu caches the section transforms that every later screen method
 * toggles. Each screen method clears the navigation buttons through Reset, creates its own set
 * with AddButtons and enables some of them by label, and clicks on buttons and list rows go back
 * to webServiceInput. List rows come from prefabs and are tracked so the next list or detail page
 * can destroy them first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WebServiceView : AbstractView {

	public const string BUTTON_LOGIN = "Login";
	public const string BUTTON_REGISTER_NEW_USER = "Register New User";
	public const string BUTTON_REGISTER = "Register";
	/// <summary>
	/// The Cancel labels differ only in their count of trailing spaces, so each is a distinct key
	/// in buttons and reaches webServiceInput.Clicked as a different name while all display as
	/// Cancel.
	/// </summary>
	public const string BUTTON_CANCEL_LOGIN = "Cancel ";
	public const string BUTTON_CANCEL_REGISTRATION = "Cancel  ";
	public const string BUTTON_LOGOUT = "Logout";

	public const string BUTTON_LIST_NEW_MATCHES = "New Matches";
	public const string BUTTON_LIST_MY_MATCHES = "My Matches";
	public const string BUTTON_LIST_MY_APPLICATIONS = "My Applications";
	public const string BUTTON_CREATE_MATCH = "Create Match";
	public const string BUTTON_SAVE_MATCH = "Save Match";
	public const string BUTTON_SELECT_SCENARIO = "Select Scenario";
	public const string BUTTON_CANCEL_CREATE_MATCH = "Cancel   ";

	public const string BUTTON_SHOW_MATCH_CANCEL = "Cancel    ";
	public const string BUTTON_SHOW_MATCH_DELETE = "Delete Match";
	public const string BUTTON_SHOW_MATCH_APPLY = "Apply to Match";
	public const string BUTTON_SHOW_MATCH_HOST = "Host Match (last Save)";
	public const string BUTTON_SHOW_MATCH_HOST_AUTOSAVE = "Host Match (last Autosave)";
	public const string BUTTON_SHOW_MATCH_JOIN = "Join Match";
	public const string BUTTON_SHOW_MATCH_JOIN_WITH_SYNC = "Join Match (Sync from Host)";
	public const string BUTTON_SHOW_MATCH_LIST_APPLICATIONS = "List Applications";

	public const string BUTTON_MATCH_APPLICATIONS_CANCEL = "Cancel     ";

	public const string BUTTON_SHOW_APPLICATION_CANCEL = "Cancel      ";
	public const string BUTTON_SHOW_APPLICATION_REVOKE_APPLICATION = "Revoke Application";
	public const string BUTTON_SHOW_APPLICATION_ACCEPT_APPLICATION = "Accept Application";
	public const string BUTTON_SHOW_APPLICATION_DENY_APPLICATION = "Deny Application";

	/// <summary>
	/// Each array is one screen's navigation button set, created in this order by AddButtons; the
	/// literals here equal the matching Cancel constants.
	/// </summary>
	private static string[] BUTTONS_LOGIN = new string[] {BUTTON_LOGIN, BUTTON_REGISTER_NEW_USER, "Cancel "};
	private static string[] BUTTONS_REGISTER = new string[] {BUTTON_REGISTER, "Cancel  "};
	private static string[] BUTTONS_LOGGEDIN = new string[] {BUTTON_LOGOUT};
	private static string[] BUTTONS_MATCHES = new string[] {BUTTON_LIST_NEW_MATCHES, BUTTON_LIST_MY_MATCHES, BUTTON_CREATE_MATCH, BUTTON_LIST_MY_APPLICATIONS};
	private static string[] BUTTONS_CREATE_MATCH = new string[] {BUTTON_CANCEL_CREATE_MATCH, BUTTON_SAVE_MATCH, BUTTON_SELECT_SCENARIO};
	private static string[] BUTTONS_SHOW_MATCH = new string[] {BUTTON_SHOW_MATCH_CANCEL, BUTTON_SHOW_MATCH_DELETE, BUTTON_SHOW_MATCH_APPLY, BUTTON_SHOW_MATCH_LIST_APPLICATIONS, BUTTON_SHOW_MATCH_HOST, BUTTON_SHOW_MATCH_HOST_AUTOSAVE, BUTTON_SHOW_MATCH_JOIN, BUTTON_SHOW_MATCH_JOIN_WITH_SYNC};
	private static string[] BUTTONS_MATCH_APPLICATIONS = new string[] {BUTTON_MATCH_APPLICATIONS_CANCEL};
	private static string[] BUTTONS_SHOW_APPLICATION = new string[] {BUTTON_SHOW_APPLICATION_CANCEL, BUTTON_SHOW_APPLICATION_REVOKE_APPLICATION, BUTTON_SHOW_APPLICATION_ACCEPT_APPLICATION, BUTTON_SHOW_APPLICATION_DENY_APPLICATION};


	/// <summary>
	/// Indexed directly by the numeric status of a JSONMatch: status 1 shows "guest accepted", 9
	/// shows "deleted", and any value below 0 or above 9 throws IndexOutOfRangeException.
	/// </summary>
	private static string[] MATCH_STATUS = new string[] {"created", "guest accepted", "started", "finished", "-", "-", "-", "-", "-", "deleted"};
	/// <summary>
	/// Indexed by isRated, so only 0 and 1 are valid.
	/// </summary>
	private static string[] MATCH_IS_RATED = new string[] {"not rated", "rated"};
	private static string[] APPLICATION_STATUS = new string[] {"created", "accepted", "revoked", "denied", "-", "-", "-", "-", "-", "deleted"};

	/// <summary>
	/// The button prefab must carry a Button, a child Text and a ButtonEventHandler, and the column
	/// prefab a Text, since AddButtons and AddLineColumn fetch these components.
	/// </summary>
	public GameObject webServiceButtonPrefab;
	public GameObject webServiceMatchesListLine;
	public GameObject webServiceMatchesListColumn;
	private WebServiceInput webServiceInput;
	/// <summary>
	/// Navigation buttons keyed by their label text; emptied by RemoveButtons before each screen
	/// adds its own.
	/// </summary>
	private Dictionary<string, Button> buttons;
	private InputManager inputManager;

	private Transform loginSection;
	private Transform registerSection;
	private Transform loggedInSection;
	private Transform navigationSection;
	private Transform listSection;
	private Transform listSectionContent;
	private Transform createMatchSection;

	/// <summary>
	/// Set by SetWebServiceInput so the next EnableWebServiceMenu performs the one-time section
	/// lookups.
	/// </summary>
	private bool isFirstTimeCalled = false;

	private Text loggedInUserName;

	/// <summary>
	/// Last match and application passed to ShowMatch and ShowApplication; nothing here clears
	/// them.
	/// </summary>
	public JSONMatch matchShown = null;
	public JSONApplication applicationShown = null;

	/// <summary>
	/// Row objects of the current list or detail page, created by AddLine and destroyed by
	/// ClearListLines; column objects are children of the rows and are not tracked.
	/// </summary>
	private List<GameObject> viewLines;

	/// <summary>
	/// Must run before any other method here: it creates the buttons dictionary and re-arms the
	/// lookups in EnableWebServiceMenu.
	/// </summary>
	public void SetWebServiceInput(WebServiceInput webServiceInput_) {
        webServiceInput = webServiceInput_;
        buttons = new Dictionary<string, Button>();
		isFirstTimeCalled = true;
    }


	public void EnableWebServiceMenu() {
		// Lookups run once per SetWebServiceInput call; GameObject.Find returns only active
		// objects, so each named section must be active now or the .transform access throws.
		if (isFirstTimeCalled) {
			vM.closeCombatInspector.SetActive(false);
			string pathToMe = "/Canvas/Layout/Center/Center/Spacer/Web Service";
			navigationSection = GameObject.Find(pathToMe+"/Navigation").transform;
			loginSection = GameObject.Find(pathToMe+"/Login Section").transform;
			registerSection = GameObject.Find(pathToMe+"/Register Section").transform;
			loggedInSection = GameObject.Find(pathToMe+"/Logged In Section").transform;
			loggedInUserName = loggedInSection.GetComponentInChildren<Text>();
			listSection = GameObject.Find(pathToMe+"/List Section").transform;
			listSectionContent = GameObject.Find(pathToMe+"/List Section/Scroll Rect List/Scroll Rect List Content").transform;
			createMatchSection = GameObject.Find(pathToMe+"/Create Match Section").transform;
			webServiceInput.SetInputFields();
			viewLines = new List<GameObject>();
			isFirstTimeCalled = false;
		}
	}

	public void EnableWebServiceLoginMenu() {
		// empty over view
		Reset();
		// show these views
		loginSection.gameObject.SetActive(true);
		// hide these views
		registerSection.gameObject.SetActive(false);
		// Every other section is hidden here, unlike the register menu, which hides only the login
		// section.
		loggedInSection.gameObject.SetActive(false);
		listSection.gameObject.SetActive(false);
		createMatchSection.gameObject.SetActive(false);
		// add and enable buttons
		AddButtons(BUTTONS_LOGIN, navigationSection);
		vM.Display("EnableButton", new object[] {BUTTON_LOGIN});
		vM.Display("EnableButton", new object[] {BUTTON_REGISTER_NEW_USER});
		// BUTTON_CANCEL_LOGIN equals the literal in BUTTONS_LOGIN, so this label finds the button
		// just added.
		vM.Display("EnableButton", new object[] {BUTTON_CANCEL_LOGIN});
	}
	
	/// <summary>
	/// Only the login section is hidden, so the logged-in, list and create-match sections keep
	/// whatever state they had.
	/// </summary>
	public void EnableWebServiceRegisterMenu() {
		// empty over view
		Reset();
		// show these views
		registerSection.gameObject.SetActive(true);
		// hide these views
		loginSection.gameObject.SetActive(false);
		// add and enable buttons
		AddButtons(BUTTONS_REGISTER, navigationSection);
		vM.Display("EnableButton", new object[] {BUTTON_REGISTER});
		vM.Display("EnableButton", new object[] {BUTTON_CANCEL_REGISTRATION});
	}

	public void EnableWebServiceCreateMatchMenu() {
		// empty over view
		Reset();
		AddButtons(BUTTONS_CREATE_MATCH, navigationSection);
		// show these views
		listSection.gameObject.SetActive(false);
		loggedInSection.gameObject.SetActive(false);
		createMatchSection.gameObject.SetActive(true);
		webServiceInput.ResetCreateMatchInput();

		vM.Display("EnableButton", new object[] {BUTTON_SAVE_MATCH});
		vM.Display("EnableButton", new object[] {BUTTON_CANCEL_CREATE_MATCH});
		vM.Display("EnableButton", new object[] {BUTTON_SELECT_SCENARIO});
	}

	public void FileSelected (string filename) {
		// Acts only while this view's own GameObject is active (activeSelf ignores parents);
		// otherwise the chosen file name is dropped.
		if (this.gameObject.activeSelf) {
			vM.fileInspector.SetActive(false);
			webServiceInput.inputFieldCreateMatchScenario.text = filename;
		}
	}

	public void UserAuthenticated () {
		Reset();
		vM.fileInspector.SetActive(false);
		loginSection.gameObject.SetActive(false);
		registerSection.gameObject.SetActive(false);
		createMatchSection.gameObject.SetActive(false);
		loggedInSection.gameObject.SetActive(true);
		// GetString returns an empty string when the key is absent, so the greeting then ends
		// after the comma.
		loggedInUserName.text = "Welcome back, "+ PlayerPrefs.GetString(Game.PLAYER_PREF_USER_NAME);
		vM.Display("EnableButton", new object[] {BUTTON_LOGOUT});
		listSection.gameObject.SetActive(true);
		navigationSection.gameObject.SetActive(true);
		// BUTTONS_LOGGEDIN and BUTTONS_MATCHES share no labels, so both sets can be added after a
		// single Reset.
		AddButtons(BUTTONS_LOGGEDIN, navigationSection);
		AddButtons(BUTTONS_MATCHES, navigationSection);
		vM.Display("EnableButton", new object[] {BUTTON_LIST_NEW_MATCHES});
		vM.Display("EnableButton", new object[] {BUTTON_LIST_MY_MATCHES});
		vM.Display("EnableButton", new object[] {BUTTON_CREATE_MATCH});
		vM.Display("EnableButton", new object[] {BUTTON_LIST_MY_APPLICATIONS});
		// list my matches
		vM.game.ww2t.Do(WW2T.ACTOR_ENGINE, "WSListMatches", new object[] {"my"}, false, Net.DONT_SEND_OVER_NETWORK, true);
	}

	/// <summary>
	/// Rebuilds the table without calling Reset, so the current navigation buttons stay. Row 0 is a
	/// header with no click handler; each match row gets a Button that passes its id to
	/// SelectMatch.
	/// </summary>
	public void ListMatches(List<JSONMatch> matches) {
		ClearListLines();
		AddLine(listSectionContent, new string[] {"ID", "Scenario", "Status", "Host", "Guest"});
		foreach (JSONMatch m in matches) {
			GameObject line = AddLine(listSectionContent, new string[] {m.id.ToString(), m.scenario, MATCH_STATUS[m.status], m.hostUserName, m.guestUserName});
			Button button = line.AddComponent<Button>();
			// Copying m.id into a local captures that row's id in the lambda, so clicking the row
			// for match 12 passes 12.
			int clickID = m.id;
			button.onClick.AddListener(()=> {
				webServiceInput.SelectMatch(clickID);
			});
		}
	}

	/// <summary>
	/// Destroys every tracked row, header included; Unity's Destroy takes effect at the end of the
	/// frame, but the list is emptied at once.
	/// </summary>
	private void ClearListLines() {
		foreach (GameObject l in viewLines) {
			Destroy(l);
		}
		viewLines.Clear();
	}
	
	// Add a new table line entry.
	private GameObject AddLine(Transform parentTransform, string[] columns) {
		GameObject line = Instantiate(webServiceMatchesListLine);
		// worldPositionStays false keeps the prefab's local position and scale under the layout
		// parent instead of its world placement.
		line.transform.SetParent(parentTransform, false);
		viewLines.Add(line);
		// Columns are added in array order, so a row's cells line up with the header only if both
		// arrays list fields in the same order.
		foreach (string column in columns) {
			AddLineColumn(line.transform, column);
		}
		return line;
	}

	// Add a new table line column entry.
	private void AddLineColumn(Transform parentTransform, string value) {
		GameObject line = Instantiate(webServiceMatchesListColumn);
		Text text = line.GetComponent<Text>();
		text.text = value;
		line.transform.SetParent(parentTransform, false);
	}

	/// <summary>
	/// Unlike ListMatches, this replaces the navigation buttons with the single Cancel and hides
	/// the logged-in section.
	/// </summary>
	public void ListApplications(List<JSONApplication> applications) {
		Reset();
		ClearListLines();
		loggedInSection.gameObject.SetActive(false);
		listSection.gameObject.SetActive(true);
		listSectionContent.gameObject.SetActive(true);
		AddButtons(BUTTONS_MATCH_APPLICATIONS, navigationSection);
		AddLine(listSectionContent, new string[] {"User", "Scenario", "Status", "Date"});
		foreach (JSONApplication a in applications) {
			// Each application's id, not its row index, is captured for SelectApplication;
			// a.status indexes APPLICATION_STATUS with the same 0 to 9 range as match status.
			GameObject line = AddLine(listSectionContent, new string[] {a.userName, a.scenarioName, APPLICATION_STATUS[a.status], a.dateCreated});
			Button button = line.AddComponent<Button>();
			int clickID = a.id;
			button.onClick.AddListener(()=> {
				webServiceInput.SelectApplication(clickID);
			});
		}
		vM.Display("EnableButton", new object[] {BUTTON_MATCH_APPLICATIONS_CANCEL});
	}

	public void ShowMatch(JSONMatch match) {
		matchShown = match;
		Reset();
		ClearListLines();
		listSection.gameObject.SetActive(true);
		listSectionContent.gameObject.SetActive(true);
		// All eight match actions are added whatever the match or user, and no EnableButton call
		// follows here.
		AddButtons(BUTTONS_SHOW_MATCH, navigationSection);
		// Each detail row is a label and value pair; codes are translated through the tables, e.g.
		// isRated 1 shows "rated".
		AddLine(listSectionContent, new string[] {"Match ID", match.id.ToString()});
		AddLine(listSectionContent, new string[] {"Scenario", match.scenario.ToString()});
		AddLine(listSectionContent, new string[] {"Created", match.dateCreated.ToString()});
		AddLine(listSectionContent, new string[] {"Status", MATCH_STATUS[match.status]});
		AddLine(listSectionContent, new string[] {"Is rated", MATCH_IS_RATED[match.isRated]});
		AddLine(listSectionContent, new string[] {"Host", match.hostUserName});
		AddLine(listSectionContent, new string[] {"Guest", match.guestUserName});
		AddLine(listSectionContent, new string[] {"Last Save", match.lastSave});
		AddLine(listSectionContent, new string[] {"Last Autosave", match.lastAutoSave});
	}

	public void ShowApplication(JSONApplication application) {
		applicationShown = application;
		Reset();
		ClearListLines();
		listSection.gameObject.SetActive(true);
		listSectionContent.gameObject.SetActive(true);
		// All four application actions are added for every application, again with no EnableButton
		// call.
		AddButtons(BUTTONS_SHOW_APPLICATION, navigationSection);
		AddLine(listSectionContent, new string[] {"Application ID", application.id.ToString()});
		AddLine(listSectionContent, new string[] {"Scenario", application.scenarioName});
		AddLine(listSectionContent, new string[] {"Created", application.dateCreated.ToString()});
		AddLine(listSectionContent, new string[] {"Status", APPLICATION_STATUS[application.status]});
		AddLine(listSectionContent, new string[] {"User", application.userName});
	}

	/// <summary>
	/// For each label, creates a button under section, registers it in buttons, sets its text, and
	/// wires both an onClick listener and its ButtonEventHandler to webServiceInput with that same
	/// label.
	/// </summary>
	private void AddButtons(string[] items, Transform section) {
		foreach (string item in items) {
			GameObject newButtonObject = Instantiate(webServiceButtonPrefab) as GameObject;
			Button newButton = newButtonObject.GetComponent<Button>();
			// Dictionary.Add throws ArgumentException on a label already present, so callers run
			// Reset first and a set must not repeat a label.
			buttons.Add(item, newButton);
			newButtonObject.transform.SetParent(section, false);
			newButtonObject.GetComponentInChildren<Text>().text = item;
			// A per-iteration local gives each lambda its own label.
			string name = item;
			newButton.onClick.AddListener(()=> {
				webServiceInput.Clicked(name);
			});
			newButtonObject.GetComponent<ButtonEventHandler>().Initialize(webServiceInput, name);
		}
	}
	
	/// <summary>
	/// Clears only the navigation buttons; list rows are removed separately with ClearListLines.
	/// </summary>
	private void Reset() {
		RemoveButtons();
	}
	
	private void RemoveButtons() {
		foreach (KeyValuePair<string, Button> button in buttons) {
			// Destroys each button's whole GameObject, taking its label child with it.
			Destroy(button.Value.gameObject);
		}
		buttons.Clear();
	}

	/// <summary>
	/// Labels not in buttons are ignored, so disabling or enabling a button absent from the current
	/// screen has no effect.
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

	/// <summary>
	/// Both Log overloads discard their output.
	/// </summary>
	public override void Log(string output) {
	}
	
	public override void Log(string output, int logType) {
	}
}

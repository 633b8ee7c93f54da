/*
 * Turns clicks and text from the web-service menus into engine requests: login, registration,
 * creating and listing matches and applications, and hosting or joining a match. Clicked switches
 * on the clicked item's label and either changes menus through vM.Display or calls iM.ww2t.Do with
 * ACTOR_ENGINE, a WS command name and string arguments. SetInputManager and SetInputFields must
 * run before the handlers, since they dereference iM or the found fields. Match and application
 * actions also read webServiceView, set through SetWebServiceView. The rated and role toggles hold
 * their choice until CreateMatch sends it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WebServiceInput : MonoBehaviour, InputInterface {
	
	private InputManager iM;
	private WebServiceView webServiceView;
	private InputField inputFieldLoginUserName;
	private InputField inputFieldLoginPassword;
	private InputField inputFieldRegistrationUserName;
	private InputField inputFieldRegistrationPassword;
	private InputField inputFieldRegistrationEmail;
	public InputField inputFieldCreateMatchScenario;
	private Button buttonCreateMatchRatedYes;
	private Button buttonCreateMatchRatedNo;
	private Button buttonCreateMatchRoleAttacker;
	private Button buttonCreateMatchRoleDefender;
	/// <summary>
	/// Holds WebService.MATCH_RATED or MATCH_NOT_RATED once a rated button is chosen; CreateMatch
	/// sends it as its integer text.
	/// </summary>
	private int createMatchRated;
	/// <summary>
	/// Holds Scenario.SCENARIO_ATTACKER or SCENARIO_DEFENDER, and stays null until a role is chosen
	/// or ResetCreateMatchInput runs; CreateMatch calls Trim on it.
	/// </summary>
	private string createMatchRole;

	public void SetInputManager(InputManager iM_) {
		iM = iM_;
	}

	public void SetInputFields() {
		// GameObject.Find returns only active objects, so these menu objects must be active when
		// this runs; a missing one makes GetComponent throw here.
		inputFieldLoginUserName = GameObject.Find("Login Input User Name").GetComponent<InputField>();
		inputFieldLoginPassword = GameObject.Find("Login Input Password").GetComponent<InputField>();
		inputFieldRegistrationUserName = GameObject.Find("Registration Input User Name").GetComponent<InputField>();
		inputFieldRegistrationPassword = GameObject.Find("Registration Input Password").GetComponent<InputField>();
		inputFieldRegistrationEmail = GameObject.Find("Registration Input Email").GetComponent<InputField>();
		inputFieldCreateMatchScenario = GameObject.Find("Create Match Input Scenario").GetComponent<InputField>();
		buttonCreateMatchRatedYes = GameObject.Find("Create Match Rated Yes").GetComponent<Button>();
		buttonCreateMatchRatedNo = GameObject.Find("Create Match Rated No").GetComponent<Button>();
		buttonCreateMatchRoleAttacker = GameObject.Find("Create Match Role Attacker").GetComponent<Button>();
		buttonCreateMatchRoleDefender = GameObject.Find("Create Match Role Defender").GetComponent<Button>();
		// the scene wired these buttons' clicks
		buttonCreateMatchRatedYes.onClick.AddListener(CreateMatchSelectRatedYes);
		buttonCreateMatchRatedNo.onClick.AddListener(CreateMatchSelectRatedNo);
		buttonCreateMatchRoleAttacker.onClick.AddListener(CreateMatchSelectAttacker);
		buttonCreateMatchRoleDefender.onClick.AddListener(CreateMatchSelectDefender);
	}

	public void OnPointerEnter(string item) {}
	
	public void OnPointerExit(string item) {}

	public void SetWebServiceView(WebServiceView webServiceView_) {
		webServiceView = webServiceView_;
	}

	public void SelectMatch(int matchID) {
		// The id travels as text, e.g. match 42 is sent as "42".
		iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSShowMatch", new object[]{ matchID.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
	}

	public void SelectApplication(int applicationID) {
		iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSShowApplication", new object[]{ applicationID.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
	}

	public void ResetCreateMatchInput() {
		// Defaults the create-match form to attacker and unrated, which also gives createMatchRole
		// a value before CreateMatch trims it.
		CreateMatchSelectAttacker();
		CreateMatchSelectRatedNo();
	}

	public void CreateMatchSelectAttacker() {
		createMatchRole = Scenario.SCENARIO_ATTACKER;
		// The chosen button becomes non-interactable, so it reads as selected and can't be pressed
		// again, while the other is re-enabled; each pair acts as a two-way toggle.
		buttonCreateMatchRoleAttacker.interactable = false;
		buttonCreateMatchRoleDefender.interactable = true;
	}

	public void CreateMatchSelectDefender() {
		createMatchRole = Scenario.SCENARIO_DEFENDER;
		buttonCreateMatchRoleAttacker.interactable = true;
		buttonCreateMatchRoleDefender.interactable = false;
	}

	public void CreateMatchSelectRatedYes() {
		createMatchRated = WebService.MATCH_RATED;
		buttonCreateMatchRatedNo.interactable = true;
		buttonCreateMatchRatedYes.interactable = false;
	}

	public void CreateMatchSelectRatedNo() {
		createMatchRated = WebService.MATCH_NOT_RATED;
		buttonCreateMatchRatedNo.interactable = false;
		buttonCreateMatchRatedYes.interactable = true;
	}

	public void Clicked(string item) {
		Command c = null;

		// Items match by exact label text, spaces included; a label not listed here does nothing.
		switch (item) {
			// The Cancel cases differ only in trailing spaces, one per menu, so each routes
			// elsewhere. One space leaves the web service for the scenario player menu and hides
			// the webService object. Two spaces return to login, and the rest go back to the
			// authenticated view.
			case "Cancel ":
				iM.ww2t.game.vM.Display("EnableScenarioPlayerMenu", null);
				iM.ww2t.game.vM.webService.SetActive(false);
			break;
			case "Cancel  ":
				iM.ww2t.game.vM.Display("EnableWebServiceLoginMenu", null);
			break;
			case "Login":
				Login();
				break;
			case "Logout":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSLogout", null, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "Register":
				Register();
				break;
			case "Register New User":
				iM.ww2t.game.vM.Display("EnableWebServiceRegisterMenu", null);
				break;
			case "New Matches":
				// Both list buttons send WSListMatches, with "new" or "my" as the filter text.
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSListMatches", new object[]{ "new" }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "My Matches":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSListMatches", new object[]{ "my" }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "Create Match":
				iM.ww2t.game.vM.Display("EnableWebServiceCreateMatchMenu", null);
				break;
			case "Cancel   ":
				iM.ww2t.game.vM.Display("UserAuthenticated", null);
				break;
			case "Save Match":
				CreateMatch();
				break;
			case "Select Scenario":
				iM.ww2t.game.vM.fileInspector.SetActive(true);
				iM.ww2t.game.vM.Display("EnableScenarioSelectMenu", new object[]{ Game.CONFIG[Game.CONFIG_DIR_SCENARIOS] });
				break;
			case "Cancel    ":
				iM.ww2t.game.vM.Display("UserAuthenticated", null);
				break;
			case "Delete Match":
				// This case and the other match cases read webServiceView.matchShown, so
				// SetWebServiceView must have run and a match must be shown.
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSDeleteMatch", new object[]{ webServiceView.matchShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "Apply to Match":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSApplyMatch", new object[]{ webServiceView.matchShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "List Applications":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSMatchApplications", new object[]{ webServiceView.matchShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "My Applications":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSListApplications", null, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "Cancel     ":
				iM.ww2t.game.vM.Display("UserAuthenticated", null);
				break;
			case "Host Match (last Save)":
				// The second argument picks the save to host from, "false" for the last save and
				// "true" for the last autosave; the web-service object is hidden right after the
				// request.
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSHostMatch", new object[]{ webServiceView.matchShown.id.ToString(), "false" }, false, Net.DONT_SEND_OVER_NETWORK, true);
				iM.ww2t.game.vM.webService.SetActive(false);
				break;
			case "Host Match (last Autosave)":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSHostMatch", new object[]{ webServiceView.matchShown.id.ToString(), "true" }, false, Net.DONT_SEND_OVER_NETWORK, true);
				iM.ww2t.game.vM.webService.SetActive(false);
				break;
			case "Join Match":
				// Both join variants send the match id and hide the web-service object, and they
				// differ only in command name.
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSJoinMatch", new object[]{ webServiceView.matchShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				iM.ww2t.game.vM.webService.SetActive(false);
				break;
			case "Join Match (Sync from Host)":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSJoinMatchWithSync", new object[]{ webServiceView.matchShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				iM.ww2t.game.vM.webService.SetActive(false);
				break;
			case "Cancel      ":
				iM.ww2t.game.vM.Display("UserAuthenticated", null);
				break;
			case "Revoke Application":
				// Application actions read webServiceView.applicationShown instead of matchShown.
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSRevokeApplication", new object[]{ webServiceView.applicationShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "Accept Application":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSAcceptApplication", new object[]{ webServiceView.applicationShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
			case "Deny Application":
				iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSDenyApplication", new object[]{ webServiceView.applicationShown.id.ToString() }, false, Net.DONT_SEND_OVER_NETWORK, true);
				break;
		}

		if (c != null) {
			iM.ExecuteCommand(c);
		}

	}

	public void CaptureInput() {}

	private void Login() {
		// Only the exact placeholder texts are rejected, and the check runs before trimming: an
		// empty field passes, and " User name" passes and is sent as "User name". A rejected login
		// does nothing and logs nothing.
		if (inputFieldLoginUserName.text != "User name" && inputFieldLoginPassword.text != "Password") {
			iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSLogin", new object[]{ inputFieldLoginUserName.text.Trim(), inputFieldLoginPassword.text.Trim() }, false, Net.DONT_SEND_OVER_NETWORK, true);
		}
	}

	private void Register() {
		// Rejects placeholders and any value that contains a space; e.g. "ab cd" as user name logs
		// the error. With spaces excluded, Trim can only strip other whitespace such as tabs or
		// newlines.
		if (
			inputFieldRegistrationUserName.text != "User name" &&
			inputFieldRegistrationPassword.text != "Password" &&
			inputFieldRegistrationEmail.text != "Email" &&
			!inputFieldRegistrationUserName.text.Contains(" ") &&
			!inputFieldRegistrationPassword.text.Contains(" ") &&
			!inputFieldRegistrationEmail.text.Contains(" ")
		) {
			iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSRegister", new object[]{ inputFieldRegistrationUserName.text.Trim() , inputFieldRegistrationPassword.text.Trim(), inputFieldRegistrationEmail.text.Trim() }, false, Net.DONT_SEND_OVER_NETWORK, true);
		} else {
			iM.ww2t.game.vM.Log("Please enter a valid user name, password and email address", Game.LOG_TYPE_ERROR);
		}
	}

	private void CreateMatch() {
		// Only an exactly empty scenario field blocks the request; a field of spaces passes and is
		// sent as an empty string after Trim.
		if (inputFieldCreateMatchScenario.text != string.Empty) {
			iM.ww2t.Do(WW2T.ACTOR_ENGINE, "WSCreateMatch", new object[]{ inputFieldCreateMatchScenario.text.Trim(), createMatchRated.ToString(), createMatchRole.Trim() }, false, Net.DONT_SEND_OVER_NETWORK, true);
		}
	}
}

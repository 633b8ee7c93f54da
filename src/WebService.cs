using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The game's web service client: accounts, matches and applications; host/join hand over to a Photon room.
// The base URL comes from the environment variable WW2T_WEBSERVICE_URL (default below).
public class WebService : AbstractFact {

	public static int MATCH_NOT_RATED = 0;
	public static int MATCH_RATED = 1;
	public static string DEFAULT_URL = "http://127.0.0.1:18080/";

	private static HttpClient client = new HttpClient();

	public WebService() : base() {
	}

	public void Command_WSSession(string actor) {
		JSONResult r = Request("GET", "session", null);
		if (r.result == "ok") {
			PlayerPrefs.SetString(Game.PLAYER_PREF_USER_NAME, (string)r.payload);
			vM.Display("UserAuthenticated", null);
		} else {
			vM.Display("EnableWebServiceLoginMenu", null);
		}
	}

	public void Command_WSLogin(string actor, string userName, string password) {
		JSONResult r = Request("POST", "login", new { userName = userName, password = password });
		if (IsOk(r)) {
			PlayerPrefs.SetString(Game.PLAYER_PREF_SESSION_ID, (string)r.payload);
			PlayerPrefs.SetString(Game.PLAYER_PREF_USER_NAME, userName);
			vM.Log("Logged in as " + userName);
			vM.Display("UserAuthenticated", null);
		}
	}

	public void Command_WSRegister(string actor, string userName, string password, string email) {
		JSONResult r = Request("POST", "register", new { userName = userName, password = password, email = email });
		if (IsOk(r)) {
			vM.Log("User " + userName + " registered, please log in");
			vM.Display("EnableWebServiceLoginMenu", null);
		}
	}

	public void Command_WSLogout(string actor) {
		Request("POST", "logout", null);
		PlayerPrefs.SetString(Game.PLAYER_PREF_SESSION_ID, string.Empty);
		PlayerPrefs.SetString(Game.PLAYER_PREF_USER_NAME, string.Empty);
		vM.Log("Logged out");
		vM.Display("EnableWebServiceLoginMenu", null);
	}

	public void Command_WSListMatches(string actor, string filter) {
		JSONResult r = Request("GET", "matches?filter=" + filter, null);
		if (IsOk(r)) {
			List<JSONMatch> matches = ((JToken)r.payload).ToObject<List<JSONMatch>>();
			vM.Log("Matches (" + filter + "): " + matches.Count);
			foreach (JSONMatch m in matches) {
				vM.Log(Describe(m));
			}
			vM.Display("ListMatches", new object[] { matches });
		}
	}

	public void Command_WSCreateMatch(string actor, string scenario, string isRated, string hostRole) {
		JSONResult r = Request("POST", "matches", new { scenario = scenario, isRated = int.Parse(isRated), hostRole = hostRole });
		if (IsOk(r)) {
			vM.Log("Created " + Describe(((JToken)r.payload).ToObject<JSONMatch>()));
			vM.Display("UserAuthenticated", null);
		}
	}

	public void Command_WSShowMatch(string actor, string matchID) {
		JSONResult r = Request("GET", "matches/" + matchID, null);
		if (IsOk(r)) {
			JSONMatch m = ((JToken)r.payload).ToObject<JSONMatch>();
			vM.Log(Describe(m) + ", last save " + m.lastSave + ", last autosave " + m.lastAutoSave);
			vM.Display("ShowMatch", new object[] { m });
		}
	}

	public void Command_WSDeleteMatch(string actor, string matchID) {
		if (IsOk(Request("DELETE", "matches/" + matchID, null))) {
			vM.Log("Match " + matchID + " deleted");
			vM.Display("UserAuthenticated", null);
		}
	}

	public void Command_WSApplyMatch(string actor, string matchID) {
		JSONResult r = Request("POST", "matches/" + matchID + "/applications", null);
		if (IsOk(r)) {
			JSONApplication a = ((JToken)r.payload).ToObject<JSONApplication>();
			vM.Log("Applied: " + Describe(a));
			vM.Display("ShowApplication", new object[] { a });
		}
	}

	public void Command_WSMatchApplications(string actor, string matchID) {
		ListApplications(Request("GET", "matches/" + matchID + "/applications", null));
	}

	public void Command_WSListApplications(string actor) {
		ListApplications(Request("GET", "applications", null));
	}

	public void Command_WSShowApplication(string actor, string applicationID) {
		JSONResult r = Request("GET", "applications/" + applicationID, null);
		if (IsOk(r)) {
			JSONApplication a = ((JToken)r.payload).ToObject<JSONApplication>();
			vM.Log(Describe(a));
			vM.Display("ShowApplication", new object[] { a });
		}
	}

	public void Command_WSRevokeApplication(string actor, string applicationID) {
		DecideApplication(applicationID, "revoke");
	}

	public void Command_WSAcceptApplication(string actor, string applicationID) {
		DecideApplication(applicationID, "accept");
	}

	public void Command_WSDenyApplication(string actor, string applicationID) {
		DecideApplication(applicationID, "deny");
	}

	public void Command_WSHostMatch(string actor, string matchID, string fromAutosave) {
		JSONResult r = Request("POST", "matches/" + matchID + "/host", null);
		if (IsOk(r)) {
			JSONOpenJoinMatch o = ((JToken)r.payload).ToObject<JSONOpenJoinMatch>();
			ScenarioPlayer sP = ww2t.scenarioPlayer;
			sP.multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_WAN;
			sP.masterOrClientChoice = ScenarioPlayer.MULTIPLAYER_ROLE_MASTER;
			sP.matchFileNameChoice = o.id;
			sP.attackerOrDefenderChoice = o.hostRole;
			sP.wanMatchLastSave = o.lastSave;
			sP.wanMatchLastAutoSave = o.lastAutoSave;
			// the file to load, chosen as Match.Load does
			sP.fromAutosaveChoice = fromAutosave == "true" && o.lastAutoSave != string.Empty;
			sP.scenarioFileNameChoice = sP.fromAutosaveChoice ? o.lastAutoSave : (o.lastSave != string.Empty ? o.lastSave : o.scenario);
			vM.Log("Hosting match " + o.id + " (" + sP.scenarioFileNameChoice + ") in room " + o.roomID);
			ww2t.game.net.CreatePhotonRoom(o.roomID);
		}
	}

	public void Command_WSJoinMatch(string actor, string matchID) {
		JoinMatch(matchID, false);
	}

	public void Command_WSJoinMatchWithSync(string actor, string matchID) {
		JoinMatch(matchID, true);
	}

	public void SaveMatch(string matchName, string lastSave, string lastAutosave) {
		IsOk(Request("POST", "matches/" + matchName + "/save", new { lastSave = lastSave, lastAutoSave = lastAutosave }));
	}

	public void FinishMatch(string matchName) {
		if (IsOk(Request("POST", "matches/" + matchName + "/finish", null))) {
			vM.Log("Match " + matchName + " finished");
		}
	}

	private void JoinMatch(string matchID, bool syncScenarioWithMaster) {
		JSONResult r = Request("POST", "matches/" + matchID + "/join", null);
		if (IsOk(r)) {
			JSONOpenJoinMatch o = ((JToken)r.payload).ToObject<JSONOpenJoinMatch>();
			ScenarioPlayer sP = ww2t.scenarioPlayer;
			sP.multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_WAN;
			sP.masterOrClientChoice = ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT;
			sP.syncScenarioWithMaster = syncScenarioWithMaster;
			sP.matchFileNameChoice = o.id;
			sP.wanMatchLastSave = o.lastSave;
			sP.wanMatchLastAutoSave = o.lastAutoSave;
			vM.Log("Joining match " + o.id + " in room " + o.roomID);
			ww2t.game.net.JoinPhotonRoom(o.roomID);
		}
	}

	private void ListApplications(JSONResult r) {
		if (IsOk(r)) {
			List<JSONApplication> applications = ((JToken)r.payload).ToObject<List<JSONApplication>>();
			vM.Log("Applications: " + applications.Count);
			foreach (JSONApplication a in applications) {
				vM.Log(Describe(a));
			}
			vM.Display("ListApplications", new object[] { applications });
		}
	}

	private void DecideApplication(string applicationID, string decision) {
		if (IsOk(Request("POST", "applications/" + applicationID + "/" + decision, null))) {
			vM.Log("Application " + applicationID + ": " + decision + " done");
			vM.Display("UserAuthenticated", null);
		}
	}

	private string Describe(JSONMatch m) {
		return "Match " + m.id + ": " + m.scenario + ", status " + m.status + ", rated " + m.isRated + ", host " + m.hostUserName + ", guest " + m.guestUserName;
	}

	private string Describe(JSONApplication a) {
		return "Application " + a.id + ": match " + a.match + " (" + a.scenarioName + "), user " + a.userName + ", status " + a.status + ", " + a.dateCreated;
	}

	private bool IsOk(JSONResult r) {
		if (r.result != "ok") {
			vM.Log("Web service: " + r.payload, Game.LOG_TYPE_ERROR);
		}
		return r.result == "ok";
	}

	// One call: the session id goes in the header X-Session, the body is JSON, the answer is a JSONResult.
	private JSONResult Request(string method, string path, object body) {
		string baseUrl = Environment.GetEnvironmentVariable("WW2T_WEBSERVICE_URL") ?? DEFAULT_URL;
		HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), baseUrl.TrimEnd('/') + "/" + path);
		request.Headers.Add("X-Session", PlayerPrefs.GetString(Game.PLAYER_PREF_SESSION_ID));
		if (body != null) {
			request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
		}
		try {
			string answer = client.SendAsync(request).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
			return JsonConvert.DeserializeObject<JSONResult>(answer, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
		} catch (Exception e) {
			return new JSONResult { result = "error", payload = method + " " + baseUrl + path + " failed: " + e.Message };
		}
	}
}

// Stands in for the game's own web service server (accounts, sessions, matches, applications, and the
// host/join hand-over to an online room), which is not here. In memory, HTTP + JSON on 127.0.0.1, answering
// exactly the calls the game's client (src/WebService.cs) makes. Every answer is
// {"result":"ok"|"error","payload":...}; the caller's session id comes in the header X-Session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class WebServiceServer {

	private class User { public int id; public string name; public string password; public string email; }
	private class MatchRecord { public int id; public string scenario; public int status; public string dateCreated; public int isRated; public string hostRole; public User host; public User guest; public string lastSave = ""; public string lastAutoSave = ""; }
	private class ApplicationRecord { public int id; public MatchRecord match; public User user; public int status; public string dateCreated; }

	// status values as the game shows them: match 0 created, 1 guest accepted, 2 started, 3 finished, 9 deleted;
	// application 0 created, 1 accepted, 2 revoked, 3 denied, 9 deleted
	private List<User> users = new List<User>();
	private Dictionary<string, User> sessions = new Dictionary<string, User>();
	private List<MatchRecord> matches = new List<MatchRecord>();
	private List<ApplicationRecord> applications = new List<ApplicationRecord>();
	private HttpListener listener;
	private Thread thread;

	public void Start(int port) {
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		thread = new Thread(Serve) { IsBackground = true };
		thread.Start();
	}

	public void Stop() {
		listener.Close();
		thread.Join();
	}

	private void Serve() {
		while (true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch (Exception) {
				return; // stopped
			}
			object answer;
			try {
				answer = Answer(context.Request);
			} catch (Exception e) {
				answer = Error(e.Message);
			}
			byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	private object Answer(HttpListenerRequest request) {
		string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
		int id = parts.Length > 1 && int.TryParse(parts[1], out int n) ? n : -1;
		string call = request.HttpMethod + " " + string.Join("/", parts.Select(p => int.TryParse(p, out _) ? "{id}" : p));
		Dictionary<string, string> body = new Dictionary<string, string>();
		if (request.HasEntityBody) {
			using (StreamReader reader = new StreamReader(request.InputStream)) {
				foreach (JsonProperty p in JsonDocument.Parse(reader.ReadToEnd()).RootElement.EnumerateObject()) {
					body[p.Name] = p.Value.ToString();
				}
			}
		}
		string session = request.Headers["X-Session"] ?? "";

		if (call == "POST register") {
			return Register(Field(body, "userName"), Field(body, "password"), Field(body, "email"));
		}
		if (call == "POST login") {
			User u = users.FirstOrDefault(x => x.name == Field(body, "userName") && x.password == Field(body, "password"));
			if (u == null) {
				return Error("wrong user name or password");
			}
			string sessionId = Guid.NewGuid().ToString("N");
			sessions[sessionId] = u;
			return Ok(sessionId);
		}
		if (!sessions.TryGetValue(session, out User me)) {
			return Error("not logged in");
		}
		MatchRecord m = matches.FirstOrDefault(x => x.id == id && x.status != 9);
		ApplicationRecord a = applications.FirstOrDefault(x => x.id == id && x.status != 9);
		if (parts[0] == "matches" && id != -1 && m == null) {
			return Error("no match " + id);
		}
		if (parts[0] == "applications" && id != -1 && a == null) {
			return Error("no application " + id);
		}
		switch (call) {
			case "GET session":
				return Ok(me.name);
			case "POST logout":
				sessions.Remove(session);
				return Ok(null);
			case "GET matches":
				string filter = request.QueryString["filter"];
				if (filter == "new") {
					return Ok(matches.Where(x => x.status == 0 && x.host != me).Select(Json).ToList());
				}
				if (filter == "my") {
					return Ok(matches.Where(x => x.status != 9 && (x.host == me || x.guest == me)).Select(Json).ToList());
				}
				return Error("unknown filter " + filter);
			case "POST matches":
				return CreateMatch(me, Field(body, "scenario"), Field(body, "isRated"), Field(body, "hostRole"));
			case "GET matches/{id}":
				return Ok(Json(m));
			case "DELETE matches/{id}":
				if (m.host != me) {
					return Error("only the host can delete match " + m.id);
				}
				m.status = 9;
				foreach (ApplicationRecord x in applications.Where(x => x.match == m)) {
					x.status = 9;
				}
				return Ok(null);
			case "POST matches/{id}/applications":
				if (m.host == me) {
					return Error("you host match " + m.id);
				}
				if (m.status != 0) {
					return Error("match " + m.id + " takes no applications");
				}
				if (applications.Any(x => x.match == m && x.user == me && x.status == 0)) {
					return Error("you applied to match " + m.id + " already");
				}
				ApplicationRecord created = new ApplicationRecord { id = applications.Count + 1, match = m, user = me, status = 0, dateCreated = Now() };
				applications.Add(created);
				return Ok(Json(created));
			case "GET matches/{id}/applications":
				if (m.host != me) {
					return Error("only the host can list the applications of match " + m.id);
				}
				return Ok(applications.Where(x => x.match == m && x.status != 9).Select(Json).ToList());
			case "GET applications":
				return Ok(applications.Where(x => x.user == me && x.status != 9).Select(Json).ToList());
			case "GET applications/{id}":
				if (a.user != me && a.match.host != me) {
					return Error("application " + a.id + " is not yours");
				}
				return Ok(Json(a));
			case "POST applications/{id}/revoke":
				return Decide(a, a.user == me, "revoke", 2);
			case "POST applications/{id}/accept":
				object answer = Decide(a, a.match.host == me && a.match.status == 0, "accept", 1);
				if (a.status == 1 && a.match.status == 0) {
					foreach (ApplicationRecord x in applications.Where(x => x.match == a.match && x.status == 0)) {
						x.status = 3;
					}
					a.match.guest = a.user;
					a.match.status = 1;
				}
				return answer;
			case "POST applications/{id}/deny":
				return Decide(a, a.match.host == me, "deny", 3);
			case "POST matches/{id}/host":
				if (m.host != me || m.status == 3) {
					return Error("you can't host match " + m.id);
				}
				if (m.status == 1) {
					m.status = 2;
				}
				return Ok(OpenJoin(m));
			case "POST matches/{id}/join":
				if (m.guest != me || (m.status != 1 && m.status != 2)) {
					return Error("you can't join match " + m.id);
				}
				return Ok(OpenJoin(m));
			case "POST matches/{id}/save":
				if (m.host != me) {
					return Error("only the host saves match " + m.id);
				}
				m.lastSave = Field(body, "lastSave");
				m.lastAutoSave = Field(body, "lastAutoSave");
				return Ok(null);
			case "POST matches/{id}/finish":
				if (m.host != me) {
					return Error("only the host finishes match " + m.id);
				}
				m.status = 3;
				return Ok(null);
		}
		return Error("unknown call " + call);
	}

	private object Register(string name, string password, string email) {
		if (name == "" || password == "" || email == "") {
			return Error("user name, password and email are needed");
		}
		if (users.Any(x => x.name == name)) {
			return Error("user name " + name + " is taken");
		}
		users.Add(new User { id = users.Count + 1, name = name, password = password, email = email });
		return Ok(null);
	}

	private object CreateMatch(User me, string scenario, string isRated, string hostRole) {
		if (scenario == "" || hostRole == "" || (isRated != "0" && isRated != "1")) {
			return Error("a match needs a scenario, a host role and rated 0 or 1");
		}
		MatchRecord m = new MatchRecord { id = matches.Count + 1, scenario = scenario, status = 0, dateCreated = Now(), isRated = int.Parse(isRated), hostRole = hostRole, host = me };
		matches.Add(m);
		return Ok(Json(m));
	}

	private object Decide(ApplicationRecord a, bool isAllowed, string decision, int status) {
		if (!isAllowed || a.status != 0) {
			return Error("you can't " + decision + " application " + a.id);
		}
		a.status = status;
		return Ok(null);
	}

	private static string Field(Dictionary<string, string> body, string name) {
		return body.TryGetValue(name, out string value) ? value : "";
	}

	private static string Now() {
		return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	}

	private static object Ok(object payload) {
		return new { result = "ok", payload = payload };
	}

	private static object Error(string message) {
		return new { result = "error", payload = message };
	}

	private static object Json(MatchRecord m) {
		return new { id = m.id, scenario = m.scenario, status = m.status, dateCreated = m.dateCreated, isRated = m.isRated, guestUserName = m.guest == null ? "" : m.guest.name, hostUserName = m.host.name, lastAutoSave = m.lastAutoSave, lastSave = m.lastSave };
	}

	private static object Json(ApplicationRecord a) {
		return new { id = a.id, match = a.match.id, status = a.status, dateCreated = a.dateCreated, userID = a.user.id, userName = a.user.name, scenarioName = a.match.scenario };
	}

	private static object OpenJoin(MatchRecord m) {
		return new { roomID = "ww2t-match-" + m.id, id = m.id.ToString(), scenario = m.scenario, lastSave = m.lastSave, lastAutoSave = m.lastAutoSave, hostRole = m.hostRole };
	}
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The web service client against the stand-in server, and commands received as network lines.
public class NetworkTests : IDisposable {
	private WebServiceServer server = new WebServiceServer();
	private static string[] hotseat = { "click Play Match", "click Hotseat", "click TestMatch", "click Load" };

	public NetworkTests() {
		int port = FreePort();
		server.Start(port);
		Environment.SetEnvironmentVariable("WW2T_WEBSERVICE_URL", "http://127.0.0.1:" + port + "/");
	}

	public void Dispose() {
		server.Stop();
		Environment.SetEnvironmentVariable("WW2T_WEBSERVICE_URL", null);
	}

	private static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	[Fact]
	public void AUserRegistersLogsInCreatesAMatchAndHostsIt() {
		using (Play play = new Play()) {
			play.Run("click Play Match", "click Online");
			string printed = play.Run("WSRegister alice secret alice@example.org", "WSRegister alice other a@example.org", "WSLogin alice wrong", "buttons");
			Assert.Contains("User alice registered", printed);
			Assert.Contains("Error: Web service: user name alice is taken", printed);
			Assert.Contains("Error: Web service: wrong user name or password", printed);
			Assert.DoesNotContain("Logout", printed);
			play.Run("WSLogin alice secret", "click Create Match", "click Create Match Role Defender", "click Select Scenario", "click TestScenario", "click Save Match");
			Assert.Contains("Match 1: TestScenario, status 0, rated 0, host alice", play.Run("click My Matches"));
			printed = play.Run("click 1", "click Host Match (last Save)", "");
			Assert.Contains("Hosting match 1 (TestScenario) in room ww2t-match-1", printed);
			Assert.Contains("Joined room, waiting for other player", printed);
			ScenarioPlayer sP = play.ww2t.scenarioPlayer;
			Assert.Equal((Scenario.MULTIPLAYER_TYPE_WAN, ScenarioPlayer.MULTIPLAYER_ROLE_MASTER, Scenario.SCENARIO_DEFENDER, "TestScenario"),
				(sP.multiPlayerChoice, sP.masterOrClientChoice, sP.attackerOrDefenderChoice, sP.scenarioFileNameChoice));
		}
	}

	[Fact]
	public void AGuestAppliesIsAcceptedAndJoins() {
		using (Play play = new Play()) {
			play.Run("click Play Match", "click Online", "WSRegister alice secret a@example.org", "WSRegister bob pw b@example.org",
				"WSLogin alice secret", "WSCreateMatch TestScenario 1 scenarioAttacker", "WSLogout", "WSLogin bob pw");
			Assert.Contains("Error: Web service: you can't join match 1", play.Run("WSJoinMatch 1"));
			play.Run("click New Matches", "click 1", "click Apply to Match", "WSLogout", "WSLogin alice secret",
				"click My Matches", "click 1", "click List Applications", "click bob", "click Accept Application", "WSLogout", "WSLogin bob pw");
			string printed = play.Run("click My Matches", "click 1", "click Join Match", "");
			Assert.Contains("Match 1: TestScenario, status 1, rated 1, host alice, guest bob", printed);
			Assert.Contains("Joining match 1 in room ww2t-match-1", printed);
			Assert.Contains("Joined room, waiting for other player", printed);
			Assert.Equal(ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT, play.ww2t.scenarioPlayer.masterOrClientChoice);
		}
	}

	[Fact]
	public void AnUnreachableServerIsAnErrorInTheConsole() {
		Environment.SetEnvironmentVariable("WW2T_WEBSERVICE_URL", "http://127.0.0.1:" + FreePort() + "/");
		using (Play play = new Play()) {
			play.Run("click Play Match", "click Online");
			Assert.Contains("Error: Web service: POST http://127.0.0.1:", play.Run("WSLogin alice secret"));
			Assert.Contains("Login", play.Run("buttons"));
		}
	}

	[Fact]
	public void TheLANHostsBroadcastReachesAListeningClient() {
		int broadcastPort = Net.BROADCAST_PORT;
		Net.BROADCAST_PORT = FreePort();
		try {
			using (Play play = new Play()) {
				string printed = play.Run("click Play Match", "click LAN (Host)", "click TestMatch", "click Load", "click LAN (Client)");
				Assert.Contains("Master started\nMaster initialized", printed);
				Assert.Contains("Waiting for master to start game...", printed);
				for (int i = 0; i < 600 && !printed.Contains("Connected to Master"); i++) {
					printed += play.Run("");
					Thread.Sleep(10);
				}
				Assert.Contains("Waiting for other player to join ...\nConnecting to Master...\nConnected to Master", printed);
			}
		} finally {
			Net.BROADCAST_PORT = broadcastPort;
		}
	}

	// A client connecting to the LAN host: the host makes its UnityNetSync from the prefab and sets up the match.
	[Fact]
	public void AClientConnectingToTheLANHostStartsTheMatchThere() {
		using (Play play = new Play()) {
			play.Run("click Play Match", "click LAN (Host)", "click TestMatch", "click Load", "");
			UnityEngine.Network.PlayerConnects("127.0.0.2");
			string printed = play.Run("");
			Assert.Contains("Other player connected, setting up scenario ...", printed);
			Assert.IsType<UnityNetSync>(play.ww2t.game.net.netSync);
			Assert.Equal(WW2TMode.Scenario, play.ww2t.ww2tmode);
			Assert.Equal("TestMatch", play.ww2t.match.name);
		}
	}

	// A LAN client told to start by the host (UnityNetSync.ReceiveStartGamePlay) loads the same scenario and starts
	// on the host's scenario hash; another hash is a different scenario, and the match doesn't start.
	[Fact]
	public void ALANClientStartsOnlyOnTheHostsScenarioHash() {
		string hostsHash;
		using (Play host = new Play()) {
			host.Run("click Play Match", "click LAN (Host)", "click TestMatch", "click Load", "");
			UnityEngine.Network.PlayerConnects("127.0.0.2");
			host.Run("");
			hostsHash = host.ww2t.scenarioPlayer.scenarioMD5;
		}
		foreach (string hash in new[] { new string('0', hostsHash.Length), hostsHash }) {
			using (Play client = new Play()) {
				client.Run("click Play Match");
				ScenarioPlayer sP = client.ww2t.scenarioPlayer;
				sP.multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_LAN;
				sP.masterOrClientChoice = ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT;
				sP.matchFileNameChoice = "TestMatch";
				sP.scenarioFileNameChoice = "TestScenario";
				sP.attackerOrDefenderChoice = Scenario.SCENARIO_DEFENDER;
				sP.StartMatch(1, hash, false, "v0.1.61a");
				Assert.Equal((hash == hostsHash, hash == hostsHash), (client.ww2t.match != null, sP.isScenarioHashInSync));
			}
		}
	}

	// A LAN client that exits play stops listening for the host's broadcast, and the closed listener ends its
	// pending receive without an exception (time and again, as the end of a receive races with the close).
	[Fact]
	public void ALANClientStopsListeningAtExitPlay() {
		using (Play play = new Play()) {
			// a host's choice given up: the client plays as the client
			play.Run("click Play Match", "click LAN (Host)", "click Cancel", "click LAN (Client)");
			Assert.Equal(ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT, play.ww2t.scenarioPlayer.masterOrClientChoice);
			play.Run("click Exit Play");
			for (int i = 0; i < 50; i++) {
				Assert.Contains("Network stopped", play.Run("click Play Match", "click LAN (Client)", "click Exit Play"));
			}
			new UdpClient(Net.BROADCAST_PORT).Close();
		}
	}

	[Fact]
	public void ACommandLineFromTheNetworkRunsAsTheOtherPlayers() {
		string line;
		using (Play other = new Play()) {
			other.Run(hotseat);
			other.Run("WriteLogFile net", "click Switch Player", "SelectHex 5 2", "StopLogFile");
			line = other.File(Game.CONFIG_DIR_LOG, "net").Split('\n').Single(l => l.Contains("SelectHex"));
		}
		using (Play play = new Play()) {
			play.Run(hotseat);
			play.ww2t.ParseNetworkCommandString(line);
			Assert.Equal(48, play.ww2t.selection.GetLocations(play.ww2t.scenario.defender).Single().id);
			Assert.Empty(play.ww2t.selection.GetLocations(play.ww2t.guiActor));
			play.ww2t.ParseNetworkCommandString("hello there");
			Assert.Equal(48, play.ww2t.selection.GetLocations(play.ww2t.scenario.defender).Single().id);
		}
	}
}

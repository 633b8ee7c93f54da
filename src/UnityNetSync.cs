/*
 * Provides the same handshake and command bridge as the Photon version, over Unity legacy
 * NetworkView RPCs. The server starts its match on hold and sends the seed, scenario hash and
 * opposite role. The client marks the match as LAN and either starts locally or requests the
 * scenario from the server. The client then reports ready, which releases the server's hold. It
 * relies on a NetworkView component on the same GameObject.
 */
using System;
using UnityEngine;


public class UnityNetSync : MonoBehaviour, NetSync {
	
	private Game game;

    /// <summary>
    /// Unity calls this on each peer after Network.Instantiate; the Network.isServer check, not
    /// game.net.isHost, picks the side that starts the match.
    /// </summary>
    private void OnNetworkInstantiate(NetworkMessageInfo info) {	
		game = GameObject.Find("/Game(Clone)").GetComponent<Game>();
		game.net.SetNetSync(this);
		if (Network.isServer) {
			game.ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady = true;
			game.ww2t.scenarioPlayer.StartMatch(game.ww2t.scenarioPlayer.fromAutosaveChoice);
			string playerType = Scenario.SCENARIO_ATTACKER;
			if (game.ww2t.scenarioPlayer.attackerOrDefenderChoice == Scenario.SCENARIO_ATTACKER) {
				playerType = Scenario.SCENARIO_DEFENDER;
			}
			// Unlike the Photon version, this path dereferences game.ww2t.match without a null
			// check and sends its scenarioFileName.
			SendStartGamePlay(playerType, game.ww2t.match.name, game.ww2t.match.scenarioFileName, game.ww2t.scenarioPlayer.fromAutosaveChoice, Game.VERSION);
		}
    }

	public void SendStartGamePlay(string playerType, string matchName, string scenarioFilename, bool fromAutosave, string otherPlayersGameVersion) {
		// The seed and scenario hash sent here let the client reproduce the server's match; the
		// caller's Game.VERSION reaches the other side as its version.
		GetComponent<NetworkView>().RPC("ReceiveStartGamePlay", RPCMode.Others, UnityEngine.Random.seed, game.ww2t.scenarioPlayer.scenarioMD5, playerType, matchName, scenarioFilename, fromAutosave, otherPlayersGameVersion);
	}

	[RPC]
	public void ReceiveStartGamePlay(int randomSeed, string scenarioMD5, string playerType, string matchName, string scenarioFilename, bool fromAutosave, string otherPlayersGameVersion) {
		// Only the receiving client records the match as a LAN multiplayer game.
		game.ww2t.scenarioPlayer.multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_LAN;
		game.ww2t.scenarioPlayer.fromAutosaveChoice = fromAutosave;
		game.ww2t.scenarioPlayer.matchFileNameChoice = matchName;
		game.ww2t.scenarioPlayer.scenarioFileNameChoice = scenarioFilename;
		game.ww2t.scenarioPlayer.attackerOrDefenderChoice = playerType;
		game.ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady = false;
		game.net.isConnected = true;
		if (game.ww2t.scenarioPlayer.syncScenarioWithMaster) {
			game.vM.Log("Loading Scenario from Master ...");
			// The request goes to the server only; its reply comes back through
			// ReceivePushScenarioFromMaster.
			GetComponent<NetworkView>().RPC("ReceiveRetrieveScenarioFromMaster", RPCMode.Server);
		} else {
			game.ww2t.scenarioPlayer.StartMatch(randomSeed, scenarioMD5, fromAutosave, otherPlayersGameVersion);
			if (game.ww2t.match != null) { // can be null when loading autosaved game
				game.vM.Log("Both players ready to play");
				SendOtherPlayerIsReady();
			}
		}
	}

	public void SendCommand(string command) {
        GetComponent<NetworkView>().RPC("ReceiveCommand", RPCMode.Others, command);
    }

    [RPC]
    public void ReceiveCommand(string command) {
		// Command strings are handed unchanged to the game's network command parser.
		game.ww2t.ParseNetworkCommandString(command);
    }

	public void SendScenarioHash() {
		GetComponent<NetworkView>().RPC("ReceiveScenarioHash", RPCMode.Others, game.ww2t.scenarioPlayer.scenarioMD5, Game.VERSION);
	}

	[RPC]
	public void ReceiveScenarioHash(string scenarioMD5, string gameVersion) {
		game.ww2t.scenarioPlayer.VerifyScenarioHash(scenarioMD5, gameVersion);
	}

	public void SendOtherPlayerIsReady() {
		// Releases the server's on-hold state once received there.
		GetComponent<NetworkView>().RPC("ReceiveOtherPlayerIsReady", RPCMode.Others);
	}

	[RPC]
	public void ReceiveOtherPlayerIsReady() {
		game.net.isConnected = true;
		game.ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady = false;
		game.ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
		game.vM.Log("Both players ready to play");
	}

	[RPC]
	public void ReceiveRetrieveScenarioFromMaster() {
		// Runs on the server; it sends the raw scenario bytes, its current seed and its version
		// back.
		GetComponent<NetworkView>().RPC("ReceivePushScenarioFromMaster", RPCMode.Others, game.ww2t.scenario.utf8ByteArray, UnityEngine.Random.seed, Game.VERSION);
	}

	[RPC]
	public void ReceivePushScenarioFromMaster(byte[] utf8ByteArray, int randomSeed, string otherPlayersGameVersion) {
		// Starts the client's match from the server's bytes and seed before it reports ready.
		game.ww2t.scenarioPlayer.StartMatch(utf8ByteArray, randomSeed, otherPlayersGameVersion);
		if (game.ww2t.match != null) { // can be null when loading autosaved game
			game.vM.Log("Both players ready to play");
			SendOtherPlayerIsReady();
		}
	}
}

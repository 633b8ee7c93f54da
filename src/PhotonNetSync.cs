/*
 * Bridges gameplay over Photon once this object exists on both peers, each of which registers it
 * with game.net. The host starts its match on hold and sends the seed, scenario hash and the
 * opposite role. The client then either starts locally or asks the host to push the scenario
 * bytes. Either way it replies that it is ready, which releases the host's hold. After that,
 * commands and scenario hashes go over RPCs to the other peer.
 */
using System;
using UnityEngine;


public class PhotonNetSync : Photon.PunBehaviour, NetSync {
	
	private Game game;
	private PhotonView myNetworkView;

	public override void OnPhotonInstantiate (PhotonMessageInfo info)
	{
		myNetworkView = GetComponent<PhotonView>();
		// Requires a root object named "/Game(Clone)"; if none exists, Find returns null and the
		// GetComponent call throws.
		game = GameObject.Find("/Game(Clone)").GetComponent<Game>();
		game.net.SetNetSync(this);
		if (game.net.isHost) {
			// The host waits until the client's ReceiveOtherPlayerIsReady arrives.
			game.ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady = true;
			game.ww2t.scenarioPlayer.StartMatch(game.ww2t.scenarioPlayer.fromAutosaveChoice);
			string playerType = Scenario.SCENARIO_ATTACKER;
			// The client gets the opposite role: a host playing attacker sends defender, and any
			// other host choice sends attacker.
			if (game.ww2t.scenarioPlayer.attackerOrDefenderChoice == Scenario.SCENARIO_ATTACKER) {
				playerType = Scenario.SCENARIO_DEFENDER;
			}
			if (game.ww2t.match != null) { // can be null when loading autosaved game
				SendStartGamePlay(playerType, game.ww2t.match.name, game.ww2t.match.scenarioName, game.ww2t.scenarioPlayer.fromAutosaveChoice, Game.VERSION);
			}
		}
    }

	public void SendStartGamePlay(string playerType, string matchName, string scenarioFilename, bool fromAutosave, string otherPlayersGameVersion) {
		// Sending the sender's current Random.seed lets the receiver start with the same seed; the
		// caller's Game.VERSION arrives as the other player's version.
		myNetworkView.RPC("ReceiveStartGamePlay", PhotonTargets.Others, UnityEngine.Random.seed, game.ww2t.scenarioPlayer.scenarioMD5, playerType, matchName, scenarioFilename, fromAutosave, otherPlayersGameVersion);
	}

	[PunRPC]
	public void ReceiveStartGamePlay(int randomSeed, string scenarioMD5, string playerType, string matchName, string scenarioFilename, bool fromAutosave, string otherPlayersGameVersion) {
		game.ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady = false;
		game.ww2t.scenarioPlayer.fromAutosaveChoice = fromAutosave;
		game.ww2t.scenarioPlayer.matchFileNameChoice = matchName;
		game.ww2t.scenarioPlayer.scenarioFileNameChoice = scenarioFilename;
		game.ww2t.scenarioPlayer.attackerOrDefenderChoice = playerType;
		game.net.isConnected = true;
		// The client asks the host for the scenario content instead of using its own copy.
		if (game.ww2t.scenarioPlayer.syncScenarioWithMaster) {
			game.vM.Log("Loading Scenario from Master ...");
			// With at most two players in the room, Others is the host.
			myNetworkView.RPC("ReceiveRetrieveScenarioFromMaster", PhotonTargets.Others);
		} else {
			game.ww2t.scenarioPlayer.StartMatch(randomSeed, scenarioMD5, fromAutosave, otherPlayersGameVersion);
			if (game.ww2t.match != null) { // can be null when loading autosaved game
				game.vM.Log("Both players ready to play");
				SendOtherPlayerIsReady();
			}
		}
	}

	public void SendCommand(string command) {
        myNetworkView.RPC("ReceiveCommand", PhotonTargets.Others, command);
    }

    [PunRPC]
    public void ReceiveCommand(string command) {
		game.ww2t.ParseNetworkCommandString(command);
    }

	public void SendScenarioHash() {
		// The receiver checks this hash and version against its own through VerifyScenarioHash.
		myNetworkView.RPC("ReceiveScenarioHash", PhotonTargets.Others, game.ww2t.scenarioPlayer.scenarioMD5, Game.VERSION);
	}

	[PunRPC]
	public void ReceiveScenarioHash(string scenarioMD5, string gameVersion) {
		game.ww2t.scenarioPlayer.VerifyScenarioHash(scenarioMD5, gameVersion);
	}

	public void SendOtherPlayerIsReady() {
		myNetworkView.RPC("ReceiveOtherPlayerIsReady", PhotonTargets.Others);
	}

	[PunRPC]
	public void ReceiveOtherPlayerIsReady() {
		game.net.isConnected = true;
		game.ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady = false;
		// Refreshing the phase lets it react to the hold being released.
		game.ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
		game.vM.Log("Both players ready to play");
	}

	[PunRPC]
	public void ReceiveRetrieveScenarioFromMaster() {
		// Runs on the host; it returns the raw scenario bytes along with its current seed and
		// version.
		myNetworkView.RPC("ReceivePushScenarioFromMaster", PhotonTargets.Others, game.ww2t.scenario.utf8ByteArray, UnityEngine.Random.seed, Game.VERSION);
	}

	[PunRPC]
	public void ReceivePushScenarioFromMaster(byte[] utf8ByteArray, int randomSeed, string otherPlayersGameVersion) {
		// The client builds the match from the host's bytes and seed, then reports ready as in the
		// local-start branch.
		game.ww2t.scenarioPlayer.StartMatch(utf8ByteArray, randomSeed, otherPlayersGameVersion);
		if (game.ww2t.match != null) { // can be null when loading autosaved game
			game.vM.Log("Both players ready to play");
			SendOtherPlayerIsReady();
		}
	}
}

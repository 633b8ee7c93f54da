/*
 * Runs one of two two-player networking paths: Photon rooms, or Unity legacy networking with UDP
 * discovery of the host's address. Initialize must run first, since Update only polls the
 * UDPBroadcast once isInitialized is set. On the legacy path the host broadcasts each second and
 * StartServer listens; the client listens with StartReceivingIP, and Update passes the first
 * received IP to StartClient. On both paths, a remote player arriving makes this side instantiate
 * the sync object, which registers itself through SetNetSync. The isHost, isConnected and netSync
 * fields are shared with the NetSync classes.
 */
using UnityEngine;

public class Net : Photon.PunBehaviour {

	/// <summary>
	/// Applied as Network.sendRate in StartServer.
	/// </summary>
	private static int SEND_RATE = 2;
	public static int BROADCAST_PORT = 11111;
	/// <summary>
	/// Used by both StartServer and StartClient, so both sides agree on it.
	/// </summary>
	public static int GAME_PORT = 22222;
	public static bool DONT_SEND_OVER_NETWORK = false;

	private Game game;
	private UDPBroadcast udpBroadcoast;

	public GameObject unityNetSyncPrefab;
	public GameObject photonNetSyncPrefab;
	/// <summary>
	/// Assigned by the NetSync object's instantiate callback; StopNetwork destroys its GameObject.
	/// </summary>
	public NetSync netSync;

	/// <summary>
	/// Keeps Update from touching udpBroadcoast before Initialize has created it.
	/// </summary>
	private bool isInitialized;
	/// <summary>
	/// Cleared here on disconnects and set to true by the NetSync receive handlers.
	/// </summary>
	public bool isConnected;
	private string password;
	private string photonRoomID;
	public bool isHost;

	private void Awake () {
		isInitialized = false;
	}

	public void Initialize (Game game_) {
		game = game_;
		// Without the lobby, PUN calls OnConnectedToMaster, where the room is joined directly.
		PhotonNetwork.autoJoinLobby = false;
		udpBroadcoast = new UDPBroadcast(this);
		isInitialized = true;
	}

	public void SetNetSync(NetSync netSync_) {
		netSync = netSync_;
	}

	private void Update () {
		if (isInitialized && udpBroadcoast.ipReceived != string.Empty) {
			string ip = udpBroadcoast.ipReceived;
			// Clearing the field first means each received address triggers exactly one connect
			// attempt.
			udpBroadcoast.ipReceived = string.Empty;
			StartClient(ip);
		}
	}

	public void CreatePhotonRoom(string roomID) {
		photonRoomID = roomID;
		isHost = true;
		// Game.VERSION is PUN's game version, so only builds with the same version meet on the
		// server.
		PhotonNetwork.ConnectUsingSettings(Game.VERSION);
	}

	public void JoinPhotonRoom(string roomID) {
		photonRoomID = roomID;
		isHost = false;
		PhotonNetwork.ConnectUsingSettings(Game.VERSION);
	}

	public override void OnConnectedToMaster() {
		// The room is capped at two players and hidden from listings but joinable by name; both
		// roles call JoinOrCreateRoom, so whichever peer arrives first creates it.
		RoomOptions options = new RoomOptions() { maxPlayers = 2, isVisible=false, isOpen=true };
		if (isHost) {
			PhotonNetwork.JoinOrCreateRoom(photonRoomID, options, null);
		} else {
			PhotonNetwork.JoinOrCreateRoom(photonRoomID, options, null);
		}
	}

	public override void OnCreatedRoom()
	{
	}

	public override void OnJoinedRoom() {
		game.vM.Log("Joined room, waiting for other player to connect ...");
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		game.vM.Log("Other player connected, setting up scenario ...");
		// Runs on the peer already in the room when the other one enters; the resulting
		// PhotonNetSync starts the handshake in its OnPhotonInstantiate on each peer.
		PhotonNetwork.InstantiateSceneObject("PhotonNetSync", Vector3.zero, Quaternion.identity, 0, new object[1]);
	}

	// =============================================================================
	// UNITY NETWORKING (Host = Master, Client = Slave)
	// =============================================================================

	public void StartBroadcastingIP() {
		isHost = true;
		udpBroadcoast.StartBroadcastingIP();
		// Repeats every second after a one-second delay until OnPlayerConnected or StopNetwork
		// cancels it.
		InvokeRepeating("BroadcastIP", 1f, 1f);
	}

	private void BroadcastIP() {
		game.vM.Log("Waiting for other player to join ...");
		udpBroadcoast.BroadcastIP();
	}

	public void StartReceivingIP(string password_) {
		// Kept for StartClient, which must present the same password the server set as
		// incomingPassword.
		password = password_;
		udpBroadcoast.StartReceivingIP();
		isConnected = false;
		game.vM.Log("Waiting for master to start game...");
	}

	public bool StartServer(string password) {
		bool result = true;
		Network.sendRate = SEND_RATE;
		Network.incomingPassword = password;
		// Allows one incoming connection and does not use NAT punchthrough.
		NetworkConnectionError err = Network.InitializeServer(1, GAME_PORT, false);
		if (err == NetworkConnectionError.NoError) {
			game.vM.Log("Master started");
		} else {
			result = false;
			game.vM.Log("Error starting Master: " + err);
		}
		return result;
	}

	public void StopNetwork() {

		if (Network.connections.Length > 0) {
			Network.Disconnect();
		}
		// Photon being connected decides how netSync is cast: on the Photon path it is a
		// PhotonNetSync, otherwise a UnityNetSync MonoBehaviour.
		if (PhotonNetwork.connected) {
			PhotonNetwork.Disconnect();
			if (netSync != null) {
				GameObject gO = ((Photon.PunBehaviour)netSync).gameObject;
				if (gO != null) {
					Destroy(gO);
				}
			}
		} else {
			if (netSync != null) {
				GameObject gO = ((MonoBehaviour)netSync).gameObject;
				if (gO != null) {
					Destroy(gO);
				}
			}
		}
		udpBroadcoast.StopUDPClient();
		// Only the host started the repeating broadcast.
		if (isHost) {
			CancelInvoke("BroadcastIP");
		}
		game.vM.Log("Network stopped");
	}

	public void StartClient(string ip) {
		NetworkConnectionError err = Network.Connect(ip, GAME_PORT, password);
		if (err == NetworkConnectionError.NoError) {
			game.vM.Log("Connecting to Master...");
		} else {
			game.vM.Log("Error connecting to Master: " + err);
		}
	}

	void OnServerInitialized() {
		game.vM.Log("Master initialized");
	}

	void OnPlayerConnected(NetworkPlayer player) {
		// A client has arrived, so discovery stops before the shared UnityNetSync object is
		// created across the network.
		CancelInvoke("BroadcastIP");
		udpBroadcoast.StopUDPClient();
		game.vM.Log("Other player connected, setting up scenario ...");
		Network.Instantiate(unityNetSyncPrefab, Vector3.zero, Quaternion.identity, 0);
	}

	void OnConnectedToServer() {
		udpBroadcoast.StopUDPClient();
		game.vM.Log("Connected to Master");
	}

	void OnFailedToConnect() {
		game.vM.Log("Failed to connect to Master");
	}

	void OnPlayerDisconnected(NetworkPlayer player) {
		game.vM.Log("Client with IP " + player.ipAddress + " disconnected");
		isConnected = false;
		game.ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
		// Drops the departed player's buffered RPCs and network-instantiated objects.
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
	}

	void OnDisconnectedFromServer(NetworkDisconnection nD) {
		game.vM.Log("Disconnected from Master");
		isConnected = false;
		// The current phase may be null, so it is refreshed only when present.
		Phase p = game.ww2t.scenarioPlayer.GetCurrentPhase();
		if (p != null) {
			p.Refresh();
		}
	}

	// =============================================================================
	// PHOTON NETWORKING (Host = Master, Client = Slave)
	// =============================================================================

	public override void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		game.vM.Log("Lost network connection to other player, please restart and reconnect");
		isConnected = false;
		Phase p = game.ww2t.scenarioPlayer.GetCurrentPhase();
		if (p != null) {
			p.Refresh();
		}
	}
}

// Stand-in for Unity's legacy networking (UnityEngine.Network, NetworkView, NetworkPlayer, NetworkMessageInfo,
// NetworkDisconnection, NetworkConnectionError, RPCMode, [RPC]; removed from Unity in 2018.2), as Net.cs,
// UnityNetSync.cs and UDPBroadcast.cs use it. Not a network: there is no peer, and no second player ever
// arrives. Calls succeed, and the messages the service would send to this player's scripts are sent one frame
// later, as Unity sends them: to every script in the scene that declares the method (they are private).
// - InitializeServer -> OnServerInitialized(). No client ever connects by itself; PlayerConnects (not a Unity
//   API, for tests) makes one connect to this server: OnPlayerConnected(player).
// - Connect -> OnConnectedToServer(): the master at that address takes the connection, but nothing ever
//   comes from it (it never instantiates its UnityNetSync here).
// - Disconnect, when connected -> OnDisconnectedFromServer(NetworkDisconnection.Disconnected).
// - NetworkView.RPC has no peer: it sends to nobody.
// - Network.Instantiate copies the prefab here and calls OnNetworkInstantiate on the copy's scripts at once.
// Also here: NetworkService (not a Unity API), the object through which this file and Photon.cs make their
// callbacks on the next frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public enum NetworkConnectionError { NoError }

	public enum NetworkDisconnection { Disconnected }

	public enum RPCMode { Server, Others }

	// [RPC] marks the methods that NetworkView.RPC may call on the peer.
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPCAttribute : Attribute {
	}

	public struct NetworkPlayer {
		private static int lastId;
		private readonly int id;
		private readonly string ip;

		internal NetworkPlayer(string ip) {
			this.ip = ip;
			id = ++lastId;
		}

		public string ipAddress { get { return ip; } }
	}

	public struct NetworkMessageInfo {
	}

	public class NetworkView : Behaviour {
		// RPC. Would call the [RPC] method of that name on the peers' copies of this object; there is no peer,
		// so it sends to nobody.
		public void RPC(string name, RPCMode mode, params object[] args) {
		}
	}

	public static class Network {
		private static readonly NetworkPlayer me = new NetworkPlayer("127.0.0.1");
		private static List<KeyValuePair<NetworkPlayer, GameObject>> instantiated = new List<KeyValuePair<NetworkPlayer, GameObject>>();

		public static float sendRate = 15f;
		public static string incomingPassword = string.Empty;

		public static NetworkPlayer player { get { return me; } }

		public static bool isServer { get; private set; }

		// connections. The players this one is connected to: the master, for a connected client.
		public static NetworkPlayer[] connections { get; private set; } = new NetworkPlayer[0];

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat) {
			isServer = true;
			NetworkService.Later(() => NetworkService.SendToAll("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort, string password) {
			NetworkPlayer server = new NetworkPlayer(IP);
			NetworkService.Later(() => {
				connections = new NetworkPlayer[] { server };
				NetworkService.SendToAll("OnConnectedToServer");
			});
			return NetworkConnectionError.NoError;
		}

		// PlayerConnects. Not a Unity API: a client at that address connects to this server, and the scene's scripts
		// get OnPlayerConnected(player) on the next frame, as the service sends it.
		public static void PlayerConnects(string IP) {
			NetworkPlayer client = new NetworkPlayer(IP);
			NetworkService.Later(() => {
				connections = new NetworkPlayer[] { client };
				NetworkService.SendToAll("OnPlayerConnected", client);
			});
		}

		public static void Disconnect() {
			bool wasConnected = isServer || connections.Length > 0;
			isServer = false;
			connections = new NetworkPlayer[0];
			if (wasConnected) {
				NetworkService.Later(() => NetworkService.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
			}
		}

		// Instantiate. A copy of the prefab, owned by this player, whose scripts get OnNetworkInstantiate at once
		// (on the peers it would be created too; there are none).
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group) {
			Object clone = Object.Instantiate(prefab, position, rotation);
			GameObject go = clone is GameObject g ? g : ((Component)clone).gameObject;
			instantiated.Add(new KeyValuePair<NetworkPlayer, GameObject>(me, go));
			NetworkService.SendToTree(go, "OnNetworkInstantiate", new NetworkMessageInfo());
			return clone;
		}

		// RemoveRPCs. Would drop the player's buffered RPCs; RPC sends to nobody and buffers nothing.
		public static void RemoveRPCs(NetworkPlayer playerToRemove) {
		}

		// DestroyPlayerObjects. Destroys the objects that player made with Network.Instantiate.
		public static void DestroyPlayerObjects(NetworkPlayer playerToDestroy) {
			foreach (KeyValuePair<NetworkPlayer, GameObject> p in instantiated.ToArray()) {
				if (p.Key.Equals(playerToDestroy)) {
					Object.Destroy(p.Value);
					instantiated.Remove(p);
				}
			}
		}

		// Clear. The scene is gone (Engine.Reset): no server, no connection.
		internal static void Clear() {
			isServer = false;
			connections = new NetworkPlayer[0];
			instantiated.Clear();
		}
	}

	// NetworkService. Not a Unity API: a script on an object of its own that makes the network stand-ins'
	// callbacks one frame after the call that causes them, as a real service answers later. Destroying it
	// (Engine.Reset) ends the network sessions of this file and of Photon.cs.
	internal sealed class NetworkService : MonoBehaviour {
		private static NetworkService current;
		private List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

		// Later. Runs the callback in the next frame.
		internal static void Later(Action callback) {
			if (current == null) {
				current = new GameObject("NetworkService").AddComponent<NetworkService>();
			}
			current.pending.Add(new KeyValuePair<int, Action>(Time.frameCount, callback));
		}

		// Update. Runs the callbacks queued before this frame; those they queue wait for the next one.
		private void Update() {
			List<KeyValuePair<int, Action>> due = pending.FindAll(p => p.Key < Time.frameCount);
			pending.RemoveAll(p => p.Key < Time.frameCount);
			foreach (KeyValuePair<int, Action> p in due) {
				try {
					p.Value();
				} catch (Exception e) {
					Engine.LogException(this, "network callback", e);
				}
			}
		}

		private void OnDestroy() {
			Network.Clear();
			PhotonNetwork.Clear();
		}

		// SendToAll. Calls the method of that name on every script in the scene that declares it.
		internal static void SendToAll(string message, params object[] args) {
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) {
				Send(b, message, args);
			}
		}

		// SendToTree. Calls the method of that name on the scripts of the object and its children that declare it.
		internal static void SendToTree(GameObject go, string message, params object[] args) {
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour b) {
					Send(b, message, args);
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				SendToTree(child.gameObject, message, args);
			}
		}

		// Send. Calls the method (public or private, on the type or a base) taking these arguments, if there is one;
		// as in Unity, an exception in it is logged and the others still get the message.
		private static void Send(MonoBehaviour b, string message, object[] args) {
			Type[] types = Array.ConvertAll(args, a => a.GetType());
			for (Type t = b.GetType(); t != null; t = t.BaseType) {
				MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
				if (m != null) {
					try {
						m.Invoke(b, args);
					} catch (TargetInvocationException e) {
						Engine.LogException(b, message, e.InnerException);
					}
					return;
				}
			}
		}
	}
}

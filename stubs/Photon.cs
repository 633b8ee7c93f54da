// Stand-in for Photon PUN classic (Photon Unity Networking v1: Photon.MonoBehaviour, Photon.PunBehaviour,
// PhotonNetwork, PhotonView, PhotonPlayer, PhotonMessageInfo, PhotonTargets, RoomOptions, [PunRPC]), as
// Net.cs and PhotonNetSync.cs use it. Not a network: there is no Photon server and no peer, and no second
// player ever arrives. Calls succeed, and the callbacks the service would make to this player are made one
// frame later (through NetworkService, in Network.cs), on every PunBehaviour in the scene:
// - ConnectUsingSettings -> OnConnectedToMaster() (autoJoinLobby off, as Net sets it);
// - JoinOrCreateRoom -> OnCreatedRoom() then OnJoinedRoom(): nobody made the room before, so this player makes it.
//   No OnPhotonPlayerConnected follows.
// - InstantiateSceneObject creates the object here at once, as the prefab of that name would have it (a
//   PhotonView and the script of that name), and calls OnPhotonInstantiate on its PunBehaviours.
// - PhotonView.RPC has no peer: it sends to nobody.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon {

	public class MonoBehaviour : UnityEngine.MonoBehaviour {
	}

	public class PunBehaviour : MonoBehaviour {
		public virtual void OnConnectedToMaster() {
		}

		public virtual void OnCreatedRoom() {
		}

		public virtual void OnJoinedRoom() {
		}

		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		}

		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		}

		public virtual void OnPhotonInstantiate(PhotonMessageInfo info) {
		}
	}
}

public enum PhotonTargets { Others }

// [PunRPC] marks the methods that PhotonView.RPC may call on the peers.
[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPCAttribute : Attribute {
}

public class PhotonPlayer {
}

public struct PhotonMessageInfo {
}

public class RoomOptions {
	public int maxPlayers;
	public bool isVisible = true;
	public bool isOpen = true;
}

public class PhotonView : Photon.MonoBehaviour {
	// RPC. Would call the [PunRPC] method of that name on the peers' copies of this object; there is no peer,
	// so it sends to nobody.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
	}
}

public static class PhotonNetwork {
	public static bool autoJoinLobby = true;

	public static bool connected { get; private set; }

	public static bool ConnectUsingSettings(string gameVersion) {
		NetworkService.Later(() => {
			connected = true;
			// With autoJoinLobby the service would join the lobby and call OnJoinedLobby instead, which no script here has.
			if (!autoJoinLobby) {
				ToAll("OnConnectedToMaster", b => b.OnConnectedToMaster());
			}
		});
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, object typedLobby) {
		NetworkService.Later(() => {
			ToAll("OnCreatedRoom", b => b.OnCreatedRoom());
			ToAll("OnJoinedRoom", b => b.OnJoinedRoom());
		});
		return true;
	}

	// InstantiateSceneObject. The object the prefab of that name would give: a PhotonView and the script of that name.
	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data) {
		GameObject go = new GameObject(prefabName + "(Clone)");
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.AddComponent<PhotonView>();
		Type script = FindScript(prefabName);
		if (script != null) {
			go.AddComponent(script);
		}
		foreach (Component c in go.components.ToArray()) {
			if (c is Photon.PunBehaviour b) {
				b.OnPhotonInstantiate(new PhotonMessageInfo());
			}
		}
		return go;
	}

	public static void Disconnect() {
		connected = false;
	}

	// Clear. The scene is gone (Engine.Reset): not connected.
	internal static void Clear() {
		connected = false;
	}

	private static Type FindScript(string name) {
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
			Type t = a.GetType(name);
			if (t != null && typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(t)) {
				return t;
			}
		}
		return null;
	}

	// ToAll. Makes the callback on every PunBehaviour in the scene; as in Unity, an exception in one is logged
	// and the others still get it.
	private static void ToAll(string name, Action<Photon.PunBehaviour> callback) {
		foreach (Photon.PunBehaviour b in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>()) {
			try {
				callback(b);
			} catch (Exception e) {
				Engine.LogException(b, name, e);
			}
		}
	}
}

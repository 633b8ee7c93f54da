using UnityEngine;

// Loader. The scene's loader: makes the Game object (from the prefab "Game") and shows the main menu.
public class Loader : MonoBehaviour {

  void Start() {
    Game game = GameObject.Find("/Game(Clone)").GetComponent<Game>();
    // the prefab's art is missing: its arrays hold no prefabs (Instantiate(null) gives an empty object)
    game.spriteMaterials = new Material[5];
    game.audioClips = new AudioClip[3];
    game.terrainColliderSpriteBuildingWoodPrefabs = game.terrainColliderSpriteBuildingStonePrefabs = game.terrainColliderSpriteGrainPrefabs =
      game.terrainColliderSpriteWoodPrefabs = game.terrainColliderSpriteTerrainPrefabs = new GameObject[37];
    // the prefab that Net hands to Network.Instantiate: a NetworkView and the UnityNetSync script; an asset is not in the
    // scene, so it waits under an inactive object, and only its copies run
    GameObject prefabs = new GameObject("Prefabs");
    prefabs.SetActive(false);
    GameObject unityNetSync = new GameObject("UnityNetSync");
    unityNetSync.transform.parent = prefabs.transform;
    unityNetSync.AddComponent<NetworkView>();
    unityNetSync.AddComponent<UnityNetSync>();
    game.GetComponent<Net>().unityNetSyncPrefab = unityNetSync;
    game.Initialize(GameMode.None);
  }
}

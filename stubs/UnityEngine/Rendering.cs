// Stand-in for Unity's API (UnityEngine: Sprite, Resources, Material, Renderer, SpriteRenderer, TextMesh,
// Camera, AudioSource, AudioClip, Collider2D, PolygonCollider2D, Physics2D, RaycastHit2D). Not Unity: the
// art is missing, so sprites are blank placeholders and nothing is drawn or heard; there is no physics
// engine, so casts hit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Sprite : Object {
		// bounds. A placeholder sprite is one unit square.
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); } }
	}

	public class Material : Object {
	}

	public static class Resources {
		// The largest atlas the callers index has fewer entries than this.
		private const int PLACEHOLDERS = 1024;

		private static Dictionary<(string, Type), Object[]> loaded = new Dictionary<(string, Type), Object[]>();

		// LoadAll. Blank placeholders named path_index, the same ones for each call with the same path.
		public static T[] LoadAll<T>(string path) where T : Object {
			if (!loaded.TryGetValue((path, typeof(T)), out Object[] assets)) {
				assets = new T[PLACEHOLDERS];
				for (int i = 0; i < assets.Length; i++) {
					T a = (T)Activator.CreateInstance(typeof(T), true);
					a.name = path + "_" + i;
					assets[i] = a;
				}
				loaded[(path, typeof(T))] = assets;
			}
			return (T[])((T[])assets).Clone();
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material;
		public int sortingOrder;
		public int sortingLayerID;

		// bounds. One unit square at the object's position (the art's real size is unknown).
		public Bounds bounds { get { return new Bounds(transform.position, new Vector3(1f, 1f, 0f)); } }
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class TextMesh : Component {
		public string text = string.Empty;
		public Color color = Color.white;
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public int cullingMask = -1;

		// ScreenToWorldPoint. Screen and world coincide here.
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return position;
		}
	}

	public class AudioClip : Object {
	}

	// AudioSource. Plays nothing.
	public class AudioSource : Behaviour {
		public void Play() {
		}

		public void Stop() {
		}

		public void PlayOneShot(AudioClip clip) {
		}
	}

	public class Collider2D : Behaviour {
	}

	// PolygonCollider2D. Stores its paths; a path never set is empty.
	public class PolygonCollider2D : Collider2D {
		private List<Vector2[]> paths = new List<Vector2[]>();

		public int pathCount { get { return paths.Count; } }

		public Vector2[] GetPath(int index) {
			return index < paths.Count && paths[index] != null ? (Vector2[])paths[index].Clone() : new Vector2[0];
		}

		public void SetPath(int index, Vector2[] points) {
			while (paths.Count <= index) {
				paths.Add(new Vector2[0]);
			}
			paths[index] = (Vector2[])points.Clone();
		}

		internal override Component CloneComponent() {
			PolygonCollider2D copy = (PolygonCollider2D)base.CloneComponent();
			copy.paths = new List<Vector2[]>(paths);
			return copy;
		}
	}

	public struct RaycastHit2D {
		public Transform transform { get; internal set; }
		public Vector2 point { get; internal set; }

		public static implicit operator bool(RaycastHit2D hit) {
			return hit.transform != null;
		}
	}

	// Physics2D. There are no physics colliders here: casts hit nothing.
	public static class Physics2D {
		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask) {
			return new RaycastHit2D[0];
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
			return new RaycastHit2D();
		}
	}
}

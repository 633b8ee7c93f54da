// Stand-in for Unity's API (UnityEngine.GameObject). Not Unity: there are no scene or prefab files, so
// GameObject.Find creates the object it looks for (with missing parents) on first look-up, and
// GetComponent<T>() adds a concrete T the object lacks, as the scene or prefab would have had it.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		private bool m_activeSelf = true;

		public int layer;

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) {
			this.name = name;
			RectTransform t = new RectTransform();
			t.gameObject = this;
			components.Add(t);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					if (!t.gameObject.m_activeSelf) {
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value) {
			m_activeSelf = value;
		}

		// GetComponent. The first component that is a T; a concrete component type the object lacks is added.
		public T GetComponent<T>() {
			foreach (Component c in components) {
				if (c is T t) {
					return t;
				}
			}
			if (IsAddable(typeof(T))) {
				return (T)(object)AddComponent(typeof(T));
			}
			return default(T);
		}

		// GetComponents. The components that are a T; one is added if there is none and T is concrete.
		public T[] GetComponents<T>() {
			List<T> found = new List<T>();
			foreach (Component c in components) {
				if (c is T t) {
					found.Add(t);
				}
			}
			if (found.Count == 0 && IsAddable(typeof(T))) {
				found.Add((T)(object)AddComponent(typeof(T)));
			}
			return found.ToArray();
		}

		// GetComponentInChildren. Searches this object and its children (depth first); otherwise adds a T to this object.
		public T GetComponentInChildren<T>() {
			T found = FindInChildren<T>(this);
			if (found != null) {
				return found;
			}
			if (IsAddable(typeof(T))) {
				return (T)(object)AddComponent(typeof(T));
			}
			return default(T);
		}

		private static T FindInChildren<T>(GameObject g) {
			foreach (Component c in g.components) {
				if (c is T t) {
					return t;
				}
			}
			foreach (Transform child in g.transform.children) {
				T found = FindInChildren<T>(child.gameObject);
				if (found != null) {
					return found;
				}
			}
			return default(T);
		}

		private static bool IsAddable(Type type) {
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type != typeof(Transform) && type != typeof(RectTransform);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		// AddComponent. Adds a new component and runs its Awake.
		public Component AddComponent(Type componentType) {
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) {
				Engine.Register(b);
				Engine.Awake(b);
			}
			return c;
		}

		// Find. A path "a/b/c" names an object c whose parent is b whose parent is a; a leading '/' means a is a root.
		// An object not found is created, under the deepest part of the path that exists.
		public static GameObject Find(string name) {
			bool anchored = name.StartsWith("/");
			string[] parts = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int count = parts.Length; count > 0; count--) {
				GameObject found = FindPath(parts, count, anchored);
				if (found != null) {
					Transform t = found.transform;
					for (int i = count; i < parts.Length; i++) {
						t = t.Find(parts[i]);
					}
					return t.gameObject;
				}
			}
			GameObject root = new GameObject(parts[0]);
			Transform rt = root.transform;
			for (int i = 1; i < parts.Length; i++) {
				rt = rt.Find(parts[i]);
			}
			return rt.gameObject;
		}

		// FindPath. A live object matching the first count parts of the path.
		private static GameObject FindPath(string[] parts, int count, bool anchored) {
			foreach (GameObject g in Engine.objects) {
				if (g.destroyed || g.name != parts[count - 1]) {
					continue;
				}
				Transform t = g.transform;
				int i = count - 2;
				for (; i >= 0; i--) {
					t = t.parent;
					if (t == null || t.gameObject.name != parts[i]) {
						break;
					}
				}
				if (i < 0 && (!anchored || t.parent == null)) {
					return g;
				}
			}
			return null;
		}
	}
}

// Stand-in for Unity's API (UnityEngine.Object). Not Unity: plain objects with a name; a destroyed object
// compares equal to null, as in Unity. There are no prefab files: Instantiate(null) gives a new empty object.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		private string m_name = string.Empty;
		internal bool destroyed;

		public virtual string name {
			get { return m_name; }
			set { m_name = value; }
		}

		// IsNull. True for null and for destroyed objects.
		private static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) {
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		public override bool Equals(object other) {
			return ReferenceEquals(this, other) || (other == null && destroyed);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		// Instantiate. A copy of the object with its components and children, named name + "(Clone)".
		// A missing original (a prefab field no scene set) gives a new empty object.
		public static T Instantiate<T>(T original) where T : Object {
			if (IsNull(original)) {
				return NewEmpty<T>();
			}
			if (original is GameObject g) {
				return (T)(Object)CloneGameObject(g);
			}
			if (original is Component c) {
				GameObject clone = CloneGameObject(c.gameObject);
				return (T)(Object)clone.components[c.gameObject.components.IndexOf(c)];
			}
			T copy = (T)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			T clone = Instantiate(original);
			Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
			if (t != null) {
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		private static T NewEmpty<T>() where T : Object {
			Type type = typeof(T);
			if (type.IsAssignableFrom(typeof(GameObject))) {
				return (T)(Object)new GameObject("(Clone)");
			}
			if (typeof(Component).IsAssignableFrom(type)) {
				return (T)(Object)new GameObject("(Clone)").AddComponent(type);
			}
			T o = (T)Activator.CreateInstance(type, true);
			o.name = "(Clone)";
			return o;
		}

		// CloneGameObject. Copies the tree, re-points references inside it to the copies, then runs Awake.
		private static GameObject CloneGameObject(GameObject original) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> clones = new List<Component>();
			GameObject root = CloneTree(original, null, map, clones);
			root.name = original.name + "(Clone)";
			root.transform.localPosition = original.transform.position;
			root.transform.localRotation = original.transform.rotation;
			foreach (Component c in clones) {
				for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (typeof(Object).IsAssignableFrom(f.FieldType)) {
							object v = f.GetValue(c);
							if (v != null && map.TryGetValue((Object)v, out Object r)) {
								f.SetValue(c, r);
							}
						}
					}
				}
			}
			foreach (Component c in clones) {
				if (c is MonoBehaviour b) {
					Engine.Awake(b);
				}
			}
			return root;
		}

		private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<Component> clones) {
			GameObject go = new GameObject(original.name);
			go.layer = original.layer;
			go.SetActive(original.activeSelf);
			map[original] = go;
			map[original.transform] = go.transform;
			original.transform.CopyTo(go.transform);
			if (parent != null) {
				go.transform.Attach(parent);
			}
			foreach (Component c in original.components.ToArray()) {
				if (c is Transform) {
					continue;
				}
				Component copy = c.CloneComponent();
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				clones.Add(copy);
				if (copy is MonoBehaviour b) {
					Engine.Register(b);
				}
			}
			foreach (Transform child in original.transform.children.ToArray()) {
				CloneTree(child.gameObject, go.transform, map, clones);
			}
			return go;
		}

		// Destroy. Runs OnDestroy, then the object (with its children) compares equal to null and gets no more messages.
		public static void Destroy(Object obj) {
			if (IsNull(obj)) {
				return;
			}
			if (obj is GameObject g) {
				Engine.DestroyGameObject(g);
			} else if (obj is Component c) {
				if (c is Transform) {
					Debug.LogError("Can't destroy a Transform: destroy its GameObject");
					return;
				}
				Engine.DestroyComponent(c);
			} else {
				obj.destroyed = true;
			}
		}

		// DontDestroyOnLoad. There is one scene and it is never unloaded, so there is nothing to do.
		public static void DontDestroyOnLoad(Object target) {
		}

		// FindObjectsOfType. Every live object of type T on an active GameObject.
		public static T[] FindObjectsOfType<T>() where T : Object {
			List<T> found = new List<T>();
			foreach (GameObject g in Engine.objects.ToArray()) {
				if (g.destroyed || !g.activeInHierarchy) {
					continue;
				}
				if (g is T gt) {
					found.Add(gt);
				}
				foreach (Component c in g.components) {
					if (c is T ct) {
						found.Add(ct);
					}
				}
			}
			return found.ToArray();
		}
	}
}

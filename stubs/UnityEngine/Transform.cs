// Stand-in for Unity's API (UnityEngine.Transform, RectTransform, RectTransformUtility). Not Unity: a name
// tree with positions. There are no scene or prefab files, so Find/FindChild create a missing child on
// first look-up. Enumerating a Transform yields its children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public class Transform : Component, IEnumerable {
		private Transform m_parent;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent {
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public Vector3 position {
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return m_parent == null ? localRotation : Quaternion.Multiply(m_parent.rotation, localRotation); }
			set { localRotation = m_parent == null ? value : Quaternion.Multiply(Quaternion.Inverse(m_parent.rotation), value); }
		}

		public Vector3 lossyScale {
			get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); }
		}

		// SetParent. With worldPositionStays the object keeps its world position, rotation and scale.
		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			Attach(p);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				if (p != null) {
					Vector3 ps = p.lossyScale;
					localScale = new Vector3(ps.x != 0f ? scale.x / ps.x : localScale.x, ps.y != 0f ? scale.y / ps.y : localScale.y, ps.z != 0f ? scale.z / ps.z : localScale.z);
				} else {
					localScale = scale;
				}
			}
		}

		internal void Attach(Transform p) {
			if (m_parent != null) {
				m_parent.children.Remove(this);
			}
			m_parent = p;
			if (p != null) {
				p.children.Add(this);
			}
		}

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
			return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			Vector3 s = localScale;
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		// Rotate. Turns by angle degrees about axis, in the object's own space.
		public void Rotate(Vector3 axis, float angle) {
			localRotation = Quaternion.Multiply(localRotation, Quaternion.AngleAxis(angle, axis));
		}

		// Translate. Moves along the object's own axes.
		public void Translate(Vector3 translation) {
			position = position + rotation * translation;
		}

		public void LookAt(Vector3 worldPosition) {
			Vector3 forward = worldPosition - position;
			if (forward != Vector3.zero) {
				rotation = Quaternion.LookRotation(forward, new Vector3(0f, 1f, 0f));
			}
		}

		// Find. The child at the path "a/b"; created if missing.
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.children) {
					if (child.gameObject.name == part && !child.destroyed) {
						next = child;
						break;
					}
				}
				if (next == null) {
					next = new GameObject(part).transform;
					next.Attach(t);
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string n) {
			return Find(n);
		}

		public IEnumerator GetEnumerator() {
			return children.ToArray().GetEnumerator();
		}

		// CopyTo. Copies the local placement (used by Instantiate).
		internal virtual void CopyTo(Transform t) {
			t.localPosition = localPosition;
			t.localRotation = localRotation;
			t.localScale = localScale;
		}
	}

	public sealed class RectTransform : Transform {
		public Vector2 sizeDelta;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		// GetWorldCorners. A unit square around the position: bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] fourCornersArray) {
			Vector3 p = position;
			fourCornersArray[0] = new Vector3(p.x - 0.5f, p.y - 0.5f, p.z);
			fourCornersArray[1] = new Vector3(p.x - 0.5f, p.y + 0.5f, p.z);
			fourCornersArray[2] = new Vector3(p.x + 0.5f, p.y + 0.5f, p.z);
			fourCornersArray[3] = new Vector3(p.x + 0.5f, p.y - 0.5f, p.z);
		}

		internal override void CopyTo(Transform t) {
			base.CopyTo(t);
			RectTransform r = (RectTransform)t;
			r.sizeDelta = sizeDelta;
			r.pivot = pivot;
		}
	}

	public static class RectTransformUtility {
		// WorldToScreenPoint. Screen and world coincide here.
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
			return worldPoint;
		}
	}
}

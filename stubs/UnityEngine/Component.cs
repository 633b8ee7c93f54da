// Stand-in for Unity's API (UnityEngine.Component, Behaviour, MonoBehaviour). Not Unity: plain components on
// a GameObject; Engine.Step sends Start/Update/LateUpdate and runs coroutines and Invoke timers.
using System.Collections;

namespace UnityEngine {

	public class Component : Object {
		internal GameObject m_gameObject;

		public GameObject gameObject {
			get { return m_gameObject; }
			internal set { m_gameObject = value; }
		}

		public Transform transform { get { return m_gameObject.transform; } }

		public override string name {
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public T GetComponent<T>() {
			return m_gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>() {
			return m_gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>() {
			return m_gameObject.GetComponentInChildren<T>();
		}

		// CloneComponent. The copy Instantiate makes: every field copied; UI events and the like override this.
		internal virtual Component CloneComponent() {
			return (Component)MemberwiseClone();
		}
	}

	public class Behaviour : Component {
		private bool m_enabled = true;

		public bool enabled {
			get { return m_enabled; }
			set { m_enabled = value; }
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		internal override Component CloneComponent() {
			MonoBehaviour copy = (MonoBehaviour)base.CloneComponent();
			copy.started = false;
			return copy;
		}

		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null) {
				routine.done = true;
			}
		}

		// Invoke. Calls the method (private too) named methodName after time seconds.
		public void Invoke(string methodName, float time) {
			Engine.AddTimer(this, methodName, time, -1f);
		}

		// InvokeRepeating. Calls the method after time seconds, then every repeatRate seconds.
		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Engine.AddTimer(this, methodName, time, repeatRate);
		}

		public void CancelInvoke(string methodName) {
			Engine.CancelTimers(this, methodName);
		}
	}
}

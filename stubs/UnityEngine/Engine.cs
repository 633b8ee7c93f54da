// Stand-in for Unity's frame loop. `Engine` is NOT a Unity API: it is the small static class the host (and
// tests) call to run frames: Engine.Step() runs one frame, Engine.Reset() destroys every object and resets
// the static state. Also here, as Unity's API: Time, Coroutine, YieldInstruction, WaitForSeconds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine {

	public static class Engine {
		// The fixed time step of one frame, in seconds.
		public const float FrameTime = 1f / 60f;

		// Set by Application.Quit.
		public static bool quitRequested;

		internal static List<GameObject> objects = new List<GameObject>();
		private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static List<Coroutine> coroutines = new List<Coroutine>();
		private static List<Timer> timers = new List<Timer>();
		private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		private class Timer {
			public MonoBehaviour owner;
			public string methodName;
			public MethodInfo method;
			public int frame;
			public int rateFrames; // 0: once
			public bool cancelled;
		}

		// Step. One frame: Start (once) then Update for active and enabled behaviours, coroutines,
		// Invoke timers, then LateUpdate.
		public static void Step() {
			Time.frameCount++;
			Time.time = (float)(Time.frameCount * (double)FrameTime);

			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(g => g.destroyed);
			MonoBehaviour[] frame = behaviours.ToArray();
			foreach (MonoBehaviour b in frame) {
				if (IsRunning(b) && !b.started) {
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in frame) {
				if (IsRunning(b) && b.started) {
					Send(b, "Update");
				}
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) {
					c.done = true;
				} else {
					c.Advance();
				}
			}
			coroutines.RemoveAll(c => c.done);
			foreach (Timer t in timers.ToArray()) {
				if (t.cancelled || t.owner.destroyed) {
					t.cancelled = true;
				} else if (Time.frameCount >= t.frame) {
					if (t.rateFrames > 0) {
						t.frame += t.rateFrames;
					} else {
						t.cancelled = true;
					}
					Call(t.owner, t.method);
				}
			}
			timers.RemoveAll(t => t.cancelled);
			foreach (MonoBehaviour b in frame) {
				if (IsRunning(b) && b.started) {
					Send(b, "LateUpdate");
				}
			}
		}

		// Reset. Destroys every object and clears the frame loop, Time, Input, PlayerPrefs and EventSystem.current.
		public static void Reset() {
			foreach (GameObject g in objects.ToArray()) {
				if (!g.destroyed && g.transform.parent == null) {
					DestroyGameObject(g);
				}
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			timers.Clear();
			Time.frameCount = 0;
			Time.time = 0f;
			PlayerPrefs.DeleteAll();
			EventSystem.current = null;
			quitRequested = false;
		}

		private static bool IsRunning(MonoBehaviour b) {
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		internal static void Register(MonoBehaviour b) {
			behaviours.Add(b);
		}

		internal static void Awake(MonoBehaviour b) {
			Send(b, "Awake");
		}

		// Send. Calls the parameterless method (public or private, declared on the type or a base) if there is one.
		private static void Send(MonoBehaviour b, string message) {
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m != null) {
				Call(b, m);
			}
		}

		private static MethodInfo FindMethod(Type type, string name) {
			if (!methods.TryGetValue((type, name), out MethodInfo found)) {
				for (Type t = type; t != null && found == null; t = t.BaseType) {
					found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[(type, name)] = found;
			}
			return found;
		}

		// Call. As in Unity, an exception in a script message is logged and the frame goes on.
		private static void Call(MonoBehaviour b, MethodInfo m) {
			try {
				m.Invoke(b, null);
			} catch (TargetInvocationException e) {
				LogException(b, m.Name, e.InnerException);
			}
		}

		internal static void LogException(MonoBehaviour b, string where, Exception e) {
			Debug.LogError("Exception in " + b.GetType().Name + "." + where + ": " + e);
		}

		internal static void DestroyGameObject(GameObject g) {
			List<GameObject> tree = new List<GameObject>();
			Collect(g, tree);
			foreach (GameObject o in tree) {
				foreach (Component c in o.components.ToArray()) {
					if (c is MonoBehaviour b && !b.destroyed) {
						Send(b, "OnDestroy");
					}
				}
			}
			foreach (GameObject o in tree) {
				o.destroyed = true;
				foreach (Component c in o.components) {
					c.destroyed = true;
				}
			}
			g.transform.Attach(null);
		}

		private static void Collect(GameObject g, List<GameObject> tree) {
			if (g.destroyed) {
				return;
			}
			tree.Add(g);
			foreach (Transform child in g.transform.children) {
				Collect(child.gameObject, tree);
			}
		}

		internal static void DestroyComponent(Component c) {
			if (c is MonoBehaviour b) {
				Send(b, "OnDestroy");
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine c = new Coroutine(owner, routine);
			c.Advance();
			if (!c.done) {
				coroutines.Add(c);
			}
			return c;
		}

		// Frames. Whole frames of the fixed step that cover the given seconds.
		internal static int Frames(float seconds) {
			return (int)Math.Ceiling(seconds / (double)FrameTime - 1E-4);
		}

		internal static void AddTimer(MonoBehaviour owner, string methodName, float time, float repeatRate) {
			MethodInfo m = FindMethod(owner.GetType(), methodName);
			if (m == null) {
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			timers.Add(new Timer {
				owner = owner, methodName = methodName, method = m,
				frame = Time.frameCount + Math.Max(0, Frames(time)),
				rateFrames = repeatRate < 0f ? 0 : Math.Max(1, Frames(repeatRate))
			});
		}

		internal static void CancelTimers(MonoBehaviour owner, string methodName) {
			foreach (Timer t in timers) {
				if (t.owner == owner && t.methodName == methodName) {
					t.cancelled = true;
				}
			}
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction {
	}

	// WaitForSeconds. Counted in frames of the fixed time step.
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal bool done;
		private Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private int resumeFrame;
		private Coroutine waitingFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			stack.Push(routine);
		}

		// Advance. Runs the routine to its next yield, if what it waits for is over:
		// null waits a frame, WaitForSeconds its frames, a Coroutine its end; a yielded IEnumerator runs nested.
		internal void Advance() {
			if (done || Time.frameCount < resumeFrame || (waitingFor != null && !waitingFor.done)) {
				return;
			}
			waitingFor = null;
			while (stack.Count > 0) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Engine.LogException(owner, "coroutine", e);
					done = true;
					return;
				}
				if (!more) {
					stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				if (y is WaitForSeconds w) {
					resumeFrame = Time.frameCount + Math.Max(1, Engine.Frames(w.seconds));
				} else if (y is Coroutine c) {
					waitingFor = c;
					resumeFrame = Time.frameCount + 1;
				} else {
					resumeFrame = Time.frameCount + 1;
				}
				return;
			}
			done = true;
		}
	}
}

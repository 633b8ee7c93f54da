// Stand-in for Unity's API (UnityEngine: Application, Debug, PlayerPrefs, Random, Screen, Input, TextAsset
// and the enums RuntimePlatform, SystemLanguage, KeyCode, FontStyle). Not Unity: only what the game's
// scripts use. Input reports no keys and no pointer.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {

	public enum RuntimePlatform {
		OSXEditor,
		WindowsEditor,
		LinuxPlayer
	}

	public enum SystemLanguage {
		Catalan,
		Chinese,
		English,
		French,
		German,
		Italian,
		Japanese,
		Korean,
		Portuguese,
		Russian,
		Spanish
	}

	public enum FontStyle {
		Normal,
		Italic
	}

	public enum KeyCode {
		Tab,
		Escape,
		Space,
		A,
		D,
		F,
		H,
		P,
		S,
		V,
		W,
		X,
		Y,
		Z,
		LeftShift
	}

	public static class Application {
		// dataPath. The data folder; the host may set it. Default: "Data" beside the program.
		public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static int targetFrameRate { get; set; } = -1;

		// Quit. Sets Engine.quitRequested; the host decides when to stop.
		public static void Quit() {
			Engine.quitRequested = true;
		}
	}

	// Debug. Writes to standard error.
	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message) {
			Console.Error.WriteLine("Error: " + message);
		}
	}

	// PlayerPrefs. Kept in memory.
	public static class PlayerPrefs {
		private static Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static void SetInt(string key, int value) {
			prefs[key] = value;
		}

		public static int GetInt(string key, int defaultValue) {
			return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static void SetString(string key, string value) {
			prefs[key] = value;
		}

		public static string GetString(string key) {
			return prefs.TryGetValue(key, out object v) && v is string s ? s : string.Empty;
		}

		internal static void DeleteAll() {
			prefs.Clear();
		}
	}

	// Random. A seeded generator whose whole state is the int `seed`: reading seed and setting it back later
	// repeats the rolls that follow.
	public static class Random {
		private static uint state = (uint)Environment.TickCount;

		public static int seed {
			get { return (int)state; }
			set { state = (uint)value; }
		}

		// Next. A 32-bit linear congruential step, its output mixed.
		private static uint Next() {
			state = state * 1664525u + 1013904223u;
			uint z = state;
			z = (z ^ (z >> 16)) * 0x85ebca6bu;
			z = (z ^ (z >> 13)) * 0xc2b2ae35u;
			return z ^ (z >> 16);
		}

		// Range. An int in [min, max) (max excluded); min when max <= min.
		public static int Range(int min, int max) {
			if (max <= min) {
				return min;
			}
			return min + (int)(((ulong)Next() * (ulong)((long)max - min)) >> 32);
		}
	}

	public static class Screen {
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
	}

	// Input. No keys and no pointer: there is no keyboard or mouse behind this stand-in.
	public static class Input {
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool anyKey { get { return false; } }

		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
	}

	public class TextAsset : Object {
		public string text { get; } = string.Empty;
	}
}

// The host program. It does Unity's part for the game's scripts and no more: it sets the data folder,
// creates the scene's loader, runs frames, prints the console's log lines on standard output, and reads
// standard input a line at a time:
//   click <label>   hovers over the active button with that label, then clicks it if it is interactable
//   buttons         prints the labels of the active buttons
//   quit            ends the program (so do the end of input and the game's Exit Game)
//   anything else   is typed into the console's input field and submitted, as a user does
// Arguments: an optional data folder; --webservice also starts the web service's stand-in server.
// The LAN broadcast goes to this machine unless WW2T_BROADCAST_ADDRESS says otherwise.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host {
	public static Game game;

	public static void Main(string[] args) {
		if (args.Contains("--webservice")) {
			new WebServiceServer().Start(new Uri(Environment.GetEnvironmentVariable("WW2T_WEBSERVICE_URL") ?? WebService.DEFAULT_URL).Port);
		}
		Start(args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine(AppContext.BaseDirectory, "Data"));
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
			Console.WriteLine("> " + line);
			Run(line.Trim());
		}
		UnityEngine.Object.Destroy(game.gameObject);
		Engine.Step();
	}

	// Start. Sets the data folder, creates the scene's loader and runs the first frame.
	public static Game Start(string dataPath) {
		if (Environment.GetEnvironmentVariable("WW2T_BROADCAST_ADDRESS") == null) {
			Environment.SetEnvironmentVariable("WW2T_BROADCAST_ADDRESS", "127.0.0.1");
		}
		Application.dataPath = dataPath;
		new GameObject("Loader").AddComponent<Loader>();
		Engine.Step();
		game = GameObject.Find("/Game(Clone)").GetComponent<Game>();
		game.vM.AddView(new StandardOutputView());
		return game;
	}

	// Run. One line of input, then frames until a log that is read has been read.
	public static void Run(string line) {
		if (line.StartsWith("click ")) {
			Click(line.Substring(6).Trim());
		} else if (line == "buttons") {
			Console.WriteLine("Buttons: " + string.Join(" | ", Buttons().Select(b => Label(b) + (b.interactable ? "" : " (disabled)"))));
		} else if (line != string.Empty) {
			InputField inputField = game.iM.consoleInput.inputField;
			inputField.text = line;
			inputField.onEndEdit.Invoke(line);
		}
		do {
			Engine.Step();
		} while (game.ww2t.isLogReadFromDisk);
	}

	// Click. As a mouse does: the pointer enters the button with that label (without its surrounding spaces), which
	// may refresh its state, clicks it if it can be clicked, and leaves.
	private static void Click(string label) {
		Button button = Buttons().Where(b => Label(b).Trim() == label).OrderBy(b => !b.interactable).FirstOrDefault();
		if (button == null) {
			Console.WriteLine("No active button: " + label);
			return;
		}
		foreach (IPointerEnterHandler handler in button.GetComponents<IPointerEnterHandler>()) {
			handler.OnPointerEnter(new PointerEventData());
		}
		if (button.interactable) {
			button.onClick.Invoke();
		} else {
			Console.WriteLine("No active button: " + label);
		}
		foreach (IPointerExitHandler handler in button.GetComponents<IPointerExitHandler>()) {
			handler.OnPointerExit(new PointerEventData());
		}
	}

	private static Button[] Buttons() {
		return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy && b.enabled).ToArray();
	}

	// Label. The button's text; an icon button goes by its tooltip's item, and a button whose text the scene
	// would have held by its name.
	private static string Label(Button b) {
		string text = b.GetComponentInChildren<Text>().text;
		if (!string.IsNullOrEmpty(text)) {
			return text;
		}
		string item = (string)typeof(ButtonEventHandler).GetField("item", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b.GetComponent<ButtonEventHandler>());
		return item ?? b.gameObject.name;
	}

	// StandardOutputView. The console's log lines, printed.
	private class StandardOutputView : View {
		public void Initialize(ViewManager vM) {
		}

		public void Log(string log) {
			Console.WriteLine(log);
		}

		public void Log(string log, int logType) {
			Console.WriteLine((logType == Game.LOG_TYPE_ERROR ? "Error: " : "") + log);
		}
	}
}

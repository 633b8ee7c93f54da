using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Play. Starts the game as the host does, in a copy of the data folder, and gives it lines of input.
public class Play : IDisposable {
	public Game game;
	public string dataPath;
	private StringWriter output = new StringWriter();
	private TextWriter standardOutput = Console.Out;

	public Play(int seed = 1) {
		dataPath = Path.Combine(Path.GetTempPath(), "ww2t-test-" + Guid.NewGuid().ToString("N"));
		string data = Path.Combine(AppContext.BaseDirectory, "Data");
		foreach (string d in Directory.GetDirectories(data, "*", SearchOption.AllDirectories)) {
			Directory.CreateDirectory(Path.Combine(dataPath, Path.GetRelativePath(data, d)));
		}
		foreach (string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories)) {
			System.IO.File.Copy(f, Path.Combine(dataPath, Path.GetRelativePath(data, f)));
		}
		Console.SetOut(output);
		Engine.Reset();
		UnityEngine.Random.seed = seed;
		game = Host.Start(dataPath);
	}

	// SET_UP. The sample match loaded hotseat and set up by both sides: the Rally phase, the German's screen.
	public static string[] SET_UP = {
		"click Play Match",
		"click Hotseat",
		"click TestMatch",
		"click Load",
		"SetRandomSeed 1",
		"click Switch Player",
		"click End Inspection",
		"click Switch Player",
		"click End Inspection",
		"click Switch Player",
		"SelectCounter 6",
		"SelectCounter 8",
		"SelectLocation 48",
		"SetupUnit",
		"ConcealUnit",
		"DeselectAll",
		"SelectCounter 7",
		"SelectHex 4 2",
		"SetupUnit",
		"SelectHex 4 3",
		"CreateDummyUnit",
		"CommitSetup",
		"click Switch Player",
		"SelectCounter 2",
		"SelectCounter 3",
		"SelectCounter 4",
		"SelectHex 2 2",
		"SetupUnit",
		"DeselectAll",
		"SelectCounter 5",
		"SelectCounter 4",
		"SetupAssignSW",
		"CommitSetup",
		"click Switch Player",
		"SelectCounter 11",
		"SelectHex 3 2",
		"PlaceSniper",
		"CommitSniperPlacement",
		"click Switch Player",
		"SelectCounter 10",
		"SelectHex 5 3",
		"PlaceSniper",
		"CommitSniperPlacement",
		"click Switch Player",
		"EndPhase",
		"click Switch Player",
		"EndPhase"
	};

	public WW2T ww2t {
		get { return game.ww2t; }
	}

	// Run. The lines, as typed to the host; returns what they printed.
	public string Run(params string[] lines) {
		int start = output.GetStringBuilder().Length;
		foreach (string line in lines) {
			Host.Run(line);
		}
		return output.ToString().Substring(start);
	}

	public string File(string folder, string name) {
		return System.IO.File.ReadAllText(Path.Combine(Game.CONFIG[folder], name));
	}

	public void Dispose() {
		Engine.Reset();
		Console.SetOut(standardOutput);
		Directory.Delete(dataPath, true);
	}
}

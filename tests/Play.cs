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
		foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data"), "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(dataPath, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Data"), f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			System.IO.File.Copy(f, to);
		}
		Console.SetOut(output);
		Engine.Reset();
		UnityEngine.Random.seed = seed;
		game = Host.Start(dataPath);
	}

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

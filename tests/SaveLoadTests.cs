using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

public class SaveLoadTests {
	private static readonly string[] RALLY_TO_PREP_FIRE = {
		"DeselectAll", "SelectCounter 3", "SelectCounter 4", "Rally", "DeselectAll", "SelectCounter 2", "SelectCounter 4", "DeploySquad",
		"EndPhase", "click Switch Player", "EndPhase" };

	private static string State(Play play) {
		return Game.SerializeObject(play.ww2t.scenario, new XmlSerializer(typeof(Scenario)));
	}

	private static string Load(Play play, string match, string button) {
		return play.Run("click Exit Play", "click Play Match", "click Hotseat", "click " + match, "click " + button);
	}

	[Fact]
	public void SaveMatchAsAndThePhaseStartAutosaveLoadBackIntoTheSameState() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			string output = play.Run(RALLY_TO_PREP_FIRE);
			Assert.Contains("Prep Fire Phase started", output);
			string atPrepFire = State(play);
			output += play.Run("SaveMatchAs s1");
			Assert.Contains("Match saved", output);
			Assert.Contains("<lastSave>s1_TestScenario_0_Prep_Fire_a_21</lastSave>", play.File(Game.CONFIG_DIR_MATCHES, "s1"));

			output += Load(play, "s1", "Load");
			Assert.Equal(atPrepFire, State(play));
			Assert.Equal(Scenario.PHASE_NAME_PREP_FIRE, play.ww2t.scenario.phaseName);
			output += Load(play, "TestMatch", "Load from Autosave");
			Assert.Equal(atPrepFire, State(play));
			Assert.DoesNotContain("Error", output);
			Load(play, "TestMatch", "Load");
			Assert.Equal(Scenario.PHASE_NAME_SETUP, play.ww2t.scenario.phaseName);
		}
	}

	// Events still waiting for a player are saved with the match, and after loading act on the loaded counters for that player.
	[Fact]
	public void AMatchSavedWithEventsPendingLoadsWithThem() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			Unit leader = (Unit)play.ww2t.scenario.GetCounterByID(4);
			leader.Conceal();
			play.ww2t.scenario.QueueEventFirst(new WW2TRevealUnitEvent(WW2TEvent.BLOCKING, Scenario.SCENARIO_ATTACKER, Scenario.SCENARIO_DEFENDER,
				leader.location, leader, new List<Unit> { (Unit)play.ww2t.scenario.GetCounterByID(6) }));
			play.ww2t.scenario.QueueEvent(new WW2TSetSWCoveredArcEvent(WW2TEvent.BLOCKING, Scenario.SCENARIO_ATTACKER, Scenario.SCENARIO_ATTACKER,
				(SupportWeapon)play.ww2t.scenario.GetCounterByID(5), new Dictionary<Location, FireAttackTargetLocation> { { play.ww2t.map.GetLocationByID(26), null } }));
			string output = play.Run("click Save Match") + Load(play, "TestMatch", "Load");
			Assert.IsType<WW2TRevealUnitEvent>(play.ww2t.scenarioPlayer.GetBlockingEvent());
			output += play.Run("click Switch Player", "SelectCounter 6", "RevealUnit");
			Assert.DoesNotContain("Error", output);
			Assert.False(((Unit)play.ww2t.scenario.GetCounterByID(4)).isConcealed);
			Assert.IsType<WW2TSetSWCoveredArcEvent>(play.ww2t.scenarioPlayer.GetBlockingEvent());
			Assert.Equal(Scenario.SCENARIO_ATTACKER, play.ww2t.scenario.actor);
		}
	}

	// A leader killed by first fire leaves his leader loss morale check waiting behind the move's event; saved and loaded, it comes.
	[Fact]
	public void AMatchSavedWithTheLeaderLossMoraleCheckOfAKilledLeaderPendingGoesOnAfterLoading() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(RALLY_TO_PREP_FIRE);
			string output = play.Run("click Switch Player", "EndPhase", "DeselectAll", "SelectCounter 13", "SelectCounter 4", "SelectHex 3 2", "Move",
				"click Switch Player", "DeselectAll", "SelectCounter 6", "SelectCounter 8", "SelectCounter 9", "SelectHex 3 2", "SetRandomSeed 3", "FirstFire");
			Assert.Contains("Unit #4(Leader 8--1) killed in action", output);
			Assert.IsType<WW2TLLMCEvent>(play.ww2t.scenario.GetEventQueue().Last());
			output = play.Run("click Save Match") + Load(play, "TestMatch", "Load") + play.Run("click Switch Player", "Pass");
			Assert.Contains("LLMC by German", output);
			Assert.DoesNotContain("Error", output);
		}
	}

	// The log's first line restores the dice of the match it was written in, so no SetRandomSeed is typed here.
	[Fact]
	public void ALogReplayedInAFreshRunReachesTheSameStateWithTheSameDice() {
		string[] load = Play.SET_UP.Take(4).ToArray();
		string[] match = Play.SET_UP.Skip(5).Concat(RALLY_TO_PREP_FIRE).ToArray();
		string log, state, played;
		using (Play play = new Play(1)) {
			play.Run(load);
			played = play.Run("WriteLogFile replay") + play.Run(match) + play.Run("click Stop Log");
			state = State(play);
			log = play.File(Game.CONFIG_DIR_LOG, "replay");
		}
		Assert.StartsWith("-1 engine SetRandomSeed True False False ", log);
		using (Play play = new Play(2)) {
			play.Run(load);
			File.WriteAllText(Path.Combine(Game.CONFIG[Game.CONFIG_DIR_LOG], "replay"), log);
			string replayed = play.Run("ReadLogFile replay");
			Assert.Contains("Log file read", replayed);
			Assert.False(play.ww2t.isLogReadFromDisk);
			Assert.Equal(state, State(play));
			string[] dice = played.Split('\n').Where(l => l.Contains(" DR")).ToArray();
			Assert.Equal(3, dice.Length);
			Assert.Equal(dice, replayed.Split('\n').Where(l => l.Contains(" DR")).ToArray());
			Assert.DoesNotContain("Error", played + replayed);
		}
	}

	// A log command typed and refused while the log is written stays in the log; replayed, it is refused again, so the
	// replay neither reads the log once more (and so on without end) nor writes a log over it.
	[Fact]
	public void ALogWithRefusedLogCommandsInItIsReplayedOnceAndKept() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP.Take(4).ToArray());
			play.Run("WriteLogFile one", "ReadLogFile one", "WriteLogFile one", "StopLogFile");
			string log = play.File(Game.CONFIG_DIR_LOG, "one");
			string replayed = play.Run(new[] { "ReadLogFile one" }.Concat(Enumerable.Repeat("", 20)).ToArray());
			Assert.Single(replayed.Split('\n'), l => l == "Log file read");
			Assert.False(play.ww2t.isLogReadFromDisk);
			Assert.Equal(log, play.File(Game.CONFIG_DIR_LOG, "one"));
		}
	}

	[Fact]
	public void AnEmptyNameAMissingLogAndReadingOrWritingWhileWritingAreRefused() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP.Take(4).ToArray());
			Assert.Contains("Error: Wrong number of parameters for SaveMatchAs", play.Run("SaveMatchAs"));
			Assert.Equal(new[] { "TestMatch" }, Directory.GetFiles(Game.CONFIG[Game.CONFIG_DIR_MATCHES]).Select(Path.GetFileName).OrderBy(f => f));
			Assert.Contains("Error: Log file not found: nosuch", play.Run("ReadLogFile nosuch"));
			Assert.False(play.ww2t.isLogReadFromDisk);
			Assert.Contains("Error: No log file is currently written", play.Run("StopLogFile"));
			play.Run("WriteLogFile one");
			Assert.Contains("Error: A log is currently written to disk, stop it first", play.Run("ReadLogFile one"));
			Assert.False(play.ww2t.isLogReadFromDisk);
			Assert.Contains("Error: A log is currently written to disk, stop it first", play.Run("WriteLogFile two"));
			Assert.False(File.Exists(Path.Combine(Game.CONFIG[Game.CONFIG_DIR_LOG], "two")));
		}
	}
}

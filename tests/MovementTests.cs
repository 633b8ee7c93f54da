using System.Linq;
using Xunit;

public class MovementTests {
	// The sample's setup with the building left empty: Russians 6 and 8 at hex 6 2 (open ground, so not concealed), 7 at hex 4 4.
	private static readonly string[] EMPTY_BUILDING = Play.SET_UP.Where(l => l != "ConcealUnit")
		.Select(l => l == "SelectLocation 48" ? "SelectHex 6 2" : l == "SelectHex 4 2" ? "SelectHex 4 4" : l).ToArray();

	// From the Rally phase: squad 3 rallied by leader 4, then to the German's Movement phase.
	private static readonly string[] TO_MOVEMENT = { "DeselectAll", "SelectCounter 3", "SelectCounter 4", "Rally", "EndPhase",
		"click Switch Player", "EndPhase", "click Switch Player", "EndPhase" };

	// From the Rally phase, nobody acting, to the Rout phase on the German's screen.
	private static readonly string[] TO_ROUT = { "EndPhase", "click Switch Player", "EndPhase", "click Switch Player", "EndPhase",
		"EndPhase", "click Switch Player", "EndPhase", "click Switch Player", "EndPhase" };

	private static Unit U(Play play, int id) {
		return (Unit)play.ww2t.scenario.GetCounterByID(id);
	}

	[Fact]
	public void ASquadWithItsLeaderMovesIntoTheBuildingASecondSquadAssaultMovesAndIllegalMovesAreRefused() {
		using (Play play = new Play()) {
			play.Run(EMPTY_BUILDING);
			play.Run(TO_MOVEMENT);
			Assert.Equal(Scenario.PHASE_NAME_MOVEMENT, play.ww2t.scenario.phaseName);
			string output = play.Run("DeselectAll", "SelectCounter 2", "SelectCounter 4", "SelectHex 3 2", "Move");
			// the defender's chance to fire blocks the next move until he passes
			Assert.Contains("Error: You cannot issue this command because an Event requires action", play.Run("SelectHex 4 2", "Move"));
			output += play.Run("click Switch Player", "click Pass", "click Switch Player", "Move", "PassOtherPlayer", "SelectLocation 48", "Move", "PassOtherPlayer");
			Assert.DoesNotContain("Error", output);
			Assert.Contains("From/to Hex (Loc#) 4,2 (#26) to 5,2 (#48)", output);
			Assert.Equal(new[] { "1 MF spent", "1 MF spent", "2 MF spent" }, output.Split('\n').Where(l => l.Contains("MF spent")).Select(l => l.Trim()));
			Assert.True(new[] { 2, 4 }.All(id => U(play, id).locationID == 48 && U(play, id).mfSpent == 4f));

			Assert.Contains("Error: Not allowed to move into Location that contains Known enemy Units", play.Run("SelectHex 6 2", "Move"));
			Assert.Contains("Error: One or more units don't provide enough MF MF: 2", play.Run("SelectHex 4 2", "Move", "PassOtherPlayer", "SelectLocation 48", "Move"));
			Assert.Equal(26, U(play, 2).locationID);

			output = play.Run("DeselectAll", "SelectCounter 3", "AssaultMove", "SelectHex 3 1", "Move", "PassOtherPlayer");
			Assert.DoesNotContain("Error", output);
			Assert.Contains("Declare Assault Move German", output);
			Assert.True(U(play, 3).isAssaulting && U(play, 3).locationID == 19);
			Assert.Contains("Error: Assaulting Units cannot move more than one Location", play.Run("SelectHex 4 1", "Move"));
			Assert.Contains("Movement Phase ended", play.Run("EndPhase"));
		}
	}

	[Fact]
	public void TheOtherMovementActionsSpendTheirMF() {
		using (Play play = new Play()) {
			play.Run(EMPTY_BUILDING);
			play.Run(TO_MOVEMENT);
			Assert.Contains("Error: Select a SW and its possessing unit", play.Run("DeselectAll", "SelectCounter 5", "DropSW"));
			string output = play.Run("DeselectAll", "SelectCounter 4", "SelectCounter 5", "DropSW");
			Assert.Contains("SW #5 is no longer in possession of Infantry #4", output);
			output += play.Run("RecoverSW", "PassOtherPlayer");
			Assert.Contains("Successfully recovered SW # 5", output);
			Assert.Equal(4, ((SupportWeapon)play.ww2t.scenario.GetCounterByID(5)).isPossessedBy);
			output += play.Run("DeselectAll", "SelectCounter 4", "Search", "SelectHex 3 2", "PerformSearch", "PassOtherPlayer");
			Assert.Contains("Search (MF spent) German", output);
			Assert.True(U(play, 4).isTemporarilyImmobilized);
			output += play.Run("DeselectAll", "SelectCounter 3", "DoubleTime", "SelectHex 3 1", "MinimumMove", "PassOtherPlayer");
			Assert.Contains("Double Time granted to Unit 3, MF +2", output);
			Assert.Contains("Minimum Move German", output);
			Assert.Equal(19, U(play, 3).locationID);
			Assert.Contains("Error: One ore more Units already ended their move", play.Run("SelectHex 4 1", "Move"));
			output += play.Run("DeselectAll", "SelectCounter 2", "SelectHex 3 2", "Move", "PassOtherPlayer", "SelectHex 4 2", "Move", "PassOtherPlayer",
				"SelectHex 5 2", "SelectHexSideAdd 5 2 0", "Bypass", "PassOtherPlayer");
			Assert.Contains("Infantry Bypassed, MF: 1", output);
			Assert.Equal(32, U(play, 2).locationID);
			Assert.DoesNotContain("Error", output);
		}
	}

	// A squad that has only placed smoke moves on with a leader who joins it, also after another stack has moved in the phase.
	[Fact]
	public void ALeaderJoinsASquadThatHasOnlyPlacedSmokeAfterAnotherStackHasMoved() {
		using (Play play = new Play()) {
			play.Run(EMPTY_BUILDING);
			play.Run(TO_MOVEMENT);
			string output = play.Run("DeselectAll", "SelectCounter 2", "SelectHex 3 2", "Move", "PassOtherPlayer",
				"DeselectAll", "SelectCounter 3", "SelectHex 3 2", "PlaceSmoke", "PassOtherPlayer", "SelectCounter 4", "SelectHex 3 1", "Move", "PassOtherPlayer");
			Assert.Contains("Place Smoke (MF spent) German", output);
			Assert.DoesNotContain("Error", output);
			Assert.True(U(play, 3).locationID == 19 && U(play, 4).locationID == 19);
		}
	}

	// A search casualty reduces the searching unit picked (squad 2 to half squad 14); leader 4, not picked, stays in the moving stack
	// and the defender's first fire at the stack attacks him too.
	[Fact]
	public void ASearchCasualtyLeavesTheSearchersNotPickedInTheMovingStack() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_MOVEMENT);
			string output = play.Run("DeselectAll", "SelectCounter 2", "SelectCounter 4", "SelectHex 3 2", "Move", "PassOtherPlayer",
				"SetRandomSeed 23", "Search", "SelectHex 4 2", "PerformSearch");
			Assert.Contains("Units CR  #2 \n", output);
			Assert.Equal(new[] { 4, 14 }, play.ww2t.scenario.GetLastMovingStackAtHex(play.ww2t.map.GetHex(3, 2)).GetUnits().Select(u => u.id));
			output = play.Run("click Switch Player", "DeselectAll", "SelectCounter 7", "SelectHex 3 2", "FirstFire");
			Assert.Contains("Infantry # 4 performs Morale Check", output);
			Assert.DoesNotContain("Error", output);
		}
	}

	[Fact]
	public void ABrokenUnitRoutsToALegalHexAndOneThatMustRoutButStaysIsEliminated() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_ROUT);
			Assert.Equal(Scenario.PHASE_NAME_ROUT, play.ww2t.scenario.phaseName);
			Assert.Contains("Error: Unit can't move towards a Know enemy or ADJACENT to it", play.Run("DeselectAll", "SelectCounter 3", "SelectHex 3 2", "Rout"));
			string output = play.Run("SelectHex 2 3", "Rout");
			Assert.Contains("Rout 2,2 to 2,3 German 1 MF", output);
			Assert.Contains("Interdiction! Russian", output);
			Unit squad = U(play, 3);
			Assert.Equal(15, squad.locationID);

			// squad 3 is still in the open in sight and normal range of Russian squad 7: it must rout and can't, so it is eliminated
			output += play.Run("EndPhase", "click Switch Player", "EndPhase");
			Assert.Contains("Unit #3 failed to Rout", output);
			Assert.True(squad.isKIA);
			Assert.DoesNotContain("Error", output);
			Assert.Equal(Scenario.PHASE_NAME_ADVANCE, play.ww2t.scenario.phaseName);
		}
	}

	[Fact]
	public void ABrokenUnitNeedNotRoutFromAnEnemyBeyondItsNormalRangeOrABrokenOne() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_ROUT);
			MMC russian = (MMC)U(play, 7);
			russian.range = 1;
			Assert.Contains("Error: Select a Unit that CAN or MUST rout", play.Run("DeselectAll", "SelectCounter 3", "SelectHex 2 3", "Rout"));
			russian.range = 4;
			Assert.Contains("Rout 2,2 to 2,3 German 1 MF", play.Run("Rout"));
			string output = play.Run("EndPhase", "click Switch Player", "DeselectAll", "SelectCounter 7", "VoluntaryBreak", "SelectLocation 48", "LowCrawl");
			Assert.Contains("Low Crawl 4,2 to 5,2 Russian 6 MF", output);
			Assert.True(U(play, 7).isBroken && U(play, 7).locationID == 48);
			// squad 3 is in the open, but the only known Russian in its sight is broken
			output += play.Run("EndPhase");
			Assert.DoesNotContain("failed to Rout", output);
			Assert.False(U(play, 3).isKIA || U(play, 7).isKIA);
			Assert.DoesNotContain("Error", output);
		}
	}

	[Fact]
	public void ASquadAdvancesIntoAnAdjacentHexOnceAndHandsOverItsSupportWeapon() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_ROUT);
			play.Run("EndPhase", "click Switch Player", "EndPhase", "click Switch Player");
			Assert.Equal(Scenario.PHASE_NAME_ADVANCE, play.ww2t.scenario.phaseName);
			Assert.Contains("Error: Select Location adjacent to moving Units", play.Run("DeselectAll", "SelectCounter 2", "SelectCounter 4", "SelectHex 4 2", "Advance"));
			string output = play.Run("SelectHex 3 2", "Advance");
			Assert.Contains("Advance 2,2 to 3,2 German 1 MF", output);
			Assert.True(U(play, 2).locationID == 20 && U(play, 4).locationID == 20 && U(play, 2).hasAdvanced);
			Assert.Contains("Error: At least 1 Unit already Advanced", play.Run("SelectHex 4 2", "Advance"));
			output += play.Run("DeselectAll", "SelectCounter 4", "SelectCounter 5", "SelectCounter 2", "TransferSW");
			Assert.Equal(2, ((SupportWeapon)play.ww2t.scenario.GetCounterByID(5)).isPossessedBy);
			Assert.DoesNotContain("Error", output);
			Assert.Contains("Advance Phase ended", play.Run("EndPhase"));
		}
	}
}

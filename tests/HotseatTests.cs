using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;

public class HotseatTests {
	private static readonly string[] START = { "click Play Match", "click Hotseat", "click TestMatch", "click Load", "SetRandomSeed 1" };

	// The sample's setup, both sides in turn (Russians set up first, Germans move first).
	private static readonly string[] SETUP = {
		"click Switch Player", "EndInspection", "click Switch Player", "click End Inspection", "click Switch Player",
		"SelectCounter 6", "SelectCounter 8", "SelectLocation 48", "SetupUnit", "ConcealUnit", "DeselectAll",
		"SelectCounter 7", "SelectHex 4 2", "click Setup Unit", "SelectHex 4 3", "CreateDummyUnit", "CommitSetup",
		"click Switch Player", "SelectCounter 2", "SelectCounter 3", "SelectCounter 4", "SelectHex 2 2", "SetupUnit",
		"DeselectAll", "SelectCounter 5", "SelectCounter 4", "SetupAssignSW", "click Commit Setup",
		"click Switch Player", "SelectCounter 11", "SelectHex 3 2", "click Place Sniper", "CommitSniperPlacement",
		"click Switch Player", "SelectCounter 10", "SelectHex 5 3", "PlaceSniper", "click Commit Sniper" };

	private static readonly string[] END_SETUP = { "click Switch Player", "EndPhase", "click Switch Player", "click End Phase" };

	private static Counter C(Play play, int id) {
		return play.ww2t.scenario.GetCounterByID(id);
	}

	[Fact]
	public void BothSidesSetUpInTurnAndTheRulesRefuseWhatIsOutOfTurnOrOutsideTheSetupArea() {
		using (Play play = new Play()) {
			play.Run(START);
			Assert.Contains("Error: You are currently not the active player", play.Run("EndInspection"));
			string output = play.Run(SETUP.Take(12).ToArray());
			Assert.Contains("Error: Select a Location inside of Setup Area this Unit is assigned to", play.Run("SelectHex 2 2", "SetupUnit"));
			Assert.Equal(27, C(play, 7).locationID);
			output += play.Run(SETUP.Skip(12).Take(4).ToArray());
			Dummy dummy = play.ww2t.scenario.counters.OfType<Dummy>().Single();
			output += play.Run("DeselectAll", "SelectCounter " + dummy.id, "click Remove Dummy Unit", "SelectSetupArea 1", "SelectHex 4 3", "CreateDummyUnit");
			Assert.True(dummy.isRemoved);
			Assert.Equal(0, ((SetupArea)C(play, 1)).concealmentPoints);
			// with no point left, a concealed unit still leaves its concealed stack for another concealed one, and back
			output += play.Run("DeselectAll", "SelectCounter 8", "SelectHex 4 3", "SetupUnit");
			Assert.Equal(27, C(play, 8).locationID);
			output += play.Run("DeselectAll", "SelectCounter 8", "SelectLocation 48", "SetupUnit");
			Assert.Equal(0, ((SetupArea)C(play, 1)).concealmentPoints);
			// the concealed stack set up again where it is, or joined by an unconcealed unit, gives no point back
			output += play.Run("DeselectAll", "SelectCounter 6", "SelectCounter 8", "SelectLocation 48", "SetupUnit",
				"DeselectAll", "SelectCounter 7", "SelectLocation 48", "SetupUnit", "SelectHex 4 2", "SetupUnit");
			Assert.Equal(0, ((SetupArea)C(play, 1)).concealmentPoints);
			Assert.Equal(26, C(play, 7).locationID);
			output += play.Run(SETUP.Skip(16).ToArray());
			Assert.Contains("Error: You are currently not the active player", play.Run("EndPhase"));
			Assert.False(play.ww2t.scenario.attackerHasEndedPhase);
			output += play.Run(END_SETUP);

			Assert.DoesNotContain("Error", output);
			Assert.Equal(48, C(play, 6).locationID);
			Assert.True(((Unit)C(play, 6)).isConcealed && ((Unit)C(play, 8)).isConcealed);
			Assert.Equal(27, play.ww2t.scenario.counters.OfType<Dummy>().Single().locationID);
			Assert.Equal(new[] { 14, 14, 14 }, new[] { 2, 3, 4 }.Select(id => C(play, id).locationID));
			Assert.Equal(4, ((SupportWeapon)C(play, 5)).isPossessedBy);
			Assert.True(play.ww2t.scenario.GetSniper(Scenario.SCENARIO_ATTACKER).isPlaced && play.ww2t.scenario.GetSniper(Scenario.SCENARIO_DEFENDER).isPlaced);
			Assert.Contains("Setup finished by scenarioAttacker", output);
			Assert.Equal(Scenario.PHASE_NAME_RALLY, play.ww2t.scenario.phaseName);
		}
	}

	[Fact]
	public void ASideWithoutSniperCommitsItsSniperPlacement() {
		using (Play play = new Play()) {
			string scenario = Path.Combine(Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], "TestScenario");
			File.WriteAllText(scenario, File.ReadAllText(scenario).Replace("<sanAttacker>2</sanAttacker>", "<sanAttacker>0</sanAttacker>"));
			string output = play.Run(START) + play.Run(SETUP.Take(29).ToArray());
			Assert.Contains("Error: Sniper must be placed before commit", play.Run("CommitSniperPlacement"));
			output += play.Run("SelectCounter 10", "SelectHex 3 2", "PlaceSniper", "CommitSniperPlacement", "click Switch Player", "click Commit Sniper");
			Assert.DoesNotContain("Error", output);
			Assert.Null(play.ww2t.scenario.GetSniper(Scenario.SCENARIO_ATTACKER));
			Assert.Contains("Sniper placement committed by  German", output);

			// the Russian sniper, activated by the German prep fire DR, attacks a side that has no sniper of its own
			output = play.Run(END_SETUP) + play.Run("EndPhase", "click Switch Player", "EndPhase", "click Switch Player",
				"DeselectAll", "SelectCounter 2", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7", "SetRandomSeed 76", "PrepFire");
			Assert.Contains("Effective Sniper Attack by Russian", output);
			output = play.Run("click Switch Player", "click Target Sniper");
			Assert.Contains("Sniper Attack Result Russian", output);
			Assert.DoesNotContain("Error", output);
		}
	}

	// In the second player turn (the Russian attacks) the Russian sniper kills the German one: the German SAN goes down.
	[Fact]
	public void ASniperKilledInTheOtherSidesPlayerTurnLowersTheSANOfItsOwnSide() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			for (int i = 0; i < 7; i++) {
				play.Run("EndPhase", "click Switch Player", "EndPhase", "click Switch Player");
			}
			string output = play.Run("EndPhase", "click Switch Player", "DeselectAll", "SelectCounter 7", "SelectHex 2 2", "SetRandomSeed 25", "PrepFire");
			Assert.Equal(Scenario.SCENARIO_DEFENDER, play.ww2t.scenario.attacker);
			Assert.Contains("Effective Sniper Attack by Russian", output);
			output = play.Run("SetRandomSeed 3", "click Target Sniper");
			Assert.Contains("Enemy Sniper Killed In Action, SAN -1", output);
			Assert.Equal(1, play.ww2t.scenario.sanAttacker);
			Assert.Equal(2, play.ww2t.scenario.sanDefender);
		}
	}

	[Fact]
	public void TheAttackerRalliesAndDeploysThenBothEndTheRallyPhase() {
		using (Play play = new Play()) {
			play.Run(START);
			play.Run(SETUP);
			play.Run(END_SETUP);
			Assert.Contains("Rally | Deploy Squad (disabled)", play.Run("DeselectAll", "SelectCounter 3", "SelectCounter 4", "buttons"));
			string output = play.Run("click Rally");
			Assert.Contains("Infantry: 3 succeeded in Rally with original DR/final DR of 5/4", output);
			Assert.False(((Unit)C(play, 3)).isBroken);
			Assert.Contains("Error: Select only broken infantry units", play.Run("Rally"));
			output = play.Run("DeselectAll", "SelectCounter 2", "SelectCounter 4", "click Deploy Squad");
			Assert.Contains("Deploy Squad #2 German", output);
			Assert.Contains("Original/Final DR 4/3 Success", output);
			Assert.Equal(2, play.ww2t.scenario.counters.OfType<HalfSquad>().Count(h => h.locationID == 14));

			Assert.Contains("Error: You are currently not the active player", play.Run("click Switch Player", "EndPhase"));
			Assert.False(play.ww2t.scenario.defenderHasEndedPhase);
			output = play.Run("click Switch Player", "click End Phase", "click Switch Player", "EndPhase");
			Assert.Contains("Rally Phase ended", output);
			Assert.Contains("Prep Fire Phase started", output);
			Assert.Equal("Prep Fire", play.ww2t.scenario.phaseName);
		}
	}

	[Fact]
	public void TheRallyPhaseSupportWeaponsRecombineAndSelfRally() {
		using (Play play = new Play()) {
			play.Run(START);
			play.Run(SETUP);
			play.Run(END_SETUP);
			SupportWeapon lmg = (SupportWeapon)C(play, 5);
			lmg.Malfunction();
			string output = play.Run("DeselectAll", "SelectCounter 5", "SelectCounter 4", "click Repair Support Weapon");
			Assert.Contains("Repair attempt for Support Weapon #5 with dr", output);
			output += play.Run("DeselectAll", "SelectCounter 2", "SelectCounter 4", "DeploySquad");
			int[] halves = play.ww2t.scenario.counters.OfType<HalfSquad>().Select(h => h.id).ToArray();
			output += play.Run("DeselectAll", "SelectCounter 4", "SelectCounter 5", "SelectCounter " + halves[0], "click Transfer Support Weapon");
			Assert.Equal(halves[0], lmg.isPossessedBy);
			output += play.Run("DeselectAll", "SelectCounter " + halves[0], "SelectCounter " + halves[1], "SelectCounter 4", "click Recombine Half Squad");
			Assert.Contains("Half Squads recombined into Squad #", output);
			// the leader has assisted one recombination this phase: not a second (the new squad split again)
			int[] others = play.ww2t.scenario.counters.OfType<Squad>().Last().Deploy().Select(h => h.id).ToArray();
			Assert.Contains("Error: One of the selected Units already attempted to Recombine or assisted in it",
				play.Run("DeselectAll", "SelectCounter " + others[0], "SelectCounter " + others[1], "SelectCounter 4", "RecombineHalfSquad"));
			lmg.DropFromInfantry();
			output += play.Run("DeselectAll", "SelectCounter 3", "SelectCounter 5", "click Recover Support Weapon");
			Assert.Contains("Recover SW German", output);
			((Unit)C(play, 4)).Break();
			output += play.Run("DeselectAll", "SelectCounter 4", "click Self Rally");
			Assert.Contains("Infantry: 4 Self Rally attempt", output);
			Assert.DoesNotContain("Error", output);
		}
	}

	// Squads 40, 42 and squad 40's LMG 41 wait offboard (hex 0 2): in the Rally phase the LMG goes to squad 42, not an onboard one.
	[Fact]
	public void InTheRallyPhaseAnOffboardSquadIsAssignedAnOffboardSupportWeapon() {
		using (Play play = new Play()) {
			string scenario = Path.Combine(Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], "TestScenario");
			string text = File.ReadAllText(scenario);
			string squad = text.Substring(text.IndexOf("<Counter xsi:type=\"Squad\">"));
			squad = squad.Substring(0, squad.IndexOf("</Counter>") + 10).Replace("<locationID>14</locationID>", "<locationID>2</locationID>");
			string lmg = text.Substring(text.IndexOf("<Counter xsi:type=\"LightMachineGun\">"));
			lmg = lmg.Substring(0, lmg.IndexOf("</Counter>") + 10).Replace("<id>5</id>", "<id>41</id>").Replace("<locationID>14</locationID>", "<locationID>2</locationID>");
			File.WriteAllText(scenario, text.Replace("  </counters>", squad.Replace("<id>2</id>", "<id>40</id>") + squad.Replace("<id>2</id>", "<id>42</id>")
				+ lmg.Replace("<isPossessedBy>2</isPossessedBy>", "<isPossessedBy>40</isPossessedBy>") + "  </counters>"));
			play.Run(START);
			play.Run(SETUP);
			play.Run(END_SETUP);
			Assert.Contains("Error: Onboard unit cannot change setup", play.Run("DeselectAll", "SelectCounter 42", "SelectCounter 5", "SetupAssignSW"));
			Assert.Contains("SWs assigned", play.Run("DeselectAll", "SelectCounter 42", "SelectCounter 41", "click Setup Assign Support Weapon"));
			Assert.Equal(42, ((SupportWeapon)C(play, 41)).isPossessedBy);
			Assert.Equal(4, ((SupportWeapon)C(play, 5)).isPossessedBy);
		}
	}

	[Fact]
	public void ASelfRallyTakesOneUnitAndOnlyAFieldPromotionUsesTheAttackersOne() {
		using (Play play = new Play()) {
			play.Run(START);
			play.Run(SETUP);
			play.Run(END_SETUP);
			((Unit)C(play, 4)).Break();
			Unit squad = (Unit)C(play, 2);
			squad.Break();
			squad.canSelfRally = true;
			Assert.Contains("Error: Select a unit to Self Rally", play.Run("DeselectAll", "SelectCounter 2", "SelectCounter 3", "SelfRally"));
			Assert.Contains("Self Rally German", play.Run("DeselectAll", "SelectCounter 2", "SelfRally"));
			Assert.Equal(Counter.NONE, play.ww2t.scenario.attackerFieldPromotionMMC);
			string output = play.Run("DeselectAll", "SelectCounter 3", "SelfRally");
			Assert.Contains("Self Rally German", output);
			Assert.DoesNotContain("Error", output);
			Assert.Equal(3, play.ww2t.scenario.attackerFieldPromotionMMC);
		}
	}

	[Fact]
	public void TheBarsShowPhaseAndPlayerAndExitPlayReturnsToTheMenu() {
		using (Play play = new Play()) {
			play.Run(START);
			string[] info = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.transform.parent.name == "InfoBar").Select(t => t.text).ToArray();
			Assert.Contains("Phase\nSetup", info);
			Assert.Contains("Player\nGerman", info);
			Assert.Contains("Error: Not possible in hotseat Scenario", play.Run("M hello"));
			Assert.DoesNotContain("End Inspection", play.Run("buttons"));
			play.Run("SwitchPlayer", "InspectHex 5 2");
			Assert.Equal(Scenario.SCENARIO_DEFENDER, play.ww2t.guiActor);
			Assert.Equal(play.ww2t.map.GetHex(5, 2), play.ww2t.inspection.hexes.Single());
			Assert.Contains("Player\nRussian", UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.text));
			Assert.DoesNotContain("End Inspection (disabled)", play.Run("buttons"));
			Assert.Contains("Exiting Player", play.Run("click Exit Play"));
			Assert.Equal(WW2TMode.None, play.ww2t.ww2tmode);
			Assert.Contains("Play Match", play.Run("buttons"));
		}
	}
}

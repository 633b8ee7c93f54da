using System.Text.RegularExpressions;
using Xunit;

// The scenario editor on the sample scenario (TestScenario on TestMap: counters 0-9, hex x,y holds location 6x+y).
public class ScenarioEditorTests {
	static string[] OPEN = { "click Edit Scenario", "click Select Scenario", "click TestScenario", "click Load" };

	// An empty list and a list never made are the same data.
	static string Saved(Play play, string name) {
		return Regex.Replace(play.File(Game.CONFIG_DIR_SCENARIOS, name), @"\n\s*<\w+ />", "");
	}

	[Fact]
	public void AnEditedScenarioSavesAndLoadsBackEqual() {
		using (Play play = new Play()) {
			play.Run(OPEN);
			string printed = play.Run("AddSquad German scenarioAttacker 1 467 2", "AddLeader German scenarioAttacker 8 -1 2",
				"AddLightMachineGun German scenarioAttacker std 2", "SelectCounter 10", "SelectCounter 12", "click Assign SW",
				"DeselectAll", "AddSquad Russian scenarioDefender 1 447 47", "SelectHex 7 5", "click Add Setup Area",
				"SelectSetupArea 14", "SelectCounter 13", "click Assign Setup Cond", "DeselectAll",
				"SelectCounter 11", "click Remove Counter", "SaveScenarioAs Edited");
			string edited = Saved(play, "Edited");
			printed += play.Run("CloseScenario", "LoadScenario Edited", "SaveScenario");
			Assert.DoesNotContain("Error", printed);
			Assert.Equal(edited, Saved(play, "Edited"));
			Scenario s = play.ww2t.scenario;
			Squad german = (Squad) s.GetCounterByID(10);
			Assert.Equal(new float[] { 4, 6, 7 }, new float[] { german.fp, german.range, german.morale });
			Assert.Same(german, ((LightMachineGun) s.GetCounterByID(12)).isPossessedByInfantry);
			Assert.Null(s.GetCounterByID(11));
			Squad russian = (Squad) s.GetCounterByID(13);
			Assert.Equal(new float[] { 4, 4, 7 }, new float[] { russian.fp, russian.range, russian.morale });
			Assert.Same(s.GetCounterByID(14), russian.setupCondition.setupArea);
			Assert.Equal(new[] { 47 }, ((SetupArea) s.GetCounterByID(14)).locationIDs);
		}
	}

	[Fact]
	public void AUnitTheChartLacksIsRefusedWithItsMessageAndTheEditorGoesOn() {
		using (Play play = new Play()) {
			play.Run(OPEN);
			string printed = play.Run("AddSquad Italian scenarioAttacker 1 467 2", "AddHalfSquad German scenarioAttacker 1 999 2",
				"AddLeader German scenarioAttacker 11 -5 2", "AddHeavyMachineGun Italian scenarioAttacker std 2",
				"AddSW German scenarioAttacker Mortar std 2");
			Assert.Contains("Error: No Italian Squad of class 1, variant 467 in the NationalCapabilitiesChart", printed);
			Assert.Contains("Error: No German Leader 11/-5 in the NationalCapabilitiesChart", printed);
			Assert.Contains("Error: No Italian HeavyMachineGun, variant std in the NationalCapabilitiesChart", printed);
			Assert.Equal(10, play.ww2t.scenario.counters.Count);
			play.Run("AddMediumMachineGun Russian scenarioDefender std 44");
			Assert.Equal(4, ((MediumMachineGun) play.ww2t.scenario.GetCounterByID(10)).fp);
		}
	}

	// After Save As, Save writes to the new file and leaves the first one as it was.
	[Fact]
	public void SaveAfterSaveAsWritesToTheNewName() {
		using (Play play = new Play()) {
			play.Run("click Edit Scenario", "LoadScenario TestScenario");
			string first = play.File(Game.CONFIG_DIR_SCENARIOS, "TestScenario");
			play.Run("SaveScenarioAs MyScen", "LoadScenario MyScen", "AddSquad German scenarioAttacker 1 467 2", "SaveScenario");
			Assert.Equal(first, play.File(Game.CONFIG_DIR_SCENARIOS, "TestScenario"));
			Assert.Contains("<id>10</id>", play.File(Game.CONFIG_DIR_SCENARIOS, "MyScen"));
		}
	}

	[Fact]
	public void ARemovedUnitLeavesTheSelectionAndTakesItsSupportWeaponAlong() {
		using (Play play = new Play()) {
			play.Run(OPEN);
			string printed = play.Run("SelectCounter 2", "RemoveCounter", "RemoveCounterByID 6");
			Assert.Contains("Unit #2(Squad 4-6-7) removed from play", printed);
			Assert.Null(play.ww2t.scenario.GetCounterByID(5));
			Assert.Null(play.ww2t.scenario.GetCounterByID(9));
			Assert.Empty(play.ww2t.selection.GetPlayerCounters(WW2T.ACTOR_ENGINE));
			// the gun of another side in another hex goes to the squad it is assigned to
			play.Run("AddSquad German scenarioAttacker E 548 3", "AddLightMachineGun Russian scenarioDefender std 44",
				"SelectCounter 10", "SelectCounter 11", "AssignSW");
			LightMachineGun lmg = (LightMachineGun) play.ww2t.scenario.GetCounterByID(11);
			Assert.Equal(new object[] { 10, 3, Scenario.SCENARIO_ATTACKER }, new object[] { lmg.isPossessedBy, lmg.locationID, lmg.owner });
			printed = play.Run("SaveScenarioAs Removed", "CloseScenario", "LoadScenario Removed");
			Assert.DoesNotContain("Error", printed);
		}
	}

	[Fact]
	public void RemovingASetupAreaFreesItsCountersAndANewOneSpansTheSelectedHexes() {
		using (Play play = new Play()) {
			play.Run(OPEN);
			string printed = play.Run("SelectSetupArea 0", "RemoveSetupArea", "AddSetupArea");
			Assert.Contains("Error: No Location(s) selected", printed);
			Assert.Null(play.ww2t.scenario.GetCounterByID(0));
			Assert.Equal(SetupCondition.NO_SETUP_AREA_DEFINED, ((Squad) play.ww2t.scenario.GetCounterByID(2)).setupCondition.setupAreaID);
			// the removed area is no longer selected: counters are not assigned to it
			Assert.Contains("Error: No SetupArea or Player Counter(s) selected", play.Run("SelectCounter 2", "AssignSetupCondition 0 0", "DeselectAll"));
			Assert.Equal(SetupCondition.NO_SETUP_AREA_DEFINED, ((Squad) play.ww2t.scenario.GetCounterByID(2)).setupCondition.setupAreaID);
			play.Run("SelectHex 3 3", "SelectHexAdd 3 4", "AddSetupArea");
			Assert.Equal(new[] { 21, 22 }, ((SetupArea) play.ww2t.scenario.GetCounterByID(10)).locationIDs);
		}
	}

	[Fact]
	public void LoadingOverALoadedScenarioReplacesIt() {
		using (Play play = new Play()) {
			play.Run("click Edit Scenario", "LoadScenario TestScenario");
			Scenario first = play.ww2t.scenario;
			play.Run("LoadScenario TestScenario");
			Assert.True(first.counters.TrueForAll(c => c.isRemoved));
			Assert.NotSame(first, play.ww2t.scenario);
		}
	}
}

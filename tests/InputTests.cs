using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The panels' Inputs: each click reaches its command and the command's effect shows.
public class InputTests {
	private static string[] hotseat = { "click Play Match", "click Hotseat", "click TestMatch", "click Load" };

	private static T Input<T>(string path) {
		return GameObject.Find(path).GetComponent<T>();
	}

	// What the user types into the file inspector's name field.
	private static void TypeFileName(string name) {
		Input<FileExplorerView>("/Canvas/Layout/Center/Center/Spacer/File Inspector").inputField.text = name;
	}

	[Fact]
	public void AHotseatMatchIsCreatedAndLoadedFromTheFileInspector() {
		using (Play play = new Play()) {
			Assert.Contains("| TestMatch", play.Run("click Play Match", "click Hotseat", "buttons"));
			play.Run("click Create", "click Select Scenario");
			Assert.Contains("| TestScenario", play.Run("buttons"));
			play.Run("click TestScenario", "click Defender", "click Create Match");
			Assert.Contains("<hostRole>scenarioDefender</hostRole>", play.File(Game.CONFIG_DIR_MATCHES, "TestScenario"));
			play.Run("click TestScenario", "click Load");
			Assert.Equal(WW2TMode.Scenario, play.ww2t.ww2tmode);
			Assert.Equal("TestScenario", play.ww2t.match.name);
		}
	}

	[Fact]
	public void LoadOpensTheFileInTheEditorThatAskedForIt() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "click Select Map", "click TestMap", "click Load");
			Assert.Equal(WW2TMode.MapEditor, play.ww2t.ww2tmode);
			Assert.NotNull(play.ww2t.map);
			play.Run("click Close Map", "click Exit Map Editor", "click Edit Scenario", "click Select Scenario", "click TestScenario", "click Load");
			Assert.Equal("TestScenario", play.ww2t.scenario.name);
			Assert.Equal(10, play.ww2t.scenario.counters.Count);
		}
	}

	[Fact]
	public void TheGameBarSavesSwitchesWritesAndReadsLogsAndExits() {
		using (Play play = new Play()) {
			play.Run(hotseat);
			Input<GameBarInput>("Canvas/Layout/GameBar").OnPointerEnter(GameBarView.BUTTON_EXIT_PLAY);
			Assert.Equal("Exit Play", GameObject.Find("Canvas/Tooltip").GetComponentInChildren<Text>().text);
			play.Run("click Save Match");
			Assert.Contains("<lastSave>TestMatch_TestScenario_", play.File(Game.CONFIG_DIR_MATCHES, "TestMatch"));
			play.Run("click Save Match As...");
			TypeFileName("Saved");
			play.Run("click Save Match As");
			Assert.Contains("<name>Saved</name>", play.File(Game.CONFIG_DIR_MATCHES, "Saved"));
			play.Run("click Write Log...");
			TypeFileName("game");
			play.Run("click Start Log", "click Switch Player", "SelectHex 5 2", "click Stop Log", "DeselectAll");
			Assert.Equal(play.ww2t.scenario.defender, play.ww2t.guiActor);
			Assert.False(play.ww2t.isLogWrittenToDisk);
			Assert.Contains("scenarioDefender SelectHex True True True 5 2", play.File(Game.CONFIG_DIR_LOG, "game"));
			string printed = play.Run("click Read Log...", "click game", "click Load Log");
			Assert.Contains("scenarioDefender: SelectHex 5 2", printed);
			Assert.Contains("Log file read", printed);
			play.Run("click Exit Play");
			Assert.Equal(WW2TMode.None, play.ww2t.ww2tmode);
		}
	}

	// Starting a log refreshes the game bar: its Stop Log can be clicked at once.
	[Fact]
	public void ALogJustStartedIsStoppedFromTheGameBar() {
		using (Play play = new Play()) {
			play.Run(hotseat);
			Assert.Contains("Stopped writing to log file...", play.Run("WriteLogFile mylog", "click Stop Log"));
			Assert.False(play.ww2t.isLogWrittenToDisk);
		}
	}

	// The online dialogs' Cancel (labels that differ only in trailing spaces) closes the open one.
	[Fact]
	public void CancelClosesTheOpenOnlineDialog() {
		using (Play play = new Play()) {
			play.Run("click Play Match", "click Online", "click Register New User");
			Assert.Contains("Login", play.Run("click Cancel", "buttons"));
			Assert.Contains("| Hotseat", play.Run("click Cancel", "buttons"));
			Assert.False(play.game.vM.webService.activeSelf);
		}
	}

	[Fact]
	public void TheInspectorsSelectWhatIsClicked() {
		using (Play play = new Play()) {
			play.Run(hotseat);
			string actor = play.ww2t.guiActor;
			InspectorHexInput hex = Input<InspectorHexInput>("Canvas/Layout/Center/Right/Hex Inspector");
			play.Run("SelectHex 2 2");
			hex.ClickedSetupAreaSelect(0);
			Assert.Equal(0, play.ww2t.selection.GetSetupArea(actor).id);
			play.Run("SelectHex 5 2");
			hex.Clicked(1);
			Assert.Equal(32, play.ww2t.selection.GetLocations(actor).Single().id);

			play.Run("InspectPlayerCountersNew 2 2", "InspectPlayerCountersAdd 5 2", "click Button Attacker");
			InspectorCountersView counters = Input<InspectorCountersView>("Canvas/Layout/Center/Left/Counter Inspector");
			int id = counters.counterRowsColsToID[new KeyPair(1, 1)];
			Input<InspectorCountersInput>("Canvas/Layout/Center/Left/Counter Inspector").Clicked(1, 1);
			Assert.Equal(actor, ((PlayerCounter)play.ww2t.GetCounterByID(id)).owner);
			Assert.Equal(id, play.ww2t.selection.GetPlayerCounters(actor).Single().id);
		}
	}

	// A location added to the selection in the inspected hex keeps the hex inspector's setup area rows.
	[Fact]
	public void TheHexInspectorKeepsItsSetupAreasWhenALocationIsAdded() {
		using (Play play = new Play()) {
			play.Run("click Edit Scenario", "click Select Scenario", "click TestScenario", "click Load", "SelectHex 5 2", "SelectLocationAdd 32");
			Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "48, 32");
			Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "Setup Area #1");
		}
	}

	// The flags of a support weapon make its possessor's row of the counter inspector taller, not the last row.
	[Fact]
	public void TheCounterInspectorFitsEachRowToItsOwnFlags() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run("EndPhase", "click Switch Player", "EndPhase", "click Switch Player", "DeselectAll", "SelectCounter 4", "SelectCounter 5", "SelectHex 5 2", "PrepFire");
			play.Run("InspectPlayerCountersNew 2 2");
			Assert.Equal(88f, RowHeight(4)); // leader 4 and its LMG 5 have fired: one flag each
			Assert.Equal(70f, RowHeight(2)); // squad 2, in the last row, has none
		}
	}

	private static float RowHeight(int counterID) {
		Transform counter = Object.FindObjectsOfType<CounterRaycastIdentifier>().Single(i => i.counterID == counterID && i.gameObject.layer == Game.LAYER_MASK_UI).transform;
		return counter.parent.parent.GetComponent<LayoutElement>().preferredHeight;
	}

	[Fact]
	public void TheScenarioDescriptionOpensAndCloses() {
		using (Play play = new Play()) {
			play.Run(hotseat);
			MapToolBarInput toolBar = Input<MapToolBarInput>("Canvas/Layout/Center/Center/Panel MapToolBar");
			toolBar.Clicked(MapToolBarView.TOOLTIP_SCENARIO_DESCRIPTION);
			Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text.Contains("control the stone building"));
			play.Run("click Close");
			Assert.DoesNotContain("| Close", play.Run("buttons"));
			// opened twice, it is one dialog, and one Close closes it
			toolBar.Clicked(MapToolBarView.TOOLTIP_SCENARIO_DESCRIPTION);
			toolBar.Clicked(MapToolBarView.TOOLTIP_SCENARIO_DESCRIPTION);
			play.Run("click Close");
			Assert.DoesNotContain("| Close", play.Run("buttons"));
		}
	}

	[Fact]
	public void AnEventIsLocatedAndDismissedFromThePanel() {
		using (Play play = new Play()) {
			play.Run(hotseat);
			play.Run("click Event Detail Show");
			play.Run("click Event Detail Dismiss");
			Assert.DoesNotContain("Event Detail", play.Run("buttons"));
		}
	}
}

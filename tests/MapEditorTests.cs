using System.Linq;
using Xunit;

public class MapEditorTests {
	// A map built with the editor's commands and toolbar buttons saves, and loads back equal.
	[Fact]
	public void AMapBuiltWithTheEditorSavesAndLoadsBackEqual() {
		using (Play play = new Play()) {
			string printed = play.Run("click Edit Map", "NewMap 6 5", "SelectHex 1 1", "SelectSourceHex 1 1", "click Add Wood", "SelectHex 2 1", "AddGrain 0 0",
				"SelectHex 3 1", "SelectSourceHex 3 1", "click Add Road", "SelectHex 5 2", "click Add Building",
				"SelectHex 4 3", "AddStoneBuilding 1 0 0 1", "SelectHex 4 3", "AddLocation center 1 1");
			int upper = play.ww2t.map.GetHex(4, 3).GetLocationByTypeAndLevel(Location.TYPE_CENTER, 1).id;
			printed += play.Run("SelectHex 4 3", "SelectLocationAdd " + upper, "AddStairwell", "SelectHex 2 3", "SetHeight 1.5",
				"SaveMapAs Built", "CloseMap", "LoadMap Built", "SaveMapAs Again");
			Assert.DoesNotContain("Error", printed);
			Assert.Equal(play.File(Game.CONFIG_DIR_MAPS, "Built"), play.File(Game.CONFIG_DIR_MAPS, "Again"));
			Map map = play.ww2t.map;
			Assert.Equal(new[] { "Wood", "Grain", "Road", "WoodenBuilding", "StoneBuilding" },
				new[] { map.GetHex(1, 1), map.GetHex(2, 1), map.GetHex(3, 1), map.GetHex(5, 2), map.GetHex(4, 3) }.Select(h => h.GetTerrain().GetType().Name));
			Assert.True(((Building)map.GetHex(4, 3).GetTerrain()).HasStairwell(map.GetHex(4, 3).GetLocation(), map.GetLocationByID(upper)));
			Assert.Equal(1.5f, map.GetHex(2, 3).GetLocation().height);
		}
	}

	// After Save As, Save writes to the new file and leaves the loaded one as it was.
	[Fact]
	public void SaveAfterSaveAsWritesToTheNewName() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "NewMap 6 5", "SaveMapAs First", "CloseMap", "LoadMap First");
			string first = play.File(Game.CONFIG_DIR_MAPS, "First");
			string printed = play.Run("SaveMapAs Second", "SelectHex 1 1", "AddWood 0 0", "SaveMap");
			Assert.DoesNotContain("Error", printed);
			Assert.Equal(first, play.File(Game.CONFIG_DIR_MAPS, "First"));
			Assert.Contains("Wood", play.File(Game.CONFIG_DIR_MAPS, "Second"));
		}
	}

	// Removing a building's upper location leaves its ground location as it was, saved and loaded back.
	[Fact]
	public void RemovingAnUpperLocationLeavesTheGroundOne() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "NewMap 6 5", "SelectHex 4 3", "AddStoneBuilding 1 0 0 1", "SelectHex 4 3", "AddLocation center 1 1");
			Hex hex = play.ww2t.map.GetHex(4, 3);
			int ground = hex.GetLocation().id, upper = hex.GetLocationByTypeAndLevel(Location.TYPE_CENTER, 1).id;
			string printed = play.Run("SelectHex 4 3", "SelectLocation " + upper, "RemoveLocation", "SaveMapAs Removed", "CloseMap", "LoadMap Removed");
			Assert.DoesNotContain("Error", printed);
			hex = play.ww2t.map.GetHex(4, 3);
			Assert.Equal(new[] { ground }, hex.locations.Where(l => l.type == Location.TYPE_CENTER).Select(l => l.id));
			Assert.IsType<StoneBuilding>(hex.GetTerrain());
		}
	}

	// A hex's only terrain is not removed: the hex refuses, the map keeps it and loads back.
	[Fact]
	public void TheOnlyTerrainOfAHexStaysOnTheMap() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "NewMap 6 5");
			string printed = play.Run("SelectHex 1 1", "SelectLocation " + play.ww2t.map.GetHex(1, 1).GetLocation().id, "RemoveTerrain",
				"SaveMapAs X1", "CloseMap", "LoadMap X1");
			Assert.Contains("Cannot remove Center location", printed);
			Assert.DoesNotContain("Error", printed);
			Assert.IsType<OpenGround>(play.ww2t.map.GetHex(1, 1).GetTerrain());
		}
	}

	// A rotated wood's hex sides are those of a wood added at that rotation, saved and loaded back.
	[Fact]
	public void RotatedTerrainTurnsItsHexSides() {
		using (Play play = new Play()) {
			string printed = play.Run("click Edit Map", "NewMap 6 5", "SelectHex 2 2", "AddWood 0 0", "SelectHex 2 2", "RotateTerrain 120",
				"SelectHex 3 2", "AddWood 0 120", "SaveMapAs R1", "CloseMap", "LoadMap R1");
			Assert.DoesNotContain("Error", printed);
			Map map = play.ww2t.map;
			Assert.Equal(new[] { Map.GetDirectionOfRotation(60) }, map.GetHex(2, 2).hexSides.Where(hs => hs.terrain is Wood).Select(hs => hs.direction));
			Assert.Equal(map.GetHex(3, 2).hexSides.Select(hs => hs.terrain is Wood), map.GetHex(2, 2).hexSides.Select(hs => hs.terrain is Wood));
		}
	}

	// A wood removed from under a road leaves the road on the open ground below: no side keeps the wood; the map loads back.
	[Fact]
	public void AWoodRemovedFromUnderARoadLeavesTheRoadOnOpenGround() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "NewMap 6 5", "SelectHex 2 2", "AddWood 3 0", "SelectHex 2 2", "AddRoad dirt 0 0");
			int wood = play.ww2t.map.GetHex(2, 2).GetLocation(Location.TYPE_EXTERNAL).id;
			string printed = play.Run("SelectHex 2 2", "SelectLocation " + wood, "RemoveTerrain", "SaveMapAs W1", "CloseMap", "LoadMap W1");
			Assert.DoesNotContain("Error", printed);
			Hex hex = play.ww2t.map.GetHex(2, 2);
			Assert.Equal(new[] { "Road", "OpenGround" }, new[] { hex.GetTerrain(), hex.GetTerrain(Location.TYPE_EXTERNAL) }.Select(t => t.GetType().Name));
			Assert.DoesNotContain(hex.hexSides, hs => hs.terrain is Wood);
			Assert.True(hex.IsOpenGroundForMovement());
		}
	}

	// TestLOS prints its result; with no terrain shapes only the rules that need no cast decide.
	[Fact]
	public void TestLOSPrintsWhatTheRulesWithoutACastDecide() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "NewMap 6 5", "SelectHex 2 2", "AddStoneBuilding 2 0 0 1", "SelectHex 2 1", "AddLocation center 1 1");
			Map map = play.ww2t.map;
			int ground = map.GetHex(2, 2).GetLocation().id, below = map.GetHex(2, 1).GetLocation().id;
			int upper = map.GetHex(2, 1).GetLocationByTypeAndLevel(Location.TYPE_CENTER, 1).id, open = map.GetHex(5, 4).GetLocation().id;
			Assert.Contains("hasLOS True hindrance 0", play.Run("TestLOS " + ground + " " + open));
			Assert.Contains("hasLOS True", play.Run("TestLOS " + ground + " " + below)); // same building, same level
			Assert.Contains("hasLOS True", play.Run("TestLOS " + ground + " " + ground)); // a location to itself
			Assert.Contains("hasLOS False", play.Run("TestLOS " + ground + " " + upper)); // same building, other level
			Assert.Contains("hasLOS False", play.Run("TestLOS " + below + " " + upper)); // same hex, no stairwell
			play.Run("SelectHex 2 1", "SelectLocationAdd " + upper, "AddStairwell", "ClearLOS");
			Assert.Contains("hasLOS True", play.Run("TestLOS " + below + " " + upper));
		}
	}

	// A missing hex is refused by the engine's message, a wrong stairwell by the editor's own; the editor goes on.
	[Fact]
	public void WhatCannotBeDoneIsRefusedWithAMessageAndTheEditorGoesOn() {
		using (Play play = new Play()) {
			play.Run("click Edit Map", "NewMap 6 5");
			Assert.Contains("Error: SelectHex failed", play.Run("SelectHex 9 9"));
			Assert.Contains("Error: " + Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, play.Run("SelectHex 1 1", "AddStairwell"));
			play.Run("SelectHex 2 2", "AddStoneBuilding 1 0 0 1", "SelectHex 2 2", "AddLocation center 1 1");
			int upper = play.ww2t.map.GetHex(2, 2).GetLocationByTypeAndLevel(Location.TYPE_CENTER, 1).id;
			Assert.Contains("Error: " + Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_NONE, play.Run("SelectHex 2 2", "SelectLocationAdd " + upper, "RemoveStairwell"));
			play.Run("SelectHex 1 1", "AddWood 0 0");
			Assert.IsType<Wood>(play.ww2t.map.GetHex(1, 1).GetTerrain());
		}
	}

	// Columns and a row added keep each hex's terrain in its place; the grown map loads back equal.
	[Fact]
	public void AddedColumnsAndRowKeepTheTerrainAndLoadBack() {
		using (Play play = new Play()) {
			string printed = play.Run("click Edit Map", "NewMap 4 3", "SelectHex 2 2", "AddWood 0 0", "AddHexColumnRight", "AddHexRowBottom",
				"AddHexColumnLeft", "RemoveHexColumn 7", "SaveMapAs Grown", "CloseMap", "LoadMap Grown", "SaveMapAs Again");
			Assert.DoesNotContain("Error", printed);
			Assert.Equal(play.File(Game.CONFIG_DIR_MAPS, "Grown"), play.File(Game.CONFIG_DIR_MAPS, "Again"));
			Map map = play.ww2t.map;
			Assert.Equal(new[] { 7, 6 }, new[] { map.dimX, map.dimY });
			Assert.IsType<Wood>(map.GetHex(3, 2).GetTerrain());
			Assert.IsType<Offboard>(map.GetHex(1, 0).GetTerrain());
			Assert.IsType<OpenGround>(map.GetHex(0, 0).GetTerrain());
		}
	}

	// A column added on the left moves a building of two hexes and two levels once, with its hexes: it stays drawn on its first hex.
	[Fact]
	public void AColumnAddedOnTheLeftMovesABuildingOnceWithItsHexes() {
		using (Play play = new Play()) {
			string printed = play.Run("click Edit Map", "NewMap 6 5", "SelectHex 2 2", "AddStoneBuilding 2 0 0 1", "SelectHex 2 2", "AddLocation center 1 1",
				"AddHexColumnLeft", "SaveMapAs Moved", "CloseMap", "LoadMap Moved");
			Assert.DoesNotContain("Error", printed);
			Hex first = play.ww2t.map.GetHex(3, 2);
			Building building = (Building) first.GetTerrain();
			Assert.Equal(first.worldPos.x, building.worldPosX, 3);
			Assert.Equal(first.worldPos.y, building.worldPosY, 3);
		}
	}
}

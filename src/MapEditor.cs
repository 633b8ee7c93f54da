/*
 * Runs the in-game map editor: each Command_ method receives an actor name plus string arguments,
 * parses them (floats with the invariant culture), changes the shared ww2t.map and selection
 * state, and then usually refreshes the inspection view and clears the selection. A new map is a
 * hex grid with an offboard border, while load, save and close swap ww2t.map and keep the file
 * name for a plain save. Terrain commands take a fresh terrain ID from the map and register the
 * terrain on the selected source hex. Column and row commands rebuild the hex array as a new empty
 * grid and copy locations and hex sides across by column-major index. Hex centres use 1.5 radii
 * between columns and √3 radii between rows, and odd columns are offset by half a row.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class MapEditor : AbstractFact
{

    /// <summary>
    /// Set by Command_LoadMap and Command_SaveMapAs and read by Command_SaveMap, so it holds a name
    /// only after one of those two commands has run.
    /// </summary>
    private string fileNameMapLoaded;

    public MapEditor(WW2T ww2t_)
    {
        ww2t = ww2t_;
        this.priority = 20;
    }
    /// <summary>
    /// Every hex position derives from this radius. With 0.5, Y_DISTANCE is 0.5 · sin(60°) · 2 ≈
    /// 0.866 and X_DISTANCE is 0.75.
    /// </summary>
    public static float RADIUS = 0.5f;
    public static float Y_DISTANCE = RADIUS * Mathf.Sin(Mathf.PI / 3) * 2;
    public static float X_DISTANCE = RADIUS + RADIUS / 2;



    /// <summary>
    /// Gives GUI control to the engine actor, hides the close-combat inspector and shows the
    /// editor's top menu.
    /// </summary>
    public override void IsInitialized()
    {
        base.IsInitialized();
        ww2t.guiActor = WW2T.ACTOR_ENGINE;
        vM.closeCombatInspector.SetActive(false);
        vM.Display("EnableMapEditorMenu", null);
        vM.Log("Map Editor opened");
    }

    /// <summary>
    /// Takes the current map out of ww2t's state but leaves ww2t.map assigned.
    /// </summary>
    public override void Remove()
    {
        ww2t.Remove(ww2t.map);
        vM.Log("Map Editor closed");
    }

    /// <summary>
    /// Width and height count playable hexes only, so 10 × 8 becomes a 12 × 10 grid of 120 hexes,
    /// 40 of them offboard. Int32.Parse throws on text that is not an integer. ww2t.map must exist
    /// before CreateHexes runs, because that method reads its dimensions and terrain IDs.
    /// </summary>
    public void Command_NewMap(string actor, string width_, string height_)
    {

        int width = Int32.Parse(width_);
        int height = Int32.Parse(height_);
        // add offboard hexagons around the map
        int dimX = width + 2;
        int dimY = height + 2;

        ww2t.map = new Map(dimX, dimY, ww2t); 
        CreateHexes();
        ww2t.Add(ww2t.map);
        vM.Log("Map created with width/height: " + width + "/" + height);
    }

    /// <summary>
    /// Only opens the file picker at the configured maps directory. Command_LoadMap performs the
    /// actual load when a file is chosen.
    /// </summary>
    public void Command_SelectMap(string actor)
    {
        vM.fileInspector.SetActive(true);
        vM.Display("EnableScenarioLoadMenu", new object[]{ Game.CONFIG[Game.CONFIG_DIR_MAPS]});
    }

    public void Command_LoadMap(string actor, string filename)
    {
        // Kept so that a later Command_SaveMap writes back to the same file.
        this.fileNameMapLoaded = filename;
        ww2t.map = Map.LoadMap(filename, vM);
        ww2t.Add(ww2t.map);
        vM.fileInspector.SetActive(false);
        vM.Display("EnableMapEditorLoadedMenu", null);
    }

    /// <summary>
    /// Clears the selection as well, so no selected hex or location is left pointing into the
    /// closed map.
    /// </summary>
    public void Command_CloseMap(string actor)
    {
        ww2t.Remove(ww2t.map);
        ww2t.map = null;
        ww2t.selection.Clear();
        vM.Display("EnableMapEditorMenu", null);
    }

    public void Command_SaveMap(string actor)
    {
        // Uses the remembered file name, which belongs to the last loaded map or the last Save As
        // target.
        ww2t.map.Save(this.fileNameMapLoaded);
    }

    public void Command_SaveMapAs(string actor, string filename)
    {
        this.fileNameMapLoaded = filename;
        ww2t.map.Save(filename);
    }
    /// <summary>
    /// Location IDs arrive as decimal strings. The result is logged and also passed to the view so
    /// the line can be drawn until Command_ClearLOS.
    /// </summary>
    public void Command_TestLOS(string actor, string locationFromID, string locationToID)
    {
        Location fromLocation = ww2t.map.GetLocationByID(Int32.Parse(locationFromID));
        Location toLocation = ww2t.map.GetLocationByID(Int32.Parse(locationToID));

        LineOfSight line = new LineOfSight(ww2t, fromLocation, toLocation);
        vM.Log("hasLOS " + line.hasLOS + " hindrance " + line.hindranceDRM);
        vM.Display("ShowLOS", new object[] { line});    
    }

    public void Command_ClearLOS(string actor)
    {
        vM.Display("ClearLineOfSights", null);
    }

    /// <summary>
    /// Builds the full grid for a new map with the offboard border and registers each hex with ww2t
    /// before the array is handed to the map.
    /// </summary>
    private void CreateHexes()
    {
        List<Hex> newHexagons = new List<Hex>();
        CreateHexes(newHexagons, ww2t.map.dimX, ww2t.map.dimY, true, true);
        ww2t.map.SetHexagons(newHexagons.ToArray());
    }

    /// <summary>
    /// Hexes are produced column by column, so list index = column · dimY + row. The resize
    /// commands depend on this order. With withOffboard set, every hex on the outer ring becomes
    /// Offboard, so in a 4 × 3 grid only (1,1) and (2,1) get OpenGround. Every hex draws its own
    /// new terrain ID from the map. The resize commands pass false for both flags, which leaves the
    /// new hexes as open ground and out of ww2t's state.
    /// </summary>
    private void CreateHexes(List<Hex> newHexagons, int dimX, int dimY, bool withOffboard, bool addToState)
    {
        for (int column = 0; column < dimX; column++)
        {
            float xCenter = CalculateXCenter(column);
            float yCenterOffset = CalculateYCenterOffset(column);
            for (int row = 0; row < dimY; row++)
            {
                float yCenter = CalculateYCenter(row, yCenterOffset);
                Terrain2D terrain;
                // create base terrain
                if (withOffboard && (column == 0 || column == dimX - 1 || row == 0 || row == dimY - 1))
                {
                    terrain = new Offboard(ww2t.map.GetNextTerrainID());
                }
                else
                {
                    terrain = new OpenGround(ww2t.map.GetNextTerrainID());
                }
                // Each hex starts with a single location at level 0 and height 0.
                Hex hex = CreateHex2D(column, row, 0, 0, xCenter, yCenter, terrain);
                if (addToState)
                {
                    ww2t.Add(hex);
                }
                newHexagons.Add(hex);
            }
        }
    }


    /// <summary>
    /// The coordinate arguments are ignored. The menu shown depends only on whether a source hex is
    /// now selected.
    /// </summary>
    public void Command_SelectSourceHex(string actor, string x_, string y_)
    {
        if (ww2t.selection.IsAttackerHexSelected())
        {
            vM.Display("EnableMapEditorSelectionHexMenu", null);
        }
        else
        {
            vM.Display("EnableMapEditorMenu", null);
        }
    }


    /// <summary>
    /// The hex ID uses ww2t.map.dimY, so with dimY 10, column 3 and row 4 give ID 34, the same
    /// number as the hex's position in the column-major list.
    /// </summary>
    private Hex CreateHex2D(int col, int row, int level, float height, float xCenter, float yCenter, Terrain2D terrain)
    {
        // Linear transformation Rechteckmap in einem Grid. Column = Tiefe und Reihe =  Breite
        return new Hex(col*ww2t.map.dimY + row, col, row, level, height, xCenter, yCenter, ww2t, terrain);
    }

    /// <summary>
    /// The building is placed on the selected source hex but can cover several hexes, so each
    /// covered hex refreshes its sides. Rotation and scale are parsed with the invariant culture,
    /// so "1.5" is accepted and "1,5" is not.
    /// </summary>
    public void Command_AddStoneBuilding(string actor, string sizeType, string variantType, string rotation, string scale)
    {
        Building building = new StoneBuilding(ww2t.map.GetNextTerrainID(), typeof(StoneBuilding).ToString(), Int32.Parse(sizeType), Int32.Parse(variantType),float.Parse(rotation, CultureInfo.InvariantCulture), float.Parse(scale, CultureInfo.InvariantCulture));
        // Throws if no source hex is selected only to the extent that RegisterTerrain does, so
        // callers are expected to select a hex first.
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), building);

        foreach (Hex h in building.hexes)
        {
            h.RefreshHexSides();
        }

        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Same steps as the stone building, with the factory type name passed as the terrain type
    /// string.
    /// </summary>
    public void Command_AddFactoryBuilding(string actor, string sizeType, string variantType, string rotation, string scale)
    {
        Building building = new FactoryBuilding(ww2t.map.GetNextTerrainID(), typeof(FactoryBuilding).ToString(), Int32.Parse(sizeType), Int32.Parse(variantType), float.Parse(rotation, CultureInfo.InvariantCulture), float.Parse(scale, CultureInfo.InvariantCulture));
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), building);

        foreach (Hex h in building.hexes)
        {
            h.RefreshHexSides();
        }

        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Same steps as the stone building, with the wooden type name.
    /// </summary>
    public void Command_AddWoodenBuilding(string actor, string sizeType, string variantType, string rotation, string scale)
    {
        Building building = new WoodenBuilding(ww2t.map.GetNextTerrainID(), typeof(WoodenBuilding).ToString(), Int32.Parse(sizeType), Int32.Parse(variantType), float.Parse(rotation, CultureInfo.InvariantCulture), float.Parse(scale, CultureInfo.InvariantCulture));
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), building);

        foreach (Hex h in building.hexes)
        {
            h.RefreshHexSides();
        }

        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Roads take their type as given, plus an integer junction variant and a rotation. Hex sides
    /// are not refreshed here, unlike the building commands.
    /// </summary>
    public void Command_AddRoad(string actor, string type, string junctionType, string rotation)
    {
        Road road = new Road(ww2t.map.GetNextTerrainID(), type, Int32.Parse(junctionType), float.Parse(rotation, CultureInfo.InvariantCulture));
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), road);
        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }


    /// <summary>
    /// The connection type picks the wood variant and the rotation orients it on the source hex.
    /// </summary>
    public void Command_AddWood(string actor, string connectionType, string rotation)
    {
        Wood wood = new Wood(ww2t.map.GetNextTerrainID(), Int32.Parse(connectionType), float.Parse(rotation, CultureInfo.InvariantCulture), 1);
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), wood);
        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Same steps as Command_AddWood for grain fields.
    /// </summary>
    public void Command_AddGrain(string actor, string connectionType, string rotation)
    {
        Grain grain = new Grain(ww2t.map.GetNextTerrainID(), Int32.Parse(connectionType), float.Parse(rotation, CultureInfo.InvariantCulture), 1);
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), grain);
        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Orchards take only a rotation and no connection variant.
    /// </summary>
    public void Command_AddOrchard(string actor, string rotation)
    {
        Orchard orchard= new Orchard(ww2t.map.GetNextTerrainID(), float.Parse(rotation, CultureInfo.InvariantCulture), 1);
        ww2t.map.RegisterTerrain(ww2t.selection.GetAttackerHex(), orchard);
        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Every selected location's hex gets its own Offboard terrain with a separate ID, so several
    /// hexes can be marked at once.
    /// </summary>
    public void Command_SetOffboard(string actor)
    {
        foreach (Location l in ww2t.selection.GetLocations(actor))
        {
            Offboard offboard = new Offboard(ww2t.map.GetNextTerrainID());
            ww2t.map.RegisterTerrain(l.hex, offboard);
        }
        
        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }

    /// <summary>
    /// Changes only the source location's height and does nothing when no source location is
    /// selected. The selection is kept, so further edits can follow.
    /// </summary>
    public void Command_SetHeight(string actor, string height_)
    {
        if (ww2t.selection.GetAttackerLocation() != null)
        {
            float height = float.Parse(height_, CultureInfo.InvariantCulture);
            Location l = ww2t.selection.GetAttackerLocation();
            l.height = height;
            ww2t.inspection.Refresh();
        }
    }

    /// <summary>
    /// A stairwell needs exactly two selected locations in the same building whose levels differ by
    /// exactly one. Levels 0 and 1 pass, 0 and 2 are rejected. Every failure logs the same tooltip.
    /// </summary>
    public void Command_AddStairwell(string actor)
    {
        if (ww2t.selection.GetAttackerLocation() != null && ww2t.selection.GetLocations(actor).Count == 2)
        {
            Location location1 = ww2t.selection.GetLocations(actor)[0];
            Location location2 = ww2t.selection.GetLocations(actor)[1];
            if (!location1.terrain.Is(typeof(Building)) || !location1.terrain.Is(typeof(Building)) || location1.terrain != location2.terrain)
            {
                vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, Game.LOG_TYPE_ERROR);
                return;
            }
            if (Mathf.Abs(location1.level - location2.level) != 1)
            {
                vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, Game.LOG_TYPE_ERROR);
                return;
            }

            // The cast is valid because the checks above confirmed that the shared terrain is a
            // Building.
            Building building = (Building) location1.terrain;
            building.AddStairwell(location1, location2);
            location1.Refresh();
            ww2t.inspection.Refresh();
        }
        else
        {
            vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, Game.LOG_TYPE_ERROR);
        }
    }

    /// <summary>
    /// Applies the same two-location and adjacent-level checks as Command_AddStairwell and then
    /// removes the stairwell only if the building reports one between these locations.
    /// </summary>
    public void Command_RemoveStairwell(string actor)
    {
        if (ww2t.selection.GetAttackerLocation() != null && ww2t.selection.GetLocations(actor).Count == 2)
        {
            Location location1 = ww2t.selection.GetLocations(actor)[0];
            Location location2 = ww2t.selection.GetLocations(actor)[1];
            if (!location1.terrain.Is(typeof(Building)) || !location1.terrain.Is(typeof(Building)) || location1.terrain != location2.terrain)
            {
                vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, Game.LOG_TYPE_ERROR);
                return;
            }
            if (Mathf.Abs(location1.level - location2.level) != 1)
            {
                vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, Game.LOG_TYPE_ERROR);
                return;
            }
            Building building = (Building)location1.terrain;
            if (building.HasStairwell(location1, location2))
            {
                building.RemoveStairwell(location1, location2);
                location1.Refresh();
                ww2t.inspection.Refresh();
            } else
            {
                vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_NONE, Game.LOG_TYPE_ERROR);
            }


        }
        else
        {
            vM.Log(Tooltip.TOOLTIP_MAP_EDITOR_STAIRWELL_ADJACENT, Game.LOG_TYPE_ERROR);
        }
    }

    /// <summary>
    /// Adds a location of the given type, level and height to the source location's hex and gives
    /// it the same terrain object as the selected location.
    /// </summary>
    public void Command_AddLocation(string actor, string type, string level_, string height_)
    {
        if (ww2t.selection.GetAttackerLocation() != null)
        {
            int level = Int32.Parse(level_);
            float height = float.Parse(height_, CultureInfo.InvariantCulture);
            Location l = ww2t.selection.GetAttackerLocation();
            l.hex.AddLocation(type, level, height, l.terrain);
            ww2t.inspection.Refresh();
        }
    }

    /// <summary>
    /// The location is detached from its hex first and then dropped from ww2t's state, so it
    /// disappears from both the map and the engine.
    /// </summary>
    public void Command_RemoveLocation(string actor)
    {
        if (ww2t.selection.GetAttackerLocation() != null)
        {
            Location l = ww2t.selection.GetAttackerLocation();
            l.RemoveFromHex();
            ww2t.Remove(l);
            ww2t.inspection.Refresh();
            ww2t.selection.DeselectAllLocations(actor);
        }
    }

    /// <summary>
    /// This overload works on every selected hex and removes the location of the given type from
    /// each one.
    /// </summary>
    public void Command_RemoveLocation(string actor, string type)
    {
        foreach (Hex h in ww2t.selection.GetHexes(actor))
        {
            Location l = h.GetLocation(type);
            l.RemoveFromHex();
            ww2t.Remove(l);
        }

        ww2t.inspection.Refresh();
        ww2t.selection.DeselectAllLocations(actor);
    }


    /// <summary>
    /// Works on the first selected location only. The terrain is removed from the map's registry
    /// only after RemoveFromHex has also taken this location out of its hex.
    /// </summary>
    public void Command_RemoveTerrain(string actor)
    {
        if (ww2t.selection.GetAttackerHex() != null && ww2t.selection.GetLocations(actor).Count > 0)
        {
            Location l = ww2t.selection.GetLocations(actor)[0];
            l.terrain.RemoveFromHex(ww2t);
            if (!l.hex.locations.Contains(l))
            {
                ww2t.map.RemoveTerrain(l.terrain.terrainID);
            }
            ww2t.inspection.Refresh();
            ww2t.selection.DeselectAllLocations(actor);
        }
    }

    /// <summary>
    /// Steps the rotation by 60 degrees. Only values above 360 wrap, so 300 becomes 360 and 360
    /// becomes 60.
    /// </summary>
    public void Command_RotateTerrainDefault(string actor)
    {
        if (ww2t.selection.GetAttackerHex() != null && ww2t.selection.GetLocations(actor).Count > 0)
        {
            Location l = ww2t.selection.GetLocations(actor)[0];
            Terrain2D terrain = l.terrain;
            terrain.rotation = terrain.rotation + 60;
            if (terrain.rotation > 360)
            {
                terrain.rotation = terrain.rotation - 360;
            }
            l.hex.RefreshHexSides();
            l.Refresh();
        }
    }

    /// <summary>
    /// Sets an absolute angle with no wrapping and redraws the hex sides and the location.
    /// </summary>
    public void Command_RotateTerrain(string actor, string rotation_)
    {
        if (ww2t.selection.GetAttackerHex() != null && ww2t.selection.GetLocations(actor).Count > 0)
        {
            float rotation = float.Parse(rotation_, CultureInfo.InvariantCulture);
            Location l = ww2t.selection.GetLocations(actor)[0];
            Terrain2D terrain = l.terrain;
            terrain.rotation = rotation;
            l.hex.RefreshHexSides();
            l.Refresh();
        }
    }

    /// <summary>
    /// Scans the grid in column-major order, removes every hex in the chosen column from both the
    /// map and ww2t, and keeps the surviving Hex objects in order. The user is then asked to save
    /// and reload.
    /// </summary>
    public void Command_RemoveHexColumn(string actor, string colToRemove_) {
        int colToRemove = Int32.Parse(colToRemove_);

        List<Hex> newHex = new List<Hex>();
        for (int col = 0; col < ww2t.map.dimX; col++)
        {
            for (int row = 0; row < ww2t.map.dimY; row++)
            {
                Hex h = ww2t.map.GetHex(col, row);
                if (col == colToRemove)
                {
                    ww2t.map.RemoveHex(h);
                    ww2t.Remove(h);
                } else
                {
                    newHex.Add(h);
                }
            }
        }

        ww2t.map.hexagons = newHex.ToArray();
        ww2t.map.dimX--;
        ww2t.map.Refresh();
        vM.Log("Hex column removed, please save, reload and check xml file for errors");
    }

    /// <summary>
    /// Shifts the whole map one column to the right. Old column c moves to new column c + 1, which
    /// flips its parity and so its half-row offset. Old odd columns therefore move down one row to
    /// keep their world position consistent. Old (0,0) goes to new (1,0), from (0, 0) to (0.75,
    /// -0.433), and old (1,0) goes to new (2,1), from (0.75, -0.433) to (1.5, -0.866). In both
    /// cases the shift is (+0.75, -0.433). Column 0 and row 0 of the even new columns keep fresh
    /// open-ground hexes, and the last row of old odd columns has no target.
    /// </summary>
    public void Command_AddHexColumnLeft(string actor) {

        List<Hex> newHex = new List<Hex>();
        List<Hex> oldHex = new List<Hex>(ww2t.map.hexagons);
        int dimX = ww2t.map.dimX + 1;
        int dimY = ww2t.map.dimY;

        CreateHexes(newHex, dimX, dimY, false, false);
        

        // copy the old locations: odd old cols have same index as new cols
        for (var col = 1; col < dimX; col+= 2)
        {
            for (var row = 0; row < dimY; row++)
            {
                newHex[col * dimY + row].locations = oldHex[(col - 1) * dimY + row].locations;
                newHex[col * dimY + row].hexSides = oldHex[(col - 1) * dimY + row].hexSides;
            }
        }
        // copy the old locations: even old cols have index +1 new cols
        for (var col = 2; col < dimX; col += 2)
        {
            for (var row = 1; row < dimY; row++)
            {
                newHex[col * dimY + row].locations = oldHex[(col - 1) * dimY + (row - 1)].locations;
                newHex[col * dimY + row].hexSides = oldHex[(col - 1) * dimY + (row - 1)].hexSides;
            }
        }

        // all terrain types need to be updated
        foreach (Terrain2D t in ww2t.map.terrains)
        {
            if (t.Is(typeof(Building)))
            {
                Building building = (Building)t;
                building.worldPosX = building.worldPosX + X_DISTANCE * Map.SCALE;
                building.worldPosY = building.worldPosY - Y_DISTANCE / 2 * Map.SCALE;
            }
        }

        // The dimensions are updated only after copying, because the copy loops index with the new
        // dimY.
        ww2t.map.dimX = dimX;
        ww2t.map.dimY = dimY;
        ww2t.map.hexagons = newHex.ToArray();
        ww2t.map.Refresh();
        vM.Log("Hex column added, please save, reload and check xml file for errors");
    }

    /// <summary>
    /// Appending a column at the end leaves every old column-major index unchanged, so old index
    /// col · dimY + row maps to the same new index and the last column stays empty.
    /// </summary>
    public void Command_AddHexColumnRight(string actor)
    {

        List<Hex> newHex = new List<Hex>();
        List<Hex> oldHex = new List<Hex>(ww2t.map.hexagons);
        int dimX = ww2t.map.dimX + 1;
        int dimY = ww2t.map.dimY;

        CreateHexes(newHex, dimX, dimY, false, false);

        for (var col = 0; col < dimX-1; col++)
        {
            for (var row = 0; row < dimY; row++)
            {
                newHex[col * dimY + row].locations = oldHex[col * dimY + row].locations;
                newHex[col * dimY + row].hexSides = oldHex[col * dimY + row].hexSides;
            }
        }

        // since we added right, no terrains needs adjustment
        ww2t.map.dimX = dimX;
        ww2t.map.dimY = dimY;
        ww2t.map.hexagons = newHex.ToArray();
        ww2t.map.Refresh();
        vM.Log("Hex column added, please save, reload and check xml file for errors");
    }

    /// <summary>
    /// A larger dimY changes the column stride, so old index col · (dimY − 1) + row moves to col ·
    /// dimY + row. With an old dimY of 10, hex (2,3) moves from index 23 to 25, and the new bottom
    /// row keeps fresh hexes.
    /// </summary>
    public void Command_AddHexRowBottom(string actor)
    {

        List<Hex> newHex = new List<Hex>();
        List<Hex> oldHex = new List<Hex>(ww2t.map.hexagons);
        int dimX = ww2t.map.dimX;
        int dimY = ww2t.map.dimY + 1;

        CreateHexes(newHex, dimX, dimY, false, false);

        for (var col = 0; col < dimX; col++)
        {
            for (var row = 0; row < dimY - 1; row++)
            {
                newHex[col * dimY + row].locations = oldHex[col * (dimY - 1) + row].locations;
                newHex[col * dimY + row].hexSides = oldHex[col * (dimY - 1) + row].hexSides;
            }
        }

        ww2t.map.dimX = dimX;
        ww2t.map.dimY = dimY;
        ww2t.map.hexagons = newHex.ToArray();
        ww2t.map.Refresh();
        vM.Log("Hex column added, please save, reload and check xml file for errors");
    }

    /// <summary>
    /// Column 4 gives x = 4 · 0.75 = 3.0.
    /// </summary>
    private float CalculateXCenter(int col)
    {
        return col * X_DISTANCE;
    }

    /// <summary>
    /// Rows grow toward negative y. Row 2 of an odd column gives −2 · 0.866 − 0.433 ≈ −2.165.
    /// </summary>
    private float CalculateYCenter(int row, float yCenterOffset)
    {
        return -row * Y_DISTANCE - yCenterOffset;
    }

    /// <summary>
    /// Same calculation as the other overload, but it works out the column's offset itself.
    /// </summary>
    private float CalculateYCenter(int col, int row)
    {
        return -row * Y_DISTANCE - CalculateYCenterOffset(col);
    }

    /// <summary>
    /// Even columns have no offset and odd columns are moved by half a row step, which makes the
    /// hexes of neighbouring columns interlock.
    /// </summary>
    private float CalculateYCenterOffset(int col)
    {
        float yCenterOffset;
        if (col % 2 == 0)
        {
            yCenterOffset = 0;
        }
        else
        {
            yCenterOffset = Y_DISTANCE / 2;
        }
        return yCenterOffset;
    }


    /// <summary>
    /// A UTF8Encoding built with no arguments does not throw on invalid bytes and decodes them to
    /// replacement characters instead.
    /// </summary>
    public static string UTF8ByteArrayToString(Byte[] characters)
    {

        UTF8Encoding encoding = new UTF8Encoding();
        String s = encoding.GetString(characters);
        return s;
    }

    /// <summary>
    /// A UTF8Encoding built with no arguments adds no byte-order mark to the encoded bytes.
    /// </summary>
    public static Byte[] StringToUTF8ByteArray(string pXmlString)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        Byte[] byteArray = encoding.GetBytes(pXmlString);
        return byteArray;
    }

    /// <summary>
    /// The serializer is always built for Map, so the argument must be a Map. Indented UTF-8 XML is
    /// written to memory and then decoded back into a string.
    /// </summary>
    public static string SerializeObject(object pObject)
    {
        String XmlizedString = null;
        MemoryStream memoryStream = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(typeof(Map));
        XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
        xmlTextWriter.Formatting = Formatting.Indented;
        xs.Serialize(xmlTextWriter, pObject);
        memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
        XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
        return XmlizedString;
    }

    /// <summary>
    /// The inverse of SerializeObject, expecting Map XML. With XmlResolver set to null, external
    /// entities and DTDs are not fetched, and only significant whitespace is reported while
    /// reading.
    /// </summary>
    public static object DeserializeObject(string pXmlizedString)
    {
        XmlSerializer xs = new XmlSerializer(typeof(Map));
        MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
        XmlTextReader xmlTextReader = new XmlTextReader(memoryStream);
        xmlTextReader.XmlResolver = null;
        xmlTextReader.WhitespaceHandling = WhitespaceHandling.Significant;
        xmlTextReader.Normalization = true;
        return xs.Deserialize(xmlTextReader);
    }

}

/*
 * Holds the hex grid of a map. Hexes sit in a flat column-major array, next to a terrain list and
 * runtime dictionaries keyed by cube coordinate, terrain id and location id. A map made by the
 * dimension constructor starts empty, with its dictionaries ready for RegisterTerrain and
 * RegisterLocation. A map loaded from XML has only the serialized arrays, and IsInitialized
 * rebuilds the dictionaries before creating the map view and input. Static helpers convert between
 * directions, rotations, offset neighbours and world points. The ID counters are serialized so IDs
 * stay unique after reloading.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

/**
 * cube coordinate system for HEXAGONS
 * 
 * dimension X = is always EVEN
 * dimension Y = odd or even
 * 
 * EVEN COL	|	ODD COL
 * -----------------------
 *  0,0 0,1		0,0 0,1
 * 1,0			1,0 1,1
 *  2,0 2,1		2,0 2,1 
 * 3,0			3,0 3,1
 *  4,0 4,1		4,0 4,1
 */
public class Map : AbstractFact
{
    public static string TAG = "Map";

    /**
	 * https://en.wikipedia.org/wiki/File:Hexagon-dim-numbers.svg
	 
	x distance = 3/4 * r
    y distance = sqrt(3)/2 * r
	 
	 */
    public static float HEIGHT_SCALE = 7.5f;
    public static float SCALE = 40.0f;

    /// <summary>
    /// Evaluates to 0.1875, one height level expressed in scaled map units.
    /// </summary>
    public static float HEIGHT_LEVEL = HEIGHT_SCALE / SCALE; // 7.5f / 40.0f;

    // direction = exact hexside
    public static Direction[] ALL_DIRECTIONS = { Direction.North, Direction.NorthEast, Direction.SouthEast, Direction.South, Direction.SouthWest, Direction.NorthWest };
    public static VertexDirection[] VERTEX_DIRECTIONS = { VertexDirection.NorthWest, VertexDirection.NorthEast, VertexDirection.East, VertexDirection.SouthEast, VertexDirection.SouthWest, VertexDirection.West };
    public static float[] ROTATIONS = { 0, 60, 120, 180, 240, 300 };

    /// <summary>
    /// GetHex uses dimY as the column stride and GetHexInDirectionOfHex uses both dimensions as
    /// bounds.
    /// </summary>
    public int dimX;
    public int dimY;

    // for TerrainLinecastIdentificator
    public int nextTerrainID;

    // for LocationIdentificator
    public int nextLocationID;

    public Hex[] hexagons;

    public List<Terrain2D> terrains;

    [XmlIgnore]
    public Dictionary<HexCubeCoord, Hex> hexesByCubeCoord;

    [XmlIgnore]
    public Dictionary<int, Terrain2D> terrainByID;

    [XmlIgnore]
    public Dictionary<int, Location> locationByID;

    /// <summary>
    /// False for the parameterless constructor, which XmlSerializer uses. It tells IsInitialized
    /// whether to rebuild the lookups from the serialized data.
    /// </summary>
    private bool isCreated;

    public Map() {
        isCreated = false;
    }

    public Map(int dimX_, int dimY_, WW2T ww2t_) {
        ww2t = ww2t_;

        dimX = dimX_;
        dimY = dimY_;

        terrains = new List<Terrain2D>();

        // for TerrainLinecastIdentificator
        nextTerrainID = 0;

        // for LocationIdentificator
        nextLocationID = 0;

        terrainByID = new Dictionary<int, Terrain2D>();
        hexesByCubeCoord = new Dictionary<HexCubeCoord, Hex>();
        locationByID = new Dictionary<int, Location>();

        isCreated = true;
    }

    /// <summary>
    /// terrainByID is filled from terrains before any hex is passed to ww2t.Add. The view and input
    /// are created afterwards for either kind of map.
    /// </summary>
    public override void IsInitialized() {
        // in case we don't have internally set new map, load all crap from xml
        if(!isCreated) {
            terrainByID = new Dictionary<int, Terrain2D>();
            hexesByCubeCoord = new Dictionary<HexCubeCoord, Hex>();
            locationByID = new Dictionary<int, Location>();

            foreach(Terrain2D terrain in terrains) {
                terrainByID.Add(terrain.terrainID, terrain);
            }

            foreach(Hex h in hexagons) {
                // initialize each hex
                ww2t.Add(h);

                // add hex to map hexes
                // REVERSE calculation of hexagon cube coordinate
                HexCubeCoord hCC = new HexCubeCoord(h.x, h.y);

                hexesByCubeCoord.Add(hCC, h);

                foreach(Location l in h.locations) {
                    locationByID.Add(l.id, l);
                }
            }
        }

        // %%%%% DISPLAY %%%%%
        // create map view
        MapView mW = vM.CreateMapView();
        mW.SetMap(this);

        // create map input
        MapInput mI = iM.CreateMapInput();
        mI.SetMapAndView(this, mW);

        Refresh();

        vM.Log("Map created");

        vM.game.HideBackgroundImage();
    }
    /// <summary>
    /// Undoes IsInitialized by removing every hex, destroying the map view and input, and restoring
    /// the background image.
    /// </summary>
    public override void Remove() {
        foreach(Hex h in hexagons) {
            ww2t.Remove(h);
        }

        vM.DestroyMapView();
        iM.DestroyMapInput();

        vM.game.ShowBackgroundImage();

    }

    // %%%%%%%%%% 1 MAP LOADING/SAVING %%%%%%%%%%
    public void Save(string filename) {
        vM.Log("Saving map...");

        Map.SaveMap(this, filename);

        vM.Log("Map saved");
    }

    /// <summary>
    /// Writes the serialized XML to the given file name inside the configured maps directory,
    /// overwriting any existing file.
    /// </summary>
    public static void SaveMap(Map map_, string filename) {
        string xml = Game.SerializeObject(map_, new XmlSerializer(typeof(Map)));

        using(StreamWriter out_ = new StreamWriter(System.IO.Path.Combine(Game.CONFIG[Game.CONFIG_DIR_MAPS], filename))) {
            out_.Write(xml);
        }

    }

    /// <summary>
    /// The returned map has only its serialized fields; its lookup dictionaries stay null until
    /// IsInitialized runs.
    /// </summary>
    public static Map LoadMap(string filename, ViewManager vM) {
        vM.Log("Loading map...");

        string xml;

        using(StreamReader sr = new StreamReader(System.IO.Path.Combine(Game.CONFIG[Game.CONFIG_DIR_MAPS], filename))) {
            xml = sr.ReadToEnd();
        }

        Map fromMap = (Map)Game.DeserializeObject(xml, new XmlSerializer(typeof(Map)));

        vM.Log("Map loaded");

        return fromMap;
    }

    public void SetHexagons(Hex[] hexagons_) {
        this.hexagons = hexagons_;
    }

    public void Refresh() {
        vM.Display("RefreshMap", null);
    }

    // %%%%% HELPERS %%%%%
    public Hex[] GetHexagons() {
        return hexagons;
    }

    /// <summary>
    /// A coordinate with no stored hex, off the map for example, gives null instead of an
    /// exception.
    /// </summary>
    public Hex GetHexByCubeCoord(int x, int y, int z) {
        Hex hex = null;

        try {
            HexCubeCoord hCC = new HexCubeCoord(x, y, z);
            hex = hexesByCubeCoord[hCC];
        }
        catch(KeyNotFoundException e) {
            Game.DefNull(e);
        }

        return hex;
    }

    public Hex GetHexByCubeCoord(HexCubeCoord hexCubeCoord) {
        Hex hex = null;

        try {
            hex = hexesByCubeCoord[hexCubeCoord];
        }
        catch(KeyNotFoundException e) {
            Game.DefNull(e);
        }

        return hex;
    }

    // returns the direction
    public static Direction TurnDirectionCW(Direction direction) {

        // increase value because we turn clockwise
        int idx = (int)direction;

        idx++;

        if(idx == 6) {
            idx = 0;
        }

        return (Direction)idx;
    }

    /// <summary>
    /// Wraps 0 back to 5, so North turns to NorthWest.
    /// </summary>
    public static Direction TurnDirectionCCW(Direction direction) {

        // decrease value because we turn CCW
        int idx = (int)direction;

        idx--;

        // cycle array
        if(idx == -1) {
            idx = 5;
        }

        return (Direction)idx;
    }

    public Hex GetHexInDirectionOfRotation(int x, int y, float rotation) {
        return GetHexInDirectionOfHex(x, y, Map.GetDirectionOfRotation(rotation));
    }

    /// <summary>
    /// Gives the sector from two comparisons only, column then row. Examples: (2,3) to (3,2) is
    /// NorthEast because column 2 is even and the row is smaller. (3,3) to (4,3) is NorthEast
    /// because column 3 is odd and the row is equal. Identical coordinates return North.
    /// </summary>
    public static Direction GetDirectionFromHexToHex(int x1, int y1, int x2, int y2) {

        Direction direction = Direction.North;

        // x is EVEN!!
        bool isEvenCol = x1 % 2 == 0 ? true : false;

        // same column
        if(x2 == x1) {
            if(y2 < y1)
                direction = Direction.North;
            else if(y2 > y1)
                direction = Direction.South;
        }
        else if(x2 > x1) {

            // EVEN must be dealt with differently
            if((isEvenCol && (y2 < y1)) || (!isEvenCol && y2 == y1))
                direction = Direction.NorthEast;
            else
                direction = Direction.SouthEast;
        }
        else if(x2 < x1) {

            if((isEvenCol && (y2 < y1)) || (!isEvenCol && y2 == y1))
                direction = Direction.NorthWest;
            else
                direction = Direction.SouthWest;
        }

        return direction;
    }

    // direction means only the particular sector starting with rotation and 60 degree increments from HexGridCell perspective (not Unity world)
    public static Direction GetDirectionOfRotation(float rotation) {

        while(rotation >= 360) {
            rotation -= 360;
        }
        while(rotation < 0) {
            rotation += 360;
        }

        Direction direction;

        // relevant when calculating direction of gun (!) 
        if(rotation == 0)
            direction = Direction.North;
        else if(rotation == 60)
            direction = Direction.NorthEast;
        else if(rotation == 120)
            direction = Direction.SouthEast;
        else if(rotation == 180)
            direction = Direction.South;
        else if(rotation == 240)
            direction = Direction.SouthWest;
        else
            direction = Direction.NorthWest;

        return direction;
    }

    public Hex GetHexInDirectionOfHex(Hex hexFrom, Direction d) {
        return GetHexInDirectionOfHex(hexFrom.x, hexFrom.y, d);
    }

    /// <summary>
    /// Even columns step up a row when moving diagonally north, and odd columns step down a row
    /// when moving diagonally south. Example: NorthEast from (2,5) goes to (3,4), and from (3,5) it
    /// goes to (4,5). A target off the map gives null.
    /// </summary>
    public Hex GetHexInDirectionOfHex(int x, int y, Direction d) {
        // to be returned hex
        Hex hex = null;

        // relative new x/y value
        int newX = 0;
        int newY = 0;

        if(d == Direction.NorthEast) {
            newX = 1;
            if(x % 2 == 0) newY = -1;
        }
        else if(d == Direction.North) {
            newY = -1;
        }
        else if(d == Direction.NorthWest) {
            newX = -1;
            if(x % 2 == 0) newY = -1;
        }
        else if(d == Direction.SouthWest) {
            newX = -1;
            if(x % 2 != 0) newY = 1;
        }
        else if(d == Direction.South) {
            newY = 1;
        }
        else if(d == Direction.SouthEast) {
            newX = 1;
            if(x % 2 != 0) newY = 1;
        }

        // apply relative change
        x += newX;
        y += newY;

        // check if new relative position is valid (cannot be if going out of map to North/... )
        if(x >= 0 && x < dimX && y >= 0 && y < dimY) {
            hex = GetHex(x, y);
        }

        // hex should be found unless map borders have been hit
        return hex;
    }

    /// <summary>
    /// The final branch covers NorthWest, giving SouthEast.
    /// </summary>
    public Direction GetOppositeDirection(Direction d) {

        // NORTH == direction North == int zero value 
        if(d == Direction.North) {
            return Direction.South;
        }
        else if(d == Direction.NorthEast) {
            return Direction.SouthWest;
        }
        else if(d == Direction.SouthEast) {
            return Direction.NorthWest;
        }
        else if(d == Direction.South) {
            return Direction.North;
        }
        else if(d == Direction.SouthWest) {
            return Direction.NorthEast;
        }
        else {
            return Direction.SouthEast;
        }
    }

    /// <summary>
    /// Returns the current value and then advances it, so the first ID handed out is 0.
    /// </summary>
    public int GetNextTerrainID() {

        int result = nextTerrainID;

        nextTerrainID++;

        return result;
    }

    /// <summary>
    /// Dictionary.Add throws if the terrain's ID is already registered; the terrain is then told
    /// about the map and hex.
    /// </summary>
    public void RegisterTerrain(Hex h, Terrain2D terrain) {

        // register map
        terrains.Add(terrain);

        terrainByID.Add(terrain.terrainID, terrain);

        terrain.AddToMap(this, h);
    }

    public Location GetLocationByID(int locationID) {

        Location l = null;

        if(locationByID.ContainsKey(locationID)) {
            l = locationByID[locationID];
        }

        return l;
    }

    public Hex GetHexByLocationID(int locationID) {
        Hex h = null;

        Location l = GetLocationByID(locationID);

        if(l != null) {
            h = l.hex;
        }

        return h;
    }

    public int GetNextLocationID() {

        int result = nextLocationID;

        nextLocationID++;

        return result;
    }

    public void RegisterLocation(Hex h, Location l) {
        locationByID.Add(l.id, l);

        // REGISTER: Location> Hex happens in h.addLocation(l)
    }

    public Hex GetHex(int x, int y) {
        // Column-major index: with dimY 10, hex (3,4) is element 34. There is no bounds check
        // here, so coordinates off the map either throw or return the wrong hex.
        return hexagons[(x * dimY) + y];
    }

    /// <summary>
    /// Any parse or index failure is caught, and null is returned.
    /// </summary>
    public Hex GetHex(string x, string y) {
        Hex ret = null;

        try {
            ret = GetHex(int.Parse(x), int.Parse(y));
        }
        catch(System.Exception e) {
            Game.DefNull(e);
        }

        return ret;
    }

    public void AddBuilding(Hex h, Building b) {
        // Buildings get a fixed height of 1 at level 0. The other Add methods take their height
        // from the terrain chart.
        h.AddLocation(Location.TYPE_CENTER, 0, 1f, b);
    }

    public void AddRoad(Hex h, Road r) {
        h.AddLocation(Location.TYPE_CENTER, 0, ww2t.terrainChart.GetObstacleHeight(r), r);
    }

    public void AddWood(Hex h, Wood w) {
        h.AddLocation(Location.TYPE_CENTER, 0, ww2t.terrainChart.GetObstacleHeight(w), w);
    }

    public void AddGrain(Hex h, Grain g) {
        h.AddLocation(Location.TYPE_CENTER, 0, ww2t.terrainChart.GetObstacleHeight(g), g);
    }

    public void AddOrchard(Hex h, Orchard o) {
        h.AddLocation(Location.TYPE_CENTER, 0, ww2t.terrainChart.GetObstacleHeight(o), o);
    }

    public void AddOffboard(Hex h, Offboard ob) {
        h.AddLocation(Location.TYPE_CENTER, 0, ww2t.terrainChart.GetObstacleHeight(ob), ob);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the ID is not registered.
    /// </summary>
    public void RemoveTerrain(int terrainID) {

        // register map
        Terrain2D terrain = terrainByID[terrainID];

        terrains.Remove(terrain);

        terrainByID.Remove(terrainID);
    }

    /// <summary>
    /// Drops the hex's locations and terrains from every lookup and the hex from the cube
    /// dictionary; the hexagons array itself is left as it is.
    /// </summary>
    public void RemoveHex(Hex h) {

        foreach(Location l in h.locations) {

            terrainByID.Remove(l.terrain.terrainID);
            terrains.Remove(l.terrain);

            locationByID.Remove(l.id);
        }

        hexesByCubeCoord.Remove(h.cubeCoord);

    }

    /// <summary>
    /// Converts a world point to a grid cell. The column is the rounded distance along x in column
    /// widths; rows run downward as y grows more negative. Both are clamped to the map, so a point
    /// outside still returns an edge hex.
    /// </summary>
    public static Hex GetHexFromWorldPoint(Map m, Vector3 hitPoint) {
        // touchup as needed
        int touchUpDimX = Mathf.Clamp((int)Mathf.Round(Mathf.Abs(hitPoint.x) / (MapEditor.X_DISTANCE * SCALE)), 0, m.dimX - 1);

        // fix x to exact coord, it's not needed for plain x since it is r values for x can be left as is
        hitPoint.x = touchUpDimX * MapEditor.X_DISTANCE * SCALE;

        int touchUpDimY;

        // fix y to exact coord
        if(touchUpDimX % 2 == 0) {
            touchUpDimY = Mathf.Clamp((int)Mathf.Round(Mathf.Abs(hitPoint.y) / (MapEditor.Y_DISTANCE * SCALE)), 0, m.dimY - 1);

            hitPoint.y = -touchUpDimY * MapEditor.Y_DISTANCE * SCALE;
        }
        // here we have to account for EVEN/ODD
        else {

            // Odd columns sit half a row lower, so half a row is added before rounding. Example: y
            // at -3.4 rows becomes -2.9, which rounds to row 3, whose centre is at -3.5 rows.
            hitPoint.y += MapEditor.Y_DISTANCE / 2.0f * SCALE;

            touchUpDimY = Mathf.Clamp((int)Mathf.Round(Mathf.Abs(hitPoint.y) / (MapEditor.Y_DISTANCE * SCALE)), 0, m.dimY - 1);

            hitPoint.y = (float)(-touchUpDimY * MapEditor.Y_DISTANCE * SCALE - (MapEditor.Y_DISTANCE / 2.0 * SCALE));
        }

        return m.GetHex(touchUpDimX, touchUpDimY);
    }

    public void DeleteRoadHexSides(Road r) {

    }
}

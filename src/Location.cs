/*
 * Models one position inside a hex, identified by type and level and tied to a terrain. Terrain,
 * stacking limit and setup-area state are XML-ignored and rebuilt in IsInitialized; the terrain is
 * found again from terrainID in the map's terrain dictionary. Hex and terrain queries therefore
 * depend on that step having run. On top of this the class answers movement adjacency through
 * stairwells and shared building floors, and gives obstacle heights and hindrance values for
 * line-of-sight checks. It also holds per-location game state (control side, residual firepower,
 * smoke, setup areas) and forwards display requests to the view manager.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class Location : AbstractFact
{
    // %%%%% HELPER CONSTANTS %%%%%
    public static string TYPE_CENTER = "center";
    public static string TYPE_EXTERNAL = "external";
    public static string TYPE_BASE = "base";
    public static string TYPE_SEWAGE = "sewage";
    public static int LEVEL_GROUND = 0;


    // %%%%% INSTANCE VARIABLES %%%%%
    public int id;
    public string type;
    public int level;
    /// <summary>
    /// Added to level for buildings in GetObstacleHeight; orchards are forced to 1 on
    /// initialisation.
    /// </summary>
    public float height;

    /// <summary>
    /// Serialized key used by IsInitialized to look the terrain up again after loading.
    /// </summary>
    public int terrainID;

    [XmlIgnore]
    public StackingLimit stackingLimit;

    [XmlIgnore]
    public Hex hex;

    [XmlIgnore]
    public Terrain2D terrain;

    // can be null
    private SmokeGrenade smokeGrenade;

    // can be null
    private ResidualFirepower residualFirepower;

    /// <summary>
    /// Null means neutral; GetControl then reports "-".
    /// </summary>
    private string controlledBy;

    /// <summary>
    /// Kept in step with setupAreas, so a second area with an existing id is ignored.
    /// </summary>
    private Dictionary<int, SetupArea> setupAreasByID;
    private List<SetupArea> setupAreas;


    // %%%%% SERIALIZABLE %%%%%
    public Location() {

    }

    /// <summary>
    /// Copies terrainID from the terrain so the link can be resolved again after an XML round trip.
    /// </summary>
    public Location(int id_, string type_, int level_, float height_, Terrain2D terrain_) {
        id = id_;
        type = type_;
        level = level_;
        height = height_;

        terrain = terrain_;
        terrainID = terrain_.terrainID;
    }

    // %%%%% CONSTRUCTION STAGE %%%%%
    public override void IsInitialized() {
        base.IsInitialized();

        stackingLimit = new StackingLimit(vM);

        residualFirepower = null;
        smokeGrenade = null;

        setupAreasByID = new Dictionary<int, SetupArea>();
        setupAreas = new List<SetupArea>();


        terrain = ww2t.map.terrainByID[terrainID];

        // the location keeps the instance of the terrain
        terrain.AddLocation(this);

        if(terrain.Is(typeof(Orchard)))
            height = 1;
    }


    // %%%%% UNIT STAGE %%%%%
    public List<Unit> GetUnits() {
        // Matches units in the hex by this location's type and level, not by object identity.
        return hex.GetUnits(type, level);
    }

    public List<Unit> GetUnits(string owner) {
        return hex.GetUnits(type, level, owner);
    }

    public List<PlayerCounter> GetPlayerCounters() {
        return hex.GetPlayerCounters(this);
    }

    public void Select(string actor) {
        vM.Display("SelectLocation", new object[] { this, actor });
    }

    public void Deselect(string actor) {
        vM.Display("DeselectLocation", new object[] { this, actor });
    }

    public void Refresh() {
        vM.Display("RefreshHexLocation", new object[] { this });
    }

    // used when destroying building after erased by artillery FP
    public void RemoveFromHex() {
        // remove from hex
        hex.RemoveLocation(this);

        // remove from view
        vM.Display("RemoveLocation", new object[] { this });
    }

    // %%%%% PATH STAGE %%%%%
    public bool IsADJACENT(Location otherLocation) {

        bool isAdjacent = false;

        int levelDifference = level - otherLocation.level;

        if(Mathf.Abs(levelDifference) <= 1) {

            if(hex == otherLocation.hex) {

                if(levelDifference == 1 && HasStairwellDown() ||
                    levelDifference == -1 && HasStairwellUp() ||
                    levelDifference == 0 && this != otherLocation) {
                    isAdjacent = true;
                }
            }
            else if(hex.IsAdjacent(otherLocation.hex)) {

                // hexes are adjacent
                if(IsOnGroundLevel() && otherLocation.IsOnGroundLevel()) {
                    // both on ground
                    isAdjacent = true;
                }
                // floor adjacency e.g. in Factories (same building, same location?)
                else if(levelDifference == 0 && terrain.Is(typeof(Building)) && terrain == otherLocation.terrain) {
                    isAdjacent = true;
                }
            }
        }
        return isAdjacent;
    }

    /// <summary>
    /// Asks each location in every neighbouring hex whether it is adjacent to this one. It then
    /// adds the stairwell locations above and below. Other same-hex locations at the same level are
    /// not added here.
    /// </summary>
    public List<Location> GetADJACENTLocations() {

        List<Location> locations = new List<Location>();

        // test all neightbour hexes
        foreach(HexCubeCoord c in HexCubeCoord.NEIGHBOURS(hex.cubeCoord)) {

            Hex h = ww2t.map.GetHexByCubeCoord(c);

            // is this a valid hex
            if(h != null) {

                foreach(Location otherLocation in h.locations) {

                    if(otherLocation.IsADJACENT(this)) {
                        locations.Add(otherLocation);
                    }

                }
            }

        }

        // current vertical location in this hex cell
        // both sides are processed since adjacency check works both ways

        if(HasStairwellUp()) {
            locations.Add(GetStairwellUpLocation());
        }

        if(HasStairwellDown()) {
            locations.Add(GetStairwellDownLocation());
        }

        return locations;
    }

    /// <summary>
    /// Within a hex, a level difference of exactly one gives Up or Down and anything else gives
    /// Same. Across hexes, the planar Direction is cast to LocationDirection by its numeric value.
    /// </summary>
    public LocationDirection GetLocationDirectionTo(Location l) {

        LocationDirection direction = LocationDirection.Same;

        if(l.hex == hex) {

            // check if UP or DOWN
            if((level - l.level) == 1) {
                direction = LocationDirection.Down;
            }
            else if((level - l.level) == -1) {
                direction = LocationDirection.Up;
            }
        }
        else {

            // check planar direction
            Direction d = Map.GetDirectionFromHexToHex(hex.x, hex.y, l.hex.x, l.hex.y);

            direction = (LocationDirection)d;
        }

        return direction;
    }

    public Location GetStairwellUpLocation() {
        return hex.GetLocationByTypeAndLevel(type, level + 1);
    }

    public Location GetStairwellDownLocation() {
        return hex.GetLocationByTypeAndLevel(type, level - 1);
    }

    public bool IsOnGroundLevel() {
        // Ground level means the level of the location that hex.GetLocation returns for this type.
        return (hex.GetLocation(type).level == level);
    }

    // how many floors are located ABOVE the Ground floor?
    public int GetLevelAboveGround() {
        // Example: that location at level 0 and this one at level 2 gives 2 floors above ground.
        return level - hex.GetLocation(type).level;
    }

    /// <summary>
    /// Example: a building location at level 1 with height 1.0 gives 2.0. For other terrain the
    /// terrain chart height replaces the stored height.
    /// </summary>
    public float GetObstacleHeight() {

        if(terrain.Is(typeof(Building))) {

            // the location is on this level
            // building, returns just level + height e.g. 0 + 1.0f or 0 + 0.4f
            return level + height;
        }
        else {

            // we want just obstacle height so we override original values
            return level + ww2t.terrainChart.GetObstacleHeight(terrain);
        }

    }

    public bool HasStairwellUp() {
        bool stairWellUp = false;

        if(terrain.Is(typeof(Building))) {
            Building b = (Building)terrain;
            stairWellUp = b.HasStairwellUp(this);
        }
        return stairWellUp;
    }

    public bool HasStairwellDown() {
        bool stairWellDown = false;

        if(terrain.Is(typeof(Building))) {
            Building b = (Building)terrain;

            stairWellDown = b.HasStairwellDown(this);
        }
        return stairWellDown;
    }

    /// <summary>
    /// Sets the local side and also reports control to the scenario. The single-argument overload
    /// only sets the local value.
    /// </summary>
    public void SetControl(string side, bool byDummyUnit) {
        // update local side side for faster usage?
        controlledBy = side;

        // send infro to server
        ww2t.scenario.SetLocationControl(id, side, byDummyUnit);
    }

    public void SetControl(string side) {
        // update local side side for faster usage?
        controlledBy = side;
    }

    public string GetControl() {

        if(controlledBy != null) {
            return controlledBy;
        }

        // else neutral
        return "-";
    }

    public bool IsControlledBy(string side) {
        return (controlledBy == side);
    }

    public bool ContainsEnemyUnit(string enemySide) {
        return GetUnits(enemySide).Count > 0;
    }

    // %%%%%%%%%% FIREPOWER %%%%%%%%%%

    public void AddResidualFirepower(ResidualFirepower residualFirepower_) {
        // Only one residual firepower is held; adding replaces any earlier one.
        residualFirepower = residualFirepower_;
    }

    public void RemoveResidualFirepower() {
        residualFirepower = null;
    }

    public bool HasResidualFirepower() {
        return residualFirepower != null;
    }

    public ResidualFirepower GetResidualFirepower() {
        return residualFirepower;
    }

    public void RemoveSmokeGrenade() {
        smokeGrenade = null;
    }

    /// <summary>
    /// One smoke grenade per location; a new one replaces the old.
    /// </summary>
    public void AddSmokeGrenade(SmokeGrenade smokeGrenade_) {
        smokeGrenade = smokeGrenade_;
    }

    public SmokeGrenade GetSmokeGrenade() {
        return smokeGrenade;
    }

    /// <summary>
    /// Returns 1 for hindering terrain only when this location is neither end of the line, so end
    /// hexes add nothing.
    /// </summary>
    public float GetInherentTerrainHindranceStrength(bool doFactoryBuildingRulesApply, bool isOriginLocation, bool isTargetLocation) {

        float fromTerrainHindranceCount = 0;

        if(!isOriginLocation && !isTargetLocation && terrain.IsHindrance(ww2t, doFactoryBuildingRulesApply)) {

            fromTerrainHindranceCount = 1;
        }
        return fromTerrainHindranceCount;
    }
    /// <summary>
    /// Returns 0 when the terrain does not hinder, otherwise the same height GetObstacleHeight
    /// gives.
    /// </summary>
    public float GetInherentTerrainHindranceLevel(bool doFactoryBuildingRulesApply) {

        float obstacleValue = 0;

        if(terrain.IsHindrance(ww2t, doFactoryBuildingRulesApply)) {
            obstacleValue = GetObstacleHeight();
        }

        return obstacleValue;
    }

    public bool IsInherentTerrainHindrance(bool doFactoryBuildingRulesApply) {
        return terrain.IsHindrance(ww2t, doFactoryBuildingRulesApply);
    }

    /**
     * Location has some other hindrance, smoke is only one currently implemented.
     */
    public bool HasOtherHindrance() {

        bool hasOtherTerrainHindrance = false;

        if(smokeGrenade != null) {
            hasOtherTerrainHindrance = true;
        }

        return hasOtherTerrainHindrance;
    }

    public float GetOtherTerrainHindranceLevel() {

        float obstacleValue = 0;

        if(smokeGrenade != null) {
            // Smoke level is the location's floor plus the grenade's height.
            obstacleValue = level + smokeGrenade.height;
        }

        return obstacleValue;
    }

    /// <summary>
    /// Returns the smoke strength, plus one when this is the origin location. Example: strength 2
    /// at the origin gives 3; without smoke it gives 0.
    /// </summary>
    public float GetOtherTerrainHindranceStrength(bool isOutgoingLocation) {

        float hindranceCount = 0;

        if(smokeGrenade != null) {

            hindranceCount += smokeGrenade.strength;

            // outgoing location has more
            if(isOutgoingLocation) {
                hindranceCount++;
            }

            return hindranceCount;
        }

        return hindranceCount;
    }

    public void AddSetupArea(SetupArea sA) {
        if(!setupAreasByID.ContainsKey(sA.id)) {
            setupAreas.Add(sA);
            setupAreasByID.Add(sA.id, sA);
        }
    }

    public void RemoveSetupArea(SetupArea sA) {
        if(setupAreasByID.ContainsKey(sA.id)) {
            // The list removal matches by reference, while the guard matches by id.
            setupAreas.Remove(sA);
            setupAreasByID.Remove(sA.id);
        }
    }

    public List<SetupArea> GetSetupAreas() {
        // Returns the live list, so changes made by callers affect this location.
        return setupAreas;
    }
}

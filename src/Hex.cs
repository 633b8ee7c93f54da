/*
 * Models one map hex: it owns its locations, indexed by type then level and by id, six sides,
 * corner vertices built only while selected, and the counters placed in it. The full constructor
 * builds a new hex, while the parameterless one serves XML loading, after which IsInitialized
 * rebuilds every index and link the serializer skips. AddLocation and RemoveLocation shift
 * locations between the center, external and base types so the newest ground terrain is the
 * center. Both then recompute obstacle height, repaint side terrains and ask the view manager to
 * redraw. Counter queries filter the counters list by type, owner and location.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class Hex: AbstractFact
{
	/// <summary>
	/// These public, non-XmlIgnore fields are what the XML serializer writes; everything else is
	/// rebuilt in IsInitialized.
	/// </summary>
	public int id;
	public int x;
	public int y;
	/// <summary>
	/// Hex center in map units; IsInitialized multiplies it by Map.SCALE to get worldPos.
	/// </summary>
	public float xCenter;
	public float yCenter;
	public List<Location> locations;
	public List<HexSide> hexSides;

	[XmlIgnore] // NOT SERIALIZED
	public bool isTarget = false;
	[XmlIgnore] // NOT SERIALIZED
	public Vector2 worldPos;
	[XmlIgnore] // NOT SERIALIZED
	public HexCubeCoord cubeCoord;
	[XmlIgnore] // NOT SERIALIZED
	public float baseLevel = Location.LEVEL_GROUND;

	/// <summary>
	/// Built from hexSides in IsInitialized; the side lookups and the private RefreshHexSides read
	/// it.
	/// </summary>
	Dictionary<Direction, HexSide> hexSidesByDirection;
	
	[XmlIgnore] // NOT SERIALIZED
	public List<HexVertex> hexVertices;
	/// <summary>
	/// List order is drawing order, see GetCounterSorting.
	/// </summary>
	List<Counter> counters;

	/// <summary>
	/// Type, then level, then location. Indexing a bucket with [0] looks up the key level 0, not
	/// the lowest level, and throws KeyNotFoundException when there is no level-0 entry.
	/// </summary>
	Dictionary<string, SortedDictionary<int, Location>> locationsByType;
	Dictionary<int, Location> locationsByID;
	Map map;

	/// <summary>
	/// Highest obstacle height among all locations, kept by RecalculateObstacleHeight.
	/// </summary>
	float obstacleHeight;

    public static float TURN_0 = 0;
    public static float TURN_60 = 60;
    public static float TURN_120 = 120;
    public static float TURN_180 = 180;
    public static float TURN_240 = 240;
    public static float TURN_300 = 300;

    public Hex()
    {
		//Do NOT Delete - The XMLSerializer requires it!
    }
    /// <summary>
    /// Builds a new hex: one side per Map.ALL_DIRECTIONS, all with the given terrain, then a center
    /// location at the given level and height. It does not set counters, map or
    /// hexSidesByDirection; IsInitialized does.
    /// </summary>
    public Hex(int id_, int x_, int y_, int level_, float height_, float xCenter_, float yCenter_, WW2T ww2t_, Terrain2D terrain_)
    {
		ww2t = ww2t_;
		vM = ww2t.game.vM;

        id = id_;
        x = x_;
        y = y_;
		cubeCoord = new HexCubeCoord(x, y);
		xCenter = xCenter_;
		yCenter = yCenter_;

		locations = new List<Location>();
		locationsByType = new Dictionary<string, SortedDictionary<int, Location>>();
		locationsByID = new Dictionary<int, Location>();
		hexSides = new List<HexSide>();
		foreach (Direction d in Map.ALL_DIRECTIONS)
		{
			hexSides.Add(new HexSide(this, d, terrain_));
		}
		ww2t.map.RegisterTerrain(this, terrain_);

		// The type index is still empty here, so AddLocation adds this center without shifting any
		// other location's type.
		AddLocation(Location.TYPE_CENTER, level_, height_, terrain_);

    }

    /// <summary>
    /// Rebuilds what the serializer skipped: both location indexes, back-links to this hex,
    /// worldPos, cube coordinate, the side-by-direction map, side terrains resolved from their ids,
    /// and obstacle height.
    /// </summary>
    public override void IsInitialized()
    {
        base.IsInitialized();
		
		locationsByType = new Dictionary<string, SortedDictionary<int, Location>>();
		locationsByID = new Dictionary<int, Location>();
		foreach (Location l in locations)
		{
			AddLocationType(l);
			// A repeated location id, or two locations of one type on one level, makes Add throw
			// ArgumentException.
			locationsByID.Add(l.id, l);
			l.hex = this;
			ww2t.Add(l);
		}

		map = ww2t.map;
		worldPos = new Vector2(xCenter*Map.SCALE, yCenter*Map.SCALE);

		counters = new List<Counter>();
		cubeCoord = new HexCubeCoord(x, y);

		hexSidesByDirection = new Dictionary<Direction, HexSide>();
		foreach (HexSide hs in hexSides)
		{
			hexSidesByDirection.Add(hs.direction, hs);
			// Logs the unknown terrain id with the hex coordinates; the lookup below still runs.
			if (!map.terrainByID.ContainsKey(hs.terrainID))
			{
				Debug.Log(hs.terrainID + " " + x + "," + y);
			}
			hs.terrain = map.terrainByID[hs.terrainID];
			hs.hex = this;
		}
		hexVertices = new List<HexVertex>();
		
		obstacleHeight = 0;
		RecalculateObstacleHeight();
    }

	/// <summary>
	/// Puts a location in its type bucket, creating the bucket on first use. The bucket is keyed by
	/// level, so a second location of the same type and level throws ArgumentException.
	/// </summary>
	void AddLocationType(Location l)
	{
		SortedDictionary<int, Location> typeList;
		if (locationsByType.ContainsKey(l.type))
		{
			typeList = locationsByType[l.type];
		}
		else
		{
			typeList = new SortedDictionary<int, Location>();
			locationsByType.Add(l.type, typeList);
		}
		typeList.Add(l.level, l);
	}

	/// <summary>
	/// Drops the bucket once it is empty, so ContainsLocation(type) stays true only while a
	/// location of that type exists. The type must be indexed, or the lookup throws.
	/// </summary>
	void RemoveLocationType(Location l)
	{
		locationsByType[l.type].Remove(l.level);
		if (locationsByType[l.type].Count == 0)
		{
			locationsByType.Remove(l.type);
		}
	}

	public override void Remove()
	{
		// Must copy List to an array to avoid List being modified on the fly
		Location[] tmplocations = locations.ToArray();
		for (int i = 0; i < tmplocations.Length; i++)
		{
			Location location = tmplocations[i];
			ww2t.Remove(location);
		}
	}

	public void Deselect(string actor)
	{
		// Clearing here makes the next Select build a fresh set of vertices.
		hexVertices.Clear();
		vM.Display("DeselectSourceHex", new object[] { this, actor });
	}

	public void Select(string actor)
	{
		if (hexVertices.Count == 0)
		{
			AddVertices();
		}

		vM.Display("SelectSourceHex", new object[] { this, actor });
	}

	/// <summary>
	/// Vertex positions come from worldPos, so IsInitialized must have set it first.
	/// </summary>
	private void AddVertices()
	{
		foreach (VertexDirection vd in Map.VERTEX_DIRECTIONS)
		{
			hexVertices.Add(new HexVertex(this, vd));	
		}
	}

	/// <summary>
	/// Spaces sorting values five apart by list position: index 2 gives 10; a counter not in the
	/// list gives -5.
	/// </summary>
	public int GetCounterSorting(Counter c)
	{
		return counters.IndexOf(c) * 5;
	}

	public void SetCubeCoord()
	{
		cubeCoord = new HexCubeCoord(x, y);
	}

	/// <summary>
	/// Goes through map, which is set only in IsInitialized. Distance counts hex steps.
	/// </summary>
	public float DistanceFrom(int x, int y)
	{
		Hex h2 = map.GetHex(x, y);
		HexCubeCoord aR = h2.cubeCoord;
		return HexCubeCoord.DISTANCE(cubeCoord, aR);
	}

	public float DistanceFrom(Hex otherHex)
	{
		return HexCubeCoord.DISTANCE(cubeCoord, otherHex.cubeCoord);
	}

	/// <summary>
	/// True only at distance exactly 1; the hex itself, at distance 0, is not adjacent.
	/// </summary>
	public bool IsAdjacent(Hex h)
	{
		bool isAdjacent = false;
		if (DistanceFrom(h.x, h.y) == 1)
		{
			isAdjacent = true;
		}
		return isAdjacent;
	}

	public HexSide GetHexSideByDirection(Direction d)
	{
		HexSide hs = null;
		if (hexSidesByDirection.ContainsKey(d))
		{
			hs = hexSidesByDirection[d];
		}
		return hs;
	}

	/// <summary>
	/// Returns null when ix is out of range, including before Select has built any vertices.
	/// </summary>
	public HexVertex GetHexVertexByIndex(int ix)
	{
		HexVertex hv = null;
		if (ix >= 0 && ix <= hexVertices.Count - 1)
		{
			hv = hexVertices[ix];
		}
		return hv;
	}

	public List<HexVertex> GetHexVertices()
	{
		return this.hexVertices;
	}

	// CoordDifference makes sense because the two hexes are adjacent
	public HexSide GetHexSideTowardsAdjacentHex(Hex adjacentHex)
	{
		// For a neighbour the difference is one unit direction, e.g. (1,0,-1) minus (0,0,0) gives
		// NORTH_EAST. The dictionary lookup depends on HexCubeCoord value equality, and a
		// non-adjacent hex throws KeyNotFoundException.
		HexCubeCoord diff = HexCubeCoord.SUBTRACT(adjacentHex.cubeCoord, cubeCoord);
		Direction d = HexCubeCoord.DIRECTIONS[diff];
		return hexSidesByDirection[d];
	}

	public Terrain2D GetTerrain(string locationType)
	{
		return locationsByType[locationType][0].terrain;
	}

	public Terrain2D GetTerrain()
	{
		return locationsByType[Location.TYPE_CENTER][0].terrain;
	}

	public bool ContainsLocation(string locationType)
	{
		return locationsByType.ContainsKey(locationType);
	}

	public bool ContainsLocation(int locationID)
	{
		return locationsByID.ContainsKey(locationID);
	}

	public Location GetLocation()
	{
		return GetLocation(Location.TYPE_CENTER);
	}

	public Location GetLocation(string locationType)
	{
		return GetLocationByType(locationType);
	}

	/// <summary>
	/// Null when no location of that type exists; otherwise the entry keyed by level 0.
	/// </summary>
	Location GetLocationByType(string locationType)
	{
		Location l = null;
		if (locationsByType.ContainsKey(locationType) && locationsByType[locationType].Count > 0)
		{
			l = locationsByType[locationType][0];
		}
		return l;
	}

	public Location GetLocationByTypeAndLevel(string locationType, int level)
	{
		Location l = null;
		if (locationsByType.ContainsKey(locationType) && locationsByType[locationType].ContainsKey(level))
		{
			l = locationsByType[locationType][level];
		}
		return l;
	}

	/// <summary>
	/// A missing id is caught, passed to Game.DefNull and yields null.
	/// </summary>
	public Location GetLocation(int locationID)
	{
		Location l = null;
		try
		{
			l = locationsByID[locationID];
		}
		catch (Exception e)
		{
			Game.DefNull(e);
		}
		return l;
	}
	
	/// <summary>
	/// With an external location the hex counts only when that is open ground and the center is a
	/// road laid over it; without one, the center itself must be open ground.
	/// </summary>
	public bool IsOpenGroundForMovement()
	{
		bool isOpenGroundForMovement = false;
		if (ContainsLocation(Location.TYPE_EXTERNAL))
		{
			if (GetTerrain(Location.TYPE_EXTERNAL).Is(typeof(OpenGround))
				&& GetTerrain(Location.TYPE_CENTER).Is(typeof(Road)))
			{
				isOpenGroundForMovement = true;
			}
		}
		else if (GetTerrain(Location.TYPE_CENTER).Is(typeof(OpenGround)))
		{
			isOpenGroundForMovement = true;
		}
		return isOpenGroundForMovement;
	}

	public bool IsBuilding()
	{
		// These terrain checks all read the center location's terrain only.
		return GetLocation(Location.TYPE_CENTER).terrain.Is(typeof(Building));
	}
	
	public bool IsWood()
	{
		return GetLocation(Location.TYPE_CENTER).terrain.Is(typeof(Wood));
	}

	public bool IsOrchard()
	{
		return GetLocation(Location.TYPE_CENTER).terrain.Is(typeof(Orchard));
	}

	public bool IsGrain()
	{
		return GetLocation(Location.TYPE_CENTER).terrain.Is(typeof(Grain));
	}

	public bool IsOffboard()
	{
		return GetLocation(Location.TYPE_CENTER).terrain.Is(typeof(Offboard));
	}

	public bool IsRoad()
	{
		return GetLocation(Location.TYPE_CENTER).terrain.Is(typeof(Road));
	}

	/// <summary>
	/// Adding a center where one already sits at that level pushes the stack down: an existing
	/// external becomes base, the old center becomes external, and the new location becomes center.
	/// Example: open ground, then road, leaves open ground external and road center. A base already
	/// at that level makes the demotion throw, since each type holds one location per level.
	/// </summary>
	public void AddLocation(string type, int level, float height, Terrain2D terrain_)
	{
		if (ContainsLocation(type)
			&& GetLocationByTypeAndLevel(type, level) != null
			&& type == Location.TYPE_CENTER)
		{
			if (ContainsLocation(Location.TYPE_EXTERNAL))
			{
				Location l = GetLocationByType(Location.TYPE_EXTERNAL);
				RemoveLocationType(l);
				l.type = Location.TYPE_BASE;
				AddLocationType(l);
			}

			Location lc = GetLocationByType(Location.TYPE_CENTER);
			RemoveLocationType(lc);
			lc.type = Location.TYPE_EXTERNAL;
			AddLocationType(lc);
			
		}

			// The id comes from the map, and the map registers the location before it is indexed
			// here and added to ww2t.
			Location lnew = new Location(ww2t.map.GetNextLocationID(), type, level, height, terrain_);
		ww2t.map.RegisterLocation(this, lnew);
		lnew.hex = this;
		locations.Add(lnew);
		AddLocationType(lnew);
		locationsByID.Add(lnew.id, lnew);
		ww2t.Add(lnew);
		
	
		// Obstacle height and side terrains must reflect the new stack before the view redraws.
		RecalculateObstacleHeight();
		RefreshHexSides();

		Refresh();
	}

	/// <summary>
	/// Undoes AddLocation's stacking. Removing the ground-level center promotes external to center.
	/// Removing an external, or any non-ground location, just removes it. Otherwise it logs and
	/// removes nothing. Example: base A, external B, center C; removing C makes B center, and the
	/// last step lifts A to external.
	/// </summary>
	public void RemoveLocation(Location l)
	{
		if (l.type == Location.TYPE_CENTER && l.level == Location.LEVEL_GROUND
			&& ContainsLocation(Location.TYPE_EXTERNAL))
		{
			locations.Remove(l);
			RemoveLocationType(l);
			locationsByID.Remove(l.id);

			Location lexternal = GetLocationByType(Location.TYPE_EXTERNAL);
			RemoveLocationType(lexternal);
			lexternal.type = Location.TYPE_CENTER;
			AddLocationType(lexternal);

			

		}
		else if ((l.type == Location.TYPE_EXTERNAL
			&& ContainsLocation(Location.TYPE_EXTERNAL)) || l.level != Location.LEVEL_GROUND)
		{
			locations.Remove(l);
			RemoveLocationType(l);
			locationsByID.Remove(l.id);
		}
		else
		{
			vM.Log("Cannot remove Center location if there is no external location");
		}
		// Refills the external slot from base whenever the external slot is empty.
		if (!ContainsLocation(Location.TYPE_EXTERNAL) && ContainsLocation(Location.TYPE_BASE))
		{
			Location lbase = GetLocationByType(Location.TYPE_BASE);
			RemoveLocationType(lbase);
			lbase.type = Location.TYPE_EXTERNAL;
			AddLocationType(lbase);
		}
		RecalculateObstacleHeight();
		RefreshHexSides();

		Refresh();

	}

	/// <summary>
	/// After the optional reset to ground, the center terrain decides. Open ground and offboard
	/// cover all six sides. Orchard gives all sides the external terrain and casts it to
	/// OpenGround, so that external must be open ground. Road, wood, grain and building paint only
	/// the directions they report. Without an external location, sides outside those directions
	/// keep whatever terrain they had.
	/// </summary>
	public void RefreshHexSides()
	{
		// the sides go back to the hex's ground first, so that none keeps a terrain since rotated or removed
		if (ContainsLocation(Location.TYPE_EXTERNAL))
		{
			Terrain2D ground = GetTerrain(ContainsLocation(Location.TYPE_BASE) ? Location.TYPE_BASE : Location.TYPE_EXTERNAL);
			foreach (HexSide hs in hexSides)
			{
				hs.terrain = ground;
				hs.terrainID = ground.terrainID;
			}
		}
		if (GetTerrain().Is(typeof(OpenGround)))
		{
			OpenGround og = (OpenGround)GetTerrain();
			foreach (HexSide hs in hexSides)
			{
				hs.terrain = og;
				hs.terrainID = og.terrainID;
			}
		}
		else if (GetTerrain().Is(typeof(Offboard)))
		{
			Offboard offboard = (Offboard)GetTerrain();
			foreach (HexSide hs in hexSides)
			{
				hs.terrain = offboard;
				hs.terrainID = offboard.terrainID;
			}
		}
		else if (IsOrchard())
		{
			OpenGround og = (OpenGround)GetTerrain(Location.TYPE_EXTERNAL);
			foreach (HexSide hs in hexSides)
			{
				hs.terrain = og;
				hs.terrainID = og.terrainID;
			}
		}
		else if (IsRoad())
		{
			// The woods hexSides have to be set 1st so they can be overwritten if a hexSide has both
			if (ContainsLocation(Location.TYPE_EXTERNAL)
				&& GetLocation(Location.TYPE_EXTERNAL).terrain.Is(typeof(Wood)))
			{
				Wood wood = (Wood)GetTerrain(Location.TYPE_EXTERNAL);
				List<Direction> woodDirections = wood.GetDirections();
				RefreshHexSides(woodDirections, wood);
			}

			Road road = (Road)GetTerrain();
			List<Direction> roadDirections = road.GetDirections();
			RefreshHexSides(roadDirections, road);

		}
		else if (IsWood())
		{

			Wood wood = (Wood)GetTerrain();
			List<Direction> woodDirections = wood.GetDirections();
			RefreshHexSides(woodDirections, wood);
		}
		else if (IsGrain())
		{
			Grain grain = (Grain)GetTerrain();
			List<Direction> grainDirections = grain.GetDirections();
			RefreshHexSides(grainDirections, grain);
		}
		else if (IsBuilding())
		{
			Building building = (Building)GetTerrain();
			List<Direction> buildingDirections = building.GetDirections(this, ww2t);
			RefreshHexSides(buildingDirections, building);
		}
	}

	/// <summary>
	/// Each listed direction must be in hexSidesByDirection, or the lookup throws.
	/// </summary>
	private void RefreshHexSides(List<Direction> directions, Terrain2D t)
	{
		foreach (Direction d in directions)
		{
			HexSide hs = hexSidesByDirection[d];
			hs.terrain = t;
			hs.terrainID = t.terrainID;
		}
	}

	/// <summary>
	/// Appends, so the newest counter gets the highest sorting value. c.location must already be
	/// set, because its stacking limit is updated too.
	/// </summary>
	public void AddCounter(Counter c)
	{
		counters.Add(c);
		c.location.stackingLimit.AddCounter(c);
	}

	/// <summary>
	/// Counters not in the list are ignored. The stacking limit used is that of c.location as it is
	/// at removal time.
	/// </summary>
	public void RemoveCounter(Counter c)
	{
		if (counters.Contains(c))
		{
			counters.Remove(c);
			c.location.stackingLimit.RemoveCounter(c);
		}
	}

	public List<Counter> GetCounters()
	{
		// Returns the live list, not a copy, so callers that change it change drawing order.
		return counters;
	}

	public List<PlayerCounter> GetPlayerCounters(int locationID)
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			// Matches on the counter's locationID field; the overload taking an owner matches
			// c.location.id instead.
			if (c.Is(typeof(PlayerCounter)) && c.locationID == locationID)
			{
				playerCounters.Add((PlayerCounter)c);
			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetPlayerCounters(Location location)
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(PlayerCounter)) && c.location == location)
			{
				playerCounters.Add((PlayerCounter)c);
			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetPlayerCounters(int locationID, string owner)
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(PlayerCounter)))
			{
				PlayerCounter pc = (PlayerCounter)c;
				if (pc.owner == owner && c.location.id == locationID)
				{
					playerCounters.Add(pc);
				}
			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetUnitsOrSnipers(string owner)
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			// The cast to PlayerCounter assumes Unit and Sniper are PlayerCounters.
			if (c.Is(typeof(Unit)) || c.Is(typeof(Sniper)))
			{
				PlayerCounter pc = (PlayerCounter)c;
				if (pc.owner == owner)
				{
					playerCounters.Add(pc);

				}
			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetUnitsOrSnipers(string owner, Location l)
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)) || c.Is(typeof(Sniper)))
			{
				PlayerCounter pc = (PlayerCounter)c;
				if (pc.owner == owner && pc.location == l)
				{
					playerCounters.Add(pc);

				}
			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetUnitsOrSnipers()
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)) || c.Is(typeof(Sniper)))
			{
				PlayerCounter pc = (PlayerCounter)c;
				playerCounters.Add(pc);

			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetPlayerCounters(string locationType, string owner)
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(PlayerCounter)))
			{
				PlayerCounter pc = (PlayerCounter)c;
				// Matches location type on any level.
				if (pc.owner == owner && c.location.type == locationType)
				{
					playerCounters.Add(pc);
				}
			}
		}
		return playerCounters;
	}

	public List<PlayerCounter> GetPlayerCounters()
	{
		List<PlayerCounter> playerCounters = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(PlayerCounter)))
			{
				playerCounters.Add((PlayerCounter)c);
			}
		}
		return playerCounters;
	}

	public List<Unit> GetUnits(string owner, Location l)
	{
		List<Unit> units = new List<Unit>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)))
			{
				Unit u = (Unit)c;
				if (u.owner == owner && u.location == l)
				{
					units.Add(u);
				}
			}
		}
		return units;
	}

	public List<PlayerCounter> GetUnitsAsPlayerCounters(string owner, Location l)
	{
		List<PlayerCounter> units = new List<PlayerCounter>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)))
			{
				Unit u = (Unit)c;
				if (u.owner == owner && u.location == l)
				{
					units.Add(u);
				}
			}
		}
		return units;
	}


	public List<Unit> GetUnits(string locationType, int level, string owner)
	{
		List<Unit> units = new List<Unit>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)))
			{
				Unit u = (Unit)c;
				if (u.owner == owner && (u.location.type == locationType && u.location.level == level))
				{
					units.Add(u);
				}
			}
		}
		return units;
	}

	public List<Unit> GetUnits()
	{
		List<Unit> units = new List<Unit>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)))
			{
				Unit u = (Unit)c;
				units.Add(u);
			}
		}
		return units;
	}

	public List<Unit> GetUnits(string locationType, int level)
	{
		List<Unit> units = new List<Unit>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)))
			{
				Unit u = (Unit)c;
				if (u.location.type == locationType && u.location.level == level)
				{
					units.Add(u);
				}
			}
		}
		return units;
	}

	public List<Unit> GetUnits(string owner)
	{
		List<Unit> units = new List<Unit>();
		foreach (Counter c in counters)
		{
			if (c.Is(typeof(Unit)))
			{
				Unit u = (Unit)c;
				if (u.owner == owner)
				{
					units.Add(u);
				}
			}
		}
		return units;
	}

	/// <summary>
	/// Example: locations with obstacle heights 0 and 2.5 on levels 0 and 1 give obstacleHeight 2.5
	/// and lower baseLevel to 0 if it was higher.
	/// </summary>
	private void RecalculateObstacleHeight()
	{
		obstacleHeight = 0;
		for (int i = 0; i < locations.Count; i++)
		{
			Location l = locations[i];
			obstacleHeight = Mathf.Max(l.GetObstacleHeight(), obstacleHeight);
			baseLevel = Mathf.Min(baseLevel, l.level);
		}	
	}
	
	public float GetObstacleHeight()
	{
		return obstacleHeight;
	}
	
	/// <summary>
	/// Inherent hindrance comes from the center location only; otherwise any location's other
	/// hindrance counts.
	/// </summary>
	public bool HasHindrance(bool doFactoryBuildingRulesApply)
	{
		bool hasHindrance = GetLocation().IsInherentTerrainHindrance(doFactoryBuildingRulesApply);
		if (!hasHindrance)
		{
			foreach(Location l in locations)
			{
				if (l.HasOtherHindrance())
				{
					hasHindrance = true;
					break;
				}
			}
		}
		return hasHindrance;
	}

	public bool HasInherentTerrainHindrance(bool doFactoryBuildingRulesApply)
	{
		return GetLocation().IsInherentTerrainHindrance(doFactoryBuildingRulesApply);
	}

	public bool HasOtherTerrainHindrance(bool doFactoryBuildingRulesApply)
	{
		bool hasOtherHindrance = false;
		foreach (Location l in locations)
		{
			if (l.HasOtherHindrance())
			{
				hasOtherHindrance = true;
				break;
			}
		}
		return hasOtherHindrance;
	}

	public float GetInherentTerrainHindranceLevel(bool doFactoryBuildingRulesApply)
	{
		return GetLocation().GetInherentTerrainHindranceLevel(doFactoryBuildingRulesApply);
	}

	// Strength of hindrance is based on center location
	public float GetInherentTerrainHindranceStrength(bool doFactoryBuildingRulesApply, bool isOriginLocation, bool isTargetLocation)
	{
		return GetLocation().GetInherentTerrainHindranceStrength(doFactoryBuildingRulesApply, isOriginLocation, isTargetLocation);
	}

	/// <summary>
	/// These three only send a named message with this hex to the view manager.
	/// </summary>
	public void Refresh()
	{
		vM.Display("RefreshHex", new object[] { this });
	}

	public void RefreshRoutTarget()
	{
		vM.Display("RefreshHexRoutTarget", new object[] { this });
	}

	public void RefreshTarget()
	{
		vM.Display("RefreshTarget", new object[] { this });
	}

	public WW2T GetWW2T()
	{
		return ww2t;
	}

	public bool HasOpenGroundHexSide()
	{
		bool hasOpenGroundHexSide = false;
		foreach (HexSide hs in hexSides)
		{
			if (hs.terrain.Is(typeof(OpenGround)))
			{
				hasOpenGroundHexSide = true;
				break;
			}
		}
		return hasOpenGroundHexSide;
	}

	public void SetControl(string side)
	{
		foreach (Location l in locations)
		{
			l.SetControl(side, false);
		}	
	}
	
	/// <summary>
	/// Walks center locations in rising level order. A controlled ground-level center sets true,
	/// and any uncontrolled center location forces false and stops. So the result is true only when
	/// a ground-level center exists and every center location is controlled. A hex with no center
	/// throws KeyNotFoundException.
	/// </summary>
	public bool IsControlledBy(string side)
	{
		bool isControlled = false;
		foreach (KeyValuePair<int, Location> kvp in locationsByType[Location.TYPE_CENTER])
		{
			if (kvp.Value.IsOnGroundLevel() && kvp.Value.IsControlledBy(side))
			{
				isControlled = true;
			}
			else if (!kvp.Value.IsControlledBy(side))
			{
				isControlled = false;
				break;
			}
		}
		return isControlled;
	}
}

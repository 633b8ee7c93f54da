/*
 * Grain is a map terrain piece that connects to some of the six sides of its hex. It keeps a
 * connection type and a rotation, and turns them into a list of map directions by adding fixed
 * turn offsets to the rotation. Placing it on the map hands the piece to the map's grain registry
 * for the given hex.
 */
using System.Collections.Generic;

public class Grain : Terrain2D {

	/// <summary>
	/// Holds one of the CONNECTION_TYPE_n values below, where n is the number of directions
	/// GetDirections returns.
	/// </summary>
	public int connectionType;
	/// <summary>
	/// Each constant's value is its count minus two, running 0 to 4.
	/// </summary>
	public static int CONNECTION_TYPE_2 = 0;
	public static int CONNECTION_TYPE_3 = 1;
	public static int CONNECTION_TYPE_4 = 2;
	public static int CONNECTION_TYPE_5 = 3;
	public static int CONNECTION_TYPE_6 = 4;

	public Grain() : base() {}

	public Grain(int terrainID_, int connectionType_, float rotation_, float scale_) : base(terrainID_, Terrain2D.ID_GRAIN) {
		connectionType = connectionType_;
		rotation = rotation_;
		scale = scale_;
	}

	/// <summary>
	/// Returns null for any connection type outside 0 to 4, so callers must check for null.
	/// </summary>
	public List<Direction> GetDirections() {
		List<Direction> result = null;

		// Two connections use the TURN_240 and TURN_300 offsets, with TURN_240 listed first.
		if(connectionType == CONNECTION_TYPE_2) {
			List<Direction> dirs = new List<Direction>();
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_240));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_300));
			result = dirs;
		} else if(connectionType == CONNECTION_TYPE_3) {
			List<Direction> dirs = new List<Direction>();
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_300));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_240));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_180));
			result = dirs;
		} else if(connectionType == CONNECTION_TYPE_4) {
			List<Direction> dirs = new List<Direction>();
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_300));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_240));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_180));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_120));
			result = dirs;
		} else if(connectionType == CONNECTION_TYPE_5) {
			List<Direction> dirs = new List<Direction>();
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_300));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_240));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_180));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_120));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_60));
			result = dirs;
		} else if(connectionType == CONNECTION_TYPE_6) {
			List<Direction> dirs = new List<Direction>();
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_300));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_240));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_180));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_120));
			dirs.Add(Map.GetDirectionOfRotation(rotation + Hex.TURN_60));
			// With all six connections, the last direction is the unturned rotation.
			dirs.Add(Map.GetDirectionOfRotation(rotation));
			result = dirs;
		}

		return result;
	}
	/// <summary>
	/// Registers this piece for hex h through the map's own grain method.
	/// </summary>
	public override void AddToMap(Map map, Hex h) {
		map.AddGrain(h, this);
	}
}

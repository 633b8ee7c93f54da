/*
 * Describes a wood terrain piece whose connection type, rotation and scale are set at
 * construction. GetDirections turns the connection type and rotation into the list of map
 * directions the wood connects to: it adds fixed Hex turn offsets to the rotation and converts
 * each sum with Map.GetDirectionOfRotation. AddToMap places the piece on a hex through
 * Map.AddWood.
 */
using System.Collections.Generic;

// Wood.
public class Wood : Terrain2D {
	
	// connection types of wood
	public int connectionType;
	/// <summary>
	/// With no initializer this holds the int default 0, so the constants together take the
	/// distinct values 0 to 12.
	/// </summary>
	public static int CONNECTION_TYPE_1;
	public static int CONNECTION_TYPE_2 = 1;
	public static int CONNECTION_TYPE_3 = 2;
	public static int CONNECTION_TYPE_4 = 3;
	public static int CONNECTION_TYPE_5 = 4;
	public static int CONNECTION_TYPE_6 = 5;
	public static int CONNECTION_TYPE_2_A = 6;
	public static int CONNECTION_TYPE_2_B = 7;
	public static int CONNECTION_TYPE_2_C = 8;
	public static int CONNECTION_TYPE_0 = 9;
	public static int CONNECTION_TYPE_3_B = 10;
	public static int CONNECTION_TYPE_3_C = 11;
	public static int CONNECTION_TYPE_3_D = 12;
	
	/// <summary>
	/// A Wood built this way keeps connectionType at 0, which GetDirections treats as
	/// CONNECTION_TYPE_1.
	/// </summary>
	public Wood() {
	}
	
	/// <summary>
	/// Terrain2D.ID_WOOD is passed to the base constructor together with the given id.
	/// </summary>
	public Wood (int terrainID_, int connectionType_, float rotation_, float scale_) : base(terrainID_, Terrain2D.ID_WOOD)
	{
		connectionType = connectionType_;
		rotation = rotation_;
		scale = scale_;
	}
	
	public List<Direction> GetDirections() {
		// This stays null when connectionType matches none of the constants, such as 13, so
		// callers get null rather than an empty list. CONNECTION_TYPE_0 is the only case that
		// gives an empty list.
		List<Direction> directions = null;
		// Each branch yields one direction per offset from rotation, so the type fixes the count:
		// 1 for CONNECTION_TYPE_1, 2 for each CONNECTION_TYPE_2 form, 3 for each CONNECTION_TYPE_3
		// form, then 4, 5 and 6. For example, CONNECTION_TYPE_2 (value 1) gives the directions at
		// rotation plus Hex.TURN_240 and rotation plus Hex.TURN_300, in that order.
		if(connectionType == Wood.CONNECTION_TYPE_1) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation+Hex.TURN_300)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_2) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_300)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_2_A) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180),
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_2_B) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_2_C) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_120),
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_3) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation+Hex.TURN_300),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_4) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation+Hex.TURN_300),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_120)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_5) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation+Hex.TURN_300),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_120),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_60)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_6) {
			// CONNECTION_TYPE_6 uses rotation itself and every offset from Hex.TURN_60 to
			// Hex.TURN_300.
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation+Hex.TURN_300),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_120),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_60),
				Map.GetDirectionOfRotation(rotation)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_0) {
			directions = new List<Direction>();
		} else if(connectionType == Wood.CONNECTION_TYPE_3_B) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_3_C) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_120),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_180)
			};
		} else if(connectionType == Wood.CONNECTION_TYPE_3_D) {
			directions = new List<Direction>() {
				Map.GetDirectionOfRotation(rotation),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_240),
				Map.GetDirectionOfRotation(rotation+Hex.TURN_120)
			};
		}
		return directions;
	}
	
	public override void AddToMap(Map map, Hex h) {
		map.AddWood(h, this);
	}
}

/*
 * Places one building over one or more hexes and answers questions about it. AddToMap picks a
 * footprint from sizeType, variantType and rotation, registers this same instance on every hex of
 * it, and stores the anchor hex's world position. GetDirections later finds the footprint again by
 * checking which neighbouring hexes hold this instance. Stairwells are stored as id pairs with the
 * lower-level location first, so the add, remove and lookup calls match whatever order their
 * arguments come in. Capture, control and enemy checks all walk the inherited locations list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// XmlSerializer needs these attributes to write and read the listed subclasses where a Building is
/// declared.
/// </summary>
[XmlInclude(typeof(WoodenBuilding))]
[XmlInclude(typeof(StoneBuilding))]
[XmlInclude(typeof(FactoryBuilding))]
/* This class corresponds to one whole building on the map which covers one hex or more hexes */
public class Building : Terrain2D {

	public static string TYPE_WOODEN = "wooden";
	public static string TYPE_STONE = "stone";

	public string type;
	public int sizeType; // how many tiles it covers, or type of sprite/model 
	public int variantType; // specifies which sprite or model to use

	public float worldPosX;
	public float worldPosY; // this is here for easy calculation when translating it into areas

	public List<KeyPair> stairwells; // a collection of stairwells through the building

	/// <summary>
	/// Parameterless constructor for deserialization; unlike the full constructor it does not
	/// create the stairwells list.
	/// </summary>
	public Building() : base() {}

	public Building(int terrainID_, string type_, int sizeType_, int variantType_, float rotation_, float scale_) : base(terrainID_, Terrain2D.ID_BUILDING) {
		type = type_;
		sizeType = sizeType_;
		variantType = variantType_ ;
		rotation = rotation_;
		scale = scale_;
		stairwells = new List<KeyPair>();
	}


	/// <summary>
	/// Rotation offsets are in degrees, so +60 is the next hex direction and +300 the previous one.
	/// Every matched branch anchors worldPos at h. A size and variant pair with no branch, such as
	/// size 5 variant 1 or size 7, claims no hexes and leaves worldPos unchanged.
	/// </summary>
	public override void AddToMap(Map map, Hex h) {
		if(sizeType == 1) {
			worldPosX = h.worldPos.x;
			worldPosY = h.worldPos.y;
			map.AddBuilding(h, this);
		} else if(sizeType == 2) {
			Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
			worldPosX = h.worldPos.x;
			worldPosY = h.worldPos.y;
			map.AddBuilding(h, this);
			map.AddBuilding(h2, this);
		} else if (sizeType == 3) { 
			// Variants 0 and 1 form a triangle of h and its neighbours at rotation and
			// rotation+60.
			if(variantType == 0 || variantType == 1) {
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				Hex h3 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
			} else {
				// This triangle steps to h's neighbour at rotation+60 and then to that hex's
				// neighbour at rotation+120.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				Hex h3 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation + 120f);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
				UnityEngine.Debug.Log("worldPos " + worldPosX + "," + worldPosY + " " + h.x + "," + h.y);
			}
		} else if (sizeType == 4) { 
			if(variantType == 0  || variantType == 1) {
				// Covers two hexes in a line from h along rotation, plus h's neighbour at
				// rotation-60.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				Hex h3 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation);
				Hex h4 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 300f);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
				map.AddBuilding(h4, this);
			} else if(variantType == 2) {
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				// Makes a rhombus: h and its neighbours at rotation and rotation+60, then the hex
				// one step along rotation from h3.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				map.AddBuilding(h2, this);
				Hex h3 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				map.AddBuilding(h3, this);
				Hex h4 = map.GetHexInDirectionOfRotation(h3.x, h3.y, rotation);
				map.AddBuilding(h4, this);
			} else if(variantType == 3) {
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				// Covers h and three neighbours, at rotation-60, rotation and rotation+60.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				map.AddBuilding(h2, this);
				Hex h3 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				map.AddBuilding(h3, this);
				Hex h4 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 300f);
				map.AddBuilding(h4, this);
			}
		} else if (sizeType == 5) { 
			if (variantType == 0) {
				// Covers two rows: h, h2 and h3 along rotation, then h4 (h's rotation+60
				// neighbour) and h5 one step further along rotation.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				Hex h3 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation);
				Hex h4 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				Hex h5 = map.GetHexInDirectionOfRotation(h4.x, h4.y, rotation);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
				map.AddBuilding(h4, this);
				map.AddBuilding(h5, this);
			} else if (variantType == 2) {
				// Covers h and four of its neighbours, at rotation-120, rotation-60, rotation and
				// rotation+60.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				Hex h3 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				Hex h4 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 240f);
				Hex h5 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 300f);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
				map.AddBuilding(h4, this);
				map.AddBuilding(h5, this);
			}
		} else if (sizeType == 6) { 
			if (variantType == 0) {
				// Covers two rows of three: h to h3 along rotation, and a parallel row starting at
				// h's rotation-60 neighbour.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				Hex h3 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation);
				Hex h4 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 300f);
				Hex h5 = map.GetHexInDirectionOfRotation(h4.x, h4.y, rotation);
				Hex h6 = map.GetHexInDirectionOfRotation(h5.x, h5.y, rotation);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
				map.AddBuilding(h4, this);
				map.AddBuilding(h5, this);
				map.AddBuilding(h6, this);
			} 
		} else if (sizeType == 9) { // 3hex x 3hex
			if (variantType == 0) {
				// Covers four hexes in a line from h, both side neighbours of h and of h2, and
				// h3's rotation+60 neighbour, nine in all.
				Hex h2 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation);
				Hex h3 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation);
				Hex h4 = map.GetHexInDirectionOfRotation(h3.x, h3.y, rotation);
				Hex h5 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 60f);
				Hex h6 = map.GetHexInDirectionOfRotation(h.x, h.y, rotation + 300f);
				Hex h7 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation + 60f);
				Hex h8 = map.GetHexInDirectionOfRotation(h2.x, h2.y, rotation + 300f);
				Hex h9 = map.GetHexInDirectionOfRotation(h3.x, h3.y, rotation + 60f);
				worldPosX = h.worldPos.x;
				worldPosY = h.worldPos.y;
				map.AddBuilding(h, this);
				map.AddBuilding(h2, this);
				map.AddBuilding(h3, this);
				map.AddBuilding(h4, this);
				map.AddBuilding(h5, this);
				map.AddBuilding(h6, this);
				map.AddBuilding(h7, this);
				map.AddBuilding(h8, this);
				map.AddBuilding(h9, this);
			} 
		}
	}

	/// <summary>
	/// A one-hex building has no neighbours of its own, so it returns an empty list without looking
	/// at the map.
	/// </summary>
	public List<Direction> GetDirections(Hex h, WW2T ww2t) {
		List<Direction> dirs = null;

		if(sizeType == 1) {
			dirs = new List<Direction>();
		} else {
			dirs = GetDirectionsOfSameBuildingNeighbourHexes(h, ww2t);
		}
		return dirs;
	}

	private List<Direction> GetDirectionsOfSameBuildingNeighbourHexes(Hex h, WW2T ww2t) {
		List<Direction> dirs = new List<Direction>();

		// A direction is kept only if the neighbouring hex exists and its terrain is this same
		// building. A null neighbour, as at the map edge, is skipped.
		foreach(Direction dir in Map.ALL_DIRECTIONS) {
			Hex h1 = ww2t.map.GetHexInDirectionOfHex(h, dir);
			if(h1 != null && h1.GetTerrain() == this) {
				dirs.Add(dir);
			}
		}

		return dirs;
	}

	/// <summary>
	/// When l1 is not on a lower level, including equal levels, l2's id goes first. Remove and Has
	/// build the pair the same way, so they look for the same key.
	/// </summary>
	public void AddStairwell(Location l1, Location l2) {
		KeyPair pair;
		if(l1.level < l2.level)
			pair = new KeyPair(l1.id, l2.id);
		else
			pair = new KeyPair(l2.id, l1.id);

		stairwells.Add(pair);
	}

	public void RemoveStairwell(Location l1, Location l2) {
		KeyPair pair;
		if(l1.level < l2.level)
			pair = new KeyPair(l1.id, l2.id);
		else
			pair = new KeyPair(l2.id, l1.id);

		stairwells.Remove(pair);
	}

	public bool HasStairwell(Location l1, Location l2) {
		bool result = false;

		KeyPair pair;
		if(l1.level < l2.level)
			pair = new KeyPair(l1.id, l2.id);
		else
			pair = new KeyPair(l2.id, l1.id);

		result = stairwells.Contains(pair);

		return result;
	}

	public bool HasStairwellUp(Location l) {
		bool result = false;

		// Looks for the location of the same type one level up on the same hex. Its pair has l's
		// id first, matching the order AddStairwell uses.
		Location up = l.hex.GetLocationByTypeAndLevel(l.type, l.level + 1);
		if(up != null)
			result = stairwells.Contains(new KeyPair(l.id, up.id));

		return result;
	}

	public bool HasStairwellDown(Location l) {
		bool result = false;

		// Looks one level down, so the lower location's id comes first in the pair.
		Location down = l.hex.GetLocationByTypeAndLevel(l.type, l.level - 1);
		if(down != null)
			result = stairwells.Contains(new KeyPair(down.id, l.id));

		return result;
	}

	/// <summary>
	/// Stops at the first location holding any unit of the given side; a building with no locations
	/// returns false.
	/// </summary>
	public bool ContainsEnemyUnit(string enemySide) {
		bool ret = false;
		foreach(Location l in locations) {
			if(l.GetUnits(enemySide).Count > 0) {
				ret = true; break;
			}
		}
		return ret;
	}

	/* capture whole building */
	public void SetControl(string side) {
		foreach(Location l in locations) {
			l.SetControl(side, false); // set locations without network updates, this is managed at higher level
		}
	}

	/// <summary>
	/// A building with no locations counts as controlled by any side.
	/// </summary>
	public bool IsControlledBy(string side) {
		bool ret = true;

		foreach(Location l in locations) {
			if(!l.IsControlledBy(side)) {
				ret = false; break;
			}
		}
		return ret;
	}
}

/*
 * Stores one edge of a hex: its direction and serialized terrainID, while the terrain object and
 * the hex link are restored by Hex.IsInitialized.
 */
using UnityEngine;
using System.Xml.Serialization;

public class HexSide
{
	public Direction direction = Direction.North;
	[XmlIgnore] // Not Serialized
	public Hex hex;
	public int terrainID;
	[XmlIgnore] // Not Serialized
	public Terrain2D terrain;

	public HexSide()
	{
		//Empty Constructor - Requires for XMLSerializer
	}

    public HexSide(Hex hex_, Direction direction_, Terrain2D terrain_)
    {
		terrainID = terrain_.terrainID;
        hex = hex_;
		direction = direction_;
        terrain = terrain_;
    }

	public void Deselect(string actor)
	{
		hex.GetWW2T().game.vM.Display("DeselectHexSide", new object[] { this, actor });
	}

	public void Select(string actor)
	{
		hex.GetWW2T().game.vM.Display("SelectHexSide", new object[] { this, actor });
	}

	/// <summary>
	/// Compares directions only, by their integer values, treating North and NorthWest as the ends
	/// that wrap; equal directions are not adjacent.
	/// </summary>
	public bool IsAdjacent(HexSide otherHexSide)
	{
		bool isAdjacent = false;
		int d1 = (int)direction;
		int d2 = (int)otherHexSide.direction;
		if (d1 == (int)Direction.North && d2 == (int)Direction.NorthWest)
		{
			isAdjacent = true;
		}
		else if (d2 == (int)Direction.North && d1 == (int)Direction.NorthWest)
		{
			isAdjacent = true;
		}
		else if (Mathf.Abs(d1 - d2) == 1)
		{
			isAdjacent = true;
		}
		return isAdjacent;
	}

}

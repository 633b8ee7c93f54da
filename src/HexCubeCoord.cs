/*
 * Holds hex positions as cube coordinates whose three parts sum to zero, converts them from the
 * map's offset x,y, and maps the six unit steps to Direction values. Value equality and the hash
 * make instances usable as dictionary keys, which the DIRECTIONS lookup needs. The static helpers
 * build distance, rings and neighbour lists from that arithmetic.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HexCubeCoord
{
	public int x;
	public int y;
	public int z;

	public HexCubeCoord(int x_, int y_, int z_)
	{
		x = x_;
		y = y_;
		z = z_;
	}
	
	public HexCubeCoord(int x_, int y_)
	{
		this.x = x_;
		// z must be set first, because y is derived from it. Example: offset (3,4) gives z = 4 - 1
		// = 3 and y = -6, so the parts sum to zero.
		this.z = y_ - (x_ - (x_ % 2)) / 2;
		this.y = -x_ - z; 
	}
	
	public static HexCubeCoord NORTH = new HexCubeCoord(0, 1, -1);
	public static HexCubeCoord NORTH_EAST = new HexCubeCoord(1, 0, -1);
	public static HexCubeCoord SOUTH_EAST = new HexCubeCoord(1, -1, 0);
	public static HexCubeCoord SOUTH = new HexCubeCoord(0, -1, 1);
	public static HexCubeCoord SOUTH_WEST = new HexCubeCoord(-1, 0, 1);
	public static HexCubeCoord NORTH_WEST = new HexCubeCoord(-1, 1, 0);

	public static Dictionary<HexCubeCoord, Direction> DIRECTIONS = new Dictionary<HexCubeCoord, Direction> { 
		{NORTH, Direction.North}, 
		{NORTH_EAST, Direction.NorthEast}, 
		{SOUTH_EAST, Direction.SouthEast}, 
		{SOUTH, Direction.South}, 
		{SOUTH_WEST, Direction.SouthWest}, 
		{NORTH_WEST, Direction.NorthWest}};

	/// <summary>
	/// RING depends on this order: it starts along index 0 and turns through the list.
	/// </summary>
	public static HexCubeCoord[] CUBE_DIRECTIONS = new HexCubeCoord[] { NORTH, NORTH_EAST, SOUTH_EAST, SOUTH, SOUTH_WEST, NORTH_WEST };

	public override int GetHashCode()
	{
		// Equal coordinates give equal hashes; collisions such as (1,0,-1) and (0,1,-1) are
		// resolved by Equals.
		return x ^ y ^ z;
	}

	// Equals is very important because this _cubeCoord instance will be a key in 
	// a dictionary - https://msdn.microsoft.com/en-gb/library/bsc2ak47(v=vs.110).aspx
	// Whether duplicate keys are found depends upon implementing GetHashCode and Equals
	public override bool Equals(object obj)
	{
		bool match = false;
		try
		{
			// Any object of another type fails this cast and compares unequal.
			HexCubeCoord obj1 = (HexCubeCoord)obj;
			if (obj1.x == this.x && obj1.y == this.y && obj1.z == this.z)
			{
				match = true;
			}			
		}		
		catch(InvalidCastException e)
		{
			Game.DefNull(e);
		}
		return match;
	}

	public static float DISTANCE(HexCubeCoord a, HexCubeCoord b)
	{
		// Half the summed axis differences, e.g. (0,0,0) to (2,-1,-1) is (2+1+1)/2 = 2.
		return (Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) + Mathf.Abs(a.z - b.z)) / 2f;
	}

	public static HexCubeCoord SCALE(HexCubeCoord direction, int radius)
	{
		return new HexCubeCoord(
				direction.x * radius,
			    direction.y * radius,
			    direction.z * radius);
	}

	public static HexCubeCoord ADD(HexCubeCoord a, HexCubeCoord b)
	{
		return new HexCubeCoord(a.x + b.x, a.y + b.y, a.z + b.z);
	}
    
	public static HexCubeCoord SUBTRACT(HexCubeCoord a, HexCubeCoord b)
	{
		return new HexCubeCoord(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	/// <summary>
	/// Starts radius steps toward NORTH, then walks radius steps along each of six directions,
	/// beginning at index i+2 mod 6, recording before each step; the result holds 6*radius coords,
	/// or an empty list when radius is 0. Radius 1 from the origin gives (0,1,-1), (1,0,-1),
	/// (1,-1,0), (0,-1,1), (-1,0,1), (-1,1,0).
	/// </summary>
	public static List<HexCubeCoord> RING(HexCubeCoord center, int radius)
	{
		List<HexCubeCoord> results = new List<HexCubeCoord>();

		// this code doesn't work for radius == 0; can you see why?
		HexCubeCoord cube = HexCubeCoord.ADD(center, HexCubeCoord.SCALE(CUBE_DIRECTIONS[0], radius));
		
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < radius; j++)
			{
				results.Add(cube); 
				
				int ix = i + 2;
				if (ix > 5)
				{
					ix = ix - 6;
				}
				cube = HexCubeCoord.ADD(cube, CUBE_DIRECTIONS[ix]);
			}
		}

		return results;
	}

	public static List<HexCubeCoord> NEIGHBOURS(HexCubeCoord center)
	{
		List<HexCubeCoord> results = new List<HexCubeCoord>();
		
		for (int i = 0; i < 6; i++)
		{
			// Neighbours come out in CUBE_DIRECTIONS order.
			results.Add(ADD(center, CUBE_DIRECTIONS[i]));
		} 

		return results;
	}
}

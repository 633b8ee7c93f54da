/*
 * Builds and keeps a support weapon's covered arc. From the chosen target locations it picks a
 * facing, which is Up or Down when a location shares the weapon's hex on another level, and North
 * otherwise. It then measures the arc length as the largest hex distance and fills a wedge of
 * hexes. Only the location IDs, the direction and the validity flag are persisted. After loading,
 * Initialize must receive the map owner and the weapon before it can rebuild the locations, the
 * length and the hexes. Turn rotates a horizontal arc, recomputes its hexes and validity, and
 * redraws it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

public class SWCoveredArc
{
	/// <summary>
	/// Serialized form of coveredLocations. Initialize turns these IDs back into locations through
	/// the map.
	/// </summary>
	public List<int> coveredLocationIDs;

	public CADirection direction;

	[XmlIgnore]
	public List<Location> coveredLocations;

	[XmlIgnore]
	public List<Hex> hexes;

	public bool isValid;

	private WW2T ww2t;
	private SupportWeapon sw;
	/// <summary>
	/// Largest hex distance from the weapon to any covered location. It bounds how far the wedge in
	/// DetermineHexes reaches.
	/// </summary>
	private int length;


	public SWCoveredArc(){
	}

	public SWCoveredArc(List<Location> coveredLocations_, SupportWeapon sw_, WW2T ww2t_){
		coveredLocationIDs = new List<int>();

		sw = sw_;
		ww2t = ww2t_;
		coveredLocations = coveredLocations_;

		bool up = false;
		bool down = false;
		foreach (Location coveredLocation in coveredLocations)
        {
			coveredLocationIDs.Add(coveredLocation.id);

			if(coveredLocation.hex == sw.hex){
				// A location in the weapon's own hex that is one stairwell step or any level above
				// or below it makes the arc vertical.
				if(coveredLocation.GetStairwellDownLocation() == sw.location || coveredLocation.level > sw.location.level){
					up = true;
					break;
				}
				if(coveredLocation.GetStairwellUpLocation() == sw.location || coveredLocation.level < sw.location.level){
					down = true;
					break;
				}
			}
		}

		if(up){
			direction = CADirection.Up;
		}else if (down){
			direction = CADirection.Down;
		}else{
			// Horizontal arcs start facing North; Turn rotates them from there.
			direction = CADirection.North;
		}

		DetermineLength();

		DetermineHexes();

        foreach (Location coveredLocation in coveredLocations)
        {
            // isValid ends false at the first location outside the arc and true if every location
            // passes. With no locations it keeps its default of false.
            isValid = IsValid(coveredLocation);
            if (!isValid)
            {
                break;
            }
        }
	}

	/// <summary>
	/// Needed after deserialization, since coveredLocations, hexes, sw and ww2t are not stored. The
	/// stored direction is kept rather than recomputed.
	/// </summary>
	public void Initialize(WW2T ww2t_, SupportWeapon sw_){
		ww2t = ww2t_;
		sw = sw_;

		coveredLocations = new List<Location>();
		hexes = new List<Hex>();

		foreach(int id in coveredLocationIDs){
            Location location = ww2t.map.GetLocationByID(id);
            coveredLocations.Add(location);
		}

		DetermineLength();

		DetermineHexes();
	}


	public void Turn(string dir){

        ww2t.game.vM.Display("HideCoveredArc", new System.Object[] { this });

        // Any string other than "cw" turns counter-clockwise.
        if (dir == "cw"){
			direction = (CADirection)Map.TurnDirectionCW((Direction) direction);
		}else{
			direction = (CADirection)Map.TurnDirectionCCW((Direction)direction);
		}

		DetermineHexes();

        foreach (Location coveredLocation in coveredLocations)
        {
            isValid = IsValid(coveredLocation);
            if (!isValid)
            {
                break;
            }
        }

        ww2t.game.vM.Display("ShowCoveredArc", new System.Object[] { this });
    }

	private void DetermineLength(){
		length = 0;
		foreach(Location location in coveredLocations){
			int distance = (int) sw.location.hex.DistanceFrom(location.hex);
			length = Mathf.Max(length, distance);
		}
	}

	/// <summary>
	/// Fills a triangle of hexes. Each step i moves i hexes sideways, clockwise of the facing, and
	/// then runs outward for length−i hexes. For example, length 2 gives rows of 3, 2 and 1 hexes.
	/// When a base hex is off the map, its whole row is skipped.
	/// </summary>
	private void DetermineHexes(){
		hexes = new List<Hex>();
		hexes.Add(sw.hex);

		if(direction == CADirection.Up || direction == CADirection.Down){
			return;
		}

		HexCubeCoord midPoint = sw.hex.cubeCoord;

		HexCubeCoord outVec = HexCubeCoord.CUBE_DIRECTIONS[(int)direction];
		HexCubeCoord sidewaysVec = HexCubeCoord.CUBE_DIRECTIONS[(int) Map.TurnDirectionCW((Direction)direction)];

		for(int i = 0; i <= length; i++){
			HexCubeCoord baseCoord = HexCubeCoord.ADD(midPoint, HexCubeCoord.SCALE(sidewaysVec, i));

			Hex hex = ww2t.map.GetHexByCubeCoord(baseCoord);
			if(hex != null){
				hexes.Add(hex);

				for(int j = 1; j <= length - i; j++){
					HexCubeCoord actCoord = HexCubeCoord.ADD(baseCoord, HexCubeCoord.SCALE(outVec, j));
					Hex actHex = ww2t.map.GetHexByCubeCoord(actCoord);

					if(actHex != null){
						hexes.Add(actHex);
					}
				}
			}
		}
	}

    /// <summary>
    /// A vertical arc accepts only the exact stairwell neighbour. A horizontal arc accepts a hex
    /// whose rounded angle from the facing, as measured by GetAngle2, is 60 or less. This covers
    /// one side only, and a location in the weapon's own hex gives angle 0.
    /// </summary>
    public bool IsValid(Location l)
    {
        bool valid = false;

        if (direction == CADirection.Up)
        {
            if (sw.location.GetStairwellUpLocation() == l)
            {
                valid = true;
            }
        }
        else if (direction == CADirection.Down)
        {
            if (sw.location.GetStairwellDownLocation() == l)
            {
                valid = true;
            }
        }
        else
        {
            Hex actHex = ww2t.map.GetHexInDirectionOfHex(sw.hex, (Direction)direction);
            Vector2 dirVec = (actHex.worldPos - sw.hex.worldPos).normalized;
            Vector2 dirLoc = (l.hex.worldPos - sw.hex.worldPos).normalized;

            float angle = Mathf.Round(GetAngle2(dirVec, dirLoc));

            valid = angle <= 60;
        }

        return valid;
    }

    /// <summary>
    /// Maps the unsigned angle onto 0–360 by mirroring it when v2 lies counter-clockwise of v1. For
    /// example, v1 (1,0) with v2 (0,1) gives 90, which becomes 270, while (0,−1) stays 90.
    /// </summary>
    public static float GetAngle2(Vector2 v1, Vector2 v2)
    {
        float angle = Vector2.Angle(v1, v2);

        if (Vector3.Cross(v1, v2).z > 0)
        {
            angle = 360 - angle;
        }

        return angle;
    }

}

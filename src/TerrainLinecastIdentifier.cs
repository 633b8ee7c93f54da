/*
 * Tags a Unity object with a map location and, optionally, a hex side or vertex; type records
 * which of the three kinds it marks.
 */
using UnityEngine;

public class TerrainLinecastIdentifier: MonoBehaviour {
	public Location location;
	public HexSide hexSide;
	public HexVertex hexVertex;
	public TerrainLinecastIdentifierType type;
	
	/// <summary>
	/// Each overload leaves the fields it doesn't name unchanged, so readers should check type
	/// first.
	/// </summary>
	public void Configure(Location location_, HexSide hexSide_) {
		location = location_;
		hexSide = hexSide_;
		type = TerrainLinecastIdentifierType.HexSide;
	}
	public void Configure(Location location_, HexVertex hexVertex_) {
		location = location_;
		hexVertex = hexVertex_;
		type = TerrainLinecastIdentifierType.HexVertex;
	}
	public void Configure(Location location_) {
		location = location_;
		type = TerrainLinecastIdentifierType.Location;
	}
}

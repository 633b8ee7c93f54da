// The six hexsides of a hex, clockwise from North. The values are indices: Map.ALL_DIRECTIONS,
// Map.ROTATIONS (value * 60 degrees), HexCubeCoord.CUBE_DIRECTIONS and Map.TurnDirectionCW/CCW (+-1 mod 6).
public enum Direction {
	North,
	NorthEast,
	SouthEast,
	South,
	SouthWest,
	NorthWest
}

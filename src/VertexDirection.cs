// The six vertices of a hex, clockwise from the north-west one. The values index
// HexVertex.VERTEX_WORLD_POSITIONS; hexside d lies between vertex d and vertex d+1 (LineOfSight).
public enum VertexDirection {
	NorthWest,
	NorthEast,
	East,
	SouthEast,
	SouthWest,
	West
}

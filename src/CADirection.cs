// Direction of a support weapon's covered arc: the six planar values equal Direction's
// (SWCoveredArc casts to and from Direction), then up or down a stairwell.
public enum CADirection {
	North,
	NorthEast,
	SouthEast,
	South,
	SouthWest,
	NorthWest,
	Up,
	Down
}

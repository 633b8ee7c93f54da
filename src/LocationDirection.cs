// Direction from a location to an adjacent one: the six planar values equal Direction's
// (Location.GetLocationDirectionTo casts a Direction), then the same hex, a level up, a level down.
public enum LocationDirection {
    North,
    NorthEast,
    SouthEast,
    South,
    SouthWest,
    NorthWest,
    Same,
    Up,
    Down
}

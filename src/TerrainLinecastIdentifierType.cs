public enum TerrainLinecastIdentifierType {
	Location,
	HexSide,
	HexVertex
}

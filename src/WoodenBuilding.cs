/// <summary>
/// A Building subtype that adds nothing; its constructor forwards every argument to Building.
/// </summary>
public class WoodenBuilding: Building {
	
	public WoodenBuilding() {
	}
	
	public WoodenBuilding(int terrainID_, string type_, int sizeType_, int variantType_, float rotation_, float scale_) : base(terrainID_, type_, sizeType_, variantType_, rotation_, scale_) {}
}

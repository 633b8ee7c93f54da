/// <summary>
/// Factory building whose blocking role flips with the rules flag: under factory rules it only
/// hinders and doesn't obstruct, otherwise it obstructs and doesn't hinder.
/// </summary>
public class FactoryBuilding : StoneBuilding {

	public FactoryBuilding() : base() {}

	public FactoryBuilding(int terrainID_, string type_, int sizeType_, int variantType_, float rotation_, float scale_) : base(terrainID_, type_, sizeType_, variantType_, rotation_, scale_) {}

	/// <summary>
	/// The ww2t and isOnPlane arguments are ignored, so the answer depends on the flag alone.
	/// </summary>
	public override bool IsObstacle (WW2T ww2t, bool doFactoryBuildingRulesApply, bool isOnPlane) {
		return !doFactoryBuildingRulesApply;
	}

	public override bool IsHindrance (WW2T ww2t, bool doFactoryBuildingRulesApply) {
		return doFactoryBuildingRulesApply;
	}
}

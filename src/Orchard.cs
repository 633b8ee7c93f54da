/// <summary>
/// Orchard terrain with its own rotation and scale, registered through Map.AddOrchard, that counts
/// as an obstacle only when the plane flag is set.
/// </summary>
public class Orchard : Terrain2D
{

    public Orchard() : base()
    {
    }

    public Orchard(int terrainID_, float rotation_, float scale_) : base(terrainID_, ID_ORCHARD)
    {
        this.rotation = rotation_;
        this.scale = scale_;
    }


    public override void AddToMap(Map map, Hex h)
    {
        map.AddOrchard(h, this);
    }

    /// <summary>
    /// Ignores the terrain chart and the other two arguments.
    /// </summary>
    override public bool IsObstacle(WW2T ww2t, bool doFactoryBuildingRulesApply, bool isOnPlane)
    {
        // orchard is never considered obstacle on the ground
        return !isOnPlane;
    }



}

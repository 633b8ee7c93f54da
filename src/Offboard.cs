/// <summary>
/// Terrain marking an off-board hex, with the ID_OFFBOARD kind, registered through Map.AddOffboard.
/// </summary>
public class Offboard : Terrain2D
{

    public Offboard() : base()
    {
    }

    public Offboard(int terrainID_) : base(terrainID_, ID_OFFBOARD)
    {
        
    }

    public override void AddToMap(Map map, Hex h)
    {
        map.AddOffboard(h, this);
    }
    

}

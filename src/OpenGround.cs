/// <summary>
/// Plain terrain of kind ID_OPEN_GROUND that keeps the base no-op AddToMap.
/// </summary>
public class OpenGround : Terrain2D
{

    public OpenGround() : base()
    {
    }

    public OpenGround(int terrainID_) : base(terrainID_, ID_OPEN_GROUND)
    {
        
    }


}

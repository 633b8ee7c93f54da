/*
 * Places a hex corner in world space as a unit offset times Map.SCALE plus the hex's worldPos.
 * Example: the east vertex of a hex at (10,5) lands at (10 + 0.5·SCALE, 5).
 */
using UnityEngine;

public class HexVertex 
{
	public static Vector2 VERTEX_WORLD_POS_NORTH_WEST = new Vector2(-0.25f, 0.4330127f);
    public static Vector2 VERTEX_WORLD_POS_NORTH_EAST = new Vector2(0.25f, 0.4330127f);
    public static Vector2 VERTEX_WORLD_POS_EAST = new Vector2(0.5f, 0.0f);
    public static Vector2 VERTEX_WORLD_POS_SOUTH_EAST = new Vector2(0.25f, -0.4330127f);
    public static Vector2 VERTEX_WORLD_POS_SOUTH_WEST = new Vector2(-0.25f, -0.4330127f);
    public static Vector2 VERTEX_WORLD_POS_WEST = new Vector2(-0.5f, 0.0f);
    /// <summary>
    /// Indexed by (int)direction, so VertexDirection's integer order must follow this array.
    /// </summary>
    public static Vector2[] VERTEX_WORLD_POSITIONS = new Vector2[] { VERTEX_WORLD_POS_NORTH_WEST, VERTEX_WORLD_POS_NORTH_EAST, VERTEX_WORLD_POS_EAST, VERTEX_WORLD_POS_SOUTH_EAST, VERTEX_WORLD_POS_SOUTH_WEST, VERTEX_WORLD_POS_WEST };

	public VertexDirection direction;
    public Hex hex;
	public Vector2 worldPos;
    
	public HexVertex(Hex hex_, VertexDirection direction_)
    {
        hex = hex_;
        direction = direction_;
		worldPos = VERTEX_WORLD_POSITIONS[(int)direction] * Map.SCALE + hex.worldPos;
	}

	public void Deselect(string actor)
	{
		hex.GetWW2T().game.vM.Display("DeselectHexVertex", new object[] { this, actor });
	}

	public void Select(string actor)
	{
		hex.GetWW2T().game.vM.Display("SelectHexVertex", new object[] { this, actor });
	}
}

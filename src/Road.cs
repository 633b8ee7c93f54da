/*
 * Describes a road piece by surface string, junction shape and rotation, and turns the shape and
 * rotation into a list of Direction values. The constructor stores all three and fixes the kind to
 * ID_ROAD, and AddToMap passes the piece to Map.AddRoad. GetDirections reads junctionType and
 * rotation on every call and keeps no cache, so a change to either field shows in the next result.
 */
using System.Collections.Generic;

public class Road : Terrain2D
{
    /// <summary>
    /// Surface string, meant to be TYPE_DIRT or TYPE_PAVED; the constructor stores any string it is
    /// given without checking it.
    /// </summary>
    public string type;
    /// <summary>
    /// One of the JUNCTION_TYPE_ codes; it picks the branch in GetDirections.
    /// </summary>
    public int junctionType;
    public static string TYPE_DIRT = "dirt";
    public static string TYPE_PAVED = "paved";
    /// <summary>
    /// The junction codes run from 0 to 11 and GetDirections has a branch for each; any other value
    /// makes it return null.
    /// </summary>
    public static int JUNCTION_TYPE_I = 0;
    public static int JUNCTION_TYPE_L = 1;
    public static int JUNCTION_TYPE_R = 2;
    public static int JUNCTION_TYPE_Y = 3;
    public static int JUNCTION_TYPE_W = 4;
    public static int JUNCTION_TYPE_COMMA = 5;
    public static int JUNCTION_TYPE_R_MIRROR = 6;
    public static int JUNCTION_TYPE_WY = 7;
    public static int JUNCTION_TYPE_END = 8;
    public static int JUNCTION_TYPE_60 = 9;
    public static int JUNCTION_TYPE_TRI = 10;
    public static int JUNCTION_TYPE_X = 11;
    
   


    public Road() : base()
    {
    }

    public Road(int terrainID_, string type_, int junctionType_, float rotation_) : base(terrainID_, ID_ROAD)
    { 
        this.type = type_;
        this.junctionType = junctionType_;
        this.rotation = rotation_; 
    }


    public override void AddToMap(Map map, Hex h)
    {
        map.AddRoad(h, this);
    }

    public List<Direction> GetDirections()
    {
        // Stays null when junctionType matches no branch, so callers get null rather than an empty
        // list.
        List<Direction> directions = null;

        if (junctionType == JUNCTION_TYPE_I)
        {
            // The sum can exceed a full turn; it is passed on as it is, without reducing it first.
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }
        else if (junctionType == JUNCTION_TYPE_L)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation + Hex.TURN_300), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }
        else if (junctionType == JUNCTION_TYPE_COMMA)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation + Hex.TURN_60), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        } else if (junctionType == JUNCTION_TYPE_R)
        {
            // R and R_MIRROR differ only in their middle arm: TURN_60 here, TURN_300 in the
            // mirrored form.
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_60), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }
        else if (junctionType == JUNCTION_TYPE_R_MIRROR)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_300), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }
        else if (junctionType == JUNCTION_TYPE_Y)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation + Hex.TURN_60), Map.GetDirectionOfRotation(rotation + Hex.TURN_300), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }
        else if (junctionType == JUNCTION_TYPE_W)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_60), Map.GetDirectionOfRotation(rotation + Hex.TURN_300), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }
        else if (junctionType == JUNCTION_TYPE_WY)
        {
            // WY matches W except that TURN_240 takes the place of TURN_60.
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_240), Map.GetDirectionOfRotation(rotation + Hex.TURN_300), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) }; 
        }
        else if (junctionType == JUNCTION_TYPE_END)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation) };
        }
        else if (junctionType == JUNCTION_TYPE_60)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_60) };
        }
        else if (junctionType == JUNCTION_TYPE_TRI)
        {
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_60), Map.GetDirectionOfRotation(rotation + Hex.TURN_300) };
        }
        else if (junctionType == JUNCTION_TYPE_X)
        {
            // X matches W except that TURN_240 takes the place of TURN_300.
            directions = new List<Direction> { Map.GetDirectionOfRotation(rotation), Map.GetDirectionOfRotation(rotation + Hex.TURN_60), Map.GetDirectionOfRotation(rotation + Hex.TURN_240), Map.GetDirectionOfRotation(rotation + Hex.TURN_180) };
        }

        return directions;
    }

}

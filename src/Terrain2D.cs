/*
 * Base class for terrain pieces, holding the kind id, rotation and scale that XML serialization
 * writes, plus the locations and hexes a piece covers, which are left out of the XML. Locations
 * are attached through AddLocation. Obstacle and hindrance checks are answered from the WW2T
 * terrain chart unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Lists the subclasses so XmlSerializer can write and read them wherever a Terrain2D is declared.
/// </summary>
[XmlInclude(typeof(Offboard))]
[XmlInclude(typeof(WoodenBuilding))]
[XmlInclude(typeof(StoneBuilding))]
[XmlInclude(typeof(Road))]
[XmlInclude(typeof(Wood))]
[XmlInclude(typeof(Orchard))]
[XmlInclude(typeof(Grain))]
[XmlInclude(typeof(OpenGround))]
public class Terrain2D
{
    
    
    public int terrainID;
    public int id;
    public float scale;
    public float rotation;

    [XmlIgnore]
    public List<Location> locations;
    [XmlIgnore]
    public List<Hex> hexes;

    public static int ID_FIELD = 1;
    public static int ID_BUILDING = 2;
    public static int ID_ROAD = 3;
    public static int ID_WOOD = 4;
    public static int ID_GRAIN = 5;
    public static int ID_ORCHARD = 6;
    public static int ID_OFFBOARD = 888;
    public static int ID_OPEN_GROUND = 0;
    public static int ID_NO_TERRAIN = 9999;


    /// <summary>
    /// XmlSerializer needs this parameterless form; it leaves scale and rotation at 0, whereas the
    /// other constructor sets scale to 1.
    /// </summary>
    public Terrain2D()
    {
        locations = new List<Location>();
        hexes = new List<Hex>();
    }

    public Terrain2D(int terrainID_, int id_)
    {
        this.terrainID = terrainID_;
        this.id = id_;
        this.locations = new List<Location>();
        this.hexes = new List<Hex>();
        this.scale = 1.0f;
        this.rotation = 0.0f;
    }

    public bool Is(Type t)
    {

        return t.IsAssignableFrom(this.GetType());
    }

    public void RemoveFromHex(WW2T ww2t)
    {
        foreach (Location l in locations)
        {
            l.RemoveFromHex();
        }
    }

    public void AddLocation(Location l)
    {
        locations.Add(l);
        // A hex shared by several locations is listed only once.
        if (!hexes.Contains(l.hex))
        {
            hexes.Add(l.hex);
        }
    }


    virtual public bool IsObstacle(WW2T ww2t, bool doFactoryBuildingRulesApply, bool isOnPlane)
    {
        return ww2t.terrainChart.GetObstacleHeight(this) > 0;
    }

    virtual public bool IsHindrance(WW2T ww2t, bool doFactoryBuildingRulesApply)
    {
        return ww2t.terrainChart.IsHindrance(this);
    }

    virtual public void AddToMap(Map m, Hex h)
    {

    }

}

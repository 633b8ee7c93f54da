/*
 * Boolean objective that passes when the player controls a building found by its terrain ID, and
 * reports that building's locations; data[0] must hold the ID as a boxed int.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionObjectiveControlBuilding : AVictoryConditionObjectiveBool {

    private int terrainIDOfBuilding; //data
    private bool playerInControl;
    private bool enemyInControl;

    private Building building;

    public VictoryConditionObjectiveControlBuilding() { }

    public VictoryConditionObjectiveControlBuilding(string player_, List<object> data_) {
        player = player_;
        data = data_;

        terrainIDOfBuilding = (int)data[0];
    }

    /// <summary>
    /// Looks the building up in the map's terrain table on first use and caches it. The entry must
    /// be a Building, or the cast throws.
    /// </summary>
    private void GetBuilding(WW2T ww2t) {
        if (building == null) {
            terrainIDOfBuilding = (int)data[0];
            building = (Building)ww2t.map.terrainByID[terrainIDOfBuilding];
        }
    }

    public override bool Test(WW2T ww2t) {
        GetBuilding(ww2t);
        
        bool playerInControl = building.IsControlledBy(player);
        
        return playerInControl;
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        GetBuilding(ww2t);
        return building.locations;
    }
}

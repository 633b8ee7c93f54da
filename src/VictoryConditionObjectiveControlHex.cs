/*
 * Boolean objective that passes when the player controls the hex at the coordinates held in
 * data[0] and data[1]. Its locations are those of that hex.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionObjectiveControlHex : AVictoryConditionObjectiveBool {

    private int x, y; //data
    private bool playerInControl;
    private bool enemyInControl;

    private Hex hex;

    public VictoryConditionObjectiveControlHex() { }

    public VictoryConditionObjectiveControlHex(string player_, List<object> data_) {
        player = player_;
        data = data_;

        x = (int)data[0];
        y = (int)data[1];
    }

    /// <summary>
    /// Resolves the hex from the map on first use and caches it, so later tests and location
    /// queries reuse it.
    /// </summary>
    private void GetHex(WW2T ww2t) {
        if (hex == null) {
            x = (int)data[0];
            y = (int)data[1];
            hex = ww2t.map.GetHex(x, y);
        }
    }

    public override bool Test(WW2T ww2t) {
        GetHex(ww2t);

        bool playerInControl = hex.IsControlledBy(player);
        return playerInControl;
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        GetHex(ww2t);
        return hex.locations;
    }
}

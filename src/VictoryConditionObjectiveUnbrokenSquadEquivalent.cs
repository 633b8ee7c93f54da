/*
 * Numeric objective that scores a player's units in good order, weighting squads 10, half squads 5
 * and SMC units 1, so the total counts squad equivalents times ten.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionObjectiveUnbrokenSquadEquivalent : AVictoryConditionObjectiveNumber {

    public VictoryConditionObjectiveUnbrokenSquadEquivalent() { }
    public VictoryConditionObjectiveUnbrokenSquadEquivalent(string player_, List<object> data_) {
        player = player_;
        data = data_;
    }

    public override int Compute(WW2T ww2t) {
        int numSquads = 0;

        foreach (Unit u in ww2t.scenario.GetUnits(player)) {
            if (u.IsInGoodOrder()) {
                // The first matching type sets the weight, and other types add nothing; two squads
                // plus one half squad give 25.
                if (u.Is(typeof(Squad))) {
                    numSquads += 10; //value of a squad is 10
                } else if (u.Is(typeof(HalfSquad))) {
                    numSquads += 5; //hsq worth 5,
                } else if (u.Is(typeof(SMC))) { //smc worth 1
                    numSquads += 1;
                }
            }
        }

        return numSquads;
    }

    public override List<Location> GetLocations(WW2T ww2t) {
        return new List<Location>(); //0 locations
    }
}

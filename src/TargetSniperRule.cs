using System.Collections.Generic;
using UnityEngine;

public class TargetSniperRule : AbstractPhaseRule
{
    public TargetSniperRule(Phase phase_, WW2TEvent ww2tEvent_)
        : base(phase_)
    {
        priority = 160; // after most other rules, makes us last option
        ww2tEvent = ww2tEvent_;
        sniperEvent = (WW2TSniperEvent)ww2tEvent_;
    }

    public override void IsInitialized()
    {
        base.IsInitialized();
    }

    public override bool Test_UI(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            ww2t.vM.Display("EnableButton", "Target Sniper");
            tooltip = "Target Sniper";
        }
        else
        {
            ww2t.vM.Display("DisableButton", "Target Sniper");
        }
        return canDo;
    }

    WW2TSniperEvent sniperEvent;

    public override bool Test(string actor)
    {
        canDo = base.Test(actor);
        
        return canDo;
    }

    public bool Command_TargetSniper(string actor)
    {
        bool canDo = Test(actor);
        if (canDo)
        {
            Sniper sniper = ww2t.scenario.GetSniper(actor);
            DiceRoll diceRoll = ww2t.dice.Roll(2);
            int directionIx = diceRoll.result[0] - 1;
            int distance = diceRoll.result[1];
            int distanceResult = 0;
            Hex resultHex = null;
            while (distance > 0)
            {
                HexCubeCoord moveCC = HexCubeCoord.SCALE(
                    HexCubeCoord.CUBE_DIRECTIONS[directionIx],
                    distance);
                resultHex = ww2t.map.GetHexByCubeCoord(
                    HexCubeCoord.ADD(
                        sniper.hex.cubeCoord,
                        moveCC));
                if (resultHex != null)
                {
                    distanceResult = distance;
                    distance = 0;
                }
                distance--;
            }
            if (resultHex == null)
            {
                resultHex = sniper.hex;
            }

            ww2t.vM.Log("Sniper moved " + distanceResult + " hexes in direction " + (directionIx + 1)
                + " according to Target Hex DR to " + resultHex.x + "," + resultHex.y);

            if (resultHex.GetUnits(sniperEvent.againstSide).Count == 0)
            {
                ww2t.vM.Log("Target Hex is void of enemy Units, search for closest enemy occupied Hex");
                Hex anotherResultHex = DetermineClosestHexWithEligibleEnemyUnitOrSniper(resultHex, sniperEvent.againstSide);
                if (anotherResultHex == null)
                {
                    ww2t.vM.Log("No enemy on map or Sniper not moving. Sniper cannot find target");
                }
                else
                {
                    resultHex = anotherResultHex;
                    ww2t.vM.Log("Sniper moved to Hex " + resultHex.x + "," + resultHex.y);
                }
            }

            sniper.SetLocation(resultHex.GetLocation());

            bool eligibleFollowingSniperCheck = false;
            if (resultHex.GetUnitsOrSnipers(sniperEvent.againstSide).Count > 0)
            { // there are units to attack
                ViewEvent viewEvent = new ViewEvent(sniper.location);

                viewEvent.AddLine();
                viewEvent.AddValue("Sniper Attack Result", Color.red);
                viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(sniper.owner), Color.blue);
                viewEvent.AddLine();

                List<PlayerCounter> playerCounters = resultHex.GetUnitsOrSnipers(sniperEvent.againstSide);
                List<Location> usedLocations = new List<Location>();

                foreach (PlayerCounter pc in playerCounters)
                {
                    if (!usedLocations.Contains(pc.location))
                    {
                        usedLocations.Add(pc.location);
                    }
                }

                // RANDOM Use underlying RNG to select attacked location
                Location attackedLocation = usedLocations[UnityEngine.Random.Range(0, usedLocations.Count)];
                List<PlayerCounter> playerCountersAtLocation = resultHex.GetUnitsAsPlayerCounters(sniperEvent.againstSide, attackedLocation);
                Sniper snipedSniper = ww2t.scenario.GetSniper(sniperEvent.againstSide);

                if (snipedSniper != null && !snipedSniper.IsOffboard() && snipedSniper.hex == attackedLocation.hex
                    && !playerCountersAtLocation.Contains(snipedSniper))
                {
                    playerCountersAtLocation.Add(snipedSniper);
                }

                // RANDOM Use underlying RNG to select affected PlayerCounter
                PlayerCounter attackedCounter = playerCountersAtLocation[UnityEngine.Random.Range(0, playerCountersAtLocation.Count)];

                if (sniperEvent.dr == 1)
                {// Kill
                    if (attackedCounter.Is(typeof(SMC)))
                    {
                        SMC smc = (SMC)attackedCounter;
                        smc.KillInAction();
                        viewEvent.AddValue("SMC #" + smc.id + " Killed In Action");
                    }
                    else if (attackedCounter.Is(typeof(Sniper)))
                    {
                        snipedSniper.KillInAction();
                        viewEvent.AddValue("Enemy Sniper Killed In Action, SAN -1");
                    }
                    else if (attackedCounter.Is(typeof(MMC)))
                    {
                        MMC mmc = (MMC)attackedCounter;
                        if (mmc.isBroken)
                        {
                            mmc.CasualtyReduction(false);
                            viewEvent.AddValue("MMC #" + mmc.id + " suffers CR");
                        }
                        else
                        {
                            mmc.Break();
                            viewEvent.AddValue("MMC #" + mmc.id + " broken");
                        }
                    }
                    else if (attackedCounter.Is(typeof(Dummy)))
                    {
                        Dummy dummy = (Dummy)attackedCounter;
                        dummy.KillInAction();
                        viewEvent.AddValue("Dummy #" + dummy.id + " removed");
                    }
                }
                else
                { // Wound
                    if (attackedCounter.Is(typeof(SMC)))
                    {
                        SMC smc = (SMC)attackedCounter;
                        smc.Wound();
                        viewEvent.AddValue("SMC #" + smc.id + " wounded");
                    }
                    else if (attackedCounter.Is(typeof(Sniper)))
                    {
                        snipedSniper.Pin();
                        viewEvent.AddValue("Enemy Sniper pinned for remainder of Player Turn");
                    }
                    else if (attackedCounter.Is(typeof(MMC)))
                    {
                        MMC mmc = (MMC)attackedCounter;
                        mmc.Pin();
                        viewEvent.AddValue("MMC #" + mmc.id + " pinned");
                    }
                    else if (attackedCounter.Is(typeof(Dummy)))
                    {
                        Dummy dummy = (Dummy)attackedCounter;
                        dummy.KillInAction();
                        viewEvent.AddValue("Dummy #" + dummy.id + " removed");
                    }
                }

                if (!attackedCounter.isRemoved && attackedCounter.Is(typeof(Unit)))
                {
                    List<Unit> units = new List<Unit> { (Unit)attackedCounter };
                    ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
                    concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(units, false, false);
                }

                attackedCounter.Refresh();

                viewEvent.AddLine();
                viewEvent.AddValue("All broken Units become DM");

                foreach (PlayerCounter playerCounter in playerCountersAtLocation)
                {
                    if (playerCounter.Is(typeof(Infantry)))
                    {
                        Infantry infantry = (Infantry)playerCounter;
                        if (infantry.isBroken && !infantry.isDesperationMorale)
                        {
                            infantry.DM();
                        }
                        else if (!infantry.isTemporarilyImmobilized && !infantry.isPinned && infantry.IsInGoodOrder()
                            && !infantry.hasMoved && !infantry.hasFired)
                        {
                            eligibleFollowingSniperCheck = true;
                        }
                    }
                }

                ww2t.vM.Display("ShowEvent", viewEvent);

                if (eligibleFollowingSniperCheck)
                {
                    ww2t.scenario.QueueEventAfter(new WW2TSniperCheckEvent(WW2TEvent.BLOCKING, sniperEvent.againstSide, 
                        attackedLocation, sniperEvent.previousActor), sniperEvent);
                }
                else
                {
                    ww2t.vM.Log("No enemy Unit available for Sniper Check");
                }
            }
            else
            {
                ww2t.vM.Log("New Target Hex " + resultHex.x + "," + resultHex.y + " is void of enemy Units.");
            }
            sniperEvent.Free();
        }
        else
        {
            Log();
        }
        return canDo;
    }

    private Hex DetermineClosestHexWithEligibleEnemyUnitOrSniper(Hex h, string otherSide)
    {
        int mapSizeX = Mathf.Max(ww2t.map.dimX - h.x, h.x);
        int mapSizeY = Mathf.Max(ww2t.map.dimY - h.y, h.y);
        int maxMapDist = Mathf.Max(mapSizeX, mapSizeY);
        List<Hex> nearestHexesWithEnemyUnit = new List<Hex>();
        for (int dist = 1; dist <= maxMapDist; dist++)
        {
            List<HexCubeCoord> r = HexCubeCoord.RING(h.cubeCoord, dist);
            foreach (HexCubeCoord c in r)
            {
                Hex aHex = ww2t.map.GetHexByCubeCoord(c);
                if (aHex != null && !aHex.GetTerrain().Is(typeof(Offboard))
                    && aHex.GetUnitsOrSnipers(otherSide).Count > 0)
                {
                    nearestHexesWithEnemyUnit.Add(aHex);
                    dist = maxMapDist + 1;
                }
            }
        }
        if (nearestHexesWithEnemyUnit.Count == 0)
        {
            return null;
        }
        return nearestHexesWithEnemyUnit[Random.Range(0, nearestHexesWithEnemyUnit.Count)];
    }

    public bool Command_AskCanTargetSniper(string actor, string item)
    {
        ShowTooltip(actor, item);
        return true;
    }
}

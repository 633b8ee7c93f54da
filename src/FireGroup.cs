using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class FireGroup
{
    //this class acts as a bit of a container for all relevant combat info
    [XmlIgnore] public List<FireGroupFP> fireGroupFPs;

    public bool isDirectedByLeader;

    public bool isFireGroup;
    public bool isMultiLocationFireGroup;
    public bool containsFlamethrower;
    public bool containsDemolitionCharge;

    public List<int> unitIDs;
    public List<int> swIDs;
    public List<int> leaderIDs;

    public string phase;
    public string side;

    public DRM drm;
    public DRM hindranceDRM;

    [XmlIgnore] public bool isNewFireGroup;
    [XmlIgnore] public FPM fpm;

    [XmlIgnore] public List<MMC> mmcs;
    [XmlIgnore] public List<SupportWeapon> sws;
    [XmlIgnore] public List<Leader> leaders;

    [XmlIgnore] public List<Location> locations;
    [XmlIgnore] public List<Infantry> infantryLosingInherentFirepower;
    [XmlIgnore] public Dictionary<LocKeyPair, LineOfSight> locationsToLOS;
    [XmlIgnore] public int hasLOS;
    public static int LOS_ALL = 1;
    public static int LOS_NOBODY = 2;
    public static int LOS_PARTIAL = 3;
    public static int LOS_NONE = 0;

    Dictionary<int, int> supportWeaponUsageCount;

    bool leadershipDRMIsDefault;

    //reference to the game rules master
    WW2T ww2t;


    public FireGroup()
    {
        SetupLists();
    }

    public FireGroup(WW2T ww2t_, string phase_)
    {
        ww2t = ww2t_;
        phase = phase_;

        drm = new DRM();
        hindranceDRM = new DRM();

        unitIDs = new List<int>();
        swIDs = new List<int>();
        leaderIDs = new List<int>();

        SetupLists();

        locations = new List<Location>();
        locationsToLOS = new Dictionary<LocKeyPair, LineOfSight>();
        infantryLosingInherentFirepower = new List<Infantry>();
        supportWeaponUsageCount = new Dictionary<int, int>();

        fpm = new FPM();
        fireGroupFPs = new List<FireGroupFP>();

        leadershipDRMIsDefault = true;
        containsFlamethrower = false;
        containsDemolitionCharge = false;
        hasLOS = LOS_NONE;
    }

    void SetupLists()
    {
        mmcs = new List<MMC>();
        sws = new List<SupportWeapon>();
        leaders = new List<Leader>();
    }

    public void TestValidity(ref bool canDo, ref string tooltip, FireAttack fireAttack)
    {
        //can't fire flamethrower or demolition charge in a multi-unit firegroup
        if ((mmcs.Count + leaders.Count + sws.Count) > 1)
        {
            if (containsFlamethrower || containsDemolitionCharge)
            {
                tooltip = Tooltip.TOOLTIP_FIRE_GROUP_FLAMETHROWER_OR_DC;
                canDo = false;
            }
            else
            {
                isFireGroup = true;

                //for fire groups with units from multiple locations, all locations must be adjacent to at least one other location
                if (locations.Count > 1)
                {
                    isMultiLocationFireGroup = true;

                    //count adjacents
                    Dictionary<Location, int> locAdjacentCounts = new Dictionary<Location, int>();
                    foreach (Location loc in locations)
                    {
                        int num = 0;
                        foreach (Location loc2 in locations)
                        {
                            if (loc != loc2)
                            {
                                if (loc.IsADJACENT(loc2))
                                {
                                    num++;
                                }
                            }
                        }
                        locAdjacentCounts.Add(loc, num);
                    }

                    //examine adjacency counts
                    int numWith1 = 0;
                    foreach (KeyValuePair<Location, int> kV in locAdjacentCounts)
                    {
                        if (kV.Value == 0)
                        {
                            tooltip = Tooltip.TOOLTIP_FIRE_GROUP_LOCATIONS_ADJACENT;
                            canDo = false;
                            break;
                        }
                        else if (kV.Value == 1)
                        {
                            numWith1++;
                        }
                    }
                    //if there are more than two locations with only 1 adjacent, it can never be true that all
                    //adjacent locations have at least one adjacent location, so we can already eliminate this fire group
                    if(numWith1 > 2)
                    {
                        tooltip = Tooltip.TOOLTIP_FIRE_GROUP_LOCATIONS_ADJACENT;
                        canDo = false;
                    }
                }

                //if there is a leader in the group it can potentially increase the leadership modifier to the DRMs
                //also, there must be a leader in every location
                if (leaders.Count > 0)
                {
                    isDirectedByLeader = true;

                    if (isMultiLocationFireGroup)
                    {
                        foreach (Location loc in locations)
                        {
                            bool isOK = false;
                            foreach (Leader l in leaders)
                            {
                                if (l.location == loc)
                                {
                                    isOK = true;
                                    break;
                                }
                            }
                            if (!isOK)
                            {
                                tooltip = Tooltip.TOOLTIP_FIRE_GROUP_LEADER_IN_EVERY_LOCATION;
                                canDo = false;
                                break;
                            }
                        }
                    }

                    if (canDo && !ww2t.scenario.IsLeaderDirectingSameOrNewFireGroup(this))
                    {
                        tooltip = Tooltip.TOOLTIP_FIRE_GROUP_LEADER_DIRECTING_DIFFERENT_FG;
                        canDo = false;
                    }
                }
            }
        }

        //multiple locations as target, need to check for valid spraying fire
        if (canDo && fireAttack.fireAttackTarget.fireAttackTargetLocations.Count > 1)
        {
            if(fireAttack.fireAttackTarget.fireAttackTargetLocations.Count==2)
            {
                List<Location> locs = new List<Location>(fireAttack.fireAttackTarget.fireAttackTargetLocations.Keys);
                if (locs[0].IsADJACENT(locs[1]))
                {
                    fpm.SetModifier(FPModifier.SPRAYING_FIRE());

                    //check distance of all firing mmcs to both target locations
                    foreach (MMC u in mmcs)
                    {
                        if (u.hex.DistanceFrom(locs[0].hex) > 3f
                            || u.hex.DistanceFrom(locs[1].hex) > 3f)
                        {
                            tooltip = Tooltip.TOOLTIP_SPRAYING_DISTANCE_MMC;
                            canDo = false;
                            break;
                        }
                    }
                }
                else
                {
                    tooltip = Tooltip.TOOLTIP_SPRAYING_LOCATIONS_ADJACENT;
                    canDo = false;
                }
            }
            else
            {
                tooltip = Tooltip.TOOLTIP_SPRAYING_FIRE_TOO_MANY_LOCATIONS;
                canDo = false;
            }
        }
    }

    public void AddUnit(Unit u, ref bool canDo, ref string tooltip, ref string hint, FireAttack fireAttack)
    {
        //add all units involved in fire attack
        if (u.Is(typeof(Leader)))
        {
            Leader L = (Leader)u;
            leaders.Add(L);
            leaderIDs.Add(L.id);
            if (L.IsInGoodOrder() && !L.isPinned)
            {
                //use the highest LEADERSHIP DRM
                if (leadershipDRMIsDefault)
                {
                    leadershipDRMIsDefault = false;
                    drm.SetModifier(DRModifier.LEADERSHIP(L.GetLeadershipDRM()));
                }
                else
                {
                    drm.SetModifier(DRModifier.LEADERSHIP(Mathf.Max(drm.GetModifier(DRModifier.LEADERSHIP_NAME), L.GetLeadershipDRM())));
                }
            }
            //don't add anything to the firepower of the group, but add to drm list and also location list
            if (!locations.Contains(u.location))
            {
                locations.Add(u.location);
            }

            //add hindrance only if there is LOS
            foreach (KeyValuePair<Location, FireAttackTargetLocation> kV in fireAttack.fireAttackTarget.fireAttackTargetLocations)
            {
                LocKeyPair locKeyPair = new LocKeyPair(u.location, kV.Key);
                LineOfSight LOS;
                if (locationsToLOS.ContainsKey(locKeyPair))
                {
                    LOS = locationsToLOS[locKeyPair];

                }
                else
                {
                    LOS = DetermineLOS(u, fireAttack, kV.Key);
                    locationsToLOS.Add(locKeyPair, LOS);
                    SetLOSFlag(LOS);
                }

                if (LOS.hasLOS)
                {
                    hindranceDRM.SetModifier(DRModifier.HINDRANCE(Mathf.Max(hindranceDRM.GetModifier(DRModifier.HINDRANCE_NAME), LOS.hindranceDRM)));
                }
            }
        }
        else if (u.Is(typeof(MMC)))
        {
            MMC mmc = (MMC)u;
            //multiple locations as target, that means spraying fire! And the selected mmc has to have sprayingFire=true
            //otherwise, fire group becomes invalid!
            if (fireAttack.fireAttackTarget.fireAttackTargetLocations.Count > 1 && !mmc.sprayingFire)
            {
                tooltip = Tooltip.TOOLTIP_SPRAYING_FIRE;
                canDo = false;
            }
            else
            {
                mmcs.Add(mmc);
                unitIDs.Add(mmc.id);
                if (!locations.Contains(u.location))
                {
                    locations.Add(u.location);
                }

                if (canDo)
                {
                    FireGroupFP fireGroupFP = new FireGroupFP(mmc.id);

                    //sanity check each fp whether it can still fire!
                    if (infantryLosingInherentFirepower.Contains(mmc) || mmc.hasLostInherentFirepower)
                    {
                        fireGroupFP.SetBaseValue(0);
                        hint += "(Infantry ID # " + mmc.id + " will lose/has lost inherent FP due to usage of SW)";
                    }
                    else
                    {
                        fireGroupFP.SetBaseValue(mmc.fp);

                        foreach (KeyValuePair<Location, FireAttackTargetLocation> kV in fireAttack.fireAttackTarget.fireAttackTargetLocations)
                        {
                            LocKeyPair locKeyPair = new LocKeyPair(u.location, kV.Key);
                            LineOfSight LOS;
                            if (locationsToLOS.ContainsKey(locKeyPair))
                            {
                                LOS = locationsToLOS[locKeyPair];
                            }
                            else
                            {
                                LOS = DetermineLOS(u, fireAttack, kV.Key);
                                //save LOS data
                                locationsToLOS.Add(locKeyPair, LOS);
                                SetLOSFlag(LOS);
                            }

                            if (LOS.hasLOS)
                            {
                                fireGroupFP.AddLocationWithLOSTo(kV.Value);
                                hindranceDRM.SetModifier(DRModifier.HINDRANCE(Mathf.Max(hindranceDRM.GetModifier(DRModifier.HINDRANCE_NAME), LOS.hindranceDRM)));
                            }
                            else
                            {
                                fireGroupFP.AddLocationWithoutLOSTo(kV.Value);
                            }

                            SetMMCFirepower(fireGroupFP, ref canDo, ref tooltip, mmc, ref hint, ref infantryLosingInherentFirepower, kV.Value, fireAttack);
                        }

                        //39.6 Advancing Fire
                        //assault fire may be used in support of the Advancing Fire
                        //Movement Phase, restricting the unit’s fire this phase to Point Blank Range (35.63).
                        //Assault Firing units get a +1 FP bonus (see 35.6322) which must be resolved before halving
                        //for doubling, but the Firepower for Assault Fire must be at least 1 FP. 
                        if (ww2t.scenario.phaseName == Scenario.PHASE_NAME_ADVANCING_FIRE && mmc.assaultFire && !mmc.isBoundingFire 
                            && !fireGroupFP.HasFPModifier(FPModifier.LONG_RANGE_FIRE_NAME))
                        {
                            fireGroupFP.SetToAssaultFire();
                        }
                    }

                    if(canDo)
                    {
                        fireGroupFPs.Add(fireGroupFP);
                    }
                }
            }
        }

        //exhaustion
        if (u.isExhausted)
        {
            drm.SetModifier(DRModifier.CX());
        }

        //advancing fire, bounding fire, final fire and first fire all need to be done by one player! might as well use it for all fire attacks
        side = u.owner;
    }

    public void AddSupportWeapon(SupportWeapon sw, ref bool canDo, ref string tooltip, FireAttack fireAttack)
    {
        //multiple locations as target, that means spraying fire! And the selected sw has to have sprayingFire=true
        //otherwise, fire group becomes invalid!
        if (fireAttack.fireAttackTarget.fireAttackTargetLocations.Count > 1 && !sw.sprayingFire)
        {
            tooltip = Tooltip.TOOLTIP_SPRAYING_FIRE_SW;
            canDo = false;
        }
        else
        {
            sws.Add(sw);
            swIDs.Add(sw.id);

            //check for multiple uses of SW by said infantry unit
            if (fireAttack.fireAttackType != FireAttackType.PlacedDC)
            {
                CheckSupportWeaponUsageLimits(ref canDo, ref tooltip, sw);
            }

            if (canDo)
            {
                FireGroupFP fireGroupFP = new FireGroupFP(sw.id);
                fireGroupFP.SetBaseValue(sw.GetFP());
                if (!locations.Contains(sw.location))
                {
                    locations.Add(sw.location);
                }

                foreach(KeyValuePair<Location, FireAttackTargetLocation> kV in fireAttack.fireAttackTarget.fireAttackTargetLocations)
                {
                    if (sw.HasCoveredArc() && !sw.coveredArc.IsValid(kV.Key))
                    {
                        tooltip = Tooltip.TOOLTIP_FIRE_GROUP_CA;
                        canDo = false;
                        break;
                    }

                    LocKeyPair locKeyPair = new LocKeyPair(sw.location, kV.Key);
                    LineOfSight LOS;
                    if (locationsToLOS.ContainsKey(locKeyPair))
                    {
                        LOS = locationsToLOS[locKeyPair];
                    }
                    else
                    {
                        LOS = DetermineLOS(sw, fireAttack, kV.Key);
                        locationsToLOS.Add(locKeyPair, LOS);
                        SetLOSFlag(LOS);
                    }

                    if (LOS.hasLOS)
                    {
                        fireGroupFP.AddLocationWithLOSTo(kV.Value);
                        hindranceDRM.SetModifier(DRModifier.HINDRANCE(Mathf.Max(hindranceDRM.GetModifier(DRModifier.HINDRANCE_NAME), LOS.hindranceDRM)));
                    }
                    else
                    {
                        fireGroupFP.AddLocationWithoutLOSTo(kV.Value);
                    }

                    SetSupportWeaponFirepower(fireGroupFP, ref canDo, ref tooltip, sw, kV.Value, fireAttack);
                }

                if(canDo)
                {
                    fireGroupFPs.Add(fireGroupFP);
                }
            }

            if(canDo)
            {
                if (sw.Is(typeof(Flamethrower)))
                {
                    containsFlamethrower = true;
                }
                else if (sw.Is(typeof(DemolitionCharge)))
                {
                    DemolitionCharge dc = (DemolitionCharge)sw;
                    containsDemolitionCharge = true;

                    if (dc.ownerWasCX)
                    {
                        drm.SetModifier(DRModifier.CX());
                    }

                    if (fireAttack.fireAttackType == FireAttackType.ThrownDC)
                    {
                        drm.SetModifier(DRModifier.THROWN_DC(2));
                        if (!dc.isPossessedByInfantry.isBoundingFire && ww2t.scenarioPlayer.GetCurrentPhase() == ww2t.scenarioPlayer.advancingFirePhase)
                        {
                            drm.SetModifier(DRModifier.THROWN_DC_AFPH());
                        }
                    }
                }

                if (sw.isPossessed && sw.isPossessedByInfantry.isExhausted)
                {
                    drm.SetModifier(DRModifier.CX());
                }
            }

            //advancing fire, bounding fire, final fire and first fire all need to be done by one player! might as well use it for all fire attacks
            side = sw.owner;
        }
    }

    void CheckSupportWeaponUsageLimits(ref bool canDo, ref string tooltip, SupportWeapon sw)
    {
        //needs to check for multiple uses of SW by the same unit
        if (!supportWeaponUsageCount.ContainsKey(sw.isPossessedBy))
        {
            supportWeaponUsageCount.Add(sw.isPossessedBy, 0);
        }
        //check if the sw was already used by the infantry this turn!
        int finalUsageCount = supportWeaponUsageCount[sw.isPossessedBy] + sw.isPossessedByInfantry.supportWeaponsUsed.Count;
        if (!sw.isPossessedByInfantry.supportWeaponsUsed.Contains(sw.id))
        {
            finalUsageCount++;
            supportWeaponUsageCount[sw.isPossessedBy]++;
        }

        if (sw.isPossessedByInfantry.Is(typeof(SMC)) && finalUsageCount > 1)
        {
            tooltip = Tooltip.TOOLTIP_SMC_SW_USAGE_COUNT;
            canDo = false;
        }
        else if (sw.isPossessedByInfantry.Is(typeof(HalfSquad)))
        {
            if (finalUsageCount > 1)
            {
                tooltip = Tooltip.TOOLTIP_HALFSQUAD_SW_USAGE_COUNT;
                canDo = false;
            }
            else if (finalUsageCount == 1)
            {
                infantryLosingInherentFirepower.Add(sw.isPossessedByInfantry);
            }
        }
        else if (sw.isPossessedByInfantry.Is(typeof(Squad)))
        {
            if (finalUsageCount > 2)
            {
                tooltip = Tooltip.TOOLTIP_SQUAD_SW_USAGE_COUNT;
                canDo = false;
            }
            else if (finalUsageCount == 2)
            {
                infantryLosingInherentFirepower.Add(sw.isPossessedByInfantry);
            }
        }
    }

    void SetLOSFlag(LineOfSight los)
    {
        if(los.hasLOS)
        {
            if(hasLOS == LOS_NONE)
            {
                hasLOS = LOS_ALL;
            }
            else if (hasLOS == LOS_NOBODY)
            {
                hasLOS = LOS_PARTIAL;
            }
        }
        else
        {
            if(hasLOS == LOS_ALL)
            {
                hasLOS = LOS_PARTIAL;
            }else if (hasLOS == LOS_NONE)
            {
                hasLOS = LOS_NOBODY;
            }    
        }
    }

    void SetSupportWeaponFirepower(FireGroupFP fireGroupFP, ref bool canDo, ref string tooltip, SupportWeapon sw, FireAttackTargetLocation fALocation, FireAttack fireAttack)
    {
        //firepower
        float distance = fALocation.location.hex.DistanceFrom(sw.hex);

        //any attack has to be within double the weapon's range
        if (distance <= (sw.GetRange() * 2))
        {
            //23.721 For the Final Fire Phase the attack must be adjacent and only at half range. 
            if (fireAttack.fireAttackType == FireAttackType.FinalFire && sw.hasFirstFired)
            {
                if (!(fALocation.location.hex.IsAdjacent(sw.location.hex) && distance <= sw.GetRange()))
                {
                    tooltip = Tooltip.TOOLTIP_FINAL_FIRE_RANGE;
                    canDo = false;
                }
                else
                {
                    fireGroupFP.SetFPModifier(FPModifier.FP_FIRE());
                }
            }
            //ADVANCE FIRE: the only restriction to MMCs is the 0.125FP fire. That will be calculated in Globals
            else if (fireAttack.fireAttackType == FireAttackType.AdvancingFire || fireAttack.fireAttackType == FireAttackType.PlacedDC)
            {
                if (!sw.isPossessed || !sw.isPossessedByInfantry.isBoundingFire)
                {
                    if (!sw.Is(typeof(DemolitionCharge)) && !sw.Is(typeof(Flamethrower)))
                    {
                        fireGroupFP.SetFPModifier(FPModifier.ADVANCING_FIRE());
                    }
                }
            }
            //firing already once, we are making a protective fire attack :)
            else if (fireAttack.fireAttackType == FireAttackType.FirstFire && sw.hasFinalFired)
            {
                float maxDistance = sw.GetRange();

                if (!(fALocation.location.IsADJACENT(sw.location) && distance <= maxDistance))
                {
                    tooltip = Tooltip.TOOLTIP_FINAL_PROTECTIVE_FIRE_RANGE;
                    canDo = false;
                }
                else
                {
                    fireGroupFP.SetFPModifier(FPModifier.FP_FIRE());
                }
            }
            else if (fireAttack.fireAttackType == FireAttackType.FirstFire && sw.hasFirstFired)
            {
                float maxDistance = sw.GetRange();

                if (distance > maxDistance)
                {
                    tooltip = Tooltip.TOOLTIP_SUBSEQUENT_FIRST_FIRE_RANGE;
                    canDo = false;
                }
                else if (DistanceToClosestKnownEnemyUnit(sw.isPossessedByInfantry, (int)distance, ww2t.scenario.GetOtherSide(sw.owner)) < distance)
                {
                    tooltip = Tooltip.TOOLTIP_SUBSEQUENT_FIRST_FIRE_KNOWN_ENEMY;
                    canDo = false;
                }
                else
                {
                    fireGroupFP.SetFPModifier(FPModifier.SUBSEQUENT_FIRST_FIRE());
                }
            }


            //ELR2: costs over distance: can only fire at adjacent / same counters (expensive!) depending on unit type
            if (canDo)
            {
                if (distance <= sw.GetRange())
                {
                    if (!sw.Is(typeof(Flamethrower)) && !sw.Is(typeof(DemolitionCharge)))
                    {
                        if (fALocation.location == sw.location)
                        {
                            fireGroupFP.SetFPModifier(fALocation, FPModifier.TPB_FIRE());
                        }
                        else if (fALocation.location.IsADJACENT(sw.location)
                            || (fALocation.location.hex.IsAdjacent(sw.location.hex) && (sw.location.level > fALocation.location.level || Mathf.Abs(sw.location.level - fALocation.location.level) == 1)))
                        {
                            fireGroupFP.SetFPModifier(fALocation, FPModifier.PB_FIRE());
                        }
                    }
                }
                else
                {
                    fireGroupFP.SetFPModifier(fALocation, FPModifier.LONG_RANGE_FIRE());
                }

                //DASH: dash if we moved last MP and didn't enter a foot path or road
                if (fireAttack.fireAttackType == FireAttackType.FirstFire && fireAttack.fireAttackTarget.movingStack.HasDashedDuringLastMove())
                {
                    Location fLoc = ww2t.map.GetLocationByID(fireAttack.fireAttackTarget.movingStack.dashLocations[0]);
                    Location bLoc = ww2t.map.GetLocationByID(fireAttack.fireAttackTarget.movingStack.dashLocations[2]);

                    LineOfSight losFL = new LineOfSight(ww2t, sw.location, fLoc);
                    LineOfSight losBL = new LineOfSight(ww2t, sw.location, bLoc);

                    //check whether dashed from last location was entering a foot path or road => no dash bonus...
                    //+ having LOS to the old (dash) location translates to no DASH bonus too
                    if (!fLoc.hex.IsOpenGroundForMovement() || !losFL.hasLOS)
                    {
                        //dashed from last location was open not foot path / not road...
                        //+ having LOS to the old (dash) location translates to no DASH bonus too
                        if (!bLoc.hex.IsOpenGroundForMovement() || !losBL.hasLOS)
                        {
                            fireGroupFP.SetFPModifier(fALocation, FPModifier.DASH());
                        }
                    }
                }


                if (sw.isPossessed)
                {
                    if (sw.isPossessedByInfantry.Is(typeof(SMC)))
                    {
                        fireGroupFP.SetFPModifier(FPModifier.SMC_FIRE());
                    }
                    if (sw.isPossessedByInfantry.isPinned)
                    {
                        fireGroupFP.SetFPModifier(FPModifier.PINNED_FIRE());
                    }
                }
          
                if (sw.Is(typeof(Flamethrower)))
                {
                    float height = Mathf.Abs(sw.location.level - fALocation.location.level);
                    if (height > 2)
                    {
                        tooltip = Tooltip.TOOLTIP_FLAMETHROWER_LEVELS;
                        canDo = false;
                    }
                    else if (height == 2)
                    {
                        fireGroupFP.SetFPModifier(fALocation, FPModifier.FT_HEIGHT());
                    }
                }
            }
        }
        else
        {
            tooltip = Tooltip.TOOLTIP_FIRE_RANGE;
            canDo = false;
        }
    }

    void SetMMCFirepower(FireGroupFP fireGroupFP, ref bool canDo, ref string tooltip, MMC mmc
        , ref string hint, ref List<Infantry> list, FireAttackTargetLocation fALocation, FireAttack fireAttack)
    {
        //firepower
        float distance = fALocation.location.hex.DistanceFrom(mmc.hex);

        //any attack has to be within double the weapon's range
        if (distance <= (mmc.range * 2))
        {
            //23.721 For the Final Fire Phase the attack must be adjacent and only at half range. 
            if (fireAttack.fireAttackType == FireAttackType.FinalFire && mmc.hasFirstFired)
            {
                if (!(fALocation.location.hex.IsAdjacent(mmc.location.hex) && distance <= mmc.range))
                {
                    tooltip = Tooltip.TOOLTIP_FINAL_FIRE_RANGE;
                    canDo = false;
                }
                else
                {
                    fireGroupFP.SetFPModifier(FPModifier.FP_FIRE());
                }
            }
            //ADVANCE FIRE: the main restriction is the 0.125FP fire
            else if (fireAttack.fireAttackType == FireAttackType.AdvancingFire)
            {
                if (!mmc.isBoundingFire)
                {
                    fireGroupFP.SetFPModifier(FPModifier.ADVANCING_FIRE());
                }
            }
            //firing already once, we are making a protective fire attack :)
            else if (fireAttack.fireAttackType == FireAttackType.FirstFire && mmc.hasFinalFired)
            {
                if (!(fALocation.location.IsADJACENT(mmc.location) && distance <= mmc.range))
                {
                    tooltip = Tooltip.TOOLTIP_FINAL_FIRE_RANGE;
                    canDo = false;
                }
                else
                {
                    fireGroupFP.SetFPModifier(FPModifier.FP_FIRE());
                }
            }
            else if (fireAttack.fireAttackType == FireAttackType.FirstFire && mmc.hasFirstFired)
            {
                //check if there is a KnownEnemyUnit closer to the mmc than the indirect fire victims! (that would not allow 2nd or subsequent firefires)
                if (distance > mmc.range)
                {
                    tooltip = Tooltip.TOOLTIP_SUBSEQUENT_FIRST_FIRE_RANGE;
                    canDo = false;
                }
                else if (DistanceToClosestKnownEnemyUnit(mmc, (int)distance, ww2t.scenario.GetOtherSide(mmc.owner)) < distance)
                {
                    tooltip = Tooltip.TOOLTIP_SUBSEQUENT_FIRST_FIRE_KNOWN_ENEMY;
                    canDo = false;
                }
                else
                {
                    fireGroupFP.SetFPModifier(FPModifier.SUBSEQUENT_FIRST_FIRE());
                }
            }


            //ELR2: costs over distance: can only fire at adjacent / same counters (expensive!) depending on unit type
            if (canDo)
            {
                //A6.21 Point-Blank Range
                //A6.211 All Infantry units and crews may attack at Point Blank Range (A5.6). 
                //A6.212 Same-Hex attacks are allowed. 
                //A6.213 MMC may attack adjacent hexes at a higher level only if they are within their fire range.
                if (distance <= mmc.range)
                {
                    if (fALocation.location == mmc.location)
                    {
                        fireGroupFP.SetFPModifier(fALocation, FPModifier.TPB_FIRE());
                    }
                    else if (fALocation.location.IsADJACENT(mmc.location) 
                        || (fALocation.location.hex.IsAdjacent(mmc.location.hex) && (mmc.location.level > fALocation.location.level || Mathf.Abs(mmc.location.level - fALocation.location.level) == 1)))
                    {
                        fireGroupFP.SetFPModifier(fALocation, FPModifier.PB_FIRE());
                    }
                }
                else
                {
                    fireGroupFP.SetFPModifier(fALocation, FPModifier.LONG_RANGE_FIRE());
                }

                if (mmc.isPinned)
                {
                    fireGroupFP.SetFPModifier(FPModifier.PINNED_FIRE());
                }

                //DASH: dash if we moved last MP and didn't enter a foot path or road
                if (fireAttack.fireAttackType == FireAttackType.FirstFire && fireAttack.fireAttackTarget.movingStack.HasDashedDuringLastMove())
                {
                    Location fLoc = ww2t.map.GetLocationByID(fireAttack.fireAttackTarget.movingStack.dashLocations[0]);
                    Location bLoc = ww2t.map.GetLocationByID(fireAttack.fireAttackTarget.movingStack.dashLocations[2]);

                    LineOfSight losFL = new LineOfSight(ww2t, mmc.location, fLoc);
                    LineOfSight losBL = new LineOfSight(ww2t, mmc.location, bLoc);

                    //check whether dashed from last location was entering a foot path or road => no dash bonus...
                    //having LOS to the old (dash) location also translates to no DASH FP bonus
                    if (!fLoc.hex.IsOpenGroundForMovement() || !losFL.hasLOS)
                    {
                        //dashed from last location was open not foot path / not road...
                        //having LOS to the old (dash) location also translates to no DASH FP bonus
                        if (!bLoc.hex.IsOpenGroundForMovement() || !losBL.hasLOS)
                        {
                            fireGroupFP.SetFPModifier(fALocation, FPModifier.DASH());
                        }
                    }
                }
            }
        }
        else
        {
            tooltip = Tooltip.TOOLTIP_FIRE_RANGE;
            canDo = false;
        }
    }

    LineOfSight DetermineLOS(PlayerCounter pC, FireAttack fireAttack, Location targetLocation)
    {
        LineOfSight los;

        //do they bypass the mmc's hex?
        if (fireAttack.fireAttackTarget.attackedUnitsBypassing)
        {
            //shooting at an arbitrary hex, cannot get cheated LOS at all
            if (fireAttack.fireAttackTarget.hexVertexAimedAt == null)
            {
                //normal shot => impossible, calc on bypassed hex sides => drm
                los = new LineOfSight(ww2t, pC.location, targetLocation, fireAttack.fireAttackTarget.bypassedHexSides);
            }
            //target location is next to LOS hindrance, can get cheat shot if target location center point is on one of our arms
            else
            {
                los = new LineOfSight(ww2t, pC.location, targetLocation, fireAttack.fireAttackTarget.hexVertexAimedAt.worldPos);
            }
        }
        else
        {
            los = new LineOfSight(ww2t, pC.location, targetLocation);
        }

        return los;
    }

    float DistanceToClosestKnownEnemyUnit(Unit u, int maxRadius, string enemy)
    {
        //47.5 Subsequent First Fires are prohibited if any Known Enemy Unit is closer than the Infantry Unit 
        //which desires to make Subsequent First fire.
        int minDistance = maxRadius;
        bool breakNow = false;
        for (int r = 1; r <= maxRadius; r++)
        {
            List<HexCubeCoord> ring = HexCubeCoord.RING(u.hex.cubeCoord, r);
            foreach (HexCubeCoord cube in ring)
            {
                Hex h = ww2t.map.GetHexByCubeCoord(cube);
                if (h != null && !h.IsOffboard() && h.GetUnits(enemy).Count > 0)
                {
                    foreach (Unit u2 in h.GetUnits(enemy))
                    {
                        if (u2.IsKnownEnemy(u))
                        {
                            minDistance = r;
                            breakNow = true;
                            break;
                        }
                    }

                    if (breakNow)
                    {
                        r = maxRadius + 1;
                        break;
                    }
                }
            }
        }
        return minDistance;
    }

    public float GetFPWithLOSOnly(FireAttackTargetLocation l, FireAttackTargetGroup targetGroup)
    {
        float fp = 0;
        foreach (FireGroupFP fireGroupFP in fireGroupFPs)
        {
            fp += fireGroupFP.GetFPWithLOSOnly(this, l, targetGroup);
        }
        return fp;
    }


}

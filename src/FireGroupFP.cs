/*
 * Holds one firing unit's share of a fire group's firepower: a base value, modifiers that apply to
 * every target, and a separate modifier set per target location. FireGroup registers each target
 * location as with or without LOS before setting location-specific modifiers on it. The getters
 * multiply the base value by the unit, location, group and optional target group modifier results.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FireGroupFP
{
    //holds fire power of one unit in a fire group
    float fp;
    FPM fpm;

    /// <summary>
    /// An entry exists only after AddLocationWithLOSTo or AddLocationWithoutLOSTo, so the
    /// location-specific Set and Add calls must follow that registration or the indexer throws.
    /// </summary>
    Dictionary<FireAttackTargetLocation, FPM> locationFPMs;

    bool isUsingAssaultFire;

    List<FireAttackTargetLocation> locationsWithLOSTo;
    List<FireAttackTargetLocation> locationsWithoutLOSTo;

    public FireGroupFP(int playerCounterID_)
    {
        fpm = new FPM();
        locationFPMs = new Dictionary<FireAttackTargetLocation, FPM>();

        locationsWithLOSTo = new List<FireAttackTargetLocation>();
        locationsWithoutLOSTo = new List<FireAttackTargetLocation>();
    }

    public void AddLocationWithLOSTo(FireAttackTargetLocation l)
    {
        locationsWithLOSTo.Add(l);
        // Dictionary.Add throws if the same location is registered twice, with or without LOS.
        locationFPMs.Add(l, new FPM());
    }
    public void AddLocationWithoutLOSTo(FireAttackTargetLocation l)
    {
        locationsWithoutLOSTo.Add(l);
        locationFPMs.Add(l, new FPM());
    }

    public void SetBaseValue(float fp_)
    {
        fp = fp_;
    }

    public void SetFPModifier(FPModifier fpModifier)
    {
        fpm.SetModifier(fpModifier);
    }
    public void AddFPModifier(FPModifier fpModifier)
    {
        fpm.AddModifier(fpModifier);
    }

    public void SetFPModifier(FireAttackTargetLocation l, FPModifier fpModifier)
    {
        locationFPMs[l].SetModifier(fpModifier);
    }
    public void AddFPModifier(FireAttackTargetLocation l, FPModifier fpModifier)
    {
        locationFPMs[l].AddModifier(fpModifier);
    }

    public bool HasFPModifier(string name)
    {
        // Checks the unit-wide set and every location's set; FireGroup uses this to skip assault
        // fire when long range fire was applied.
        return fpm.HasModifier(name) || locationFPMs.Values.Any(locationFPM => locationFPM.HasModifier(name));
    }

    public void SetToAssaultFire()
    {
        isUsingAssaultFire = true;
    }

    public bool IsLocationWithLOSTo(FireAttackTargetLocation l)
    {
        return locationsWithLOSTo.Contains(l);
    }

    public float GetFPWithLOSOnly(FireGroup fireGroup, FireAttackTargetLocation l, FireAttackTargetGroup targetGroup)
    {
        float FP = 0;
        // Locations without LOS give 0 here, while GetFP counts both kinds.
        if (locationsWithLOSTo.Contains(l))
        {
            FP = fp;
            FP *= fpm.result;
            FP *= locationFPMs[l].result;
            FP *= fireGroup.fpm.result;
            if (targetGroup != null)
            {
                FP *= targetGroup.fpm.result;
            }
            if (isUsingAssaultFire)
            {
                // The bonus comes after all multipliers, then rounds up: base 3 with a 0.5 product
                // gives 1.5, plus 1 is 2.5, ceiling 3.
                FP++;
                FP = Mathf.Ceil(FP);
            }
        }
        return FP;
    }

    public float GetFP(FireGroup fireGroup, FireAttackTargetLocation l, FireAttackTargetGroup targetGroup)
    {
        float FP = 0;
        if (locationsWithLOSTo.Contains(l) || locationsWithoutLOSTo.Contains(l))
        {
            FP = fp;
            FP *= fpm.result;
            FP *= locationFPMs[l].result;
            FP *= fireGroup.fpm.result;
            if (targetGroup != null)
            {
                FP *= targetGroup.fpm.result;
            }
            if (isUsingAssaultFire)
            {
                FP++;
                FP = Mathf.Ceil(FP);
            }
        }
        return FP;
    }
}

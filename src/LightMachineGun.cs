/*
 * A support weapon whose constructor copies its fire stats from an SWCapability together with the
 * given nationality, owner and location. It forces spraying fire on at every initialization and
 * has no firepower while malfunctioned or dismantled.
 */
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LightMachineGun : SupportWeapon
{
	public LightMachineGun(){
	}

	public LightMachineGun(string nationality_, string owner_, SWCapability cap, int locationID_){
		nationality = nationality_;
		setupCondition = SetupCondition.DEFAULT();
		owner = owner_;
		variant = cap.variant;
		fp = cap.fp;
        range = cap.range;
        pp = cap.pp;
		rateOfFire = cap.rateOfFire;
        repairNumber = cap.repairNumber;
		breakdownNumber = cap.breakdownNumber;
		removalNumber = cap.removalNumber;
		locationID = locationID_;
	}

	public override void IsInitialized(){
        base.IsInitialized();

        // Set after the base setup has run, so it overrides any stored value.
        sprayingFire = true;
    }

    public override bool HasFirepower()
    {
        if (isMalfunctioned || isDismantled)
        {
            return false;
        }

        return true;
    }
}

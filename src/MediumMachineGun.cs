/*
 * A support weapon that turns on spraying fire at initialization and reports a covered arc
 * whenever one is stored. Nationality changes its behaviour when dismantled: a German gun keeps
 * firepower and switches to fixed values for firepower and range, while other guns lose firepower.
 */
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MediumMachineGun : SupportWeapon
{
	public MediumMachineGun(){
	}

	public MediumMachineGun(string nationality_, string owner_, SWCapability cap, int locationID_)
    {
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
        sprayingFire = true;
    }

	/// <summary>
	/// Returning true here is what makes SupportWeapon.IsInitialized rebuild a stored arc, because
	/// the base class always answers false.
	/// </summary>
	public override bool HasCoveredArc(){
		if(coveredArc == null){
			return false;
		}
		
		return true;
	}

    public override bool HasFirepower()
    {
        if (isMalfunctioned)
        {
            return false;
        }

        // Malfunction is checked first, so a German gun that is both malfunctioned and dismantled
        // still has no firepower. A German gun that is only dismantled keeps it.
        if (nationality == Scenario.NATIONALITY_GERMAN)
        {
            return true;
        }

        if (isDismantled)
        {
            return false;
        }
        return true;
    }

    public override float GetFP()
    {
        // Fixed values replace the copied stats only for a dismantled German gun. GetRange below
        // follows the same rule.
        if (nationality == Scenario.NATIONALITY_GERMAN && isDismantled)
        {
            return 3;
        }
        else
        {
            return fp;
        }
    }

    public override float GetRange()
    {
        if (nationality == Scenario.NATIONALITY_GERMAN && isDismantled)
        {
            return 8;
        }
        else
        {
            return range;
        }
    }
}

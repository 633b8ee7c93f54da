/*
 * Defines a machine-gun support weapon whose firepower and range depend on nationality and
 * dismantled state. A German weapon keeps firing when dismantled, at fixed values of 3 firepower
 * and range 8. Other nationalities have no firepower while dismantled, and any malfunctioned
 * weapon has none.
 */
using UnityEngine;
using Newtonsoft.Json;

public class HeavyMachineGun : SupportWeapon {

	public HeavyMachineGun () : base() {
	}

	public HeavyMachineGun (
		string nationality_,
		string owner_, 
		SWCapability cap, 
		int locationID_
	) : base () {
		this.nationality = nationality_;
		this.setupCondition = SetupCondition.DEFAULT ();
		this.owner = owner_;
		this.variant = cap.variant;
		this.fp = cap.fp;
		this.range = cap.range;
		this.pp = cap.pp;
		this.rateOfFire = cap.rateOfFire;
		this.repairNumber = cap.repairNumber;
		this.breakdownNumber = cap.breakdownNumber;
		this.removalNumber = cap.removalNumber;
		this.locationID = locationID_;
	}

	public override void IsInitialized() {
		base.IsInitialized ();
		// Set after the base initialization, so every initialized instance is marked as spraying
		// fire.
		this.sprayingFire = true;
	}

	/// <summary>
	/// Reports a covered arc only when one has been assigned.
	/// </summary>
	public override bool HasCoveredArc() {
		if (this.coveredArc == null) {
			return false;
		}
		return true;
	}

	public override bool HasFirepower () {
		if (this.isMalfunctioned) {
			return false;
		} else if (nationality == Scenario.NATIONALITY_GERMAN) {
			return true;
		} else if (this.isDismantled) {
			return false;
		}
		return true;
	}

	public override float GetFP () {
		if (nationality == Scenario.NATIONALITY_GERMAN && this.isDismantled) {
			// Dismantled German planted MG
			return 3;
		}
		return fp;
	}

	public override float GetRange () {
		if (nationality == Scenario.NATIONALITY_GERMAN && this.isDismantled) {
			// Dismantled German planted MG
			return 8;
		}
		return range;
	}
}

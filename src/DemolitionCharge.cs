/*
 * Defines a support weapon whose stats are copied from a capability record when it is built, and
 * which always reports firepower. On top of the inherited state it adds flags for placement and
 * for capture.
 */
using UnityEngine;
using Newtonsoft.Json;

public class DemolitionCharge : SupportWeapon {

	public bool isOperablyPlaced = false;
	public bool isIntendedToPlace = false;
	public int placedLocation = 0;
	// For captured DCs
	public bool ownerWasCX = false;
	public bool ownerWasElite  = false;
	public bool dcWasCaptured = false;

	public DemolitionCharge () : base() {
	}

	/// <summary>
	/// Unlike the parameterless constructor, this one fills nationality, owner, location and every
	/// capability stat, and gives the weapon a default setup condition.
	/// </summary>
	public DemolitionCharge (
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
	}

	public override bool HasFirepower() {
		return true;
	}
}

/*
 * Smoke with a fixed strength and height of 2. It registers with its location on initialization
 * and unregisters before base removal.
 */
using UnityEngine;
using UnityEngine.UI;


public class SmokeGrenade : Smoke {
	
	public SmokeGrenade() {
		
	}
	
	
	public SmokeGrenade(int locationID_) {
		locationID = locationID_;
		strength = 2;
		height = 2;
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
		location.AddSmokeGrenade(this);
		Refresh();
	}
	
	
	public override void Remove() {
		location.RemoveSmokeGrenade();
		base.Remove();
	}
}

/*
 * A sniper counter for one side, first located at its hex's default location and later moved by
 * Place. Killing it lowers that side's scenario SAN value.
 */
using UnityEngine;


public class Sniper : PlayerCounter {
	public bool isPlaced;
	public bool isPinned;
	
	
	public Sniper() {
		
	}
	
	
	public Sniper(string nationality_, string owner_, Hex h_) {
		nationality = nationality_;
		owner = owner_;
		locationID = h_.GetLocation().id;
	}
	
	
	public void Place(Location l) {
		isPlaced = true;
		SetLocation(l);
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
	}


	public void KillInAction() {
		// Any owner other than the attacker counts as the defender.
		if (owner == Scenario.SCENARIO_ATTACKER) {
			ww2t.scenario.sanAttacker--;
		} else {
			ww2t.scenario.sanDefender--;
		}
	}


	public void Pin() {
		isPinned = true;
	}
}

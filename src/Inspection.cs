/*
 * Keeps the current inspection selection, which is either one hex or a set of player counters
 * gathered from hex locations. After each change it passes this object to vM.Display under a
 * display name. Command methods parse string coordinates, look the hex up on the map, and ignore
 * coordinates that return no hex. Adding a hex toggles its locations: a location already collected
 * is dropped along with its counters. The attacker and defender displays only open once counters
 * from two sides have been collected.
 */
using UnityEngine;
using System.Collections.Generic;


public class Inspection : AbstractFact
{
	public List<Hex> hexes;
	public List<PlayerCounter> playerCounters;
	/// <summary>
	/// Locations whose counters are in playerCounters; a second add of the same location removes
	/// it, and Refresh uses this list to rebuild the selection.
	/// </summary>
	public List<Location> playerCounterLocations;
	/// <summary>
	/// Distinct owners of the collected counters; a count of 2 gates the attacker and defender
	/// displays.
	/// </summary>
	public List<string> playerSidesInspected;

	public Inspection()
	{
		priority = 50;
		playerCounters = new List<PlayerCounter>();
		playerCounterLocations = new List<Location>();
		playerSidesInspected = new List<string>();
		hexes = new List<Hex>();
	}


	public override void IsInitialized()
	{
		base.IsInitialized();
		vM.Log("Inspection created");
	}
	

	public void Clear()
	{
		ClearState();
		vM.Display("Inspect", new object[]{this});
	}
	
	/// <summary>
	/// Re-gathers counters from the remembered locations so the selection follows counters that
	/// entered or left them; with nothing selected it only redisplays.
	/// </summary>
	public void Refresh()
	{
		if( playerCounters.Count > 0 ) {
			// Locations need to be reduced
			List<Location> lList = new List<Location>(playerCounterLocations);
			// The copy is iterated because AddPlayerCounters appends to playerCounterLocations,
			// which would otherwise change during the foreach.
			playerCounterLocations.Clear();
			
			playerCounters.Clear();
			playerSidesInspected.Clear();
			
			foreach( Location l in lList ) {
				AddPlayerCounters(l);
			}
		}
		vM.Display("Inspect", new object[]{this});
	}


	private void ClearState()
	{
		hexes.Clear();
		playerCounterLocations.Clear();
		playerCounters.Clear();
		playerSidesInspected.Clear();
	}

	
	/// <summary>
	/// int.Parse throws on non-numeric coordinates; a null hex from the map does nothing.
	/// </summary>
	public void Command_InspectHex(string actor, string x_, string y_)
	{
		int x = int.Parse(x_);
		int y = int.Parse(y_);
		Hex inspectHex = ww2t.map.GetHex(x, y);
		if (inspectHex != null) {
			InspectHex(inspectHex);
		}
	}

	public void Command_InspectPlayerCountersNew(string actor, string x_, string y_)
	{
		int x = int.Parse(x_);
		int y = int.Parse(y_);
		Hex inspectHex = ww2t.map.GetHex(x, y);
		if (inspectHex != null) {
			InspectPlayerCountersNew(inspectHex);
		}
	}
	
	public void Command_InspectPlayerCountersAdd(string actor, string x_, string y_)
	{
		int x = int.Parse(x_);
		int y = int.Parse(y_);
		Hex inspectHex = ww2t.map.GetHex(x, y);
		if (inspectHex != null) {
			InspectPlayerCountersAdd(inspectHex);
		}
	}

	public void Command_InspectCountersAttacker(string actor)
	{
		// Only shown when counters from exactly two sides are collected.
		if (playerSidesInspected.Count == 2) {
			vM.Display("InspectCountersAttacker", new object[]{this});
		}
	}
	
	public void Command_InspectCountersDefender(string actor)
	{
		if (playerSidesInspected.Count == 2) {
			vM.Display("InspectCountersDefender", new object[]{this});
		}
	}

  
	public void InspectHex(Hex h)
	{
		hexes.Clear();
		hexes.Add(h);
		vM.Display("Inspect", new object[]{this});


	}


	/// <summary>
	/// Starts a fresh counter selection from one hex, then opens the side view for the GUI actor
	/// when two sides are present.
	/// </summary>
	public void InspectPlayerCountersNew(Hex h)
	{
		playerCounterLocations.Clear();
		playerCounters.Clear();
		playerSidesInspected.Clear();
		
		AddPlayerCounters(h);

		if( playerCounters.Count > 0 ) {
			// The owner of the last collected counter is passed so the display can show that
			// nationality.
			vM.Display("InspectNewNationality", new object[]{this, playerCounters[playerCounters.Count-1].owner});
		} else {
			vM.Display("Inspect", new object[]{this});
		}
		
		if (this.playerSidesInspected.Count == 2) {
			if( ww2t.scenario.attacker == ww2t.guiActor ) {
				vM.Display ("InspectCountersAttacker", new object[]{this});
			} else {
				vM.Display ("InspectCountersDefender", new object[]{this});
			}
		}
	}


	/// <summary>
	/// Unlike the New variant, keeps the existing selection and toggles this hex's locations in or
	/// out.
	/// </summary>
	public void InspectPlayerCountersAdd(Hex h)
	{
		AddPlayerCounters(h);

		if( playerCounters.Count > 0 ) {
			vM.Display("InspectNewNationality", new object[]{this, playerCounters[playerCounters.Count-1].owner});
		} else {
			vM.Display("Inspect", new object[]{this});
		}
	}


	// Called by both Inspect and Add/Remove commands
	private void AddPlayerCounters(Hex h)
	{
		// Example: adding the same hex twice collects its locations' counters the first time and
		// removes them the second time.
		foreach(Location l in h.locations) {
			if( !playerCounterLocations.Contains(l) ) {
				AddPlayerCounters(l);
			} else {
				// Already exists, so new shows HQ, add removes
				playerCounterLocations.Remove(l);
				RemovePlayerCounters(l);
			}
		}
	}


	private void AddPlayerCounters(Location l)
	{
		foreach( PlayerCounter p in l.GetPlayerCounters() ) {
			// Skips counters already collected, so a counter reached through two locations is
			// listed once.
			if( !playerCounters.Contains(p) ) {
				playerCounters.Add(p);
				if( !playerSidesInspected.Contains(p.owner) ) {
					playerSidesInspected.Add(p.owner);
				}
				if( !playerCounterLocations.Contains(p.location) ) {
					playerCounterLocations.Add(l);
				}
			}
		}
	}


	private void RemovePlayerCounters(Location l)
	{
		foreach( PlayerCounter p in l.GetPlayerCounters() ) {
			if( playerCounters.Contains(p) ) {
				playerCounters.Remove(p);
			}
		}
	}
}

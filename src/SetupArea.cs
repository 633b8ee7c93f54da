/*
 * A map counter spanning several locations, used as an area where units may be set up. On
 * initialization it registers with every listed location and gathers the distinct hexes they lie
 * in. Removal unregisters it from the same locations. Refresh draws it only in the scenario editor
 * or in a scenario's setup phase, while Show draws it in any mode.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class SetupArea : MapCounter {
	public List<int> locationIDs;
	public int concealmentPoints;
	public List<int> locationsWithConcealedUnits;
	/// <summary>
	/// Runtime-only; it is rebuilt in IsInitialized.
	/// </summary>
	[XmlIgnore] public List<Hex> hexes;
	
	
	public SetupArea() {
		
	}
	
	
	public SetupArea(List<int> locationIDs_) {
		// Copies the list. The first ID becomes the counter's own location, so the list must not
		// be empty.
		locationIDs = new List<int>(locationIDs_);
		locationID = locationIDs[0];
	}
	
	
	public SetupArea(List<Location> locations_) {
		locationIDs = new List<int>();
		foreach (Location location in locations_) {
			locationIDs.Add(location.id);
		}
		locationID = locationIDs[0];
	}


	public override void IsInitialized() {
		base.IsInitialized();
		// Each hex is listed once, even when several of its locations are in the area.
		hexes = new List<Hex>();
		foreach (int areaLocationID in locationIDs) {
			Location location = ww2t.map.GetLocationByID(areaLocationID);
			location.AddSetupArea(this);
			if (!hexes.Contains(location.hex)) {
				hexes.Add(location.hex);
			}
		}
		// No constructor sets this list, so it is created here when it is missing.
		if (locationsWithConcealedUnits == null) {
			locationsWithConcealedUnits = new List<int>();
		}
	}


	public override void Refresh() {
		if (ww2t.ww2tmode == WW2TMode.ScenarioEditor
			|| (ww2t.ww2tmode == WW2TMode.Scenario
				&& ww2t.scenario.phaseName == Scenario.PHASE_NAME_SETUP)) {
			base.Refresh();
		}
	}


	public override void Show() {
		// Calls base.Refresh directly, bypassing the mode check in this class's Refresh.
		base.Refresh();
	}


	public override void Hide() {
		vM.Display("HideCounter", new object[] { this });
	}
	
	
	public override void Remove() {
		foreach (int locationID in locationIDs) {
			Location location = ww2t.map.GetLocationByID(locationID);
			location.RemoveSetupArea(this);
		}
		base.Remove();
	}
	
	
	public void Select(string actor) {
		vM.Display("SelectSetupArea", new object[] { this, actor });
	}
	
	
	public void Deselect(string actor) {
		vM.Display("DeselectSetupArea", new object[] { this, actor });
	}
}

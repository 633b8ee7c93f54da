/*
 * Represents a piece placed at a map location, saved as XML with its location kept only as
 * locationID. IsInitialized first works out the counter's base drawing order from its type, then
 * looks up locationID on the map and calls SetLocation. SetLocation moves the counter out of its
 * old hex's counter list into the new hex's list and asks the view to redraw it. The draw order
 * adds a per-hex stack offset to that base, and the screen position is the hex centre plus a
 * per-type offset.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


[XmlInclude(typeof(MapCounter))]
[XmlInclude(typeof(PlayerCounter))]
public class Counter : AbstractFact {
	public static int NONE = -1;
	public int id;
	public int locationID;
	public int sorting;
	public bool isRemoved;
	/// <summary>
	/// Left out of XML, so after loading these stay null until IsInitialized rebuilds them from
	/// locationID.
	/// </summary>
	[XmlIgnore] public Hex hex;
	[XmlIgnore] public Location location;
	
	
	/// <summary>
	/// Base draw order keyed by the full type name string; several types share a value, for example
	/// HalfSquad and Dummy at 11000.
	/// </summary>
	public static Dictionary<string, int> SORTING_ORDER = new Dictionary<string, int> {
		{typeof(SupportWeapon).ToString(), 13000},
		{typeof(Dummy).ToString(), 11000},
		{typeof(HalfSquad).ToString(), 11000},
		{typeof(Squad).ToString(), 12000},
		{typeof(Leader).ToString(), 14000},
		{typeof(Sniper).ToString(), 4000},
		{typeof(ResidualFirepower).ToString(), 5000},
		{typeof(SmokeGrenade).ToString(), 5005},
		{typeof(SetupArea).ToString(), 4000}
	};
	
	
	/// <summary>
	/// Offsets from the hex centre; the single PlayerCounter entry covers every PlayerCounter
	/// subclass.
	/// </summary>
	public static Dictionary<string, Vector2> POSITION_IN_HEX = new Dictionary<string, Vector2> {
		{typeof(PlayerCounter).ToString(), new Vector2(0.195f, 0.15f)},
		{typeof(ResidualFirepower).ToString(), new Vector2(-0.195f, -0.175f)},
		{typeof(SetupArea).ToString(), new Vector2(-0.195f, -0.175f)},
		{typeof(SmokeGrenade).ToString(), new Vector2(0.195f, -0.175f)}
	};
	
	
	public Counter() {
		
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
		SetSorting();
		// This local hex hides the field; the field is only set inside SetLocation.
		Hex hex = ww2t.map.GetHexByLocationID(locationID);
		SetLocation(hex.GetLocation(locationID));
	}
	
	
	/// <summary>
	/// Only marks the counter and redraws it; the counter stays in its hex's list.
	/// </summary>
	public override void Remove() {
		isRemoved = true;
		vM.Display("RefreshCounter", new object[] { this });
	}
	
	
	public virtual void Refresh() {
		vM.Display("RefreshCounter", new object[] { this });
	}
	

	public virtual void Show() {
		vM.Display("RefreshCounter", new object[] { this });
	}


	public virtual void Hide() {
	}
	
	
	public virtual void SetLocation(Location location_) {
		// On first placement hex is still null, so there is nothing to detach.
		if (hex != null) {
			hex.RemoveCounter(this);
		}
		hex = location_.hex;
		location = location_;
		locationID = location.id;
		hex.AddCounter(this);
		Refresh();
	}
	
	
	public virtual Vector2 GetPositionInHex() {
		Vector2 position;
		// Any other type must have an exact key in POSITION_IN_HEX, or the dictionary lookup
		// throws.
		if (Is(typeof(PlayerCounter))) {
			position = POSITION_IN_HEX[typeof(PlayerCounter).ToString()];
		}
		else {
			position = POSITION_IN_HEX[this.GetType().ToString()];
		}
		return new Vector2(hex.xCenter + position.x, hex.yCenter + position.y);
	}
	
	
	public virtual int GetSorting() {
		int stack = 0;
		if (hex != null) {
			// The hex supplies an offset for this counter within its stack, so counters in the
			// same hex draw in a set order.
			stack = hex.GetCounterSorting(this);
		}
		return sorting + stack;
	}
	
	
	private void SetSorting() {
		int sort = 0;
		if (Is(typeof(SupportWeapon))) {
			sort = SORTING_ORDER[typeof(SupportWeapon).ToString()];
			SupportWeapon supportWeapon = (SupportWeapon)this;
			sort += ww2t.nationalCapabilitiesChart
				.GetSWCapability(supportWeapon.nationality, supportWeapon.GetType().ToString(), supportWeapon.variant)
				.sorting;
		}
		else if (Is(typeof(HalfSquad))) {
			sort = SORTING_ORDER[typeof(HalfSquad).ToString()];
			HalfSquad halfSquad = (HalfSquad)this;
			sort += ww2t.nationalCapabilitiesChart
				.GetMMCCapability(halfSquad.nationality, halfSquad.clazz, halfSquad.GetType().ToString(), halfSquad.variant)
				.sorting;
		}
		else if (Is(typeof(Squad))) {
			sort = SORTING_ORDER[typeof(Squad).ToString()];
			Squad squad = (Squad)this;
			sort += ww2t.nationalCapabilitiesChart
				.GetMMCCapability(squad.nationality, squad.clazz, squad.GetType().ToString(), squad.variant)
				.sorting;
		}
		else if (Is(typeof(Leader))) {
			sort = SORTING_ORDER[typeof(Leader).ToString()];
			Leader leader = (Leader)this;
			// Example: morale 8 and leadershipDRM -1 give 300 + (2*20 + 2) = 342, so sorting is
			// 14342.
			sort += 300 + ((leader.morale - 6) * 20 - leader.leadershipDRM*2);
		}
		else if (Is(typeof(Dummy))) {
			sort = SORTING_ORDER[typeof(Dummy).ToString()];
		}
		else if (Is(typeof(Sniper))) {
			sort = SORTING_ORDER[typeof(Sniper).ToString()];
		}
		else if (Is(typeof(ResidualFirepower))) {
			sort = SORTING_ORDER[typeof(ResidualFirepower).ToString()];
		}
		else if (Is(typeof(SmokeGrenade))) {
			sort = SORTING_ORDER[typeof(SmokeGrenade).ToString()];
		}
		else if (Is(typeof(SetupArea))) {
			sort = SORTING_ORDER[typeof(SetupArea).ToString()];
		}
		// A type matching none of the branches keeps a sorting of 0.
		sorting = sort;
	}
}

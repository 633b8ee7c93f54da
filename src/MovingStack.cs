/*
 * Tracks one stack of units as it moves step by step through locations, recording for each step
 * the MF spent, any bypassed hexsides, and which defender units and support weapons fired at it.
 * Parallel lists indexed by step hold this state. Move, Bypass, Dash, Search, Advance, PlaceSmoke,
 * RecoverSW and PlaceDC each append a bypass entry and then go through MoveInternal, which appends
 * the location, the MF and the fired-upon entries, redraws the path and makes adjacent broken
 * defenders desperate again. Rout and LowCrawl append the location and MF themselves and skip
 * those checks. Only the ID lists are serialized, so IsInitialized must run after loading to
 * rebuild the unit and path object lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

public class MovingStack  : AbstractFact
{

	public bool hasMoveEnded = false;
	public bool hasAssaultMoved = false;

	/// <summary>
	/// One entry per path step, starting with 0 for the starting location, so mfSpent[k] is the MF
	/// of the step that reached path[k].
	/// </summary>
	public List<float> mfSpent;
	public float smokePlacedMF;
	/// <summary>
	/// Running total of MF spent by PlaceSmoke and RecoverSW; smokePlacedMF counts only the smoke
	/// part.
	/// </summary>
	public float nonMovementMF;

	/// <summary>
	/// For each step, one list of defender unit IDs and a parallel list of shot counts at the same
	/// positions; each MoveInternal step adds a new entry.
	/// </summary>
	public List<List<int>> firedUponByDefenderUnitShots;
	public List<List<int>> firedUponByDefenderSupportWeaponShots;
	public List<List<int>> firedUponByDefenderUnit;
	public List<List<int>> firedUponByDefenderSupportWeapon;
	/// <summary>
	/// Indexed like path: entry k holds the Direction values, as ints, of the hexsides bypassed on
	/// the step to path[k], and entry 0 belongs to the start.
	/// </summary>
	public List<List<int>> bypassedHexSides;
	public List<int> bypassDirections;
	public List<int> unitIDs;
	public List<int> locationIDs;
	/// <summary>
	/// Origin, road and target location IDs, three per dash; only Move clears them.
	/// </summary>
	public List<int> dashLocations;

	/// <summary>
	/// Object forms of unitIDs and locationIDs, not serialized; IsInitialized rebuilds them.
	/// </summary>
	[XmlIgnore]
	private List<Unit> units;
	[XmlIgnore]
	private List<Location> path;




	/// <summary>
	/// Leaves every list null, so locationIDs and unitIDs must be filled in before IsInitialized
	/// runs.
	/// </summary>
	public MovingStack()
	{
	}


	/// <summary>
	/// Seeds the step-aligned lists with the start: its location ID, 0 MF and an empty bypass
	/// entry. The fired-upon lists start empty and get their first entry on the first MoveInternal
	/// step, and units and path stay null until IsInitialized.
	/// </summary>
	public MovingStack(Location startingLocation_)
	{
		mfSpent = new List<float>();
		mfSpent.Add(0.0f);
		smokePlacedMF = 0.0f;
		nonMovementMF = 0.0f;

		firedUponByDefenderUnit = new List<List<int>>();
		firedUponByDefenderUnitShots = new List<List<int>>();
		firedUponByDefenderSupportWeapon = new List<List<int>>();
		firedUponByDefenderSupportWeaponShots = new List<List<int>>();
		bypassedHexSides = new List<List<int>>();
		bypassDirections = new List<int>();
		dashLocations = new List<int>();
		unitIDs = new List<int>();
		locationIDs = new List<int>();
		locationIDs.Add(startingLocation_.id);
		bypassedHexSides.Add(new List<int>());
	}


	public override void IsInitialized()
	{
		base.IsInitialized();

		units = new List<Unit>();
		path = new List<Location>();

		// Location IDs are looked up directly; unit IDs whose counter lookup returns null are
		// dropped, so units can be shorter than unitIDs.
		foreach( int id in locationIDs ) {
			path.Add(ww2t.map.locationByID[id]);
		}
		foreach( int id in unitIDs ) {
			Unit u = (Unit)ww2t.scenario.GetCounterByID(id);
			if( u != null) units.Add(u);
		}
	}



	public override void Remove()
	{
		base.Remove();
	}


	public void AddUnit(Unit u)
	{
		units.Add(u);
		unitIDs.Add(u.id);
	}


	public void RemoveUnit(Unit u)
	{
		units.Remove(u);
		unitIDs.Remove(u.id);

		// Clearing only removes the path display; the recorded path and lists are kept.
		if (units.Count == 0) {
			Clear();
		}
	}

	
	/// <summary>
	/// True as soon as one infantry unit is neither broken nor pinned; non-infantry units never
	/// count.
	/// </summary>
	public bool ContainsMoveableUnits()
	{
		bool result = false;
		foreach(Unit unit in units) {
			if( unit.Is(typeof(Infantry)))
			{
				Infantry infantry = (Infantry)unit;
				if( !infantry.isBroken && !infantry.isPinned ) {
					result = true;
					break;
				}
			}
		}
		return result;
	}
	
	
	/// <summary>
	/// An empty stack counts as a dummy stack.
	/// </summary>
	public bool IsDummyStack()
	{
		bool result = true;
		foreach(Unit unit in units) {
			if( !unit.Is(typeof(Dummy)) ) {
				result = false;
				break;
			}
		}
		return result;
	}
	
	
	public List<Unit> GetUnits()
	{
		return units;
	}


	/// <summary>
	/// Takes the minimum over the units, so the slowest unit limits the stack; units with 4 and 6
	/// give 4. 1000 is only the start value, and an empty stack returns 0.
	/// </summary>
	public float GetMaxMFRemaining()
	{
		float mf = 1000.0f;

		foreach(Unit u in units) {
			mf = Mathf.Min(mf, u.GetMFWithWouldBeBonuses());
		}
		if( mf == 1000.0f ) mf = 0;

		return mf;
	}


	/// <summary>
	/// True only when exactly one step has been taken and its MF equals all non-movement MF. For
	/// example, a first PlaceSmoke of 1 MF gives mfSpent [0,1] and nonMovementMF 1.
	/// </summary>
	public bool HasSpentNonMovementMFOnly()
	{
		bool result = false;
		if( GetLastMFSpent() == nonMovementMF && mfSpent.Count == 2 ) {
			result = true;
		}
		return result;
	}

	
	/// <summary>
	/// Makes the stack match unitList, not adding and also dropping any unit that is KIA or
	/// removed.
	/// </summary>
	public void SyncUnits(List<Unit> unitList)
	{
		foreach (Unit u in unitList) {
			if (!units.Contains(u) && !u.isKIA && !u.isRemoved) {
				AddUnit(u);
			}
		}
		
		// Iterates over a copy because RemoveUnit changes units.
		foreach (Unit u in units.ToArray()) {
			if (!unitList.Contains(u) || u.isKIA || u.isRemoved) {
				RemoveUnit(u);
			}
		}

		if (units.Count == 0) {
			Clear();
		}
	}

	
	public List<Location> GetPath()
	{
		return path;
	}


	/// <summary>
	/// Stores the bypassed hexsides' directions in the entry just added for this step, then moves
	/// to location.
	/// </summary>
	public void Bypass(Location location, List<HexSide> hexSides, int direction, float mf)
	{
		hasAssaultMoved = false;

		AdvanceBypassList();
		bypassDirections.Add(direction);
		List<int> l = bypassedHexSides[bypassedHexSides.Count-1];
		foreach( HexSide hs in hexSides ) {
			l.Add((int)hs.direction);
		}
		MoveInternal(location, mf);
	}


	/// <summary>
	/// Only the road location enters the path, while all three locations go into dashLocations.
	/// </summary>
	public void Dash(Location originLocation, Location roadLocation, Location dashTargetLocation, float mf)
	{
		hasAssaultMoved = false;
		AdvanceBypassList();
		dashLocations.Add(originLocation.id);
		dashLocations.Add(roadLocation.id);
		dashLocations.Add(dashTargetLocation.id);
		MoveInternal(roadLocation, mf);
	}


	/// <summary>
	/// Assault status is worked out again from the units' isAssaulting, and the dash history is
	/// cleared.
	/// </summary>
	public void Move(Location location, float mf)
	{
		DetermineHasAssaultMoved(); 

		AdvanceBypassList();
		dashLocations.Clear();
		MoveInternal(location, mf);
	}

	public void Search(Location location, float mf)
	{
		hasAssaultMoved = false;

		AdvanceBypassList();
		MoveInternal(location, mf);
	}

	public void PlaceSmoke(Location location, float mf)
	{
		DetermineHasAssaultMoved(); 

		AdvanceBypassList();
		smokePlacedMF += mf;
		nonMovementMF += mf;
		MoveInternal(location, mf);
	}

	
	public void RecoverSW(Location location, float mf)
	{
		DetermineHasAssaultMoved(); 

		AdvanceBypassList();
		nonMovementMF += mf;
		MoveInternal(location, mf);
	}

	
	public void PlaceDC(Location location, Location targetLocation, float mf)
	{
		DetermineHasAssaultMoved(); 

		AdvanceBypassList();
		MoveInternal(location, mf);
	}

	public void Advance(Location location, float mf)
	{
		hasAssaultMoved = false;

		AdvanceBypassList();
		ShowEvent("Advance "+ GetLastLocation().hex.x +","+ GetLastLocation().hex.y +" to "+ location.hex.x +","+ location.hex.y, location, mf);
		MoveInternal(location, mf);
	}
	
	
	/// <summary>
	/// True only if every unit is assaulting; an empty stack gives true.
	/// </summary>
	private void DetermineHasAssaultMoved()
	{
		hasAssaultMoved = true;
		
		foreach(Unit u in units) {
			if( !u.isAssaulting ) {
				hasAssaultMoved = false;
				break;
			}
		}
	}


	/// <summary>
	/// Runs after AdvanceBypassList so that bypassedHexSides stays the same length as path.
	/// </summary>
	private void MoveInternal(Location location, float mf)
	{
		path.Add(location);
		locationIDs.Add(location.id);
		mfSpent.Add(mf);
		AdvanceFiredUponLists();
		vM.Display("ShowMovingStackPath", new object[] { this });
		TestForBrokenUnitsADJACENTToBecomeDM();
	}


	private void AdvanceBypassList()
	{
		bypassedHexSides.Add(new List<int>());
	}


	private void AdvanceFiredUponLists()
	{
		firedUponByDefenderUnit.Add(new List<int>());;
		firedUponByDefenderUnitShots.Add(new List<int>());;
		firedUponByDefenderSupportWeapon.Add(new List<int>());;
		firedUponByDefenderSupportWeaponShots.Add(new List<int>());;
	}


	/// <summary>
	/// Appends the location and MF directly instead of calling MoveInternal. No fired-upon entry is
	/// added, so shots recorded afterwards land in the previous step's entry, and no DM test runs.
	/// </summary>
	public void Rout(Location location, float mf)
	{
		AdvanceBypassList();

		Location from = GetLastLocation();
		path.Add(location);
		locationIDs.Add(location.id);
		mfSpent.Add(mf);
		ShowEvent("Rout "+ from.hex.x +","+ from.hex.y +" to "+ location.hex.x +","+ location.hex.y, location, mf);

		vM.Display("ShowMovingStackPath", new object[] { this });
	}


	/// <summary>
	/// Works the same as Rout apart from the event text.
	/// </summary>
	public void LowCrawl(Location location, float mf)
	{
		AdvanceBypassList();
		
		Location from = GetLastLocation();
		path.Add(location);
		locationIDs.Add(location.id);
		mfSpent.Add(mf);
		ShowEvent("Low Crawl "+ from.hex.x +","+ from.hex.y +" to "+ location.hex.x +","+ location.hex.y, location, mf);

		vM.Display("ShowMovingStackPath", new object[] { this });
	}


	/// <summary>
	/// The event shows the movement text, the acting side's nationality and the MF on one line,
	/// then each unit ID on the next.
	/// </summary>
	private void ShowEvent(string movementType, Location l, float mf)
	{
		ViewEvent viewEvent = new ViewEvent(l);
		viewEvent.AddLine();
		viewEvent.AddValue( movementType, Color.black );
		viewEvent.AddValue( ww2t.scenario.GetNationalityBySide( ww2t.scenario.actor ), Color.blue);
		viewEvent.AddValue( mf.ToString() +" MF", Color.red);
		viewEvent.AddLine();
		viewEvent.AddValue("Units");
		foreach(Unit u in units) {
			viewEvent.AddValue(" #"+ u.id, Color.magenta);
		}
		ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
	}


	/// <summary>
	/// Checks every location in the hexes at distance 1 that IsADJACENT reports as adjacent to the
	/// newly entered location. It also checks the locations directly above and below through
	/// stairwells in the same hex.
	/// </summary>
	private void TestForBrokenUnitsADJACENTToBecomeDM()
	{
		Location l = path[path.Count-1];
		List<HexCubeCoord> ringCoords = HexCubeCoord.RING(l.hex.cubeCoord, 1);
		foreach(HexCubeCoord ring in ringCoords) {
			Hex ringHex = ww2t.map.GetHexByCubeCoord(ring.x, ring.y, ring.z);
			if( ringHex != null ) {
				foreach( Location ringLocation in ringHex.locations ) {
					if( ringLocation.IsADJACENT(l) ) {
						TestInfantryInLocationToBecomeDM(ringLocation);
					}
				}
			}
		}
		if( l.HasStairwellUp() ) {
			TestInfantryInLocationToBecomeDM( l.hex.GetLocationByTypeAndLevel(l.type, l.level+1) );
		}
		if( l.HasStairwellDown() ) {
			TestInfantryInLocationToBecomeDM( l.hex.GetLocationByTypeAndLevel(l.type, l.level-1) );
		}
	}


	/// <summary>
	/// Only the defender's broken infantry that are not already in desperation morale are set to DM
	/// and logged.
	/// </summary>
	private void TestInfantryInLocationToBecomeDM(Location l)
	{
		List<Unit> enemyUnits = l.GetUnits(ww2t.scenario.defender);
		foreach( Unit enemyUnit in enemyUnits ) {
			if( enemyUnit.Is(typeof(Infantry)) ) {
				Infantry enemyInfantry = (Infantry)enemyUnit;
				if( enemyInfantry.isBroken ) {
					if( !enemyInfantry.isDesperationMorale ) {
						enemyInfantry.DM();
						vM.Log("Enemy Infantry #"+ enemyInfantry.id +" ADJACENT became DM again");
					}
				}
			}
		}
	}


	/// <summary>
	/// Units in an external or base location are moved to the center location of the first such
	/// unit's hex, and that location and side are kept for the concealment check.
	/// </summary>
	public void EndMove()
	{
		hasMoveEnded = true;

		bool hasMovedInternally = false;
		Location internalLocation = null;
		string nat = string.Empty;
		foreach(Unit u in units) {
			if( u.location.type == Location.TYPE_EXTERNAL || u.location.type == Location.TYPE_BASE ) {
				if( !hasMovedInternally ) {
					hasMovedInternally = true;
					internalLocation = u.location.hex.GetLocation(Location.TYPE_CENTER);
					nat = ww2t.scenario.GetOtherSide(u.owner);
				}
				u.SetLocation(internalLocation);
			}
			u.EndMove();
			u.Refresh();
		}

		// Breaking Cover
		if( hasMovedInternally ) {
			// Concealed units of the side opposite the first moved unit's owner, in that center
			// location, lose concealment.
			foreach(Unit enemy in internalLocation.GetUnits(nat)) {
				if( enemy.IsConcealed() ) {
					enemy.Unconceal();
					enemy.Refresh();
					ww2t.game.vM.Log("Unit # "+ enemy.id +" loses its concealment due to Bypassing unit ending its move in same Location");
				}
			}
		}
	}


	public Location GetLastLocation()
	{
		return path[path.Count-1];
	}


	public bool IsOffboard()
	{
		return GetLastLocation().terrain.Is(typeof(Offboard));
	}


	public float GetLastMFSpent()
	{
		return mfSpent[mfSpent.Count-1];
	}


	/// <summary>
	/// ix indexes path, so the hexsides are looked up on the hex of path[ix], the location reached
	/// by that step.
	/// </summary>
	public List<HexSide> GetBypassedHexSides(int ix)
	{
		List<HexSide> l = new List<HexSide>();
		foreach( int i in bypassedHexSides[ix] ) {
			l.Add( path[ix].hex.GetHexSideByDirection((Direction)i) );
		}
		return l;
	}


	/// <summary>
	/// Needs HasBypassedDuringLastMove to be true; returns the last hexside direction recorded for
	/// the latest step.
	/// </summary>
	public Direction GetDirectionOfLastBypassedHexSide()
	{
		List<int> a = bypassedHexSides[bypassedHexSides.Count-1];
		return (Direction)(a[a.Count-1]);
	}


	public int GetDirectionOfLastBypass()
	{
		return bypassDirections[bypassDirections.Count-1];
	}


	public bool HasBypassedDuringLastMove()
	{
		return bypassedHexSides[bypassedHexSides.Count-1].Count > 0 ? true : false;
	}


	/// <summary>
	/// True for any dash since the last Move, because only Move clears dashLocations.
	/// </summary>
	public bool HasDashedDuringLastMove()
	{
		return dashLocations.Count > 0 ? true : false;
	}


	public List<int> GetBypassedHexSidesOfLastMove()
	{
		return bypassedHexSides[bypassedHexSides.Count-1];
	}


	/// <summary>
	/// The latest fired-upon entry keeps IDs and counts at matching positions. A first shot appends
	/// the ID with 0 and then sets it to 1, and a second shot sets it to 2.
	/// </summary>
	public void FiredUponBy(Unit u)
	{
		int i = firedUponByDefenderUnit.Count-1; 
		List<int> firedUponByDefenderUnitList = firedUponByDefenderUnit[i];
		int shots = 0;
		if( firedUponByDefenderUnitList.Contains(u.id) ) {
			shots = firedUponByDefenderUnitShots[i][ firedUponByDefenderUnitList.IndexOf(u.id) ];
		} else {
			firedUponByDefenderUnitList.Add(u.id);
			firedUponByDefenderUnitShots[i].Add(0);
		}
		shots+=1;
		firedUponByDefenderUnitShots[i][ firedUponByDefenderUnitList.IndexOf(u.id) ] = shots;
	}


	public void FiredUponBy(SupportWeapon sw)
	{
		int i = firedUponByDefenderSupportWeapon.Count-1; 
		List<int> firedUponByDefenderSupportWeaponList = firedUponByDefenderSupportWeapon[i];
		int shots = 0;
		if( firedUponByDefenderSupportWeaponList.Contains(sw.id) ) {
			shots = firedUponByDefenderSupportWeaponShots[i][ firedUponByDefenderSupportWeaponList.IndexOf(sw.id) ];
		} else {
			firedUponByDefenderSupportWeaponList.Add(sw.id);
			firedUponByDefenderSupportWeaponShots[i].Add(0);
		}
		shots+=1;
		firedUponByDefenderSupportWeaponShots[i][ firedUponByDefenderSupportWeaponList.IndexOf(sw.id) ] = shots;
	}


	/// <summary>
	/// Returns 0 for a unit that has not fired during the latest step.
	/// </summary>
	public int GetShotsFiredByDefender(Unit u)
	{
		int shots = 0;
		int i = firedUponByDefenderUnit.Count-1; 
		List<int> firedUponByDefenderUnitList = firedUponByDefenderUnit[i];
		if( firedUponByDefenderUnitList.Contains(u.id) ) {
			shots = firedUponByDefenderUnitShots[i][ firedUponByDefenderUnitList.IndexOf(u.id) ];
		}
		return shots;
	}


	public int GetShotsFiredByDefender(SupportWeapon sw)
	{
		int shots = 0;
		int i = firedUponByDefenderSupportWeapon.Count-1; 
		List<int> firedUponByDefenderSupportWeaponList = firedUponByDefenderSupportWeapon[i];
		if( firedUponByDefenderSupportWeaponList.Contains(sw.id) ) {
			shots = firedUponByDefenderSupportWeaponShots[i][ firedUponByDefenderSupportWeaponList.IndexOf(sw.id) ];
		}
		return shots;
	}


	/// <summary>
	/// Only hides the path display; no recorded data is reset.
	/// </summary>
	public void Clear()
	{
		vM.Display("ClearMovingStackPath", new object[] {this} );
	}


	public void Refresh()
	{
		vM.Display("ShowMovingStackPath", new object[] { this });
	}
}

/*
 * Runs a pin task check on a unit group as soon as it is constructed, counting newly pinned units
 * in unitsPinned. Living, unbroken leaders are checked first in ascending leadership-DRM order,
 * then other unbroken units. Each target is number plus the DRM of the first leader in the sorted
 * list, unless that unit is that leader. A leader who becomes pinned is dropped from the list, so
 * later units use the next leader's DRM.
 */
using UnityEngine;
using System.Collections.Generic;


public class PinTaskCheck
{

	public int unitsPinned;
	
	private List<Leader> leaders;
	private List<Unit> otherUnits;
	private List<Unit> units;
	private int number;
	private bool leadershipDRMApplies;
 

	public PinTaskCheck(List<Unit> units_, int number_, bool leadershipDRMApplies_ = true)
	{
		this.units = units_;
		this.number = number_;
		this.leadershipDRMApplies = leadershipDRMApplies_;
		this.Init();
	}


	private void Init()
	{
		unitsPinned = 0;
		leaders = new List<Leader>();
		otherUnits = new List<Unit>();

		this.PerformPinTaskCheck();
	}


	private void PerformPinTaskCheck()
	{
		List<Leader> sortedLeaders = new List<Leader>();

		foreach (Unit u in units) {
			if (!u.isKIA) {
				if (u.Is(typeof(Leader))) {
					Leader l = (Leader)u;
					if( !l.isBroken ) {
						AddLeaderSorted(l, sortedLeaders);
					}
				} else if( !u.isBroken ) {
					otherUnits.Add(u);
				}
			}
		}
		leaders = sortedLeaders;

		// Iterates a snapshot, so every leader is still checked after earlier ones are removed
		// from leaders.
		foreach( Leader l in leaders.ToArray() ) {
			GetPinTaskCheckResult(l);

			if( l.isPinned ) {
				sortedLeaders = new List<Leader>();
				foreach( Leader ll in leaders.ToArray() ) {
					if( ll != l) {
						AddLeaderSorted(ll, sortedLeaders);
					}
				}
				leaders = sortedLeaders;
			}
		}
		foreach( Unit u in otherUnits ) {
			GetPinTaskCheckResult(u);
		}
	}


	private PinTaskCheckResult GetPinTaskCheckResult(Unit u)
	{
		bool wasPreviouslyPinned = u.isPinned;
		PinTaskCheckResult ptcr = u.PinTaskCheck(number + GetLeadershipDRM(u));
		// Counts only units that became pinned in this check, not ones already pinned.
		if( u.isPinned && !wasPreviouslyPinned ) unitsPinned++;
		return ptcr;
	}


	private int GetLeadershipDRM(Unit u)
	{
		int DRM = 0;
		if( leadershipDRMApplies && leaders.Count > 0 && leaders[0] != u ) {
			DRM = leaders[0].GetLeadershipDRM();
			if( leaders[0].IsConcealed() ) {
				leaders[0].Unconceal();		// Breaking Cover of the higher Ranking Leader
			}
		}
		return DRM;
	}


	private void AddLeaderSorted(Leader l, List<Leader> leaders_)
	{
		if( leaders_.Count == 0 ) {
			leaders_.Add(l);
		} else {
			int ix = 0;
			foreach(Leader l2 in leaders_.ToArray()) {
				// Strict less-than puts a leader after equal ones: inserting -1 into [-2,-1] gives
				// [-2,-1,-1].
				if( l.GetLeadershipDRM() < l2.GetLeadershipDRM() ) {
					leaders_.Insert(ix, l);
					break;
				}
				ix++;
			}
			// ix reaches Count only when no insert happened.
			if( ix == leaders_.Count ) {
				leaders_.Add(l);
			}
		}
	}
}

/*
 * Tracks a stack's weighted total (squad 10, half-squad 5, leader 1, other units 0, non-units
 * ignored) and a movement-factor penalty derived from it. AddCounter and RemoveCounter change both
 * fields, while the Simulate and WouldBe methods work on copies.
 */
using UnityEngine;
using System.Collections.Generic;

public class StackingLimit
{

	public float mfPenalty;

	public float count;


	public StackingLimit(ViewManager vM_)
	{
		// We'll default to zero until a counter is added
		mfPenalty = 0;
		count = 0;
	}

	
	public float SimulateAddCounter(Counter c)
	{
		float newPF = mfPenalty;
		float newCount = count;

		if( c.Is(typeof(Unit)) ) {
			if( c.Is(typeof(Squad)) ) {
				newCount += 10f;
			} else if( c.Is(typeof(HalfSquad)) ) {
				newCount += 5f;
			} else if( c.Is(typeof(Leader)) ) {
				newCount += 1f;
			}

			// Example: count 30 plus a squad gives 40, and ceil(6/10) is 1; 45 gives ceil(1.1),
			// which is 2.
			newPF = Mathf.Ceil(Mathf.Max(newCount-34, 0) / 10f);
		}
		return newPF;
	}
	
	
	public bool WouldBeOverstackedWhenAdded(List<Unit> units)
	{
		float newCount = count;
		foreach(Unit u in units) {
			if( u.Is(typeof(Unit)) ) {
				if( u.Is(typeof(Squad)) ) {
					newCount += 10f;
				} else if( u.Is(typeof(HalfSquad)) ) {
					newCount += 5f;
				} else if( u.Is(typeof(Leader)) ) {
					newCount += 1f;
				}
			}
		}
		// Checks the total only; 35 or more counts as overstacked.
		return newCount > 34;
	}
	

	public void AddCounter(Counter c)
	{
		if( c.Is(typeof(Unit)) ) {
			if( c.Is(typeof(Squad)) ) {
				count += 10f;
			} else if( c.Is(typeof(HalfSquad)) ) {
				count += 5f;
			} else if( c.Is(typeof(Leader)) ) {
				count += 1f;
			}

			// Whatever the number is, if it is >= 35 then 1 MF penalty
			mfPenalty = Mathf.Ceil(Mathf.Max(count-34, 0) / 10f);
		}  
	}


	public void RemoveCounter(Counter c)
	{
		if( c.Is(typeof(Unit)) ) {
			if( c.Is(typeof(Squad)) ) {
				count -= 10f;
			} else if( c.Is(typeof(HalfSquad)) ) {
				count -= 5f;
			} else if( c.Is(typeof(Leader)) ) {
				count -= 1f;
			}

			// Whatever the number is, if it is >= 35 then 1 MF penalty
			mfPenalty = Mathf.Ceil(Mathf.Max(count-34, 0) / 10f);
		} 
	}
}

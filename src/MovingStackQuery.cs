/*
 * Result holder for a moving-stack query: the stack found plus flags describing the relation to
 * it, all starting at null or false.
 */
using UnityEngine;


public class MovingStackQuery
{

	public MovingStack movingStack;
	public bool containsNewUnit;
	public bool containsOldUnit;
	public bool isSameStack;
	public bool isSubStack;
	public bool isSubStackButOnlyWithoutUnitsIncapableOfMovement;
	public bool hasSpentNonMovementMFOnly;


	public MovingStackQuery() {
		this.movingStack = null;
		this.containsNewUnit = false;
		this.containsOldUnit = false;
		this.isSameStack = false;
		this.isSubStack = false;
		this.isSubStackButOnlyWithoutUnitsIncapableOfMovement = false;
		this.hasSpentNonMovementMFOnly = false;
	}
}

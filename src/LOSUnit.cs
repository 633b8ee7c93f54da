/*
 * Pairs a unit with a hindrance flag; equality and hash use the unit alone, so two entries
 * differing only in the flag compare equal.
 */
using UnityEngine;

public class LOSUnit
{
	public Unit unit;
	public bool isLOSWithHindrance;
	

	public LOSUnit(Unit unit_, bool isLOSWithHindrance_)
	{
		unit = unit_;
		isLOSWithHindrance = isLOSWithHindrance_;
	}



	public override int GetHashCode()
	{
		return unit.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		LOSUnit w2 = (LOSUnit)obj;
		return unit.Equals(w2.unit);
	}
}

/*
 * Records one side of a close-combat attack as a serializable fact. Only unit IDs and the
 * attacking flag are saved; IsInitialized rebuilds the XML-ignored unit lists from those IDs, and
 * AddUnit/RemoveUnit keep the IDs and lists in step.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class CloseCombatAttackGroup:AbstractFact
{
	public List<int> unitIDs;
	public bool isAttacking;
	[XmlIgnore]
	public DiceRoll diceRoll;
	[XmlIgnore]
	public List<Unit> units;
	[XmlIgnore]
	public List<Unit> concealedUnits;
	
	/// <summary>
	/// XmlSerializer needs this constructor; it leaves the unit lists null, which IsInitialized
	/// uses as its cue to rebuild them.
	/// </summary>
	public CloseCombatAttackGroup()
	{}
	public CloseCombatAttackGroup(bool isAttacking_)
	{
		unitIDs=new List <int>();
		units=new List<Unit>();
		concealedUnits=new List<Unit>();
		
		isAttacking=isAttacking_;
	}
	public override void IsInitialized()
	{
		base.IsInitialized();
		if(units==null)
		{
			units=new List<Unit>();
			concealedUnits=new List<Unit>();
			
			foreach(var id in unitIDs)
			{
				// IDs with no matching unit are skipped. Concealment is captured as of this
				// rebuild.
				var u=ww2t.scenario.GetUnitKIAOrNotByID(id);
				if(u!=null)
				{
					units.Add(u);						
					if(u.IsConcealed())
					{
						concealedUnits.Add(u);
					}
				}
			}
		}
	}
	public void AddUnit(Unit u)
	{
		unitIDs.Add(u.id);
		units.Add(u);
		
		if(u.IsConcealed())
		{
			concealedUnits.Add(u);
		}
	}
	public void RemoveUnit(Unit u)
	{
		unitIDs.Remove(u.id);
		units.Remove(u);
		if(concealedUnits.Contains(u))
		{
			concealedUnits.Remove(u);
		}
	}
	
	public bool ContainsConcealedUnit()
	{
		return concealedUnits.Count>0;
	}
}

/*
 * Tracks one close combat at a single location between the scenario attacker's units and the
 * defender's units. Each side has its own view of the fight, made of two row lists: its own rows
 * and the opposing rows. Row i of one list fights row i of the other, and attackerUnitsToRows or
 * defenderUnitsToRows give each unit's row in that view. Every add, remove or row move ends in
 * CalculateOdds, which rebuilds the firepower, CCT column and DRM lists for both views.
 * Small-counter pairings with multi-man counters are saved as id pairs and rebuilt into lookups by
 * IsInitialized, which must run before any unit is added because it creates or restores the row
 * groups.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CloseCombatAttack:AbstractFact
{
	public int locationID;
	public bool isResolved;
	public bool attackerSMCLocked;
	public bool defenderSMCLocked;
	public bool isSubmittedByAttacker;
	public bool isSubmittedByDefender;
	/// <summary>
	/// Serialized id lists kept in step with attackerUnits and defenderUnits by the add and remove
	/// methods; they are the only unit membership that is saved.
	/// </summary>
	public List<int> attackerUnitIDs;
	public List<int> defenderUnitIDs;
	public List<CloseCombatAttackGroup> attackerGroupsOfAttacker;
	public List<CloseCombatAttackGroup> defenderGroupsOfAttacker;
	public List<CloseCombatAttackGroup> attackerGroupsOfDefender;
	public List<CloseCombatAttackGroup> defenderGroupsOfDefender;
	/// <summary>
	/// Each pair holds an SMC id in x and the id of the MMC it is paired with in y, or -1 when
	/// unpaired. smcToKeyPair points at these same objects, so setting y through it also changes
	/// the saved data.
	/// </summary>
	public List<KeyPair> smcAssignments;
	/// <summary>
	/// An empty string means no ambush; otherwise it is compared with the attacker and defender
	/// owner strings to pick which ambush modifier each side gets.
	/// </summary>
	public string sideWithAmbushStatus;
	public bool qualifiesForAmbush;
	[XmlIgnore]
	public Location location;
	[XmlIgnore]
	public List<Unit> attackerUnits;
	[XmlIgnore]
	public List<Unit> defenderUnits;
	/// <summary>
	/// Maps a unit id to its row index in the attacker's view; it covers units of both sides.
	/// defenderUnitsToRows does the same for the defender's view.
	/// </summary>
	[XmlIgnore]
	public Dictionary<int,int> attackerUnitsToRows;
	[XmlIgnore]
	public Dictionary<int,int> defenderUnitsToRows;
	[XmlIgnore]
	public Dictionary<SMC,MMC> smcToMMC;
	[XmlIgnore]
	public Dictionary<SMC,KeyPair> smcToKeyPair;
	[XmlIgnore]
	public Dictionary<MMC,List<SMC>> mmcToSMC;
	[XmlIgnore]
	public List<int> attackerCCTColumns;
	[XmlIgnore]
	public List<int> defenderCCTColumns;
	[XmlIgnore]
	public List<DRM> attackerDRMs;
	[XmlIgnore]
	public List<DRM> defenderDRMs;
	[XmlIgnore]
	public Dictionary<int,DRM> unitDRMs;
	private List<float> attackerFPsOfAttacker;
	private List<float> defenderFPsOfAttacker;
	private List<float> attackerFPsOfDefender;
	private List<float> defenderFPsOfDefender;
	/// <summary>
	/// True only for the parameterless constructor, so IsInitialized restores saved state instead
	/// of building a fresh one-row combat.
	/// </summary>
	private bool mustSetupDictionaries;
	
	public CloseCombatAttack()
	{
		priority=75;
		mustSetupDictionaries=true;
	}
	public CloseCombatAttack(Location location_)
	{
		mustSetupDictionaries=false;
		location=location_;
		locationID=location.id;
		isResolved=false;
		
		attackerUnitIDs=new List<int>();
		defenderUnitIDs=new List<int>();
		
		attackerUnits=new List<Unit>();
		defenderUnits=new List<Unit>();

		smcAssignments=new List<KeyPair>();
		
		sideWithAmbushStatus=String.Empty;
		qualifiesForAmbush=false;
		
		ResetDictionaries();
	}
	public override void IsInitialized()
	{
		base.IsInitialized();
		// A loaded combat is rebuilt from ids: units, SMC pairings, then row maps. A new combat
		// instead gets exactly one row in each of the four lists.
		if(mustSetupDictionaries)
		{
			ResetDictionaries();
			
			location=ww2t.map.locationByID[locationID];
			
			foreach(int uID in attackerUnitIDs)
			{
				// Units are looked up whether or not they are KIA. An id that resolves to null is
				// skipped but stays in the id list.
				var u=ww2t.scenario.GetUnitKIAOrNotByID(uID);
				if(u!=null)
				{
					attackerUnits.Add(u);
				}
			}
			foreach(int uID in defenderUnitIDs)
			{
				var u=ww2t.scenario.GetUnitKIAOrNotByID(uID);
				if(u!=null)
				{
					defenderUnits.Add(u);
				}
			}
			
			// Each MMC gets an empty entry first, so MMCs with no paired SMC are still keys in
			// mmcToSMC.
			foreach(var u in attackerUnits.Concat(defenderUnits))
			{
				if(u.Is(typeof(MMC)))
				{
					mmcToSMC.Add((MMC)u,new List<SMC>());
				}
			}
			
			foreach(var kp in smcAssignments)
			{
				var smc=(SMC)ww2t.GetCounterByID(kp.x);
				MMC mmc=null;
				// A y of -1 leaves the SMC mapped to null, which means it is unpaired.
				if(kp.y!=-1)
				{
					mmc=(MMC)ww2t.GetCounterByID(kp.y);
					if(!mmcToSMC.ContainsKey(mmc))
					{
						mmcToSMC.Add(mmc,new List<SMC>());
					}
					mmcToSMC[mmc].Add(smc);
				}
				smcToMMC.Add(smc,mmc);
				smcToKeyPair.Add(smc,kp);
			}
			
			// A group's index in its list becomes its row number. A unit id appearing in two
			// groups of the same view would make Dictionary.Add throw.
			for(int i=0;i<attackerGroupsOfAttacker.Count;i++)
			{
				ww2t.Add(attackerGroupsOfAttacker[i]);
				foreach(int uID in attackerGroupsOfAttacker[i].unitIDs)
				{
					attackerUnitsToRows.Add(uID,i);
				}
			}
			for(int i=0;i<defenderGroupsOfAttacker.Count;i++)
			{
				ww2t.Add(defenderGroupsOfAttacker[i]);
				foreach(int uID in defenderGroupsOfAttacker[i].unitIDs)
				{
					attackerUnitsToRows.Add(uID,i);
				}
			}
			for(int i=0;i<attackerGroupsOfDefender.Count;i++)
			{
				ww2t.Add(attackerGroupsOfDefender[i]);
				foreach(int uID in attackerGroupsOfDefender[i].unitIDs)
				{
					defenderUnitsToRows.Add(uID,i);
				}
			}
			for(int i=0;i<defenderGroupsOfDefender.Count;i++)
			{
				ww2t.Add(defenderGroupsOfDefender[i]);
				foreach(int uID in defenderGroupsOfDefender[i].unitIDs)
				{
					defenderUnitsToRows.Add(uID,i);
				}
			}
		}
		else
		{
			// The side's own row is built with true and the opposing row with false, matching the
			// two own-side lists and two opposing lists.
			attackerGroupsOfAttacker=new List<CloseCombatAttackGroup>();
			var cg=new CloseCombatAttackGroup(true);
			ww2t.Add(cg);
			attackerGroupsOfAttacker.Add(cg);

			defenderGroupsOfAttacker=new List<CloseCombatAttackGroup>();
			cg=new CloseCombatAttackGroup(false);
			ww2t.Add(cg);
			defenderGroupsOfAttacker.Add(cg);
			
			attackerGroupsOfDefender=new List<CloseCombatAttackGroup>();
			cg=new CloseCombatAttackGroup(false);
			ww2t.Add(cg);
			attackerGroupsOfDefender.Add(cg);
			
			defenderGroupsOfDefender=new List<CloseCombatAttackGroup>();
			cg=new CloseCombatAttackGroup(true);
			ww2t.Add(cg);
			defenderGroupsOfDefender.Add(cg);
		}
		
		CalculateOdds();
		
	}
	public override void Remove()
	{
		foreach(var cg in attackerGroupsOfAttacker.ToArray())
		{
			ww2t.Remove(cg);
		}
		foreach(var cg in defenderGroupsOfAttacker.ToArray())
		{
			ww2t.Remove(cg);
		}
		foreach(var cg in attackerGroupsOfDefender.ToArray())
		{
			ww2t.Remove(cg);
		}
		foreach(var cg in defenderGroupsOfDefender.ToArray())
		{
			ww2t.Remove(cg);
		}
	}
	
	/// <summary>
	/// Rebuilds only the runtime lookups. The saved id lists, the pairings and the group lists are
	/// left as they are.
	/// </summary>
	private void ResetDictionaries()
	{
		attackerUnits=new List<Unit>();
		defenderUnits=new List<Unit>();

		smcToMMC=new Dictionary<SMC,MMC>();
		smcToKeyPair=new Dictionary<SMC,KeyPair>();
		mmcToSMC=new Dictionary<MMC,List<SMC>>();
		
		attackerUnitsToRows=new Dictionary<int,int>();
		defenderUnitsToRows=new Dictionary<int,int>();
	}
	
	public void AddUnit(Unit u)
	{
		// Dummy counters never join the fight; they are taken out of the scenario instead.
		if(u.Is(typeof(Dummy)))
		{
			ww2t.scenario.RemoveCounter(u);
			vM.Log("Dummy Unit # "+u.id+" removed in Close Combat");
			return;
		}
		
		// Any owner other than the scenario attacker is treated as the defender.
		if(u.owner==ww2t.scenario.attacker)
		{
			if(!attackerUnits.Contains(u))
			{
				attackerUnitIDs.Add(u.id);
				attackerUnits.Add(u);

				// A new unit starts in row 0 of both views.
				AddUnitToGroup(attackerGroupsOfAttacker,0,u,attackerUnitsToRows);
				AddUnitToGroup(attackerGroupsOfDefender,0,u,defenderUnitsToRows);
				
				u.mustCC=true;
				u.Refresh();
		
				AssignSMCReferences(u);
			}
		}
		else
		{
			if(!defenderUnits.Contains(u))
			{
				defenderUnitIDs.Add(u.id);
				defenderUnits.Add(u);
				
				AddUnitToGroup(defenderGroupsOfAttacker,0,u,attackerUnitsToRows);
				AddUnitToGroup(defenderGroupsOfDefender,0,u,defenderUnitsToRows);
				
				u.mustCC=true;
				u.Refresh();
		
				AssignSMCReferences(u);
			}
		}
	}
	/// <summary>
	/// Because no row is assigned, the unit has no entry in either row map. RemoveUnit reads those
	/// maps with the indexer, so the caller must place the unit in a row first.
	/// </summary>
	public void AddUnitWithoutGroupAssignment(Unit u)
	{
		if(u.owner==ww2t.scenario.attacker)
		{
			if(!attackerUnits.Contains(u))
			{
				attackerUnitIDs.Add(u.id);
				attackerUnits.Add(u);
		
				u.mustCC=true;
				u.Refresh();
		
				AssignSMCReferences(u);
			}
		}
		else
		{
			if(!defenderUnits.Contains(u))
			{
				defenderUnitIDs.Add(u.id);
				defenderUnits.Add(u);
		
				u.mustCC=true;
				u.Refresh();
		
				AssignSMCReferences(u);
			}
		}
	}
	public void RemoveUnit(Unit u)
	{
		if(u.owner==ww2t.scenario.attacker)
		{
			if(attackerUnits.Contains(u))
			{
				attackerUnitIDs.Remove(u.id);
				attackerUnits.Remove(u);
				
				// The unit's row can differ between the two views, so each map is read separately.
				var rowIx=attackerUnitsToRows[u.id];
				attackerGroupsOfAttacker[rowIx].RemoveUnit(u);
				attackerUnitsToRows.Remove(u.id);

				rowIx=defenderUnitsToRows[u.id];
				defenderUnitsToRows.Remove(u.id);
				attackerGroupsOfDefender[rowIx].RemoveUnit(u);
				
				u.mustCC=false;
				u.Refresh();
		
				RemoveSMCReferences(u);
			}
		}
		else if(defenderUnits.Contains(u))
		{
			defenderUnitIDs.Remove(u.id);
			defenderUnits.Remove(u);

			var rowIx=attackerUnitsToRows[u.id];
			defenderGroupsOfAttacker[rowIx].RemoveUnit(u);
			attackerUnitsToRows.Remove(u.id);

			rowIx=defenderUnitsToRows[u.id];
			defenderUnitsToRows.Remove(u.id);
			defenderGroupsOfDefender[rowIx].RemoveUnit(u);

			u.mustCC=false;
			u.Refresh();
		
			RemoveSMCReferences(u);
		}
	}
	
	public List<Unit> GetUnits(string owner)
	{
		if(owner==ww2t.scenario.attacker)
		{
			return attackerUnits;
		}
		else
		{
			return defenderUnits;
		}
	}
	
	/// <summary>
	/// An SMC starts unpaired as (id, -1). Dictionary.Add throws on a repeat, which the Contains
	/// checks in the add methods prevent.
	/// </summary>
	private void AssignSMCReferences(Unit u)
	{
		if(u.Is(typeof(SMC)))
		{
			var smc=(SMC)u;
			var kp=new KeyPair(u.id,-1);
			smcAssignments.Add(kp);
			
			smcToMMC.Add(smc,null);
			smcToKeyPair.Add(smc,kp);
		}
		else if(u.Is(typeof(MMC)))
		{
			var mmc=(MMC)u;
			
			mmcToSMC.Add(mmc,new List<SMC>());
		}
		
		CalculateOdds();
	}
	/// <summary>
	/// Removing an SMC deletes its saved pair and detaches it from its MMC. Removing an MMC sets
	/// every SMC paired with it back to unpaired, but those SMCs stay in the combat.
	/// </summary>
	private void RemoveSMCReferences(Unit u)
	{
		if(u.Is(typeof(SMC)))
		{
			var smc=(SMC)u;

			if(smcToKeyPair.ContainsKey(smc))
			{
				var kp=smcToKeyPair[smc];
				smcAssignments.Remove(kp);
			
				var mmc=smcToMMC[smc];
				// The SMC key stays in smcToMMC with a null value; only smcToKeyPair drops it.
				smcToMMC[smc]=null;
				smcToKeyPair.Remove(smc);
			
				if(mmc!=null)
				{
					mmcToSMC[mmc].Remove(smc);
				}				
			}
		}
		else if(u.Is(typeof(MMC)))
		{
			var mmc=(MMC)u;
			
			if(mmcToSMC.ContainsKey(mmc))
			{
				foreach(var smc in mmcToSMC[mmc])
				{
					smcToMMC[smc]=null;
					smcToKeyPair[smc].y=-1;
				}
				mmcToSMC.Remove(mmc);
			}
		}
	}
	
	/// <summary>
	/// Only sets the flag, and only when the opposing list has a row at rowIx with units in it.
	/// SetFPOfCloseCombatGroups clears it for rows with no counterpart.
	/// </summary>
	public void UpdateAttackStatus(int rowIx,List<CloseCombatAttackGroup> attackGroups,List<CloseCombatAttackGroup> defenceGroups)
	{
		if(rowIx<=defenceGroups.Count-1 && defenceGroups[rowIx].units.Count>0)
		{
			attackGroups[rowIx].isAttacking=true;
		}
		
		CalculateOdds();
	}
	/// <summary>
	/// Call this after u has moved to rowIx. A paired SMC either pulls its MMC into the same row
	/// (locked) or breaks the pairing (unlocked). An MMC always pulls all its paired SMCs into the
	/// row.
	/// </summary>
	public void UpdateSMCAssignments(int rowIx,Unit u,List<Unit> units, List<CloseCombatAttackGroup> attackGroups,Dictionary<int,int> unitsToRows,bool smcLocked)
	{
		if(u.Is(typeof(SMC)))
		{
			var smc=(SMC)u;

			if(smcToMMC[smc]!=null)
			{
				var mmc=smcToMMC[smc];
					
				if(smcLocked)
				{
					AssignToGroup(rowIx,mmc,units,attackGroups,unitsToRows);
				}
				else
				{
					smcToMMC[smc]=null;
					mmcToSMC[mmc].Remove(smc);
					
					smcToKeyPair[smc].y=-1;
				}
			}
		}
		else if(u.Is(typeof(MMC)))
		{
			var mmc=(MMC)u;
			if(mmcToSMC.ContainsKey(mmc) && mmcToSMC[mmc].Count>0)
			{
				foreach(var smc in mmcToSMC[mmc])
				{
					AssignToGroup(rowIx,smc,units,attackGroups,unitsToRows);
				}
			}
		}
	}
	
	/// <summary>
	/// Moves u to rowIx and returns the row it ends in. If its old row becomes empty, that row is
	/// deleted and later rows shift down. Example: rows 0, 1, 2 with u alone in row 0, moved to 2:
	/// row 0 is removed, rowIx becomes 1, and u joins the former row 2. Only one row is appended,
	/// so rowIx may be at most Count.
	/// </summary>
	public int AssignToGroup(int rowIx,Unit u,List<Unit> units,List<CloseCombatAttackGroup> attackGroups,Dictionary<int,int> unitsToRows)
	{
		if(unitsToRows.ContainsKey(u.id))
		{
			var cUnitRowIx=unitsToRows[u.id];
			var ccAttackGroup=attackGroups[cUnitRowIx];
			ccAttackGroup.RemoveUnit(u);
			unitsToRows.Remove(u.id);
			
			if(ccAttackGroup.units.Count==0)
			{
				ww2t.Remove(ccAttackGroup);
				attackGroups.Remove(ccAttackGroup);
				
				if(cUnitRowIx<rowIx)
				{
					rowIx--;
				}
				// Renumbers every unit in the rows that shifted down after the deletion.
				for(int k=cUnitRowIx;k<attackGroups.Count;k++)
				{
					var ccag=attackGroups[k];
					foreach(var unit in ccag.units)
					{
						unitsToRows[unit.id]=k;
					}
				}
			}
		}
		
		if(rowIx>attackGroups.Count-1)
		{
			var cg=new CloseCombatAttackGroup(false);
			ww2t.Add(cg);
			attackGroups.Add(cg);
		}

		AddUnitToGroup(attackGroups,rowIx,u,unitsToRows);
		
		return rowIx;
	}
	/// <summary>
	/// Dictionary.Add throws if u already has a row in this map, so callers remove the old entry
	/// first.
	/// </summary>
	private void AddUnitToGroup(List<CloseCombatAttackGroup> groupList,int rowIx, Unit u,Dictionary<int,int> unitsToRows)
	{
		groupList[rowIx].AddUnit(u);
		unitsToRows.Add(u.id,rowIx);
		
		CalculateOdds();
	}
	
	/// <summary>
	/// A paired SMC sorts just after its MMC. Example: an MMC with sorting 10 and two paired SMCs
	/// gives both SMCs 13.
	/// </summary>
	public int GetSorting(Unit u)
	{
		var sorting=u.GetSorting();
		if(u.Is(typeof(SMC)))
		{
			var smc=(SMC)u;
			if(smcToMMC[smc]!=null)
			{
				var mmc=smcToMMC[smc];
				sorting=mmc.GetSorting()+mmcToSMC[mmc].Count+1;
			}
		}
		return sorting;
	}
	
	/// <summary>
	/// The attacker view fills the attacker lists and the defender view fills the defender lists.
	/// unitDRMs gets opposing units from both views; each view's opposing rows hold only the other
	/// side's units, so each unit is added once.
	/// </summary>
	public void CalculateOdds()
	{
		attackerFPsOfAttacker=new List<float>();
		defenderFPsOfAttacker=new List<float>();
		attackerFPsOfDefender=new List<float>();
		defenderFPsOfDefender=new List<float>();
		
		attackerCCTColumns=new List<int>();
		defenderCCTColumns=new List<int>();
		
		attackerDRMs=new List<DRM>();
		defenderDRMs=new List<DRM>();
		unitDRMs=new Dictionary<int, DRM>();
		
		SetFPOfCloseCombatGroups(attackerCCTColumns,attackerFPsOfAttacker,defenderFPsOfAttacker,attackerGroupsOfAttacker,defenderGroupsOfAttacker);
		SetFPOfCloseCombatGroups(defenderCCTColumns,defenderFPsOfDefender,attackerFPsOfDefender,defenderGroupsOfDefender,attackerGroupsOfDefender);

		SetDRMOfCloseCombatGroup(attackerDRMs,attackerGroupsOfAttacker,defenderGroupsOfAttacker,ww2t.scenario.attacker);
		SetDRMOfCloseCombatGroup(defenderDRMs,defenderGroupsOfDefender,attackerGroupsOfDefender,ww2t.scenario.defender);
	}
	/// <summary>
	/// Row i's own firepower is compared with opposing row i. Rows that are not attacking record 0
	/// against 0. Example: 6 FP against a row holding a concealed unit with 2 FP becomes 3 against
	/// 2.
	/// </summary>
	private void SetFPOfCloseCombatGroups(List<int> cctColumns,List<float> attackerFPs,List<float> defenderFPs ,List<CloseCombatAttackGroup> attackerGroups,List<CloseCombatAttackGroup> defenderGroups)
	{
		for(int i=0;i<attackerGroups.Count;i++)
		{
			var aFP=0.0f;
			var dFP=0.0f;
			
			var aGroup=attackerGroups[i];
			if(i>defenderGroups.Count-1)
			{
				aGroup.isAttacking=false;
			}
			if(aGroup.isAttacking)
			{
				aFP=GetFPOfCloseCombatAttackGroup(aGroup,true);
			
				var defGroup=defenderGroups[i];
				dFP=GetFPOfCloseCombatAttackGroup(defGroup,false);
			
				if(defGroup.ContainsConcealedUnit())
				{
					aFP*=0.5f;									
				}
			}
			
			attackerFPs.Add(aFP);
			defenderFPs.Add(dFP);
			
			var cctIx=GetCCTColumn(aFP,dFP);
			cctColumns.Add(cctIx);
		}
	}
	/// <summary>
	/// Builds one DRM per own row. Among the row's paired, good-order, unpinned leaders it keeps
	/// any value below the stored leadership modifier, so the lowest one wins. It also adds
	/// per-unit DRMs for the opposing row at the same index.
	/// </summary>
	private void SetDRMOfCloseCombatGroup(List<DRM> attackerDRMs,List<CloseCombatAttackGroup> myGroups,List<CloseCombatAttackGroup> otherGroups,string attackerOfDefender)
	{
		for(int i=0;i<myGroups.Count;i++)
		{
			var aGroup=myGroups[i];
			var drm=new DRM();
			
			if(sideWithAmbushStatus!=String.Empty)
			{
				if(sideWithAmbushStatus==attackerOfDefender)
					drm.SetModifier(DRModifier.BY_AMBUSH());
				else
					drm.SetModifier(DRModifier.VS_AMBUSH());
			}
			
			foreach(var unit in aGroup.units)
			{
				if(aGroup.isAttacking)
				{
					if(unit.Is(typeof(Leader)))
					{
						var ldr=(Leader)unit;
						if(smcToMMC.ContainsKey(ldr) && smcToMMC[ldr]!=null && ldr.IsInGoodOrder() && !ldr.isPinned && ldr.GetLeadershipDRM()<drm.GetModifier(DRModifier.LEADERSHIP_NAME))
						{
							drm.SetModifier(DRModifier.LEADERSHIP(ldr.GetLeadershipDRM()));
						}
					}
					if(unit.isExhausted)
					{
						drm.SetModifier(DRModifier.CX());
					}
				}
			}
			
			if(otherGroups.Count>i)
			{
				var dGroup=otherGroups[i];
				// Counts the opposing units that are not withdrawing. Each withdrawing unit then
				// gets -2 plus that count. Example: a row of three with one withdrawing gives 0; a
				// row where all are withdrawing gives -2.
				var nOfWithdrawingUnitsInGroup=0;
				
				foreach(var unit in dGroup.units)
				{
					if(!unit.isWithdrawingFromMelee)
					{
						nOfWithdrawingUnitsInGroup++;
					}
				}
				
				foreach(var unit in dGroup.units)
				{
					var uDRM=new DRM();
					
					if(unit.isExhausted)
					{
						uDRM.SetModifier(DRModifier.VS_CX());
					}
					if(unit.isWithdrawingFromMelee)
					{
						uDRM.SetModifier(DRModifier.WITHDRAWING_FROM_MELEE(-2f+nOfWithdrawingUnitsInGroup));
					}
				
					unitDRMs.Add(unit.id,uDRM);
				}
			}
			
			attackerDRMs.Add(drm);
		}
	}
	
	/// <summary>
	/// Broken infantry add nothing when on the attacking side but count when defending. Withdrawing
	/// units never count. An MMC adds its fp, an SMC adds 1, and any other unit adds 0.
	/// </summary>
	private float GetFPOfCloseCombatAttackGroup(CloseCombatAttackGroup aG,bool isAttacker)
	{
		var aFP=0.0f;
		
		foreach(var unit in aG.units)
		{
			var isBroken=false;
					
			if(unit.Is(typeof(Infantry)))
			{
				var inf=(Infantry)unit;
				isBroken=inf.isBroken;
			}
					
			if((isAttacker && !isBroken)||!isAttacker)
			{
				if(!unit.isWithdrawingFromMelee)
				{
					if(unit.Is(typeof(MMC)))
					{
						var mmc=(MMC)unit;
						aFP+=mmc.fp;
					}
					else if(unit.Is(typeof(SMC)))
					{
						aFP+=1;
					}
				}
			}
		}
		
		return aFP;
	}
	
	/// <summary>
	/// Returns the index of the last entry in the leading run of ODDS that the ratio reaches, or 0
	/// if it reaches none. A 0 against 0 ratio is NaN, which fails every comparison and gives 0.
	/// Positive firepower against 0 is infinity, which passes every entry and gives the last index.
	/// </summary>
	private int GetCCTColumn(float attackerFP,float defenderFP)
	{
		var ix=0;
		
		var odds=attackerFP/defenderFP;
		for(int i=0;i<CloseCombatRule.ODDS.Length;i++)
		{
			if(odds>=CloseCombatRule.ODDS[i])
			{
				ix=i;
			}
			else
			{
				break;
			}
		}
		
		return ix;
	}
}

/*
 * Resolves infantry fire attacks and demolition charge detonations. A FireAttack is built with an
 * attack type, given a FireAttackTarget through one of its Setup methods, and optionally given
 * terrain modifiers by DetermineTEM; Execute or ExecuteDC then rolls the dice and looks up a table
 * result for each target group. Each result is applied through a new FireAttackResolution, which
 * replaces the target's attackedUnits with an empty list and collects the outcome units in
 * resultingUnits. FireAttackTarget sorts the attacked units by location into normal and concealed
 * FireAttackTargetGroups, and each location holds its own DRM. Execute and ExecuteDC use
 * fireAttackTarget without a null check, so a Setup method must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FireAttack  {

	/// <summary>
	/// Set only by the Setup methods; Execute, ExecuteDC, DetermineTEM, ShowEvent and
	/// GetFireAttackTooltip all read it without a null check.
	/// </summary>
	public FireAttackTarget fireAttackTarget;
	/// <summary>
	/// Created at the end of Execute or ExecuteDC; ShowEvent reads its counters, so it needs one of
	/// those to run first.
	/// </summary>
	public FireAttackResolution resolution;

	public DiceRoll diceRoll;
	/// <summary>
	/// Sum of the two dice, kept separately from diceRoll so the sniper probe, the table lookups
	/// and the malfunction check all use the same unmodified roll.
	/// </summary>
	public int originalDR;

	public FireAttackType fireAttackType;

	/// <summary>
	/// Filled by CheckForMalfunctionedSupportWeapon and consumed by
	/// RandomSelectMalfunctionedSupportWeapons; ExecuteDC also checks whether it is empty to decide
	/// if the charge detonates.
	/// </summary>
	public List<SupportWeapon> breakdownSupportWeapons;

	public bool isCowering;

        /// <summary>
        /// Nothing in this class sets these two flags; ShowEvent only reads them to add the SFF and
        /// FPF notes.
        /// </summary>
        public bool subsequentFirstFireUsed;
        public bool finalProtectiveFireUsed;

	/// <summary>
	/// Filled only when an undirected fire group rolls doubles; queried through
	/// IsUnitToBeMarkedWithFireCounterDueToCowering.
	/// </summary>
	List<Unit> unitsToBeMarkedWithFireCounterDueToCowering;
	WW2T ww2t;

	public FireAttack(WW2T ww2t_, FireAttackType fireAttackType_) {
		ww2t = ww2t_;
		fireAttackType = fireAttackType_;
		breakdownSupportWeapons = new List<SupportWeapon>();
		unitsToBeMarkedWithFireCounterDueToCowering = new List<Unit>();
		isCowering = false;
	}

	/// <summary>
	/// Concealment loss and reveal run before the roll, so firing units lose concealment whatever
	/// the result. The table results must be computed before FireAttackResolution is built, because
	/// the resolution reads each group's result.
	/// </summary>
	public void Execute(FireGroup fireGroup) {
		List<Unit> firingUnits = new List<Unit>(fireGroup.mmcs.ToArray());
		firingUnits.AddRange(fireGroup.leaders.ToArray());
		ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
		concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(firingUnits, true, false);
		concealmentCheck.RequestRevealEvent(firingUnits, ww2t.scenario.actor, ww2t.scenario.GetOtherSide(ww2t.scenario.actor));

		//Dice
		diceRoll = ww2t.dice.Roll(2);
		originalDR = diceRoll.sum;
		
		//Check for Sniper
		WW2TSniperEvent.Probe(ww2t, fireGroup.side, originalDR, fireGroup.locations [0]);
		
		//Check for Cowering
		if(!fireGroup.isDirectedByLeader) {
			// Cowering needs both a fire group not directed by a leader and doubles. For example,
			// a roll of 3 and 3 without a leader sets isCowering, and the lookup below then shifts
			// one column left.
			if(diceRoll.isDoubles) {
				isCowering = true;
				// This replaces the empty list made by the constructor with the randomly chosen
				// units.
				unitsToBeMarkedWithFireCounterDueToCowering = ww2t.dice.RandomSelectUnits(fireGroup.mmcs);
			}
		}
		
		ComputIFTResult(fireGroup, originalDR, isCowering?-1:0);
		resolution = new FireAttackResolution(ww2t, fireAttackTarget);

		ww2t.game.vM.Display("ClearLineOfSights", null);
		// The LOS display is cleared and then redrawn from the group's LOS map, so only the lines
		// of this attack stay visible.
		foreach(KeyValuePair<LocKeyPair, LineOfSight> los in fireGroup.locationsToLOS) {
			ww2t.game.vM.Display("ShowLOS", new object[]{los.Value});
		}
	}

	/// <summary>
	/// For each target location, the final modifier is the group DRM plus the hindrance DRM plus
	/// the location DRM. For example, -1 + 1 + 2 gives +2, which is passed with the raw roll and
	/// the column shift. A location-level result is computed only when both groups are empty, so an
	/// empty location still gets a value for GetHighestIFTFPResult.
	/// </summary>
	void ComputIFTResult(FireGroup fireGroup, float originalDR, int shiftColumn) {
		foreach(KeyValuePair<Location, FireAttackTargetLocation> l in fireAttackTarget.fireAttackTargetLocations) {
			// In First Fire through a positive hindrance, the location's FFMO modifier is
			// overwritten with 0. This happens before the sums below, so it changes every lookup
			// for that location.
			if(fireAttackType == FireAttackType.FirstFire && fireGroup.hindranceDRM.GetModifier(DRModifier.HINDRANCE_NAME)>0) {
				l.Value.drm.SetModifier(new DRModifier(0f, DRModifier.FFMO_NAME));
			}

			if(l.Value.normalGroup.units.Count > 0) {
				l.Value.normalGroup.result = ww2t.infantryFireTable.GetResult(fireGroup.GetFPWithLOSOnly(l.Value, l.Value.normalGroup), originalDR, fireGroup.drm.result + fireGroup.hindranceDRM.result + l.Value.drm.result, shiftColumn);
			}
			if(l.Value.concealedGroup.units.Count > 0) {
				l.Value.concealedGroup.result = ww2t.infantryFireTable.GetResult(fireGroup.GetFPWithLOSOnly(l.Value, l.Value.concealedGroup), originalDR, fireGroup.drm.result + fireGroup.hindranceDRM.result + l.Value.drm.result, shiftColumn);
			} else if(l.Value.normalGroup.units.Count == 0) {
				l.Value.result = ww2t.infantryFireTable.GetResult(fireGroup.GetFPWithLOSOnly(l.Value, null), originalDR, fireGroup.drm.result + fireGroup.hindranceDRM.result + l.Value.drm.result, shiftColumn); 
			}
		}
	}

	void ComputeIFTGroupResult(FireAttackTargetLocation l, FireAttackTargetGroup group, FireGroup fireGroup, float originalDR, float drm, int shiftColumn) {
		group.result = ww2t.infantryFireTable.GetResult(fireGroup.GetFPWithLOSOnly(l, group), originalDR, drm, shiftColumn);
	}

	/// <summary>
	/// Unlike Execute, only a thrown charge triggers the concealment loss, and there is no cowering
	/// check. The malfunction check runs on the first support weapon, so fireGroup.sws must not be
	/// empty.
	/// </summary>
	public void ExecuteDC(FireGroup fireGroup, string actorNationality) {
		if(fireAttackType == FireAttackType.ThrownDC) {
			List<Unit> firingUnits = new List<Unit>(fireGroup.mmcs.ToArray());
			firingUnits.AddRange(fireGroup.leaders.ToArray());
			ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(firingUnits, true, false);
			concealmentCheck.RequestRevealEvent(firingUnits, ww2t.scenario.actor, ww2t.scenario.GetOtherSide(ww2t.scenario.actor));
		}

		//Dice
		diceRoll = ww2t.dice.Roll(2);
		originalDR = diceRoll.sum;
		
		//Check for Sniper
		WW2TSniperEvent.Probe(ww2t, fireGroup.side, originalDR, fireGroup.locations [0]);
		
		CheckForMalfunctionedSupportWeapon(fireGroup.sws[0]);
		
		// An empty breakdown list means the check above did not break the charge, so the normal
		// lookup applies without any column shift.
		if(breakdownSupportWeapons.Count == 0) {
			ww2t.game.vM.Log("DC exploded on original DR: "+ originalDR + " ("+ diceRoll.result[0] +","+diceRoll.result[1]+"), finalDR ");
			ComputIFTResult(fireGroup, originalDR, 0);
		} else {
			ww2t.game.vM.Log("DC malfunctioned on original DR: "+ originalDR + " ("+ diceRoll.result[0] +","+diceRoll.result[1]+"), finalDR ");
			//a malfunctioned DC does not detonate: shifted off the table, no result
			ComputIFTResult(fireGroup, originalDR, -ww2t.infantryFireTable.columns.Count);
		}

		resolution = new FireAttackResolution(ww2t, fireAttackTarget);

		ShowEvent(fireGroup, actorNationality);

		ww2t.game.vM.Display("ClearLineOfSights", null);
	}
	
	/// <summary>
	/// Builds a report line by line: attack type and side, then LOS state and cowering for ordinary
	/// fire only, the raw roll, and for each location its modifier and each group's result. Finally
	/// it shows the resolution counters, so resolution must already exist.
	/// </summary>
	public void ShowEvent(FireGroup fireGroup, string actorNationality) {
		ViewEvent e = new ViewEvent();
		foreach(KeyValuePair<Location, FireAttackTargetLocation> t in fireAttackTarget.fireAttackTargetLocations) {
			e.AddLocation(t.Key);
		}
		e.AddLine();
		// Advancing fire gets a short label. The two DC types are relabelled next, and every other
		// type prints its enum name.
		string fireAttackTypeStr = fireAttackType == FireAttackType.AdvancingFire ? "AdvFire" : fireAttackType.ToString(); 
		
		if(fireAttackType == FireAttackType.PlacedDC) {
			fireAttackTypeStr = "Placed DC Detonation";
		} else if(fireAttackType == FireAttackType.ThrownDC) {
			fireAttackTypeStr = "Thrown DC Detonation";
		}
		e.AddValue(fireAttackTypeStr, Color.red);
		e.AddValue(ww2t.scenario.GetNationalityBySide(actorNationality), Color.blue);
		if(fireAttackType != FireAttackType.PlacedDC && fireAttackType != FireAttackType.ThrownDC) {
			string hasLOStr = "No LOS";
			if(fireGroup.hasLOS == FireGroup.LOS_ALL) {
				hasLOStr = "LOS";
			} else if(fireGroup.hasLOS == FireGroup.LOS_PARTIAL) {
				hasLOStr = "Partial LOS";
			}
			e.AddValue(hasLOStr, Color.magenta);
			if(isCowering) {
				e.AddValue("COWERING", Color.red);
			}
		}
		
		e.AddLine();
		e.AddValue("Original DR "+originalDR + " ("+ diceRoll.result[0] +","+diceRoll.result[1]+")", Color.black);
		// The debug string collects the group, hindrance and per-location modifier breakdowns; it
		// goes to the log, not to the event.
		string debug = "DRM Debug: " + fireGroup.drm.GetDebug() + fireGroup.hindranceDRM.GetDebug();
		foreach(KeyValuePair<Location, FireAttackTargetLocation> t in fireAttackTarget.fireAttackTargetLocations) {
			e.AddLine();
			// The float sum is cast to int, which drops any fraction. A modifier of -2 is shown as
			// "DRM -2" and a modifier of 0 as "DRM +0". With a raw roll of 7 and a modifier of -2,
			// the final DR shown is 5.
			int drm = (int)(fireGroup.drm.result + fireGroup.hindranceDRM.result + t.Value.drm.result);
			debug+="Loc "+t.Key.id +" "+t.Value.drm.GetDebug();
			e.AddValue("LOC #"+t.Key.id+" DRM "+(drm<0?"-":"+")+Mathf.Abs(drm), Color.black);
			e.AddValue(" = Final DR "+(originalDR + drm).ToString(), Color.black);

			// A group with no units never gets a result from ComputIFTResult, so it has no line
			// here unless a result was set on it elsewhere.
			if(t.Value.normalGroup.result != null) {
				e.AddLine();
				e.AddValue(t.Value.normalGroup.result.result.ToUpper()+"/"+t.Value.normalGroup.result.number.ToString(), Color.blue);
				e.AddValue(t.Value.normalGroup.result.fpIFT+" FP ("+fireGroup.GetFPWithLOSOnly(t.Value, t.Value.normalGroup)+")", Color.red);
				string units = string.Empty;
				foreach(Unit u in t.Value.normalGroup.units) {
					units+="#"+u.id+" ";

				}
				e.AddValue("Units "+units);
			}
			if(t.Value.concealedGroup.result != null) {
				e.AddLine();
				e.AddValue(t.Value.concealedGroup.result.result.ToUpper()+"/"+t.Value.concealedGroup.result.number.ToString(), Color.blue);
				e.AddValue(t.Value.concealedGroup.result.fpIFT+" FP ("+fireGroup.GetFPWithLOSOnly(t.Value, t.Value.concealedGroup)+")", Color.red);
				string units = string.Empty;
				foreach(Unit u in t.Value.concealedGroup.units) {
					units+="#"+u.id+" ";
					
				}
				e.AddValue("?Units "+units);
			}
		}
		
                if(subsequentFirstFireUsed ||finalProtectiveFireUsed) {
                        e.AddLine();
                        if(subsequentFirstFireUsed){
                                e.AddValue("Some units use SFF", Color.red);
                        }
                        if(finalProtectiveFireUsed){
                                e.AddValue("Some units use FPF", Color.red);
                        }
                }
		e.AddLine();
		e.AddValue("KIA "+resolution.unitsEliminated.ToString(), Color.red);
		e.AddValue("CR "+resolution.unitsReduced.ToString(), Color.red);
		e.AddValue("Broken "+resolution.unitsBroken.ToString(), Color.red);
		e.AddValue("Pinned "+resolution.unitsPinned.ToString(), Color.red);
		
		ww2t.game.vM.Display("ShowEvent", new object[]{e});
		ww2t.game.vM.Log(debug);
	}

	/// <summary>
	/// Leaves canDo and tooltip untouched if canDo is already false. Otherwise it builds the target
	/// from the current selection, and fails with the select-units tooltip when no unit or no
	/// location was found.
	/// </summary>
	public void SetupAttackedUnitsAndLocations(string actor, string defenderOwner, ref bool canDo, ref string tooltip) {
		if(canDo) {
			fireAttackTarget = new FireAttackTarget(ww2t, actor, defenderOwner, ref canDo, ref tooltip);
			if(canDo) {
				if(fireAttackTarget.attackedUnits.Count == 0 || fireAttackTarget.fireAttackTargetLocations.Count == 0) {
					tooltip = Tooltip.TOOLTIP_SELECT_ATTACKED_UNITS;
					canDo = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Targets the units of defenderOwner in the single location where the charge is placed.
	/// </summary>
	public void SetupAttackedUnitsInDCLocation(string actor, MovingStack mS, Location location, string defenderOwner, ref bool canDo, ref string tooltip) {
		if(canDo) {
			fireAttackTarget = new FireAttackTarget(ww2t, defenderOwner, ref canDo, ref tooltip, mS, location);
		}
	}

	/// <summary>
	/// Builds a target around a moving stack for fire on movement; this overload does no canDo
	/// check.
	/// </summary>
	public void SetupAttackedUnitsAndLocations(string actor, MovingStack mS, HexVertex hexVertexAimedAt_) {
		fireAttackTarget = new FireAttackTarget(ww2t, actor, mS, hexVertexAimedAt_);
	}

	/// <summary>
	/// Sets one TEM modifier on each target location. Flamethrower fire always sets 0. A factory
	/// location gets the factory TEM only when every firing location lies in that same factory, and
	/// gets the stone building TEM otherwise.
	/// </summary>
	public void DetermineTEM(FireGroup fG) {
		foreach(KeyValuePair<Location, FireAttackTargetLocation> t in fireAttackTarget.fireAttackTargetLocations) {
			//If Attacking with a Flamethrower no TEM or any HTC is applied
			if(fG.containsFlamethrower) {
				t.Value.SetTEM(0f);
				continue;
			}

			bool isFactory = true;
			//Check if TEM is for Factory or any other TEM
			float maxTEM = 0f;
			FactoryBuilding factoryBuilding = null;
			if(t.Key.terrain.Is(typeof(FactoryBuilding))) {
				factoryBuilding = (FactoryBuilding)t.Key.terrain;
			} else {
				// Taking the maximum with 0 means a negative chart value becomes a TEM of 0.
				maxTEM = Mathf.Max(ww2t.terrainChart.GetTEM(t.Key), maxTEM);
				isFactory = false;
			}

			if(isFactory) {
				bool AreAllLocationAtFactory = true;
				foreach(Location l in fG.locations) {
					if(l.terrain != factoryBuilding) {
						AreAllLocationAtFactory = false;
						break;
					}
				}

				if(AreAllLocationAtFactory) {
					t.Value.SetTEM(ww2t.terrainChart.GetTEM(typeof(FactoryBuilding).ToString()));
				} else {
					t.Value.SetTEM(ww2t.terrainChart.GetTEM(typeof(StoneBuilding).ToString()));
				}
			} else {
				t.Value.SetTEM(maxTEM);
			}
		}
	}

	/// <summary>
	/// Returns the number of flamethrowers carried by an infantry unit, and 0 for any other unit.
	/// AddUnit uses this count to scale the vulnerability modifier.
	/// </summary>
	public static int IsFTOperatorAttacked(Unit u) {
		int result = 0;

		if(u.Is(typeof(Infantry))) {
                        Infantry inf = (Infantry)u;
			foreach(SupportWeapon s in inf.supportWeapons) {
				if(s.Is(typeof(Flamethrower))) {
					result++;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Each penalty lowers the roll needed for a breakdown by 2. For example, a weapon with
	/// breakdown number 12 that used sustained fire and has a non-elite operator breaks on a roll
	/// of 12 - 2 - 2 = 8 or more.
	/// </summary>
	public void CheckForMalfunctionedSupportWeapon(SupportWeapon sw) {

		int additionalDRM = 0;
		// The sustained fire penalty applies only if the weapon has already fired and the attack
		// is First or Final Fire.
		if(sw.hasFirstFired) {
			//Should have the malus applied only if using SustainedFire on INF with SW
                        if(fireAttackType == FireAttackType.FirstFire || fireAttackType == FireAttackType.FinalFire) {
                                //Rule 6.3E-4 Sustained Fire
                                additionalDRM = -2;
                                ww2t.game.vM.Log("Support Weapon #"+sw.id+" with -2 malus for Malfunction check due to using Sustained Fire");
                        }
		}

		int operatorEtaDRM = 0;
		// Both the captured-charge branch and the nationality check below assign this value rather
		// than add to it, so the captured penalty counts at most once.
		int factoryCapturedEquipmentDRM = 0;
		if(sw.Is(typeof(Flamethrower)) && sw.isPossessedByInfantry.Is(typeof(MMC))) {
			MMC mmc = (MMC)sw.isPossessedByInfantry;
			if(mmc.clazz != MMC.CLAZZ_ELITE) {
				operatorEtaDRM = -2;
				ww2t.game.vM.Log("Flamethrower #"+sw.id+" with -2 malus for Malfunction check due be used by non-elite operator");
			}
		} else if(sw.Is(typeof(DemolitionCharge))) {
			DemolitionCharge dC = (DemolitionCharge)sw;
			if(!dC.ownerWasElite) {
				operatorEtaDRM = -2;
				ww2t.game.vM.Log("DemolitionCharge #"+sw.id+" with -2 malus for Malfunction check due be used by non-elite operator");
			}
			
			if(dC.dcWasCaptured) {
				factoryCapturedEquipmentDRM = -2;
				ww2t.game.vM.Log("DemolitionCharge #"+sw.id+" with -2 malus for Malfunction check due be used as captured equipment");
			}
		}
		
		// A possessed weapon whose owner's nationality differs from its own counts as captured.
		if(sw.isPossessed && sw.isPossessedByInfantry.nationality != sw.nationality) {
			//Rule 3.3A-2 Captured Equipment
			factoryCapturedEquipmentDRM = -2;
		}

		// The comparison uses the raw roll, not a modified final DR.
		if(originalDR >= sw.breakdownNumber + additionalDRM + operatorEtaDRM + factoryCapturedEquipmentDRM) {
			breakdownSupportWeapons.Add(sw);
		}
	}

	/// <summary>
	/// With one candidate, it malfunctions directly and selected stays 0. With several, the pairs
	/// are walked in the list's key order, each value is used as an index, and the walk stops at
	/// the first key lower than the one before it after at least one pick. Only picks beyond the
	/// first are logged as additional.
	/// </summary>
	public void RandomSelectMalfunctionedSupportWeapons() {
		int selected = 0;
		if(breakdownSupportWeapons.Count>0) {
			if(breakdownSupportWeapons.Count>1) {
				SortedList<int, int> index = ww2t.dice.RandomSelection(breakdownSupportWeapons.Count);
				int previousKey = 0;
				foreach(KeyValuePair<int, int> pair in index) {
					if(selected >= 1 && pair.Key < previousKey) {
						break;
					}
					previousKey = pair.Key;
					breakdownSupportWeapons[pair.Value].Malfunction();
					selected++;
				}
			} else {
				breakdownSupportWeapons[0].Malfunction();
			}
		}
		
		if(selected>1) {
			ww2t.game.vM.Log("Random Selection resulted in "+(selected-1)+" additional malfunctioned SWs");
		}
	}

	/// <summary>
	/// Residual firepower is never lowered by this method. An existing counter is raised only if
	/// the new value is higher, and a counter is created only when the new value is positive.
	/// </summary>
	public static void LeaveResidualFirepower(WW2T ww2t, float fp, Location location) {
		float newLocationResidualFP = ResidualFirepower.Calculate(ww2t, fp);
		if(location.HasResidualFirepower()) {
			if(newLocationResidualFP > location.GetResidualFirepower().fp) {
				location.GetResidualFirepower().SetNewFP(newLocationResidualFP);
				location.GetResidualFirepower().Refresh();
			}
		} else if(newLocationResidualFP>0) {
			ResidualFirepower residualCounter = new ResidualFirepower(newLocationResidualFP, location.id);
			ww2t.scenario.AddCounter(residualCounter);
		}
	}

	public bool IsUnitToBeMarkedWithFireCounterDueToCowering(Unit u) {
		return unitsToBeMarkedWithFireCounterDueToCowering.Contains(u);
	}

	/// <summary>
	/// Sums firepower over every FireGroupFP for each location's normal group, concealed group, or
	/// the whole location when it is empty, and shows the larger of the normal and concealed
	/// totals. The DRM shown leaves out the hindrance DRM that the actual attack adds.
	/// </summary>
	public string GetFireAttackTooltip(FireGroup fireGroup) {
		string sum = string.Empty;
		foreach(KeyValuePair<Location, FireAttackTargetLocation> t in fireAttackTarget.fireAttackTargetLocations) {
			sum+="Loc# "+t.Key.id+": ";
			float fpNormal = 0f;
			if(t.Value.normalGroup.units.Count > 0) {
				foreach(FireGroupFP fP in fireGroup.fireGroupFPs) {
					fpNormal += fP.GetFP(fireGroup, t.Value, t.Value.normalGroup);
				}
			}

			float fpConcealed = 0f;
			if(t.Value.concealedGroup.units.Count > 0) {
				foreach(FireGroupFP fP in fireGroup.fireGroupFPs) {
					fpConcealed += fP.GetFP(fireGroup, t.Value, t.Value.concealedGroup);
				}
			} else if(t.Value.normalGroup.units.Count == 0) {
				foreach(FireGroupFP fP in fireGroup.fireGroupFPs) {
					fpNormal += fP.GetFP(fireGroup, t.Value, null);
				}
			}

			fpNormal = Mathf.Max(fpNormal, fpConcealed);
			sum+=fpNormal + " FP, DRM " + (fireGroup.drm.result + t.Value.drm.result) + " ";
		}

		return sum;
	}
}

/// <summary>
/// Counts the effects of one attack. The first constructor resolves each group of a target, and the
/// second applies a single table result directly to a list of units.
/// </summary>
public class FireAttackResolution {

	public int unitsEliminated;
	public int unitsReduced;
	public int unitsBroken;
	public int unitsPinned;

	WW2T ww2t;

	public FireAttackResolution(WW2T ww2t_, FireAttackTarget fireAttackTarget) {
		ww2t = ww2t_;
		// attackedUnits is replaced with an empty list, and each group's surviving or replacement
		// units are appended to resultingUnits.
		fireAttackTarget.attackedUnits = new List<Unit>();
		//Compute !KIA affected units for fa
		foreach(KeyValuePair<Location, FireAttackTargetLocation> l in fireAttackTarget.fireAttackTargetLocations) {
			ResolveGroupResult(l.Value.normalGroup, fireAttackTarget);
			ResolveGroupResult(l.Value.concealedGroup, fireAttackTarget);
		}
	}

	public FireAttackResolution(WW2T ww2t_, InfantryFireTableResult iftResult, List<Unit> affectedUnits) {
		ww2t = ww2t_;
		ComputeResult(iftResult, affectedUnits);
	}

	/// <summary>
	/// Empty groups are skipped, so their result can stay null. The unit list is copied because
	/// ComputeResult adds and removes units.
	/// </summary>
	void ResolveGroupResult(FireAttackTargetGroup group, FireAttackTarget fireAttackTarget) {
		if(group.units.Count>0) {
			List<Unit> resultingUnits = ComputeResult(group.result, new List<Unit>(group.units));
			fireAttackTarget.resultingUnits.AddRange(resultingUnits);
		}
	}

	/// <summary>
	/// Applies one table result and returns the units that remain after it, including replacement
	/// units from casualty reduction. A NONE result skips everything but the desperation morale
	/// step at the end.
	/// </summary>
	List<Unit> ComputeResult(InfantryFireTableResult iftResult, List<Unit> affectedUnits) {
		if(iftResult.result != InfantryFireTableResult.NONE) {
			ConcealmentCheck concealmentCheck = new ConcealmentCheck(ww2t);
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(affectedUnits, false, false);
			
			if(iftResult.result == InfantryFireTableResult.KIA) {
				
				// Kills are picked in the selection's order. The walk stops only when at least
				// iftResult.number units have died in this call and the next key is lower than the
				// previous one. eliminatedBefore lets the field keep its count across several
				// groups.
				SortedList<int, int> index = ww2t.dice.RandomSelection(affectedUnits.Count);
				int previousKey = 0;
				int eliminatedBefore = unitsEliminated;
				foreach(KeyValuePair<int, int> pair in index) {
					if(unitsEliminated - eliminatedBefore >= iftResult.number && pair.Key < previousKey) {
						break;
					}
					previousKey = pair.Key;
					affectedUnits[pair.Value].KillInAction();
					unitsEliminated++;
				}
				// Any unit not killed is handled next, iterating over a copy because the list
				// changes. A broken unit is casualty-reduced, and its replacement is added or it
				// counts as eliminated when none is returned. An unbroken unit breaks.
				foreach(Unit u in new List<Unit>(affectedUnits)) {
					if(!u.isKIA) {
						if(u.isBroken) {
							Infantry i = u.CasualtyReduction(false);
							if(i!=null) {
								unitsReduced++;
								affectedUnits.Add(i);
							} else {
								unitsEliminated++;
							}
							affectedUnits.Remove(u);
						} else {
							u.Break();
							unitsBroken++;
						}
					}
				}

			} else if(iftResult.result == InfantryFireTableResult.CR) {
				// The same key-order walk as above, but it stops only on a lower key. A single man
				// counter is wounded, and any other unit is casualty-reduced.
				SortedList<int, int> index = ww2t.dice.RandomSelection(affectedUnits.Count);
				int previousKey = 0;
				List<Unit> casualityReducedUnits = new List<Unit>();
				foreach(KeyValuePair<int, int> pair in index) {
					if(pair.Key < previousKey) {
						break;
					}
					previousKey = pair.Key;
					if(affectedUnits[pair.Value].Is(typeof(SMC))) {
						SMC smc = (SMC)affectedUnits[pair.Value];
						smc.Wound();
					} else {
						Infantry i = affectedUnits[pair.Value].CasualtyReduction(false);
						if(i!=null) {
							casualityReducedUnits.Add(i);
							unitsReduced++;
						} else {
							unitsEliminated++;
						}
					}
				}

				// Killed and removed units are dropped, and the reduced replacements are added,
				// before everyone remaining takes a morale check at the table's number.
				List<Unit> affectedUnitsCopy = new List<Unit>(affectedUnits);
				foreach(Unit u in affectedUnitsCopy) {
					if(u.isKIA || u.isRemoved) {
						affectedUnits.Remove(u);
					}
				}
				foreach(Unit u in casualityReducedUnits) {
					affectedUnits.Add(u);
				}
				MoraleCheck mC = new MoraleCheck(affectedUnits, iftResult.number, true);
				affectedUnits.AddRange(mC.resultingUnits);
				ReadInResultNumbers(mC);
			} else if(iftResult.result == InfantryFireTableResult.MC || iftResult.result == InfantryFireTableResult.NMC) {
				MoraleCheck mC = new MoraleCheck(affectedUnits, iftResult.number, true);
				affectedUnits.AddRange(mC.resultingUnits);
				ReadInResultNumbers(mC);
			} else if(iftResult.result == InfantryFireTableResult.PTC) {
				PinTaskCheck pC = new PinTaskCheck(affectedUnits, iftResult.number, true);
				unitsPinned += pC.unitsPinned;
			}
			// The same side is passed for both the acting and the observing side here, unlike the
			// calls in FireAttack.
			concealmentCheck.RequestRevealEvent(affectedUnits, ww2t.scenario.actor, ww2t.scenario.actor);
		}

		// This step runs even for a NONE result. It marks every living broken unit that is not
		// already at desperation morale.
		if(iftResult.inflictsDMOnAlreadyBrokenUnits) {
			foreach(Unit u in affectedUnits) {
				if(!u.isKIA && u.isBroken && !u.isDesperationMorale) {
					u.DM();
					ww2t.game.vM.Log("Enemy Unit #"+u.id+" became DM again");
				}
			}
		}
		return affectedUnits;
	}

	/// <summary>
	/// Adds the morale check's counters to the running totals, since one resolution can hold
	/// several checks.
	/// </summary>
	void ReadInResultNumbers(MoraleCheck mC) {
		unitsReduced += mC.unitsReduced;
		unitsEliminated += mC.unitsEliminated;
		unitsPinned += mC.unitsPinned;
		unitsBroken += mC.unitsBroken;
	}
}

/// <summary>
/// Holds the attacked units and a per-location split of them. AddLocation must run for a unit's
/// location before AddUnit, because AddUnit indexes the dictionary by that location. The
/// ContainsKey checks matter because Dictionary.Add throws on a duplicate key.
/// </summary>
public class FireAttackTarget {

	public List<Unit> attackedUnits;
        public List<Unit> resultingUnits;
	public Dictionary<Location, FireAttackTargetLocation> fireAttackTargetLocations; 
	//whether, during the last move, the moving stack HAS BYPASSED attacked units
	//attention: false value could also mean that a recovery has been called by the same moving unit
	//see MovingStack.hasBypassedDuringLastMove
	public bool attackedUnitsBypassing;
	//When called during the first move (no recovery)...
	//and whether attacked units has moved along several hexside which hexVertex does not contain neither hostile infantry nor guns....
	//hexVertexAimedAt assumes this value:
	public HexVertex hexVertexAimedAt;
	//bypassedHexSides contains a list of hex sides along which the attacked units has moved
	//when attacked units moves along several hex sides, the FFMO target is established centered on the hex vertex (parameter: hexVertexAimedAt )
	//which is shared among those hex sides
	public List<int> bypassedHexSides;

	public MovingStack movingStack;

	/// <summary>
	/// An offboard unit stops the loop and sets canDo false. Selected locations without units are
	/// still added, except offboard hexes. If canDo is still true, every defender unit stacked in
	/// those locations is then added as well.
	/// </summary>
	public FireAttackTarget(WW2T ww2t, string actor, string defenderOwner, ref bool canDo, ref string tooltip) {
		attackedUnits = new List<Unit>();
                resultingUnits = new List<Unit>();
		fireAttackTargetLocations = new Dictionary<Location, FireAttackTargetLocation>();

		List<Unit> fireTargetUnits = ww2t.selection.GetUnits(actor, defenderOwner);
		foreach(Unit u in fireTargetUnits) {
			if(u.IsOffboard()) {
				tooltip = Tooltip.TOOLTIP_OFFBOARD;
				canDo = false;
				break;
			}
			if(!fireAttackTargetLocations.ContainsKey(u.location)) {
				AddLocation(u.location);
			}
			AddUnit(u);
		}
		foreach(Location l in ww2t.selection.GetLocations(actor)) {
			if(!fireAttackTargetLocations.ContainsKey(l) && !l.hex.IsOffboard()) {
				AddLocation(l);
			}
		}

		if(canDo) {
			//Check for stacking
			foreach(KeyValuePair<Location, FireAttackTargetLocation> t in fireAttackTargetLocations) {
				List<Unit> unitsStackedInLocation = t.Key.GetUnits(defenderOwner);
				foreach(Unit u in unitsStackedInLocation) {
					if(!attackedUnits.Contains(u)) {
						AddUnit(u);
					}
				}
			}
		}
	}

	public FireAttackTarget(WW2T ww2t, string defenderOwner, ref bool canDo, ref string tooltip, MovingStack movingStack_, Location location) {
		attackedUnits = new List<Unit>();
                resultingUnits = new List<Unit>();
		movingStack = movingStack_;
		fireAttackTargetLocations = new Dictionary<Location, FireAttackTargetLocation>();

		AddLocation(location);

		//Check for stacking
		foreach(KeyValuePair<Location, FireAttackTargetLocation> t in fireAttackTargetLocations) {
			List<Unit> unitsStackedInLocation = t.Key.GetUnits(defenderOwner);
			foreach(Unit u in unitsStackedInLocation) {
				if(!attackedUnits.Contains(u)) {
					AddUnit(u);
				}
			}
		}
	}

	/// <summary>
	/// Each location the moving stack occupies gets FFNAM unless the stack assault moved, and FFMO
	/// when the terrain chart gives a nonzero value. If the stack bypassed during its last move, a
	/// selected location in the hex of its last location is skipped.
	/// </summary>
	public FireAttackTarget(WW2T ww2t, string actor, MovingStack movingStack_, HexVertex hexVertexAimedAt_) {
		attackedUnits = new List<Unit>();
                resultingUnits = new List<Unit>();
		movingStack = movingStack_;
		fireAttackTargetLocations = new Dictionary<Location, FireAttackTargetLocation>();

		//Already Attacked Locations and Units: FFNAM and possibly FFMO if they are the last location is crossed from the MS
		foreach(Unit u in movingStack.GetUnits()) {
			if(!fireAttackTargetLocations.ContainsKey(u.location)) {
				AddLocation(u.location);
				if(!movingStack.hasAssaultMoved) {
					fireAttackTargetLocations[u.location].drm.SetModifier(DRModifier.FFNAM());
				} 
				float ffmo = ww2t.terrainChart.GetFFMO(u.location);
				if(ffmo!=0f) {
					fireAttackTargetLocations[u.location].drm.SetModifier(DRModifier.FFMO());
				}
			}
			AddUnit(u);
		}
		//Not moved units in locations
		foreach(Location l in ww2t.selection.GetLocations(actor)) {
			if(!fireAttackTargetLocations.ContainsKey(l) && !l.hex.IsOffboard()) {
				if(!movingStack.HasBypassedDuringLastMove() || movingStack.GetLastLocation().hex != l.hex) {
					AddLocation(l);
				}
			}
		}

		// hexVertexAimedAt is set only when bypassing, and only to a non-null argument.
		if(movingStack.HasBypassedDuringLastMove()) {
			attackedUnitsBypassing = true;
			hexVertexAimedAt = null;
			bypassedHexSides = movingStack.GetBypassedHexSidesOfLastMove();
			if(hexVertexAimedAt_!=null) {
				hexVertexAimedAt = hexVertexAimedAt_;
			}
		}
	}

	public float GetHighestFP() {
		return 0f;
	}

	void AddLocation(Location l) {
		fireAttackTargetLocations.Add(l, new FireAttackTargetLocation(l, this));
	}

	/// <summary>
	/// Each flamethrower-carrying unit adds a vulnerability modifier to its location, sized by the
	/// number of flamethrowers it carries.
	/// </summary>
	void AddUnit(Unit u) {
		attackedUnits.Add(u);
		if(u.IsConcealed()) {
			fireAttackTargetLocations[u.location].AddConcealedUnit(u);
		} else {
			fireAttackTargetLocations[u.location].AddNormalUnit(u);
		}

		int ftOperators = FireAttack.IsFTOperatorAttacked(u);
		if(ftOperators>0) {
			fireAttackTargetLocations[u.location].drm.AddModifier(DRModifier.FT_VULNERABILITY(ftOperators));
		}
	}
}

public class FireAttackTargetGroup {

	public List<Unit> units;
	public FPM fpm;
	public InfantryFireTableResult result;

	/// <summary>
	/// The group's firepower modifiers; FireAttackTargetLocation gives the concealed group a
	/// CONCEALED modifier and leaves the normal group's empty.
	/// </summary>
	public FireAttackTargetGroup(FPM fpm_) {
		fpm = fpm_;
		units = new List<Unit>();
	}

	public void AddUnit(Unit u) {
		units.Add(u);
	}
}

public class FireAttackTargetLocation {

	public Location location;
	public FireAttackTargetGroup normalGroup;
	public FireAttackTargetGroup concealedGroup;
	public DRM drm;
	public InfantryFireTableResult result;

	public FireAttackTargetLocation(Location l, FireAttackTarget fireAttackTarget_) {
		location = l;
		FPM normalFPM = new FPM();
		normalGroup = new FireAttackTargetGroup(normalFPM);
		
		FPM concealedFPM = new FPM();
		concealedFPM.SetModifier(FPModifier.CONCEALED());
		concealedGroup = new FireAttackTargetGroup(concealedFPM);

		drm = new DRM();
	}

	public void AddNormalUnit(Unit u) {
		normalGroup.AddUnit(u);
	}

	public void AddConcealedUnit(Unit u) {
		concealedGroup.AddUnit(u);
	}

	/// <summary>
	/// SetModifier is used, so a repeated call from DetermineTEM sets the TEM again rather than
	/// adding a second one.
	/// </summary>
	public void SetTEM(float tem) {
		drm.SetModifier(DRModifier.TEM(tem));
	}

	/// <summary>
	/// Returns the larger table firepower of the groups that have units, or the location-level
	/// firepower when both are empty and the total is still 0. For example, normal 4 and concealed
	/// 2 returns 4. The group results it reads must already be computed.
	/// </summary>
	public float GetHighestIFTFPResult() {
		float res = 0f;
		if(normalGroup.units.Count > 0) {
			res = normalGroup.result.fpIFT;
		} 
		if(concealedGroup.units.Count > 0) {
			res = Mathf.Max(res, concealedGroup.result.fpIFT);
		} 
		if(res == 0f && normalGroup.units.Count == 0 && concealedGroup.units.Count == 0) {
			res = result.fpIFT;
		}
		return res;
	}
}

/*
 * Resolves close combat at a location once both sides have submitted. Test requires an unresolved
 * close combat attack at the location, an actor that hasn't submitted yet and has locked its SMC,
 * and, for the defender, an earlier attacker submission. Command_CloseCombat records each
 * submission, and the second one resolves the fight. It rolls for all attacking groups, applies
 * field promotions, and computes both sides' results before applying any kills or casualty
 * reductions. It then sets melee state and unconceals attackers. Static tables give each fire
 * power column its display name and kill number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CloseCombatRule : AbstractPhaseRule {
	public CloseCombatRule(Phase phase_) : base(phase_) {
		priority = 100;
	}
	public static float[] ODDS = {
		-1000f,
		1f/8f, 
		0.16666f,
		1f/4f,
		1f/2f,
		1f,
		3f/2f,
		2f/1f,
		3f/1f,
		4f/1f,
		6f/1f,
		8f/1f,
		10f/1f,
		1000f
	};
	/// <summary>
	/// Display names by column index, used only in the log line of ExecuteAttacks.
	/// </summary>
	public static string[] ODDS_NAMES = {
		"<1-8",
		"1-8", 
		"1-6",
		"1-4",
		"1-2",
		"1-1",
		"3-2",
		"2-1",
		"3-1",
		"4-1",
		"6-1",
		"8-1",
		"10-1",
		">10-1"
	};

	/// <summary>
	/// Kill number by column index. Each entry equals its index, so column 7 gives kill number 7.
	/// </summary>
	public static int[] BLACK_KILL_NUMBERS = {
		0,
		1,
		2,
		3,
		4,
		5,
		6,
		7,
		8,
		9,
		10,
		11,
		12,
		13
	};

	public override void IsInitialized()  {    
		base.IsInitialized();
	}
	/// <summary>
	/// Uses the first location selected for the GUI actor. With none selected the ID stays empty,
	/// which Test rejects.
	/// </summary>
	public override bool Test_UI(string actor) {
		CloseCombatAttack ccA = null;
		List<Location> locations = ww2t.selection.GetLocations(ww2t.guiActor);
		string locationID = string.Empty;
		if(locations.Count > 0) {
			locationID = locations[0].id.ToString();
		}
		bool canDo = Test(actor, locationID, ref ccA);
		if(canDo) {
			vM.Display("EnableButton", new object[] {"Close Combat"});
			tooltip = "Submit Close Combat attack";
		}
		else {
			vM.Display("DisableButton", new object[] {"Close Combat"});
		}
		return canDo;
	}
	/// <summary>
	/// Returns the attack through ccA, which stays null when the location check fails.
	/// </summary>
	public bool Test(string actor, string locationID, ref CloseCombatAttack ccA) {
		canDo = base.Test(actor);
		Location location = null;
		if(canDo) {
			if(locationID != string.Empty) {
				// int.Parse throws FormatException on a non-empty ID that isn't numeric.
				location = ww2t.map.GetLocationByID(int.Parse(locationID));
			}
			if(location == null || !ww2t.scenario.IsCloseCombatAttackLocation(location)) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NOT_A_CC_LOCATION;
				canDo = false;
			}
		}
		if(canDo) {
			ccA = ww2t.scenario.GetCloseCombatAttack(location);
			if(ccA.isResolved) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_RESOLVED;
				canDo = false;
			}
			else if(actor == ww2t.scenario.attacker && ccA.isSubmittedByAttacker) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
				canDo = false;	
			}
			else if(actor == ww2t.scenario.defender && ccA.isSubmittedByDefender) {
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
				canDo = false;
			}
			if(canDo) {
				if(actor == ww2t.scenario.attacker) {
					if(!ccA.attackerSMCLocked) {
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_LOCK_SMC_FIRST;
						canDo= false;
					}
				}
				else if(actor == ww2t.scenario.defender) {
					if(!ccA.defenderSMCLocked) {
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_LOCK_SMC_FIRST;
						canDo= false;
					}
				}
			}
		}
		// The defender's own submission was already rejected above, so this requires the attacker
		// to have submitted first.
		if(canDo && actor == ww2t.scenario.defender) {
			if(!ccA.isSubmittedByDefender && !ccA.isSubmittedByAttacker) {
				canDo = false;
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_WAIT_FOR_ATTACKER;
			}
		}
		return canDo;
	}
	/// <summary>
	/// Sends the first selected location's ID, or an empty string, to ww2t.Do as the CloseCombat
	/// command.
	/// </summary>
	public bool Command_CloseCombat_UI(string actor) {
		List<Location> locations = ww2t.selection.GetLocations(ww2t.guiActor);
		string locationID = string.Empty;
		if(locations.Count > 0) {
			locationID = locations[0].id.ToString();
		}
		return ww2t.Do(actor, "CloseCombat", new object[] {locationID});
	}

	public bool Command_CloseCombat(string actor, string locationID) {
		CloseCombatAttack ccA = null;
		bool canDo = Test(actor, locationID, ref ccA);
		if (canDo) {
			if(actor == ww2t.scenario.attacker) {
				ccA.isSubmittedByAttacker = true;
			}
			else if(actor == ww2t.scenario.defender) {
				ccA.isSubmittedByDefender = true;
			}	
			if (ccA.isSubmittedByAttacker && ccA.isSubmittedByDefender && !ccA.isResolved) {
				// Both sides roll before any attack is executed, so promoted leaders already sit
				// in their groups when results are computed.
				RollDiceAndTestFieldPromotion(ccA, ccA.attackerGroupsOfAttacker, true);
				RollDiceAndTestFieldPromotion(ccA, ccA.defenderGroupsOfDefender, false);
				
				ViewEvent viewEvent = new ViewEvent();
				viewEvent.AddLocation(ccA.location);
				viewEvent.AddLine();
				viewEvent.AddValue("CC Attacks of", Color.red);
				viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(ww2t.scenario.attacker), Color.blue);
				// This list gathers units hit by the attacker's attacks. Both sides' results are
				// computed before any unit is killed, so the attacks are simultaneous.
				List<Unit> attackerUnitsToBeKilled = new List<Unit>();
				List<Unit> attackerUnitsCR = new List<Unit>();
				ExecuteAttacks(ccA,
				   ccA.attackerGroupsOfAttacker,
				   ccA.defenderGroupsOfAttacker,
				   ccA.attackerCCTColumns,
				   ccA.attackerDRMs,
				   viewEvent,
				   attackerUnitsToBeKilled,
				   attackerUnitsCR);
				viewEvent.AddLine();
				
				viewEvent.AddValue("CC Attacks of", Color.red);
				viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(ww2t.scenario.defender), Color.blue);
				List<Unit> defenderUnitsToBeKilled = new List<Unit>();
				List<Unit> defenderUnitsCR = new List<Unit>();
				ExecuteAttacks(
					ccA,
					ccA.defenderGroupsOfDefender, 
					ccA.attackerGroupsOfDefender,
					ccA.defenderCCTColumns, 
					ccA.defenderDRMs,
					viewEvent, 
					defenderUnitsToBeKilled,
					defenderUnitsCR);

				foreach(Unit unitToBeKilled in attackerUnitsToBeKilled) {
					unitToBeKilled.KillInAction();
				}
				foreach(Unit unitToBeKilled in defenderUnitsToBeKilled) {
					unitToBeKilled.KillInAction();
				}

				//Casualty Reductions (Sequentially random!)
				if(attackerUnitsCR.Count > 0) {
					int countOfCR = 0;
					
					// Units are taken in the key order of the sorted list, and each value indexes
					// the CR list. A reduced unit that isn't an SMC takes the original's rows in
					// both groupings, and then the original is removed. A null result puts the
					// original on the kill list.
					SortedList<int, int> sequence = ww2t.dice.RandomSelection(attackerUnitsCR.Count);
					int previousKey = 0;
					foreach(KeyValuePair<int, int> kV in sequence) {
						if(countOfCR >= 1) {
							if(kV.Key < previousKey) {
								break;
							}
						}
						previousKey = kV.Key;
						countOfCR++;
						Unit unit = attackerUnitsCR[kV.Value];	
						Infantry redUnit = unit.CasualtyReduction(false);
						if(redUnit != null) {
							if(!redUnit.Is(typeof(SMC))) {
								ccA.AddUnitWithoutGroupAssignment(redUnit);
								ccA.AssignToGroup(ccA.attackerUnitsToRows[unit.id], redUnit, ccA.defenderUnits, ccA.defenderGroupsOfAttacker, ccA.attackerUnitsToRows);
								ccA.AssignToGroup(ccA.defenderUnitsToRows[unit.id], redUnit, ccA.defenderUnits, ccA.defenderGroupsOfDefender, ccA.defenderUnitsToRows);
								ccA.RemoveUnit(unit);
							}
						}
						else {
							attackerUnitsToBeKilled.Add(unit);
						}
					}
				}
				// Mirrors the block above for units hit by the defender's attacks.
				if(defenderUnitsCR.Count > 0) {
					int countOfCR = 0;
					
					SortedList<int, int> sequence = ww2t.dice.RandomSelection(defenderUnitsCR.Count);					
					int previousKey = 0;
					foreach(KeyValuePair<int, int> kV in sequence) {
						if(countOfCR >= 1) {
							if(kV.Key < previousKey) {
								break;
							}
						}
						previousKey = kV.Key;
						countOfCR++;
						Unit unit = defenderUnitsCR[kV.Value];	
						Infantry redUnit = unit.CasualtyReduction(false);
						if(redUnit != null) {
							if(!redUnit.Is(typeof(SMC))) {
								ccA.AddUnitWithoutGroupAssignment(redUnit);
								ccA.AssignToGroup(ccA.defenderUnitsToRows[unit.id], redUnit, ccA.attackerUnits, ccA.attackerGroupsOfDefender, ccA.defenderUnitsToRows);
								ccA.AssignToGroup(ccA.attackerUnitsToRows[unit.id], redUnit, ccA.attackerUnits, ccA.attackerGroupsOfAttacker, ccA.attackerUnitsToRows);
								ccA.RemoveUnit(unit);
							}
						}
						else {
							defenderUnitsToBeKilled.Add(unit);
						}
					}
				}
				
				vM.Display("ShowEvent", new object[] {viewEvent});
						
				// Example: three defender units all on the attacker's kill list means 3 == 3, so
				// melee ends for every survivor.
				bool allEnemiesKilled = false;
				if(attackerUnitsToBeKilled.Count == ccA.defenderUnits.Count ||
				   defenderUnitsToBeKilled.Count == ccA.attackerUnits.Count) {
					allEnemiesKilled = true;
				}

				foreach(Unit u in ccA.attackerUnits) {
					EndCCForUnit(u, allEnemiesKilled);
				}
				foreach(Unit u in ccA.defenderUnits) {
					EndCCForUnit(u, allEnemiesKilled);
				}

				ccA.isResolved = true;

				vM.Display("RefreshCCView", new object[] {ccA.location});
				

				// Concealed units in attacking groups lose concealment unless their side holds
				// ambush status and all enemies were killed.
				bool ccaContainsAmbushingUnits =
					ccA.sideWithAmbushStatus == ww2t.scenario.attacker;
				foreach(CloseCombatAttackGroup attackerGroup in ccA.attackerGroupsOfAttacker) {
					if(attackerGroup.isAttacking) {
						if(!ccaContainsAmbushingUnits || (ccaContainsAmbushingUnits && !allEnemiesKilled)) {
							foreach(Unit concealedUnit in attackerGroup.concealedUnits) {
								concealedUnit.Unconceal();
								concealedUnit.Refresh();
							}
						}
					}
				}
				ccaContainsAmbushingUnits =
					ccA.sideWithAmbushStatus == ww2t.scenario.defender;
				foreach(CloseCombatAttackGroup attackerGroup in ccA.attackerGroupsOfDefender) {				
					if(attackerGroup.isAttacking) {					
						if(!ccaContainsAmbushingUnits || (ccaContainsAmbushingUnits && !allEnemiesKilled)) {
							foreach(Unit concealedUnit in attackerGroup.concealedUnits) {
								concealedUnit.Unconceal();
								concealedUnit.Refresh();
							}
						}
					}
				}
			}
			else {
				ViewEvent viewEvent = new ViewEvent();
				viewEvent.AddLocation(ccA.location);
				viewEvent.AddLine();
				viewEvent.AddValue("Close Combat submitted", Color.black);
				viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
				viewEvent.AddLine();
				viewEvent.AddValue("CC/Melee location #" + ccA.location.id, Color.black);

				vM.Display("ShowEvent", new object[] { viewEvent});

			}
			phase.Test_UI(ww2t.guiActor);
		}
		else {
			Log();
		}
		return canDo;
	}
	
	/// <summary>
	/// Skips KIA units. Withdrawing units move to their withdrawal location and leave melee. Other
	/// units leave melee only when one side was wiped out and stay in melee otherwise.
	/// </summary>
	private void EndCCForUnit(Unit u, bool allEnemiesKilled) {
		if(!u.isKIA) {
			u.mustCC = false;
			if(u.isWithdrawingFromMelee) {
				u.SetLocation(ww2t.map.GetLocationByID(u.withdrawToLocation));
				u.isInMelee = false;
				u.isWithdrawingFromMelee = false;
			}
			else if(allEnemiesKilled) {
				u.isInMelee = false;
			}
			else {
				u.isInMelee = true;
			}
			u.Refresh();
		}
	}

	/// <summary>
	/// Rolls two dice per attacking group and stores the roll on the group, to be read by
	/// ExecuteAttacks.
	/// </summary>
	private void RollDiceAndTestFieldPromotion(CloseCombatAttack ccA, List<CloseCombatAttackGroup> attackerGroups, bool isAttacker) {
		for(int i = 0; i < attackerGroups.Count; i++) {
			CloseCombatAttackGroup attackerGroup = attackerGroups[i];
			if(attackerGroup.isAttacking) {			
				attackerGroup.diceRoll = ww2t.dice.Roll(2);
				//Field Promotion by use of a MMC-Broken/Shaken counter
				MMC mMCUnit = null;
				foreach(Unit unit in attackerGroup.units) {
					if(unit.Is(typeof(MMC))) {
						mMCUnit = (MMC)unit;
						break;
					}
				}
				// Promotion needs a roll of 2 and uses the first MMC in the group.
				if(mMCUnit != null && attackerGroup.diceRoll.sum == 2) {
					// Example: column 3 gives bonusOff5 -2, and column 5 or higher gives 0.
					int bonusOff5 = 0;
					if(isAttacker) {
						if(ccA.attackerCCTColumns[i] < 5) {
							bonusOff5 = -(5 - ccA.attackerCCTColumns[i]);
						}
					}
					else {
						if(ccA.defenderCCTColumns[i] < 5) {
							bonusOff5 = -(5 - ccA.defenderCCTColumns[i]);
						}
					}

					Leader leader = WW2TFieldPromotionEvent.GenerateLeader(ww2t, mMCUnit, mMCUnit.isBroken, bonusOff5);
					// A generated leader joins the MMC's rows in both the attacker's and the
					// defender's grouping.
					if(leader != null) {
						ccA.AddUnitWithoutGroupAssignment(leader);
						if(isAttacker) {
							ccA.AssignToGroup(ccA.defenderUnitsToRows[mMCUnit.id], leader, ccA.attackerUnits, ccA.attackerGroupsOfDefender, ccA.defenderUnitsToRows);
							ccA.AssignToGroup(ccA.attackerUnitsToRows[mMCUnit.id], leader, ccA.attackerUnits, ccA.attackerGroupsOfAttacker, ccA.attackerUnitsToRows);
						}
						else {
							ccA.AssignToGroup(ccA.attackerUnitsToRows[mMCUnit.id], leader, ccA.defenderUnits, ccA.defenderGroupsOfAttacker, ccA.attackerUnitsToRows);
							ccA.AssignToGroup(ccA.defenderUnitsToRows[mMCUnit.id], leader, ccA.defenderUnits, ccA.defenderGroupsOfDefender, ccA.defenderUnitsToRows);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// attackerGroups, defenderGroups, cctColumns and drms are parallel lists indexed by group, and
	/// every unit in the matching defender group is attacked with the same roll.
	/// </summary>
	private void ExecuteAttacks(CloseCombatAttack ccA, List<CloseCombatAttackGroup> attackerGroups, List<CloseCombatAttackGroup> defenderGroups, List<int> cctColumns, List<DRM> drms, ViewEvent vE, List<Unit> unitsToBeKilled, List<Unit> unitsCR) {
		for(int i = 0; i < attackerGroups.Count; i++) {
			CloseCombatAttackGroup attackerGroup= attackerGroups[i];
			vE.AddLine();
			if(attackerGroup.isAttacking) {
				CloseCombatAttackGroup defenderGroup = defenderGroups[i];
				DiceRoll attackerDiceRoll = attackerGroup.diceRoll;		
				int attackerUncoloredDiceRoll = attackerDiceRoll.sum;
				vE.AddValue("Group #" + i +
				" originalDR " + attackerUncoloredDiceRoll + " (" + attackerDiceRoll.result[0] + "," + attackerDiceRoll.result[1] + ")", Color.black);
				foreach(Unit defender in defenderGroup.units) {
					vE.AddLine();
					DRM defenderDRM = ccA.unitDRMs[defender.id];
					// The group DRM and the target unit's DRM are summed and truncated to int.
					int totalDRM = (int)(drms[i].result + defenderDRM.result);	
					
					float individualFinalUncoloredDiceRoll = attackerUncoloredDiceRoll + totalDRM;
					int killNumber = BLACK_KILL_NUMBERS[cctColumns[i]];
					vM.Log("FP Ratio " + ODDS_NAMES[cctColumns[i]] + ", Kill Number " + killNumber);
					vE.AddValue("Against Unit #" + defender.id + 
																(totalDRM < 0 ? " -" : " +") + Mathf.Abs(totalDRM) +
																" DRM = " + individualFinalUncoloredDiceRoll, Color.black);
					vE.AddLine();
					// Example: roll 6 with DRM -2 is 4, below kill number 5, so KIA. Roll 7 with
					// the same DRM is 5, which gives casualty reduction, and anything above 5
					// gives no result.
					if(individualFinalUncoloredDiceRoll <= killNumber) {
						if(individualFinalUncoloredDiceRoll < killNumber) {
							vE.AddValue("KIA: finalDR < kill number " + killNumber, Color.black);
							unitsToBeKilled.Add(defender);
						}
						else {
							unitsCR.Add(defender);
							vE.AddValue("Partial kill/CR: finalDR == kill number " + killNumber, Color.black);
						}
						
						//Weapon elimination check
						if(attackerDiceRoll.result[0] == 1) {
							vM.Log("Original colored dr of 1 may result in SW elimination");
							if(unitsToBeKilled.Contains(defender)) {
								if(defender.Is(typeof(Infantry))) {
									Infantry infantryUnit = (Infantry)defender;
									if(infantryUnit.supportWeapons.Count > 0) {
										// Iterates a ToArray copy, so weapons leaving the list
										// during the loop can't disturb it. Each weapon is
										// destroyed on a die roll at or below the kill number.
										foreach(SupportWeapon supportWeapon in infantryUnit.supportWeapons.ToArray()) {
											DiceRoll die = ww2t.dice.Roll(1);
											if(die.sum <= killNumber) {
												vM.Log("Subsequent dr of " + die.sum + " <= Kill Number results in eliminated SW #" + supportWeapon.id);
												supportWeapon.Destroy();
											}
											else {
												vM.Log("Subsequent dr of " + die.sum + " is > Kill Number, no effect for SW #" + supportWeapon.id);
											}
										}
									}
								}

							}
						}
					}
					else {
						vE.AddValue("No result: finalDR > kill number " + killNumber, Color.black);
					}
				}
			}
			else {
				vE.AddValue("Group # " + i + " is not attacking", Color.black);
			}
		}
	}
	/// <summary>
	/// Always returns true and only shows the tooltip for the item.
	/// </summary>
	public bool Command_AskCanCloseCombat(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}
}

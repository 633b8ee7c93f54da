/*
 * Decides whether the defender can make a Final Fire attack with the units and support weapons
 * currently selected, and carries that attack out. Test builds a new FireAttack and FireGroup on
 * each pass and runs its checks in a fixed order. Every later check needs canDo to still be true,
 * so the first failure's tooltip is the one kept. Test_UI and Command_FinalFire both call Test
 * first, so they work on a group built from the current selection. After executing, the command
 * marks the firers, settles each weapon's rate of fire and may queue a covered-arc event.
 */
using UnityEngine;
using System.Collections.Generic;

public class FinalFireRule : AbstractPhaseRule
{
	/// <summary>
	/// fireAttack and fireGroup are replaced during Test and read by Test_UI and Command_FinalFire,
	/// which use them only after Test has returned true.
	/// </summary>
	private FireAttack fireAttack;
	private FireGroup fireGroup;
	/// <summary>
	/// Reset to a single space on every Test and passed by ref to AddUnit, which may write to it.
	/// </summary>
	private string hint;
	
	public FinalFireRule (Phase phase_) : base(phase_)
	{
		priority = 140;
	}
	
	public override void IsInitialized ()
	{
		base.IsInitialized();
	}	
	
	public override bool Test_UI(string actor)
	{
		bool canDo = Test(actor);
		
		if(canDo)
		{
			vM.Display("EnableButton", 
				new object[] { "Final Fire"});
			// Only reached when Test succeeded, so fireAttack and fireGroup describe the group
			// built on this same pass.
			tooltip = fireAttack.GetFireAttackTooltip(fireGroup);
		}else{
			vM.Display("DisableButton",
				new object[] { "Final Fire"});
		}
		return canDo;
	}
	
	public override bool Test (string actor)
	{
		canDo = base.Test(actor);
		hint = " ";
		
		// Only the defender may final fire; the checks below need canDo to be true, so this
		// tooltip is the one that remains.
		if (actor != ww2t.scenario.defender)
		{
			this.tooltip = Tooltip.TOOLTIP_FINAL_FIRE_PLAYER;
			this.canDo = false;
		}
	
		if(canDo && ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
		{
			this.tooltip = Tooltip.TOOLTIP_FINAL_FIRE_ATTACKING_UNITS_AND_UNITS_TO_ATTACK;
			this.canDo = false;
		}

		if (canDo)
		{
			fireAttack = new FireAttack(ww2t, FireAttackType.FinalFire);
			// Fills in the attacker's targeted units and locations, and can clear canDo and set
			// the tooltip through the ref parameters.
			this.fireAttack.SetupAttackedUnitsAndLocations(actor, ww2t.scenario.attacker, ref canDo, ref tooltip);
		}
		
		if (canDo)
		{
			// Validate firing SWs
			fireGroup = new FireGroup(ww2t, ww2t.scenario.phaseName);
			List<SupportWeapon> sws = this.ww2t.selection.GetSupportWeapons(actor, actor);
			// The first weapon that fails any check sets the tooltip and ends the loop, so only
			// one reason is reported.
			foreach (SupportWeapon sw in sws)
			{
				if(!sw.isPossessed)
				{
					tooltip = Tooltip.TOOLTIP_ADVANCE_SW_UNPOSSESSED;
					canDo = false;
					break;
				}
				if(sw.hasFinalFired)
				{
					tooltip = Tooltip.TOOLTIP_FINAL_FIRE_DEFENDER_UNIT_HAS_FINAL_FIRED;
					canDo = false;
					break;
				}
				if(sw.isMalfunctioned)
				{
					tooltip = Tooltip.TOOLTIP_FINAL_FIRE_SW_MALFUNCTIONED;
					canDo = false;
					break;
				}
				
				// Checks the infantry possessing the weapon; unlike InfantryIsCapableOfFiring,
				// this does not reject a possessor that has already final fired or is a Dummy.
				if(!InfantryIsCapableOfFiringSW(sw.isPossessedByInfantry, ref tooltip))
				{
					canDo = false;
					break;
				}
				
				if(sw.Is (typeof(DemolitionCharge)))
				{
					tooltip = Tooltip.TOOLTIP_DC_FIRE_ATTACK;
					canDo = false;
					break;
				}
				
				fireGroup.AddSupportWeapon(sw, ref canDo, ref tooltip, this.fireAttack);
				if(!canDo)
				{
					break;
				}
				
			}
		}
		
		if(canDo)
		{
			// Units come from the defender's side of the actor's selection; units that are not
			// infantry skip the capability check and go straight to AddUnit.
			List<Unit> units = this.ww2t.selection.GetUnits(actor, ww2t.scenario.defender);
			foreach (Unit u in units)
			{
				// Make sure that infantry is capable of firing
				if(u.Is (typeof(Infantry)))
				{
					Infantry inf = (Infantry)u;
					if(!InfantryIsCapableOfFiring(inf, ref tooltip))
					{
						canDo = false;
						break;
					}
				}
				
				fireGroup.AddUnit(u, ref canDo, ref tooltip, ref hint, this.fireAttack);
				if(!canDo)
				{
					break;
				}
				
			}
		}
		
		// Rejects a group whose mmcs and sws lists are both empty after every addition has passed.
		if (canDo && fireGroup.mmcs.Count == 0 && fireGroup.sws.Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_FINAL_FIRE_SELECT_DEFENDER_UNITS;
			canDo = false;
		}
		
		if(canDo)
		{
			fireGroup.TestValidity(ref canDo, ref tooltip, this.fireAttack);
		}
		
		if (canDo)
		{
			// TEM is worked out only for a group that passed every check.
			this.fireAttack.DetermineTEM(fireGroup);
		}
		return canDo;
	}
	
	private bool InfantryIsCapableOfFiring(Infantry infantry, ref string tooltip)
	{
		bool canDo = true;
		// A Leader that has already final fired is not rejected here, while other infantry are;
		// because the checks are chained with else-if, only the first failing condition sets the
		// tooltip.
		if (infantry.hasFinalFired && !infantry.Is (typeof(Leader)))
		{
			tooltip = Tooltip.TOOLTIP_FINAL_FIRE_DEFENDER_UNIT_HAS_FINAL_FIRED;
			canDo = false;
		}
		else if(!infantry.IsInGoodOrder())
		{
			tooltip = Tooltip.TOOLTIP_FINAL_FIRE_ATTACKING_UNIT_NOT_IN_GOOD_ORDER;
			canDo = false;
		}
		else if(infantry.IsOffboard())
		{
			tooltip = Tooltip.TOOLTIP_OFFBOARD;
			canDo = false;
		}
		else if(infantry.isTemporarilyImmobilized)
		{
			tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
			canDo = false;
		}
		else if(infantry.Is (typeof(Dummy)))
		{
			tooltip = Tooltip.TOOLTIP_FIRE_UNIT_DUMMY;
			canDo = false;
		}
		return canDo;
	}

	private bool InfantryIsCapableOfFiringSW(Infantry infantry, ref string tooltip)
	{
		bool canDo = true;
		if(!infantry.IsInGoodOrder())
		{
			tooltip = Tooltip.TOOLTIP_ADV_FIRE_ATTACKER_UNIT_NOT_IN_GOOD_ORDER;
			canDo = false;
		}
		else if(infantry.IsOffboard())
		{
			tooltip = Tooltip.TOOLTIP_OFFBOARD;
			canDo = false;
		}
		else if(infantry.isTemporarilyImmobilized)
		{
			tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
			canDo = false;
		}
		return canDo;
	}	
	
	public bool Command_FinalFire (string actor)
	{
		// Runs Test again so the group and attack are rebuilt from the current selection before
		// anything is executed.
		bool canDo = Test (actor);
		
		if(canDo)
		{
			this.fireAttack.Execute(fireGroup);
			
			// Units in mmcs and the leaders are marked as having final fired only after Execute
			// has resolved the attack.
			foreach (Unit u in fireGroup.mmcs)
			{
				u.FinalFire();
				u.Refresh();
			}
			
			foreach (Leader leader in fireGroup.leaders)
			{
				leader.FinalFire();
				leader.Refresh();
			}	
			
			List<SupportWeapon> mmgWithPossibleResultingFIT = new List<SupportWeapon>();
			foreach (SupportWeapon sw in fireGroup.sws)
			{
				sw.isPossessedByInfantry.UseSupportWeapon(sw);
				this.fireAttack.CheckForMalfunctionedSupportWeapon(sw);
				
				// A weapon keeps multiple rate of fire only if the first die is not above its
				// rateOfFire, it has not first fired, and its possessor is not to be marked for
				// cowering. Example: with rateOfFire 2, a first die of 3 marks it final-fired,
				// while a 2 lets it keep firing.
				if(this.fireAttack.diceRoll.result[0] > sw.rateOfFire
				   || sw.hasFirstFired
				   || this.fireAttack.IsUnitToBeMarkedWithFireCounterDueToCowering(sw.isPossessedByInfantry))
				{
					sw.hasFinalFired = true;
					sw.Refresh();
				}
				else
				{
					// Only medium and heavy machine guns that kept rate of fire in Wood or
					// Building terrain are collected, for a possible covered arc after the event
					// is shown.
					if(sw.location.terrain.Is (typeof(Wood)) || sw.location.terrain.Is (typeof(Building)))
					{
						if(sw.Is (typeof(MediumMachineGun)) || sw.Is (typeof(HeavyMachineGun)))
						{
							mmgWithPossibleResultingFIT.Add(sw);
						}
					}
					
					vM.Log("Support Weapon # " + sw.id + " retains multiple rate of fire");
				}
			}
			
			this.fireAttack.RandomSelectMalfunctionedSupportWeapons();

			foreach (Infantry inf in fireGroup.infantryLosingInherentFirepower)
			{
				inf.LoseInherentFirepower();
			}
			
			// A leader-directed group is registered with the scenario only when it is new, so an
			// existing group is not added again.
			if(fireGroup.isDirectedByLeader && fireGroup.isNewFireGroup)
			{
				this.ww2t.scenario.AddFireGroup(fireGroup);
			}
			
			this.fireAttack.ShowEvent (this.fireGroup, this.ww2t.scenario.defender);
			
			foreach (SupportWeapon sw in mmgWithPossibleResultingFIT)
			{
				// Weapons marked malfunctioned by the random selection above, or that already have
				// a covered arc, are skipped. An arc facing Up or Down is still set, but no event
				// is queued for it.
				if(!sw.isMalfunctioned && !sw.HasCoveredArc())
				{
					sw.SetSWCoveredArc(this.fireAttack.fireAttackTarget.fireAttackTargetLocations);
					if(sw.coveredArc.direction != CADirection.Up && sw.coveredArc.direction != CADirection.Down)
					{
						// QueueEventFirst places this blocking event ahead of events already
						// waiting in the queue.
						this.ww2t.scenario
							.QueueEventFirst(new WW2TSetSWCoveredArcEvent(WW2TEvent.BLOCKING, 
						                                              this.ww2t.scenario.actor, 
						                                              this.ww2t.scenario.defender, 
						                                              sw, 
						                                              this.fireAttack.fireAttackTarget.fireAttackTargetLocations));
					}
				}
			}
			
			// Refreshes the phase buttons for the GUI actor now that units and weapons have
			// changed state.
			this.phase.Test_UI(this.ww2t.guiActor);
		}
		else
		{
			this.Log();
		}
		return canDo;
	}

	/// <summary>
	/// Always returns true; it only displays the tooltip for the requested item.
	/// </summary>
	public bool Command_AskCanFinalFire (string actor, string item)
	{
		ShowTooltip (actor, item);
		return true;
	}
}

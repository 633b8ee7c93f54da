/*
 * Decides whether the defending player may make a Defensive First Fire attack against the last
 * moving stack in the selected defender location, and carries it out. Test runs a chain of checks
 * in which the first failure sets the tooltip and stops. Along the way it builds the FireAttack
 * and FireGroup and keeps them in fields. Command_FirstFire re-runs Test to rebuild that state,
 * executes the attack, then updates fire status, residual firepower, Final Protective Fire morale
 * checks and covered arcs. Test_UI uses the same Test result to enable or disable the button.
 */
using UnityEngine;
using System.Collections.Generic;

public class FirstFireRule : AbstractPhaseRule
{
	/// <summary>
	/// These four fields are set by Test and read by Test_UI and Command_FirstFire, so they hold
	/// valid data only right after a Test call that returned true.
	/// </summary>
	private FireAttack fireAttack;
	private FireGroup fireGroup;
	private string hint;
	private MovingStack movingStack;
	
	public FirstFireRule (Phase phase_, WW2TEvent ww2tEvent_) : base(phase_)
	{
		priority = 200;
		this.ww2tEvent = ww2tEvent_;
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
				new object[] { "Defensive First Fire"});
			// fireAttack and fireGroup come from the Test call just above, so the tooltip
			// describes the attack that would be executed.
			tooltip = fireAttack.GetFireAttackTooltip(fireGroup);
		}else{
			vM.Display("DisableButton",
				new object[] { "Defensive First Fire"});
		}
		return canDo;
	}
	
	public override bool Test (string actor)
	{
		canDo = base.Test(actor);
		// Reset on every call so hints from an earlier selection do not carry over into
		// FireGroup.AddUnit.
		hint = " ";
		
		// Only the scenario's defender may First Fire.
		if (canDo && actor != ww2t.scenario.defender)
		{
			this.tooltip = Tooltip.TOOLTIP_FIRST_FIRE_PLAYER;
			this.canDo = false;
		}
		
		if (canDo && ww2t.selection.GetDefenderLocation() == null)
		{
			tooltip = Tooltip.TOOLTIP_FIRST_FIRE_SELECT_LOC;
			this.canDo = false;
		}
		
		if (canDo)
		{
			Location defenderLocation = this.ww2t.selection.GetDefenderLocation();
			movingStack = ww2t.scenario.GetLastMovingStackAtLocation(defenderLocation);
			
			// Fire is allowed only at the stack that last moved into the defender location and
			// whose move has not ended.
			if(movingStack == null || movingStack.hasMoveEnded)
			{
				tooltip = Tooltip.TOOLTIP_FIRST_FIRE_SELECT_LOC_2;
				canDo = false;
			}
			else if (movingStack.GetUnits().Count == 0)
			{
				tooltip = Tooltip.TOOLTIP_FIRST_FIRE_NO_UNITS_LEFT;
				canDo = false;
			}
		}
		
		if(canDo && movingStack.IsOffboard())
		{
			this.tooltip = Tooltip.TOOLTIP_FIRST_FIRE_OFFBOARD;
			canDo = false;
		}
		
		if(canDo && ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
		{
			this.tooltip = Tooltip.TOOLTIP_FIRST_FIRE_SELECT_UNITS;
			this.canDo = false;
		}
		
		HexVertex targetHexVertex = null;
		
		// A hex vertex is targeted only when the stack bypassed during its last move and the
		// defender has a vertex selected; otherwise null is passed and the attack targets the
		// stack's location.
		if(canDo && movingStack.HasBypassedDuringLastMove() && ww2t.selection.IsDefenderHexVertexSelected())
		{
			targetHexVertex = ww2t.selection.GetDefenderHexVertex();
		}
	
		if (canDo)
		{
			fireAttack = new FireAttack(ww2t, FireAttackType.FirstFire);
			this.fireAttack.SetupAttackedUnitsAndLocations(actor, movingStack, targetHexVertex);
			
			// Validate firing SWs
			fireGroup = new FireGroup(ww2t, ww2t.scenario.phaseName);
			List<SupportWeapon> sws = this.ww2t.selection.GetSupportWeapons(actor, actor);
			foreach (SupportWeapon sw in sws)
			{
				// A weapon may fire at the stack only as often as the MF it spent on its last
				// move. For example, if 2 MF were spent and this weapon has already fired twice at
				// the stack, it is rejected.
				if(movingStack.GetShotsFiredByDefender(sw) == movingStack.GetLastMFSpent())
				{
					tooltip = Tooltip.TOOLTIP_DEFENSIVE_FIRST_FIRE_NOT_ENOUGH_MF;
					canDo = false;
					break;
				}
				
				if(!sw.isPossessed)
				{
					tooltip = Tooltip.TOOLTIP_SW_UNPOSSESSED;
					canDo = false;
					break;
				}
				
				if(sw.isMalfunctioned)
				{
					tooltip = Tooltip.TOOLTIP_SW_MALFUNCTIONED;
					canDo = false;
					break;
				}
				
				// The checks apply to the infantry that possesses the weapon, not to the weapon
				// itself.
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
				
				// AddSupportWeapon may clear canDo and set the tooltip through its ref parameters,
				// so the loop stops at the first weapon it refuses.
				fireGroup.AddSupportWeapon(sw, ref canDo, ref tooltip, this.fireAttack);
				if(!canDo)
				{
					break;
				}
			}
		}
		
		if(canDo)
		{
			List<Unit> units = this.ww2t.selection.GetUnits(actor, actor);
			foreach (Unit u in units)
			{
				// This is the same MF-based shot limit used for weapons above, applied to each
				// selected unit.
				if(movingStack.GetShotsFiredByDefender(u) == movingStack.GetLastMFSpent())
				{
					tooltip = Tooltip.TOOLTIP_DEFENSIVE_FIRST_FIRE_NOT_ENOUGH_MF;
					canDo = false;
					break;
				}
				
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
		
		// Leaders alone do not make a fire group; at least one MMC or support weapon must have
		// been accepted.
		if (canDo && fireGroup.mmcs.Count == 0 && fireGroup.sws.Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_FIRST_FIRE_SELECT_UNITS;
			canDo = false;
		} 
		
		if(canDo)
		{
			// TEM is determined only after the whole group has passed validation.
			fireGroup.TestValidity(ref canDo, ref tooltip, this.fireAttack);
		}
		
		if (canDo)
		{
			this.fireAttack.DetermineTEM(fireGroup);
		}
		
		return canDo;
	}
	
	private bool InfantryIsCapableOfFiring(Infantry infantry, ref string tooltip)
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
	
	public bool Command_FirstFire (string actor)
	{
		// Re-running Test rebuilds fireAttack, fireGroup and movingStack, so executing never
		// depends on a stale earlier Test.
		bool canDo = Test (actor);
		if(canDo)
		{
			this.fireAttack.Execute(fireGroup);
			
			// Groups units that fired after already being marked for final fire by location, so
			// that one morale check is made per location.
			Dictionary<Location, List<Unit>> unitsThatShouldBeEliminated = new Dictionary<Location, List<Unit>>();
			
			foreach (Unit u in fireGroup.mmcs)
			{		
				if(u.Is (typeof(MMC)))
				{
					MMC mmc = (MMC)u;
					movingStack.FiredUponBy(u);
					// The order of these checks matters. A unit that has first fired but not final
					// fired is doing subsequent first fire and is marked final fired. A unit
					// already final fired is using FPF and is queued for a morale check. Any other
					// unit is simply marked first fired.
					if (mmc.hasFirstFired && !mmc.hasFinalFired)
					{
						this.fireAttack.subsequentFirstFireUsed = true;
						mmc.FinalFire();
					}
					else if(mmc.hasFinalFired)
					{
						this.fireAttack.finalProtectiveFireUsed = true;
						
						if(!unitsThatShouldBeEliminated.ContainsKey(mmc.location))
						{
							unitsThatShouldBeEliminated.Add(mmc.location, new List<Unit>());
						}
						unitsThatShouldBeEliminated[mmc.location].Add(mmc);
					}
					else
                	{
						mmc.FirstFire();
					}
					
					// A cowering result marks the unit with final fire regardless of the branch
					// taken above.
					if(this.fireAttack.IsUnitToBeMarkedWithFireCounterDueToCowering(mmc))
					{
						mmc.FinalFire();
					}
					
					u.Refresh();
				}
			}
			
			// This runs after the MMC loop because finalProtectiveFireUsed is set there; if any
			// MMC used FPF, every leader in the group joins the morale check too.
			foreach (Leader leader in fireGroup.leaders)
			{
				leader.FirstFire();
				if(this.fireAttack.finalProtectiveFireUsed)
				{
					if(!unitsThatShouldBeEliminated.ContainsKey(leader.location))
					{
						unitsThatShouldBeEliminated.Add(leader.location, new List<Unit>());
					}
					unitsThatShouldBeEliminated[leader.location].Add(leader);
				}
				leader.Refresh();
			}
			
			// Synchronize moving stack's units with updated unit statuses (reduced, broken etc)
			this.movingStack.SyncUnits(this.fireAttack.fireAttackTarget.resultingUnits);
			
			List<SupportWeapon> mmgWithPossibleResultingFIT = new List<SupportWeapon>();
			foreach (SupportWeapon sw in fireGroup.sws)
			{
				movingStack.FiredUponBy(sw);
				sw.isPossessedByInfantry.UseSupportWeapon(sw);
				this.fireAttack.CheckForMalfunctionedSupportWeapon(sw);
				
				// A weapon that had already first fired is now marked final fired. For one that
				// had not fired, the first die is compared with its rate of fire. With ROF 2, a
				// roll of 3 loses ROF and marks it first fired, while a roll of 2 keeps ROF.
				if(sw.hasFirstFired)
				{
					sw.hasFinalFired = true;
				}
				else if(!sw.hasFinalFired)
				{
					if(this.fireAttack.diceRoll.result[0] > sw.rateOfFire
					   || this.fireAttack.IsUnitToBeMarkedWithFireCounterDueToCowering(sw.isPossessedByInfantry))
					{
						sw.hasFirstFired = true;
	
						if(this.fireAttack.IsUnitToBeMarkedWithFireCounterDueToCowering(sw.isPossessedByInfantry))
						{
							sw.hasFinalFired = true;
						}
					}
					else
					{
						// Only an MMG or HMG that keeps ROF from Wood or Building terrain is kept
						// for the covered-arc step at the end.
						if(sw.location.terrain.Is (typeof(Wood)) || sw.location.terrain.Is (typeof(Building)))
						{ // FIT can only be applied to HMGs and MMGs
							if(sw.Is (typeof(MediumMachineGun)) || sw.Is (typeof(HeavyMachineGun)))
							{
								mmgWithPossibleResultingFIT.Add(sw);
							}
						}
						
						vM.Log("Support Weapon # " + sw.id + " retains multiple rate of fire");
					}
				}
				
				sw.Refresh();
			}
			
			// This runs after every weapon has gone through CheckForMalfunctionedSupportWeapon in
			// the loop above.
			this.fireAttack.RandomSelectMalfunctionedSupportWeapons();
			
			Location movingStackLocation = this.movingStack.GetLastLocation();
			Location paradeHexLocation = null;
			if(this.movingStack.HasBypassedDuringLastMove())
			{
				// paradeHexLocation is set only when the stack bypassed, and it is read only in
				// the bypass branch below.
				paradeHexLocation = movingStackLocation.hex.GetLocation();
			}
			foreach (KeyValuePair<Location, FireAttackTargetLocation> entry in this.fireAttack.fireAttackTarget.fireAttackTargetLocations)
			{
				if(this.movingStack.HasBypassedDuringLastMove())
				{
					// When the stack bypassed, residual firepower for any target in the stack's
					// own hex goes to that hex's location rather than to the target location.
					if(entry.Key.hex == paradeHexLocation.hex)
					{ 
						FireAttack.LeaveResidualFirepower(this.ww2t, entry.Value.GetHighestIFTFPResult(), paradeHexLocation);
					}
					else
					{ 
						FireAttack.LeaveResidualFirepower(this.ww2t, entry.Value.GetHighestIFTFPResult(), entry.Key);
					}
				}
				else
				{
					FireAttack.LeaveResidualFirepower(this.ww2t, entry.Value.GetHighestIFTFPResult(), entry.Key);
				}
			}
			
			foreach (Infantry inf in fireGroup.infantryLosingInherentFirepower)
			{
				inf.LoseInherentFirepower();
			}
			
			if(fireGroup.isDirectedByLeader && fireGroup.isNewFireGroup)
			{
				this.ww2t.scenario.AddFireGroup(fireGroup);
			}
			
			this.fireAttack.ShowEvent(fireGroup, this.ww2t.scenario.defender);
			// Final Protective Fire event
			if(this.fireAttack.finalProtectiveFireUsed)
			{
				foreach (KeyValuePair<Location, List<Unit>> u in unitsThatShouldBeEliminated)
				{
					// Each location's morale check reuses this attack's dice roll.
					MoraleCheck mc = new MoraleCheck(this.fireAttack.diceRoll, u.Value, 0);
					ViewEvent txt = new ViewEvent(u.Key);
					txt.AddLine();
					txt.AddValue("MC due to Units using FPF", Color.black);
					txt.AddValue(ww2t.scenario.GetNationalityBySide(actor), Color.blue);
	        		txt.AddLine();
	        		txt.AddValue("Loc #" + u.Key.id);
	        		txt.AddLine();
	        		txt.AddValue("Units " );
	        		foreach (Unit sta in u.Value)
	        		{
	        			txt.AddValue("#" + sta.id + " ");
	        		}
	        		txt.AddLine();
	        		txt.AddValue("KIA " + mc.unitsEliminated.ToString() , Color.red);
	        		txt.AddValue("CR " + mc.unitsReduced.ToString() , Color.red);
	        		txt.AddValue("Broken " + mc.unitsBroken.ToString() , Color.red);
	        		txt.AddValue("Pinned " + mc.unitsPinned.ToString() , Color.red);
	        		ww2t.game.vM.Display("ShowEvent",
						new object[] { txt });
				}
			}
			
			foreach (SupportWeapon sw in mmgWithPossibleResultingFIT)
			{
				if(!sw.isMalfunctioned && !sw.HasCoveredArc())
				{
					sw.SetSWCoveredArc(this.fireAttack.fireAttackTarget.fireAttackTargetLocations);
					// A covered-arc event is queued at the front of the queue as blocking only
					// when the arc's direction is neither Up nor Down.
					if(sw.coveredArc.direction != CADirection.Up && sw.coveredArc.direction != CADirection.Down)
					{
						this.ww2t.scenario
							.QueueEventFirst(new WW2TSetSWCoveredArcEvent(WW2TEvent.BLOCKING, 
						                                              this.ww2t.scenario.actor, 
						                                              this.ww2t.scenario.defender, 
						                                              sw, 
						                                              this.fireAttack.fireAttackTarget.fireAttackTargetLocations));
					}
				}
			}
			
			// The phase's UI is refreshed because the fire statuses changed above.
			this.phase.Test_UI(this.ww2t.guiActor);
		}
		else
		{
			// On failure nothing has been executed; only the rule is logged.
			this.Log();
		}
		return canDo;
	}

	public bool Command_AskCanFirstFire (string actor, string item)
	{
		// This always returns true; it only shows the tooltip for the given item.
		ShowTooltip (actor, item);
		return true;
	}	
}

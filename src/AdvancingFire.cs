/*
 * Decides whether the attacker's current selection can make an advancing-fire attack and, if it
 * can, resolves that attack. Test checks the acting side and then each selected support weapon and
 * unit in turn, adding each one to a fresh FireGroup aimed by a fresh FireAttack; the first
 * failure stops the check and leaves its reason in tooltip. Command_AdvanceFire calls Test again
 * so that the fireAttack and fireGroup fields it then executes are built from the current
 * selection. After the attack it updates unit, leader and weapon state, and may queue covered-arc
 * events for machine guns.
 */
using System.Collections.Generic;

public class AdvancingFireRule : AbstractPhaseRule
{
	private FireAttack fireAttack;
	private FireGroup fireGroup;
	private string hint;

	public AdvancingFireRule(Phase phase_) : base(phase_)
	{
		priority = 130;
	}

	public override void IsInitialized()
	{
		base.IsInitialized();
	}

	public override bool Test_UI(string actor)
	{
		// fireAttack and fireGroup are set only when Test succeeds, so the attack tooltip is read
		// only on that branch.
		bool canDo_ = Test(actor);
		if (canDo_)
		{
			vM.Display("EnableButton", "Advance Fire");
			tooltip = fireAttack.GetFireAttackTooltip(fireGroup);
		}
		else
		{
			vM.Display("DisableButton", "Advance Fire");
		}
		return canDo_;
	}

	public override bool Test(string actor)
	{
		canDo = base.Test(actor);
		hint = (" ");

		// This check runs whatever base.Test returned, so for a non-attacker its tooltip replaces
		// any tooltip the base test set.
		if (actor != ww2t.scenario.attacker)
		{
			tooltip = Tooltip.TOOLTIP_ADV_FIRE_PLAYER;
			canDo = false;
		}
		if (canDo && ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_SELECT_ATTACKING_UNITS;
			canDo = false;
		}

		if (canDo)
		{
			fireAttack = new FireAttack(ww2t, FireAttackType.AdvancingFire);
			// Both sides are passed here; this call can clear canDo and set tooltip before any
			// firer is looked at.
			fireAttack.SetupAttackedUnitsAndLocations(actor, ww2t.scenario.defender, ref canDo, ref tooltip);
		}
		if (canDo)
		{
			fireGroup = new FireGroup(ww2t, ww2t.scenario.phaseName);
			List<SupportWeapon> sws = ww2t.selection.GetSupportWeapons(actor, actor);
			// Weapons are checked before units, and the first weapon that fails breaks the loop
			// with its own tooltip.
			foreach (SupportWeapon sw in sws)
			{
				if (!sw.isPossessed)
				{
					tooltip = Tooltip.TOOLTIP_SW_UNPOSSESSED;
					canDo = false;
					break;
				}
				if (sw.hasPrepFired)
				{
					tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
					canDo = false;
					break;
				}
				if (sw.isMalfunctioned)
				{
					tooltip = Tooltip.TOOLTIP_SW_MALFUNCTIONED;
					canDo = false;
					break;
				}
				// The possessing infantry is checked with the SW variant, which skips the
				// prep-fire test that the unit loop applies.
				if (!InfantryIsCapableOfFiringSW(sw.isPossessedByInfantry, ref tooltip))
				{
					canDo = false;
					break;
				}
				if (sw.Is(typeof(DemolitionCharge)))
				{
					tooltip = Tooltip.TOOLTIP_DC_FIRE_ATTACK;
					canDo = false;
					break;
				}
				// Only medium and heavy machine guns are refused for having moved; other weapons
				// go on to AddSupportWeapon.
				if ((sw.Is(typeof(MediumMachineGun)) || sw.Is(typeof(HeavyMachineGun))))
				{
					if (sw.hasMoved)
					{
						tooltip = Tooltip.TOOLTIP_SW_AFPH_LIMIT;
						canDo = false;
						break;
					}
				}
				fireGroup.AddSupportWeapon(sw, ref canDo, ref tooltip, fireAttack);
				if (!canDo)
				{
					break;
				}
			}

			if (canDo)
			{
				List<Unit> units = ww2t.selection.GetUnits(actor, ww2t.scenario.attacker);
				foreach (Unit unit in units)
				{
					if (unit.Is(typeof(Infantry)))
					{
						Infantry infantry = (Infantry)unit;
						if (!InfantryIsCapableOfFiring(infantry, ref tooltip))
						{
							canDo = false;
							break;
						}
					}
					fireGroup.AddUnit(unit, ref canDo, ref tooltip, ref hint, fireAttack);
					if (!canDo)
					{
						break;
					}
				}
				
			}
			// Even when every add succeeded, a group that ends up with no MMCs and no support
			// weapons is refused.
			if (canDo && fireGroup.mmcs.Count == 0 && fireGroup.sws.Count == 0)
			{
				tooltip = Tooltip.TOOLTIP_SELECT_ATTACKING_UNITS;
				canDo = false;
			}
		}
		if (canDo)
		{
			fireGroup.TestValidity(ref canDo, ref tooltip, fireAttack);
		}
		if (canDo)
		{
			// TEM is worked out last, only after the group has passed its validity test against
			// this attack.
			fireAttack.DetermineTEM(fireGroup);
		}
		return canDo;
	}

	private bool InfantryIsCapableOfFiring(Infantry infantry, ref string tooltip)
	{
		bool canFire = true;

		if (infantry.hasPrepFired)
		{
			tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
			canFire = false;
		}
		else if (!infantry.IsInGoodOrder())
		{
			tooltip = Tooltip.TOOLTIP_ADV_FIRE_ATTACKER_UNIT_NOT_IN_GOOD_ORDER;
			canFire = false;
		}
		else if (infantry.IsOffboard())
		{
			tooltip = Tooltip.TOOLTIP_OFFBOARD;
			canFire = false;
		}
		else if (infantry.isTemporarilyImmobilized)
		{
			tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
			canFire = false;
		}

		return canFire;
	}

	/// <summary>
	/// Same order of checks as InfantryIsCapableOfFiring, but without the hasPrepFired test.
	/// </summary>
	private bool InfantryIsCapableOfFiringSW(Infantry infantry, ref string tooltip)
	{
		bool canFire = true;
		if (!infantry.IsInGoodOrder())
		{
			tooltip = Tooltip.TOOLTIP_ADV_FIRE_ATTACKER_UNIT_NOT_IN_GOOD_ORDER;
			canFire = false;
		}
		else if (infantry.IsOffboard())
		{
			tooltip = Tooltip.TOOLTIP_OFFBOARD;
			canFire = false;
		}
		else if (infantry.isTemporarilyImmobilized)
		{
			tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
			canFire = false;
		}

		return canFire;
	}

	public bool Command_AdvanceFire(string actor)
	{
		bool result = Test(actor);
		if (result)
		{
			fireAttack.Execute(fireGroup);
			foreach (Unit unit in fireGroup.mmcs)
			{
				unit.AdvancingFire();
				unit.Refresh();
			}
			foreach (Leader leader in fireGroup.leaders)
			{
				leader.AdvancingFire();
				leader.Refresh();
			}
			List<SupportWeapon> sws_ = new List<SupportWeapon>();
			foreach (SupportWeapon sw in fireGroup.sws)
			{
				sw.isPossessedByInfantry.UseSupportWeapon(sw);
				fireAttack.CheckForMalfunctionedSupportWeapon(sw);
				// A weapon whose possessor is to be marked for cowering is marked as fired,
				// whatever the dice showed.
				if (fireAttack.IsUnitToBeMarkedWithFireCounterDueToCowering(sw.isPossessedByInfantry))
				{
					sw.hasPrepFired = true;
					sw.Refresh();
				}
				else if (sw.isPossessedByInfantry.isBoundingFire &&
					(fireAttack.diceRoll.result[0] <= sw.rateOfFire))
				{
					// Only machine guns in Wood or Building terrain that kept their rate of fire
					// are collected for the covered-arc step below.
					if (sw.location.terrain.Is(typeof(Wood)) ||
						sw.location.terrain.Is(typeof(Building)))
					{
						if (sw.Is(typeof(MediumMachineGun)) || sw.Is(typeof(HeavyMachineGun)))
						{
							sws_.Add(sw);
						}
					}
					vM.Log("Support Weapon # " + sw.id + " retains multiple rate of fire");
				}
				else
				{
					sw.hasPrepFired = true;
					sw.Refresh();
				}
			}
			fireAttack.RandomSelectMalfunctionedSupportWeapons();

			foreach (Infantry infantry in fireGroup.infantryLosingInherentFirepower)
			{
				infantry.LoseInherentFirepower();
			}
			if (fireGroup.isDirectedByLeader && fireGroup.isNewFireGroup)
			{
				ww2t.scenario.AddFireGroup(fireGroup);
			}
			fireAttack.ShowEvent(fireGroup, ww2t.scenario.attacker);

			// This runs after ShowEvent, so the arc is set once the attack has been shown, and
			// only for weapons that did not malfunction and have no arc yet.
			foreach (SupportWeapon sw in sws_)
			{
				if (!sw.isMalfunctioned && !sw.HasCoveredArc())
				{
					sw.SetSWCoveredArc(fireAttack.fireAttackTarget.fireAttackTargetLocations);
					// Up and Down arcs are set directly, and no blocking event is queued for them.
					if (sw.coveredArc.direction != CADirection.Up && sw.coveredArc.direction != CADirection.Down)
					{
						ww2t.scenario.QueueEventFirst(new WW2TSetSWCoveredArcEvent(WW2TEvent.BLOCKING,
							ww2t.scenario.actor, ww2t.scenario.attacker, sw, fireAttack.fireAttackTarget.fireAttackTargetLocations));
					}
				}
			}

			phase.Test_UI(ww2t.guiActor);
		}
		else
		{
			Log();
		}
		return result;
	}

	public bool Command_AskCanAdvanceFire(string actor, string item)
	{
		ShowTooltip(actor, item);
		return true;
	}
}

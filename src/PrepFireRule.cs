/*
 * Checks and resolves a Prep Fire attack made by the acting side's selected units and support
 * weapons against the scenario's defender. Test creates a fresh FireAttack and lets it gather the
 * targets. It then fills a new FireGroup with support weapons first and units second, stops at the
 * first failure and leaves the reason in tooltip, and finishes with FireGroup.TestValidity and
 * FireAttack.DetermineTEM. Command_PrepFire reruns Test, executes the cached attack, marks the
 * firers, applies rate-of-fire and malfunction results, and queues covered-arc events for machine
 * guns in woods or buildings. The fireAttack and fireGroup fields hold only the result of the most
 * recent Test.
 */
using System.Collections.Generic;

public class PrepFireRule : AbstractPhaseRule
{
	private FireAttack fireAttack;
	private FireGroup fireGroup;
	private string hint;

	public PrepFireRule(Phase phase_) : base(phase_)
	{
		this.priority = 160;
	}

	public override void IsInitialized()
	{
		base.IsInitialized();
	}

	public override bool Test_UI(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Display("EnableButton", new object[] { "Prep Fire" });
			// Valid only after a successful Test, because fireAttack and fireGroup are created
			// inside it.
			this.tooltip = this.fireAttack.GetFireAttackTooltip(this.fireGroup);
		}
		else
		{
			this.vM.Display("DisableButton", new object[] { "Prep Fire" });
		}
		return ok;
	}

	public override bool Test(string actor)
	{
        this.canDo = base.Test(actor);
        // Reset on each Test; FireGroup.AddUnit may write into it through its ref parameter.
        this.hint = " ";
        // Only one scenario side may prep fire; any other actor is refused.
        if(this.canDo && actor != this.ww2t.scenario.attacker)
        {
            this.tooltip = Tooltip.TOOLTIP_PREP_FIRE_PLAYER;
            this.canDo = false;
        }
        if(this.canDo && this.ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
        {
            this.tooltip = Tooltip.TOOLTIP_SELECT_ATTACKING_UNITS;
            this.canDo = false;
        }
        if (this.canDo)
        {
            this.fireAttack = new FireAttack(this.ww2t, FireAttackType.PrepFire);
            // May clear canDo and set tooltip through its ref parameters, which skips every later
            // step.
            this.fireAttack.SetupAttackedUnitsAndLocations(actor, this.ww2t.scenario.defender, ref this.canDo, ref this.tooltip);
        }
        if (this.canDo)
		{
			this.fireGroup = new FireGroup(this.ww2t, this.ww2t.scenario.phaseName);
            List<SupportWeapon> selectedSupportWeapons = ww2t.selection.GetSupportWeapons(actor, actor);
            // Each weapon must be possessed, not yet prep-fired, working, carried by infantry able
            // to fire it, and not a demolition charge; the first failed check sets the tooltip.
            foreach (SupportWeapon supportWeapon in selectedSupportWeapons)
            {
                if (!supportWeapon.isPossessed)
                {
                    this.tooltip = Tooltip.TOOLTIP_SW_UNPOSSESSED;
                    this.canDo = false;
                    break;
                }
                if (supportWeapon.hasPrepFired)
                {
                    this.tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
                    this.canDo = false;
                    break;
                }
                if (supportWeapon.isMalfunctioned)
                {
                    this.tooltip = Tooltip.TOOLTIP_SW_MALFUNCTIONED;
                    this.canDo = false;
                    break;
                }
                // Passes the carrying infantry, not the weapon, so it is the owner's order,
                // position and immobilization that are checked.
                if (!this.InfantryIsCapableOfFiringSW(supportWeapon.isPossessedByInfantry, ref this.tooltip))
                {
                    this.canDo = false;
                    break;
                }
                if(supportWeapon.Is(typeof(DemolitionCharge)))
                {
                    this.tooltip = Tooltip.TOOLTIP_DC_FIRE_ATTACK;
                    this.canDo = false;
                    break;
                }
                this.fireGroup.AddSupportWeapon(supportWeapon, ref this.canDo, ref this.tooltip, this.fireAttack);
                if (!this.canDo)
                {
                    break;
                }
            }
            if (this.canDo)
            {
                List<Unit> selectedUnits = this.ww2t.selection.GetUnits(actor, actor);
                foreach (Unit unit in selectedUnits)
                {
                    // Only infantry gets the capability checks; other unit kinds go straight to
                    // AddUnit.
                    if (unit.Is(typeof(Infantry)))
                    {
                        Infantry infantry = (Infantry)unit;
                        if (!this.InfantryIsCapableOfFiring(infantry, ref this.tooltip))
                        {
                            this.canDo = false;
                            break;
                        }
                    }
                    this.fireGroup.AddUnit(unit, ref this.canDo, ref this.tooltip, ref this.hint, this.fireAttack);
                    if (!this.canDo)
                    {
                        break;
                    }
                }
            }
            // A selection can still leave the group with no MMCs and no support weapons; such a
            // group is refused.
            if (this.canDo && this.fireGroup.mmcs.Count == 0 && this.fireGroup.sws.Count == 0)
            {
                this.tooltip = Tooltip.TOOLTIP_SELECT_ATTACKING_UNITS;
                this.canDo = false;
            }
        }
		if (this.canDo)
		{
            this.fireGroup.TestValidity(ref this.canDo, ref this.tooltip, this.fireAttack);
        }
		if (this.canDo)
		{
			this.fireAttack.DetermineTEM(this.fireGroup);
		}
		return this.canDo;
	}
	
	private bool InfantryIsCapableOfFiring(Infantry infantry, ref string tooltip)
	{
		bool ok = true;
		// Leaders may fire again after having prep fired; other infantry may not.
		if (infantry.hasPrepFired && !infantry.Is(typeof(Leader)))
		{
			tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_HAS_PREP_FIRED;
			ok = false;
		}
		else if (infantry.isBoundingFire)
		{
			tooltip = Tooltip.TOOLTIP_ATTACKER_UNIT_IS_BOUNDING;
			ok = false;
		}
		else if (!infantry.IsInGoodOrder())
		{
			tooltip = Tooltip.TOOLTIP_ADV_FIRE_ATTACKER_UNIT_NOT_IN_GOOD_ORDER;
			ok = false;
		}
		else if (infantry.IsOffboard())
		{
			tooltip = Tooltip.TOOLTIP_OFFBOARD;
			ok = false;
		}
        else if (infantry.isTemporarilyImmobilized)
        {
            tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
            ok = false;
        }
        return ok;
    }

    /// <summary>
    /// Same checks as InfantryIsCapableOfFiring without the prep-fired and bounding-fire tests,
    /// applied to the infantry carrying a weapon.
    /// </summary>
    private bool InfantryIsCapableOfFiringSW(Infantry infantry, ref string tooltip)
    {
        bool ok = true;
        if (!infantry.IsInGoodOrder())
        {
            tooltip = Tooltip.TOOLTIP_ADV_FIRE_ATTACKER_UNIT_NOT_IN_GOOD_ORDER;
            ok = false;
        }
        else if (infantry.IsOffboard())
        {
            tooltip = Tooltip.TOOLTIP_OFFBOARD;
            ok = false;
        }
        else if (infantry.isTemporarilyImmobilized)
        {
            tooltip = Tooltip.TOOLTIP_FIRE_UNIT_TI;
            ok = false;
        }
        return ok;
    }

    public bool Command_PrepFire(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			// fireAttack and fireGroup come from the Test call just above, so the attack executed
			// is exactly the one that was checked.
			this.fireAttack.Execute(this.fireGroup);
			foreach (Unit mmc in this.fireGroup.mmcs)
			{
				mmc.PrepFire();
				mmc.Refresh();
			}
            foreach (Leader leader in this.fireGroup.leaders)
            {
                leader.PrepFire();
                leader.Refresh();
            }
			List<SupportWeapon> swsWithMultipleRateOfFire = new List<SupportWeapon>();
			foreach (SupportWeapon sw in this.fireGroup.sws)
			{
				// Records the weapon as used by its carrier before the malfunction check.
				sw.isPossessedByInfantry.UseSupportWeapon(sw);
				this.fireAttack.CheckForMalfunctionedSupportWeapon(sw);
                // The first die of the attack's roll decides rate of fire: with rateOfFire 2, a
                // roll of 3 marks the weapon as prep-fired while a roll of 2 lets it keep firing.
                // A cowering carrier also marks it.
                if (this.fireAttack.diceRoll.result[0] > sw.rateOfFire || this.fireAttack.IsUnitToBeMarkedWithFireCounterDueToCowering(sw.isPossessedByInfantry))
                {
                    sw.hasPrepFired = true;
                    sw.Refresh();
                }
                else
                {
                    // Only medium or heavy machine guns that keep their rate of fire in woods or
                    // buildings are given a covered arc later, after malfunctions are settled.
                    if (sw.location.terrain.Is(typeof(Wood)) || sw.location.terrain.Is(typeof(Building)))
                    {
                        if (sw.Is(typeof(MediumMachineGun)) || sw.Is(typeof(HeavyMachineGun)))
                        {
                            swsWithMultipleRateOfFire.Add(sw);
                        }
                    }
                    this.vM.Log("Support Weapon # " + sw.id + " retains multiple rate of fire");
                }
			}
			// Runs after every weapon has been checked, so the covered-arc loop below sees the
			// final isMalfunctioned values.
			this.fireAttack.RandomSelectMalfunctionedSupportWeapons();
			foreach (Infantry infantry in this.fireGroup.infantryLosingInherentFirepower)
			{
				infantry.LoseInherentFirepower();
			}
            // Only a new group directed by a leader is stored in the scenario.
            if(this.fireGroup.isDirectedByLeader && this.fireGroup.isNewFireGroup)
            {
                ww2t.scenario.AddFireGroup(this.fireGroup);
            }
			this.fireAttack.ShowEvent(this.fireGroup, this.ww2t.scenario.attacker);
			foreach (SupportWeapon sw in swsWithMultipleRateOfFire)
			{
                // A weapon that malfunctioned or already has an arc is skipped.
                if(!sw.isMalfunctioned && !sw.HasCoveredArc())
                {
                    sw.SetSWCoveredArc(this.fireAttack.fireAttackTarget.fireAttackTargetLocations);
                    // Only an arc that points neither Up nor Down queues a blocking set-arc event,
                    // placed ahead of the events already queued.
                    if (sw.coveredArc.direction != CADirection.Up && sw.coveredArc.direction != CADirection.Down)
                    {
                        this.ww2t.scenario.QueueEventFirst(new WW2TSetSWCoveredArcEvent(WW2TEvent.BLOCKING, this.ww2t.scenario.actor, this.ww2t.scenario.attacker, sw, this.fireAttack.fireAttackTarget.fireAttackTargetLocations));
                    }                    
                }
            }
			// Re-tests the phase for the GUI actor so the buttons match the new counter state.
			this.phase.Test_UI(this.ww2t.guiActor);
		}
		else
		{
			Log();
		}
		return ok;
	}
	
	public bool Command_AskCanPrepFire(string actor, string item)
	{
		this.ShowTooltip(actor, item);
		return true;
	}
}

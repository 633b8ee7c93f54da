/// <summary>
/// Validates and applies a player's request to attach a single-man counter to a multi-man counter
/// within one close combat. Test checks, in order, the location, that the combat is still open for
/// the actor and their SMCs are unlocked, that both IDs name counters in the combat, and that the
/// actor owns both, setting a tooltip at the first failure. Command runs Test, then rewrites the
/// combat's SMC/MMC maps, aligns rows and recalculates odds.
/// </summary>
public class AssignSMCToCCMMCRule : AbstractPhaseRule
{
	public AssignSMCToCCMMCRule(Phase phase_) : base(phase_)
	{
		priority = 100;
	}

	public override void IsInitialized()
	{
		base.IsInitialized();
	}

	public override bool Test_UI(string actor)
	{
		bool canDo_ = Test(actor);
		if (canDo_)
		{
			tooltip = "Assign SMC to MMC";
		}
		return canDo_;
	}

	/// <summary>
	/// Hands back the combat, SMC and MMC through ref parameters so the command can reuse them
	/// without a second lookup; they are only dependable when the result is true.
	/// </summary>
	public bool Test(string actor, string locationID, string smcID_, string mmcID_, ref CloseCombatAttack ccA, ref SMC smc, ref MMC mmc)
	{
		canDo = base.Test(actor);
		Location location = null;
		if (canDo)
		{
			if (locationID != string.Empty)
			{
				location = ww2t.map.GetLocationByID(int.Parse(locationID));
			}
			// An empty locationID leaves location null, so it fails here as not a close combat
			// location.
			if (location == null || !ww2t.scenario.IsCloseCombatAttackLocation(location))
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NOT_A_CC_LOCATION;
				canDo = false;
			}
		}
		if (canDo)
		{
			ccA = ww2t.scenario.GetCloseCombatAttack(location);

			if (ccA.isResolved)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_RESOLVED;
				canDo = false;
			}
			else if (actor == ww2t.scenario.attacker && ccA.isSubmittedByAttacker)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
				canDo = false;
			}
			else if (actor == ww2t.scenario.defender && ccA.isSubmittedByDefender)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ALREADY_SUBMITTED;
				canDo = false;
			}
			else if ((actor == ww2t.scenario.attacker && ccA.attackerSMCLocked) || 
				(actor == ww2t.scenario.defender && ccA.defenderSMCLocked))
			{
				// Once the actor's side has locked its SMC assignments, no further SMC attachments
				// are accepted.
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_SMC_ALREADY_LOCKED;
				canDo = false;
			}
		}
		if (canDo)
		{
			try
			{
				int smcId = System.Int32.Parse(smcID_);
				int mmcId = System.Int32.Parse(mmcID_);
				// An ID that does not parse, or a counter that cannot be cast to SMC or MMC,
				// throws and is reported by the catch below as invalid unit IDs.
				smc = (SMC)ww2t.GetCounterByID(smcId);
				mmc = (MMC)ww2t.GetCounterByID(mmcId);
				if (smc == null || mmc == null ||
					((!ccA.attackerUnits.Contains(smc)) && (!ccA.defenderUnits.Contains(smc))) ||
					((!ccA.attackerUnits.Contains(mmc)) && (!ccA.defenderUnits.Contains(mmc))))
				{
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_UNIT_NOT_PART_OF_CC;
					canDo = false;
				}
				if (canDo)
				{
					// An actor that is neither attacker nor defender skips this ownership check.
					if ((actor == ww2t.scenario.attacker && (smc.owner != ww2t.scenario.attacker || mmc.owner != ww2t.scenario.attacker)) ||
						(actor == ww2t.scenario.defender && (smc.owner != ww2t.scenario.defender || mmc.owner != ww2t.scenario.defender)))
					{
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NOT_YOUR_UNITS;
						canDo = false;
					}
				}
				
			}
			catch (System.Exception e)
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NO_VALID_UNIT_IDS;
				canDo = false;
				Game.DefNull(e);
			}
		}
		return canDo;
	}

	public bool Command_AssignSMCToCCMMC(string actor, string locationID, string smcID_, string mmcID_)
	{
		SMC s = null;
		MMC m = null;
		CloseCombatAttack ccA = null;
		bool result = Test(actor, locationID, smcID_, mmcID_, ref ccA, ref s, ref m);
		if(result)
		{
			// assign units and unassign them from same MMC in same group
			if(actor == ww2t.scenario.attacker && (s.owner == ww2t.scenario.attacker && m.owner == ww2t.scenario.attacker))
			{
				// Detach the SMC from its previous MMC's list first, so it is never listed under
				// two MMCs at once.
				if (ccA.smcToMMC[s] != null)
				{
					ccA.mmcToSMC[ccA.smcToMMC[s]].Remove(s);
				}
				ccA.smcToMMC[s] = m;
				ccA.smcToKeyPair[s].y = m.id;
				ccA.mmcToSMC[m].Add(s);

				// When the SMC sits in a different row from its new MMC, it is moved into the
				// MMC's row so both stay in the same group.
				if (ccA.attackerUnitsToRows[s.id] != ccA.attackerUnitsToRows[m.id])
				{
					ccA.AssignToGroup(ccA.attackerUnitsToRows[m.id], s, ccA.attackerUnits, ccA.attackerGroupsOfAttacker, ccA.attackerUnitsToRows);
				}
			}
			else if (actor == ww2t.scenario.defender && (s.owner == ww2t.scenario.defender && m.owner == ww2t.scenario.defender))
			{
				if (ccA.smcToMMC[s] != null)
				{
					ccA.mmcToSMC[ccA.smcToMMC[s]].Remove(s);
				}
				ccA.smcToMMC[s] = m;
				ccA.smcToKeyPair[s].y = m.id;
				ccA.mmcToSMC[m].Add(s);

				if (ccA.defenderUnitsToRows[s.id] != ccA.defenderUnitsToRows[m.id])
				{
					ccA.AssignToGroup(ccA.defenderUnitsToRows[m.id], s, ccA.defenderUnits, ccA.defenderGroupsOfDefender, ccA.defenderUnitsToRows);
				}
			}
			// Odds depend on the new attachment, so they are recomputed before the view is
			// refreshed and the phase's UI state is re-evaluated for the GUI actor.
			ccA.CalculateOdds();
			vM.Log("Assigned SMC to MMC");
			vM.Display("RefreshCCView", ccA.location);
			phase.Test_UI(ww2t.guiActor);
		}
		else
		{
			Log();
		}
		return result;
	}
}

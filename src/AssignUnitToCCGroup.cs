/// <summary>
/// Validates and applies a player's move of a unit into a numbered row of a close combat, where
/// each side keeps its own grouping of both its own and the enemy's units. Test checks the
/// location, that the combat is open for the actor, that the unit takes part, the SMC lock state
/// and the row range. Command picks the group list and row map matching the actor and the unit's
/// owner, reassigns the unit, lets SMC assignments follow, and refreshes the view.
/// </summary>
public class AssignUnitToCCGroupRule : AbstractPhaseRule
{
	public AssignUnitToCCGroupRule(Phase phase_) : base(phase_)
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
			tooltip = "Submit Close Combat attacks";
		}
		return canDo_;
	}

	/// <summary>
	/// rowIx is written before the unit is looked up, so after a later failure it may already hold
	/// the parsed value; u and ccA are only dependable when the result is true.
	/// </summary>
	public bool Test(string actor, string locationID, string rowIx_, string unitID_, ref Unit u, ref CloseCombatAttack ccA, ref int rowIx)
	{
		canDo = base.Test(actor);
		Location location = null;
		if (canDo)
		{
			if (locationID != string.Empty)
			{
				location = ww2t.map.GetLocationByID(int.Parse(locationID));
			}
			if (location == null || !ww2t.scenario.IsCloseCombatAttackLocation(location))
			{
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NOT_A_CC_LOCATION;
				canDo = false;
			}
		}
		// ccA is cleared up front so a failed location check never hands back a combat from an
		// earlier call.
		ccA = null;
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
		}
		if (canDo)
		{
			try
			{
				rowIx = System.Int32.Parse(rowIx_);
				int unitId = System.Int32.Parse(unitID_);
				u = (Unit)ww2t.GetCounterByID(unitId);
				// A null lookup or a unit in neither side's list of this combat fails here.
				if (u == null || ((!ccA.attackerUnits.Contains(u)) && (!ccA.defenderUnits.Contains(u))))
				{
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_UNIT_NOT_PART_OF_CC;
					canDo = false;
				}
				else if(!u.Is(typeof(SMC)) && (!ccA.attackerSMCLocked || !ccA.defenderSMCLocked))
				{
					// Only SMCs can be moved while either side's SMC assignments are still
					// unlocked; every other unit waits until both sides have locked.
					tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_CANT_CHANCE_BEFORE_SMC_LOCKED;
					canDo = false;
				} else
				{
					bool rowExists = true;
					// check if rowix not bigger than # of groups 
					if (actor == ww2t.scenario.attacker && u.owner == ww2t.scenario.attacker)
					{
						// Valid rows run from 0 to the group count inclusive: with 2 groups, rowIx
						// 2 passes and rowIx 3 fails.
						if (rowIx >= ccA.attackerGroupsOfAttacker.Count + 1)
						{
							rowExists = false;
						}
					} else if (actor == ww2t.scenario.attacker && u.owner == ww2t.scenario.defender)
					{
						if (rowIx >= ccA.defenderGroupsOfAttacker.Count + 1)
						{
							rowExists = false;
						}
					} else if (actor == ww2t.scenario.defender && u.owner == ww2t.scenario.attacker)
					{
						if (rowIx >= ccA.attackerGroupsOfDefender.Count + 1)
						{
							rowExists = false;
						}
					}else if (actor == ww2t.scenario.defender && u.owner == ww2t.scenario.defender)
					{
						if (rowIx >= ccA.defenderGroupsOfDefender.Count + 1)
						{
							rowExists = false;
						}
					}
					// When no branch matches, such as for an actor that is neither attacker nor
					// defender, rowExists stays true and the row passes.
					if (!rowExists)
					{
						tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_ROW_NOT_EXISTS;
						canDo = false;
					}
				}
			}
			catch (System.Exception e)
			{
				// A non-numeric row or unit ID, or a counter that cannot be cast to Unit, lands
				// here.
				tooltip = Tooltip.TOOLTIP_CLOSE_COMBAT_NO_VALID_ROW_UNIT;
				canDo = false;
				Game.DefNull(e);
			}
		}
		return canDo;
	}

	public bool Command_AssignUnitToCCGroup(string actor, string locationID, string rowIx_, string unitID_)
	{
		Unit u = null;
		CloseCombatAttack ccA = null;
		int rowIx = 0;
		bool result = Test(actor, locationID, rowIx_, unitID_, ref u, ref ccA, ref rowIx);
		if(result)
		{
			// assign units and unassign them from other rows
			if(actor == ww2t.scenario.attacker && u.owner == ww2t.scenario.attacker)
			{
				// The row map follows the acting side, while the group list is chosen by both the
				// actor and the unit's owner; the row that AssignToGroup returns is the one passed
				// on to the SMC update.
				rowIx = ccA.AssignToGroup(rowIx, u, ccA.attackerUnits, ccA.attackerGroupsOfAttacker, ccA.attackerUnitsToRows);
				// check if SMC and if yes, move it with its MMC
				ccA.UpdateSMCAssignments(rowIx, u, ccA.attackerUnits, ccA.attackerGroupsOfAttacker, ccA.attackerUnitsToRows, ccA.attackerSMCLocked);
				// Attack status is recomputed from the unit's new row, here for the attacker's own
				// units and below for the defender's own units.
				ccA.UpdateAttackStatus(ccA.attackerUnitsToRows[u.id], ccA.attackerGroupsOfAttacker, ccA.defenderGroupsOfAttacker);
			}
			else if (actor == ww2t.scenario.attacker && u.owner == ww2t.scenario.defender)
			{
				rowIx = ccA.AssignToGroup(rowIx, u, ccA.defenderUnits, ccA.defenderGroupsOfAttacker, ccA.attackerUnitsToRows);
				// check if SMC and if yes, move it with its MMC
				ccA.UpdateSMCAssignments(rowIx, u, ccA.defenderUnits, ccA.defenderGroupsOfAttacker, ccA.attackerUnitsToRows, ccA.defenderSMCLocked);
			}
			else if (actor == ww2t.scenario.defender && u.owner == ww2t.scenario.attacker)
			{
				rowIx = ccA.AssignToGroup(rowIx, u, ccA.attackerUnits, ccA.attackerGroupsOfDefender, ccA.defenderUnitsToRows);
				// check if SMC and if yes, move it with its MMC
				ccA.UpdateSMCAssignments(rowIx, u, ccA.attackerUnits, ccA.attackerGroupsOfDefender, ccA.defenderUnitsToRows, ccA.attackerSMCLocked);
			}
			else if (actor == ww2t.scenario.defender && u.owner == ww2t.scenario.defender)
			{
				rowIx = ccA.AssignToGroup(rowIx, u, ccA.defenderUnits, ccA.defenderGroupsOfDefender, ccA.defenderUnitsToRows);
				// check if SMC and if yes, move it with its MMC
				ccA.UpdateSMCAssignments(rowIx, u, ccA.defenderUnits, ccA.defenderGroupsOfDefender, ccA.defenderUnitsToRows, ccA.defenderSMCLocked);
				ccA.UpdateAttackStatus(ccA.defenderUnitsToRows[u.id], ccA.defenderGroupsOfDefender, ccA.attackerGroupsOfDefender);
			}
			vM.Log("Assigned Unit to Group");
			vM.Display("RefreshCCView", ccA.location);
			// Re-running the phase's UI test for the GUI actor updates which actions it offers
			// after the change.
			phase.Test_UI(ww2t.guiActor);
		}
		else
		{
			Log();
		}
		return result;
	}
}

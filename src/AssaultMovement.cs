/*
 * Checks whether every unit the attacker has selected may declare assault movement, then marks
 * those units as assaulting. Test builds the movingUnits list, and Command_AssaultMove runs Test
 * again and uses that list, so the command always acts on the current selection.
 */
using System.Collections.Generic;

public class AssaultMovementRule : AbstractPhaseRule
{
	private List<Unit> movingUnits;
	private MovingStackQuery movingStackQuery;

	public AssaultMovementRule(Phase phase_) : base(phase_)
	{
		priority = 150;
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
			vM.Display("EnableButton", "Declare Assault Move");
			tooltip = "Assault Move Infantry for MF";
		}
		else
		{
			vM.Display("DisableButton", "Declare Assault Move");
		}
		return canDo_;
	}

	public override bool Test(string actor)
	{
		canDo = base.Test(actor);

		if (canDo && actor != ww2t.scenario.attacker)
		{
			tooltip = Tooltip.TOOLTIP_MOVEMENT_PLAYER;
			canDo = false;
		}
		if (canDo && ww2t.selection.GetUnits(actor, actor).Count == 0)
		{
			tooltip = Tooltip.TOOLTIP_ASSAULT_SELECT;
			canDo = false;
		}

		if (canDo)
		{
			// The list is rebuilt on each Test, so it never carries units over from an earlier
			// selection.
			movingUnits = new List<Unit>();
			foreach (Unit unit in ww2t.selection.GetUnits(actor, actor))
			{
				// Off-board units are refused unless it is the setup turn.
				if (unit.IsOffboard() && !unit.IsSetupTurn())
				{
					tooltip = Tooltip.TOOLTIP_ASSAULT_OFFBOARD;
					canDo = false;
					break;
				}
				if (unit.hasMoveEnded)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_MOVE_ENDED;
					canDo = false;
					break;
				}
				if (unit.isPinned)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PINNED;
					canDo = false;
					break;
				}
				if (unit.hasPrepFired)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PREP_FIRED;
					canDo = false;
					break;
				}
				if (unit.isAssaulting)
				{
					tooltip = Tooltip.TOOLTIP_ASSAULT_ALREADY;
					canDo = false;
					break;
				}
				if (unit.isExhausted)
				{
					tooltip = Tooltip.TOOLTIP_ASSAULT_CX;
					canDo = false;
					break;
				}
				if (unit.isBoundingFire)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_BOUNDING_FIRE;
					canDo = false;
					break;
				}
				if (!unit.IsInGoodOrder())
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_GOOD_ORDER;
					canDo = false;
					break;
				}
				if (unit.isTemporarilyImmobilized)
				{
					tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_TI;
					canDo = false;
					break;
				}
				// Assault movement must be declared before the unit spends any MF, so any MF
				// already spent refuses the whole selection.
				if (unit.mfSpent > 0)
				{
					tooltip = Tooltip.TOOLTIP_ASSAULT_MF_SPENT;
					canDo = false;
					break;
				}
				// A unit is added only after it passes every check. The first unit that fails
				// clears canDo and stops the loop with that unit's tooltip.
				movingUnits.Add(unit);
			}
			if (canDo && movingUnits.Count == 0)
			{
				tooltip = Tooltip.TOOLTIP_ASSAULT_SELECT;
				canDo = false;
			}
		}
		return canDo;
	}

	public bool Command_AssaultMove(string actor)
	{
		bool result = Test(actor);
		if (result)
		{
			// Test only succeeds with at least one unit in movingUnits, so the first unit's
			// location is always there to anchor the event.
			ViewEvent viewEvent = new ViewEvent(movingUnits[0].location);
			viewEvent.AddLine();
			viewEvent.AddValue("Declare Assault Move");
			viewEvent.AddValue(ww2t.scenario.GetNationalityBySide(actor), UnityEngine.Color.blue);
			viewEvent.AddLine();
			string ids = string.Empty;
			foreach (Unit unit in movingUnits)
			{
				// Builds a list of ids, such as "#3 #7 " for units 3 and 7, for the event line.
				ids += "#" + unit.id + " ";
				unit.isAssaulting = true;
				unit.Refresh();
			}
			viewEvent.AddValue("Units " + ids);
			ww2t.game.vM.Display("ShowEvent", viewEvent);

			// The phase's buttons are re-tested because these units are now assaulting, and a
			// later Test for the same units will refuse them.
			phase.Test_UI(ww2t.guiActor);
		}
		else
		{
			Log();
		}
		return result;
	}

	public bool Command_AskCanAssaultMove(string actor, string item)
	{
		ShowTooltip(actor, item);
		return true;
	}
}

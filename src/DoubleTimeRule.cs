/*
 * Lets the attacker grant extra movement factors to every selected unit at the cost of exhausting
 * them. Test caches the selection in units while checking each unit for anything that stops
 * further movement. Command_DoubleTime depends on that cached list, so it runs Test first. It then
 * adds MF to each unit, exhausts and refreshes it, and shows one event listing all their ids.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoubleTimeRule : AbstractPhaseRule
{
		/// <summary>
		/// Selected units saved by the last passing unit check and reused by Command_DoubleTime.
		/// </summary>
		private List<Unit> units;

		// constructor
		public DoubleTimeRule (Phase phase_):base (phase_)
		{
				priority = 150;
		}

		public override void IsInitialized ()
		{
				base.IsInitialized ();
		}

		public override bool Test_UI (string actor)
		{
				bool retVal;

				retVal = Test (actor);
				if (retVal) {
						vM.Display ("EnableButton", "Declare Double Time");
						tooltip = "Extend MF with Declare Run, Units become Exhausted";
				} else {
						vM.Display ("DisableButton", "Declare Double Time");
				}
				return retVal;
		}

		public override bool Test (string actor)
		{
				canDo = base.Test (actor);
				// must be Attacker
				if (actor != ww2t.scenario.attacker) {
						tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_TIME_PLAYER;
						canDo = false;
				}
				// must have selected at least one unit
				if (canDo) {
						if (ww2t.selection.GetUnits (actor, actor).Count == 0) {
								tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_TIME_SELECTION;
								canDo = false;
						}
				}
				// check units individually
				if (canDo) {
						units = ww2t.selection.GetUnits (actor, actor);
						// The first unit that fails stops the loop, so the order of these checks
						// decides which tooltip is shown.
						foreach (Unit u in units) {
								if (u.IsOffboard () && !u.IsSetupTurn ()) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_OFFBOARD;
										canDo = false;
										break;
								}
								if (u.wasExhausted) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_WAS_EXHAUSTED;
										canDo = false;
										break;
								}
								if (u.hasMoveEnded) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_MOVE_ENDED;
										canDo = false;
										break;
								}
								if (u.isExhausted) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_TIME_EXHAUSTED;
										canDo = false;
										break;
								}
								if (u.isAssaulting) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_TIME_ASSAULTING;
										canDo = false;
										break;
								}
								if (u.hasPrepFired) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_PREP_FIRED;
										canDo = false;
										break;
								}
								// not bounding
								if (u.isBoundingFire) {
										tooltip = Tooltip.TOOLTIP_MOVEMENT_UNIT_BOUNDING_FIRE;
										canDo = false;
										break;
								}
								// Only Infantry must be in good order, and a Single Man Counter of
								// type SMC must also not be wounded.
								if (u.Is (typeof(Infantry))) {
										Infantry _sq = (Infantry)u;
										if (!_sq.IsInGoodOrder ()) {
												tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_TIME_GOOD_ORDER;
												canDo = false;
												break;
										}
										if (_sq.Is (typeof(SMC))) {
												SMC _smc = (SMC)_sq;
												if (_smc.isWounded) {
														tooltip = Tooltip.TOOLTIP_MOVEMENT_DOUBLE_TIME_WOUNDED;
														canDo = false;
														break;
												}
										}
								}
						}
				}
				return canDo;
		}

		public bool Command_DoubleTime (string actor)
		{
				bool retVal;
				ViewEvent ve;
				string s;

				retVal = Test (actor);
				if (retVal) {
						// set up ViewEvent
						ve = new ViewEvent (units [0].location);
						ve.AddLine ();
						ve.AddValue ("Double Time");
						ve.AddValue (ww2t.scenario.GetNationalityBySide (actor), Color.blue);
						ve.AddLine ();
						s = string.Empty;
						foreach (Unit u in units) {
								s += "#" + u.id + " ";
								// relaunch a run
								if (u.mfSpent > 0f) {
										u.mf++;
										vM.Log ("Double Time granted to Unit " + u.id + ", MF +1");
								} else {
										u.mf += 2f;
										vM.Log ("Double Time granted to Unit " + u.id + ", MF +2");
								}
								// even if already mId =1
								u.Exhaust ();
								// must refresh to see MF
								u.Refresh ();
						}
						ve.AddValue ("Units " + s);
						ww2t.game.vM.Display ("ShowEvent", ve);
            
						// re-test UI in phase
						phase.Test_UI (ww2t.guiActor);
				} else {
						Log ();
				}
				return retVal;
		}

		public bool Command_AskCanDoubleTime (string actor, string item)
		{
				// ShowTooltip shows whatever tooltip the most recent test left.
				ShowTooltip (actor, item);
				return true;
		}
}

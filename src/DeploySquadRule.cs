/*
 * Decides whether the attacking side may try to split one selected Squad into half squads with the
 * help of one selected Leader, and carries out that attempt. Test clears squad, leader and drm,
 * then fills them from the current selection, and both Test_UI and Command_DeploySquad call Test
 * first, so these fields always match the latest selection when used. The command rolls two dice
 * plus the leader's DRM against the squad's morale and shows the result in a ViewEvent. It then
 * records both unit ids, which Test refuses while they stay in that list. Finally it runs the
 * concealment checks and retests the phase UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeploySquadRule : AbstractPhaseRule
{
		/// <summary>
		/// Leadership modifier of the selected leader, added to the dice roll; 0 until Test finds a
		/// leader.
		/// </summary>
		private int drm;
		/// <summary>
		/// Set by Test from the selection; stays null if Test stops before reaching a squad.
		/// </summary>
		private Squad squad;
		private Leader leader;

		// constructor
		public DeploySquadRule (Phase phase_):base (phase_)
		{
				priority = 170;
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
						vM.Display ("EnableButton", "Deploy Squad");
						// drm here is the value Test has just computed for the selected leader.
						tooltip = "Deploy Squad with NTC and DRM " + drm;
				} else {
						vM.Display ("DisableButton", "Deploy Squad");
				}
				return retVal;
		}

		public override bool Test (string actor)
		{
				canDo = base.Test (actor);
				// Cleared on every test so a failed or partial check never leaves a squad, leader
				// or modifier from an earlier selection.
				squad = null;
				leader = null;
				drm = 0;
				// must be Attacker
				if (canDo) {
						if (actor != ww2t.scenario.attacker) {
								tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_PLAYER;
								canDo = false;
						}
				}
				// must have selected at least one unit
				if (canDo) {
						if (ww2t.selection.GetUnits (actor, actor).Count == 0) {
								tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_SELECT;
								canDo = false;
						}
				}
				if (canDo) {
						// detect squad and leader
            foreach (PlayerCounter pc in ww2t.selection.GetUnits (actor, actor)) {
								if (pc.Is (typeof(Infantry))) {
										if (pc.Is (typeof(Leader))) {
												if (leader != null) {
														// only one leader at a time
														tooltip = Tooltip.TOOLTIP_RALLY_ONLY_ONE_LEADER;
														canDo = false;
														break;
												}
												leader = (Leader)pc;
												if (!leader.IsInGoodOrder ()) {
														tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_LEADER_GOOD_ORDER;
														canDo = false;
														break;
												}
                        if (ww2t.scenario.infantriesAttemptedDeploy.Contains(leader.id)) {
														tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_ONLY_ONCE;
														canDo = false;
														break;
												}
												// get leadership
												drm = leader.GetLeadershipDRM ();
										} else if (pc.Is (typeof(Squad))) {
												if (squad != null) {
														// only one squad at a time
														tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_ONLY_ONE_SQUAD;
														canDo = false;
														break;
												}
												squad = (Squad)pc;
												if (squad.IsInGoodOrder ()) {
														// An offboard squad can never deploy if Russian, and
														// other nationalities only while IsSetupTurn holds.
														if (squad.IsOffboard ()) {
																if (squad.nationality == Scenario.NATIONALITY_RUSSIAN) {
																		tooltip = Tooltip.TOOLTIP_DEPLOY_OFFBOARD_SQUAD_RUSSIAN;
																		canDo = false;
																		break;
																}
																if (!squad.IsSetupTurn ()) {
																		tooltip = Tooltip.TOOLTIP_DEPLOY_OFFBOARD_SQUAD_TURN;
																		canDo = false;
																		break;
																}
														}
                            // The once-only check runs for the squad only after its good order and
                            // offboard checks have passed.
                            if (ww2t.scenario.infantriesAttemptedDeploy.Contains(squad.id)) {
																tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_ONLY_ONCE;
																canDo = false;
																break;
														}
												} else {
														tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_SQUAD_GOOD_ORDER;
														canDo = false;
														break;
												}
										}
								}
						}
				}
				if (canDo) {
						// check one leader and one squad selected
						if (squad == null || leader == null) {
								tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_SELECT;
								canDo = false;
						}
				}
				if (canDo) {
						// check having the same location
						if (squad.location != leader.location) {
								tooltip = Tooltip.TOOLTIP_DEPLOY_SQUAD_LOCATION;
								canDo = false;
						}
				}
				return canDo;
		}

		public bool Command_DeploySquad (string actor)
		{
				bool retVal;
				ViewEvent ve;
				int DR;
				int Final;
				ConcealmentCheck concealmentCheck;
				List<Unit> units;

				retVal = Test (actor);
				if (retVal) {
						// roll
						DR = ww2t.dice.Roll (2).sum;
						Final = DR + drm;
						// set up ViewEvent
						ve = new ViewEvent (squad.location);
						ve.AddLine ();
						ve.AddValue ("Deploy Squad #" + squad.id);
						ve.AddValue (ww2t.scenario.GetNationalityBySide (actor), Color.blue);
						ve.AddLine ();
						ve.AddValue ("Original/Final DR " + DR + "/" + Final);
						// Concealment
						concealmentCheck = new ConcealmentCheck (ww2t);
						units = new List<Unit> ();
						// The leader always goes into the concealment list; the squad is replaced
						// by its half squads on success and listed itself on failure.
						units.Add (leader);
						// success, squad deploys into half squads
						if (Final <= squad.morale) {
                            List<HalfSquad> halfSquads;
                            halfSquads = squad.Deploy ();
								foreach (HalfSquad hs in halfSquads) {
										units.Add (hs);
								}
								ve.AddValue ("Success", Color.blue);
						} else {
								ve.AddValue ("Failure", Color.red);
								units.Add (squad);
						}
						ww2t.game.vM.Display ("ShowEvent", ve);
						// Both ids are recorded whether the attempt succeeded or failed.
						ww2t.scenario.infantriesAttemptedDeploy.Add (squad.id);
						ww2t.scenario.infantriesAttemptedDeploy.Add (leader.id);
						// Concealment must be checked after because we need to know if actor actions have been revealed
						// anotherside group goes in LOS of actor group
						concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit (units, true, false);
						// anotherside group is revealed
						concealmentCheck.RequestRevealEvent (units, actor, ww2t.scenario.GetOtherSide (actor));
						// re-test UI in phase
						phase.Test_UI (ww2t.guiActor);
				} else {
						Log ();
				}
				return retVal;
		}

		public bool Command_AskCanDeploySquad (string actor, string item)
		{
				ShowTooltip (actor, item);
				return true;
		}
}

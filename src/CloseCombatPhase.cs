/*
 * Runs the close combat phase. On start it groups each attacker unit that shares a location with
 * defender units into that location's close combat attack, sets SMC locks, and rolls ambush where
 * the terrain allows it. On end it clears per-phase unit and sniper states, lets attacker units
 * regain concealment, and moves the scenario to the next phase. The phase ends only when every
 * attack is resolved and both attacker and defender have issued the end command; the first side to
 * end passes the actor to its opponent.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloseCombatPhase : AbstractPhase
{
	public CloseCombatPhase() : base() {
		priority = 100;
	}
	
	public override void IsInitialized() {
		base.IsInitialized();
		rules.Add(new CloseCombatRule(this));
		rules.Add(new LockCCSMCRule(this));
		rules.Add(new AssignUnitToCCGroupRule(this));
		rules.Add(new AssignSMCToCCMMCRule(this));
		rules.Add(new SwitchCCAttackModeRule(this));
		rules.Add(new WithdrawFromAmbushRule(this));
		rules.Add(new WithdrawFromMeleeRule(this));
		// The same rule instances stay in the phase's list, which Test_UI walks, and are also
		// added to ww2t.
		foreach (Rule rule in rules) {
			ww2t.Add(rule);
		}
	}
	
	public override void StartPhase() {
		// Both sides may act here; EndPhaseCommand narrows the actor to one side once the other
		// has ended.
		ww2t.scenario.actor = WW2T.ACTOR_BOTH;
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		// Clearing before SetupCloseCombatAttacks keeps groups from an earlier phase out of this
		// phase's list.
		ww2t.scenario.ResetCloseCombatAttacks();
		SetupCloseCombatAttacks();
		vM.Log("Close Combat Phase started");
	}
	
	public override void EndPhase() {
		ww2t.scenario.ResetCloseCombatAttacks();
		// refresh tracks whether anything changed, so a counter is redrawn only when one of its
		// flags was actually cleared.
		foreach (Counter counter in ww2t.scenario.counters) {
			if (counter.Is(typeof(Unit))) {
				bool refresh = false;
				Unit unit = (Unit) counter;
				if (unit.isPinned) {
					unit.isPinned = false;
					refresh = true;
				}
				if (unit.Is(typeof(Infantry))) {
					Infantry infantry = (Infantry) unit;
					if (infantry.supportWeaponsUsed.Count > 0) {
						infantry.supportWeaponsUsed.Clear();
						refresh = true;
					}
					if (infantry.hasLostInherentFirepower) {
						infantry.hasLostInherentFirepower = false;
						refresh = true;
					}
					if (infantry.isTemporarilyImmobilized) {
						infantry.isTemporarilyImmobilized = false;
						refresh = true;
					}
					if (infantry.hasFired) {
						infantry.hasFired = false;
						refresh = true;
					}
					if (infantry.hasMoved) {
						infantry.hasMoved = false;
						refresh = true;
					}
				}
				// Only attacker-owned units that are currently unconcealed can gain concealment,
				// and only when concealmentLossGain allows it.
				if (unit.owner == ww2t.scenario.attacker && !unit.IsConcealed() && ww2t.scenarioPlayer.concealmentLossGain.GainsConcealment(unit)) {
					unit.Conceal();
					refresh = true;
					vM.Log("Unit # " + unit.id + " gains Concealment");
				}
				if (refresh) {
					unit.Refresh();
				}
			} else if (counter.Is(typeof(Sniper))) {
				Sniper sniper = (Sniper) counter;
				if (sniper.isPinned) {
					sniper.isPinned = false;
					sniper.Refresh();
				}
			}
		}
		vM.Log("Close Combat Phase ended");
		vM.closeCombatInspector.SetActive(false);
		ww2t.selection.DeselectAll();
		// NextPhase runs last, after the inspector is hidden and the selection is cleared.
		ww2t.scenarioPlayer.NextPhase();
	}
	
	private void SetupCloseCombatAttacks() {
		// Each attacker unit in a location that holds defender units adds itself and every
		// defender there to that location's attack.
		foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.attacker)) {
			Location l = u.location;
			List<Unit> l_enemies = l.GetUnits(ww2t.scenario.defender);
			if (l_enemies.Count > 0) {
				CloseCombatAttack cc = ww2t.scenario.GetCloseCombatAttack(l);
				cc.AddUnit(u);
				foreach (Unit e in l_enemies) {
					cc.AddUnit(e);
				}
			}
		}
		foreach (CloseCombatAttack cc in ww2t.scenario.closeCombatAttacks) {
			DRM ambushDRMAttacker = new DRM();
			ambushDRMAttacker.SetModifier(DRModifier.LEADERSHIP(99f)); // LEADERSHIP set to 99f means not set
			// Only wood or building locations can qualify; any unit of either side already in
			// melee cancels it, and units after that point add no DRM.
			if (cc.location.terrain.Is(typeof(Wood)) || cc.location.terrain.Is(typeof(Building))) {
				cc.qualifiesForAmbush = true;
			}
			// A side with no SMC in the attack has its SMC lock set at once.
			bool noSMC = true;
			foreach (Unit u in cc.attackerUnits) {
				if (u.Is(typeof(SMC))) {
					noSMC = false;
				}
				if (cc.qualifiesForAmbush) {
					if (u.isInMelee) {
						cc.qualifiesForAmbush = false;
					} else {
						GetAmbushDRM(ambushDRMAttacker, u);
					}
				}
			}
			if (noSMC) {
				cc.attackerSMCLocked = true;
			}
			noSMC = true;
			DRM ambushDRMDefender = new DRM();
			ambushDRMDefender.SetModifier(DRModifier.LEADERSHIP(99f)); // LEADERSHIP set to 99f means not set
			foreach (Unit u in cc.defenderUnits) {
				if (u.Is(typeof(SMC))) {
					noSMC = false;
				}
				if (cc.qualifiesForAmbush) {
					if (u.isInMelee) {
						cc.qualifiesForAmbush = false;
					} else {
						GetAmbushDRM(ambushDRMDefender, u);
					}
				}
			}
			if (noSMC) {
				cc.defenderSMCLocked = true;
			}
			if (cc.qualifiesForAmbush) {
				DoAmbushDr(cc, ambushDRMAttacker, ambushDRMDefender);
			}
		}
		// Re-tests every rule's UI for the GUI actor now that the attacks exist.
		Test_UI(ww2t.guiActor);
	}
	
	/// <summary>
	/// An unset leadership modifier becomes 0. Each side rolls one die and adds its DRM, and a side
	/// whose total is at least 3 below the other's gains ambush status. Example: attacker rolls 2
	/// with DRM +1 = 3 and defender rolls 6 with DRM 0 = 6; since 3 &lt;= 6 - 3, the attacker gains
	/// ambush. A gap smaller than 3 leaves sideWithAmbushStatus untouched.
	/// </summary>
	private void DoAmbushDr(CloseCombatAttack ccA, DRM ambushDRMAttacker, DRM ambushDRMDefender) {
		if (ambushDRMAttacker.GetModifier(DRModifier.LEADERSHIP_NAME) == 99f) { // LEADERSHIP set to 99f means not set
			ambushDRMAttacker.SetModifier(DRModifier.LEADERSHIP(0f));
		}
		if (ambushDRMDefender.GetModifier(DRModifier.LEADERSHIP_NAME) == 99f) { // LEADERSHIP set to 99f means not set
			ambushDRMDefender.SetModifier(DRModifier.LEADERSHIP(0f));
		}
		DiceRoll drAT = ww2t.dice.Roll(1);
		int sumAT = drAT.sum;
		// The cast drops any fractional part of the DRM result.
		int combinedAT = sumAT + (int) ambushDRMAttacker.result;
		DiceRoll drDE = ww2t.dice.Roll(1);
		int sumDE = drDE.sum;
		int combinedDE = sumDE + (int) ambushDRMDefender.result;
		if (combinedAT <= combinedDE - 3) {
			ccA.sideWithAmbushStatus = ww2t.scenario.attacker;
		} else if (combinedDE <= combinedAT - 3) {
			ccA.sideWithAmbushStatus = ww2t.scenario.defender;
		}
		ViewEvent ambushDR = new ViewEvent();
		ambushDR.AddLocation(ccA.location);
		int index = ambushDR.AddLine();
		ambushDR.AddValue(index, "Ambush", Color.red);
		ambushDR.AddValue(index, "Advance into Woods/Building CC", Color.blue);
		index = ambushDR.AddLine();
		ambushDR.AddValue(index, ww2t.scenario.GetNationalityBySide(ww2t.scenario.attacker), Color.blue);
		ambushDR.AddValue(index, "dr " + sumAT + (ambushDRMAttacker.result < 0 ? " -" : " +") + System.Math.Abs(ambushDRMAttacker.result) + " DRM = ", Color.black);
		ambushDR.AddValue(index, combinedAT.ToString(), Color.black);
		index = ambushDR.AddLine();
		ambushDR.AddValue(index, ww2t.scenario.GetNationalityBySide(ww2t.scenario.defender), Color.blue);
		ambushDR.AddValue(index, "dr " + sumDE + (ambushDRMDefender.result < 0 ? " -" : " +") + System.Math.Abs(ambushDRMDefender.result) + " DRM = ", Color.black);
		ambushDR.AddValue(index, combinedDE.ToString(), Color.black);
		index = ambushDR.AddLine();
		ambushDR.AddValue(index, "Qualified for ambush", Color.red);
		// An empty sideWithAmbushStatus is shown as "Nobody".
		ambushDR.AddValue(index, ccA.sideWithAmbushStatus == string.Empty ? "Nobody" : ww2t.scenario.GetNationalityBySide(ccA.sideWithAmbushStatus), Color.blue);
		ww2t.game.vM.Display("ShowEvent", new object[] { ambushDR });
	}
	
	/// <summary>
	/// CX, broken and pinned modifiers are added for each unit. Leadership is not summed. Instead
	/// it keeps the lowest leadership DRM among leaders in good order that are not pinned, so the
	/// starting 99 is replaced by the first such leader. For example, leaders giving -1 and -2
	/// leave -2.
	/// </summary>
	private void GetAmbushDRM(DRM drm, Unit u) {
		if (u.isExhausted) {
			drm.AddModifier(DRModifier.CX());
		}
		if (u.Is(typeof(Infantry))) {
			Infantry inf = (Infantry) u;
			if (inf.isBroken) {
				drm.AddModifier(DRModifier.BROKEN(1));
			}
			if (inf.isPinned) {
				drm.AddModifier(DRModifier.PINNED(1));
			}
			if (inf.Is(typeof(Leader))) {
				Leader l = (Leader) inf;
				if (l.IsInGoodOrder() && !l.isPinned) {
					drm.SetModifier(DRModifier.LEADERSHIP(Mathf.Min(drm.GetModifier(DRModifier.LEADERSHIP_NAME), l.GetLeadershipDRM())));
				}
			}
		}
	}
	
	public override void Test_UI(string actor) {
		base.Test_UI(actor);
		// The rules' UI is only re-tested for the local GUI actor.
		if (actor == ww2t.guiActor) {
			foreach (Rule rule in rules) {
				rule.Test_UI(actor);
			}
		}
	}
	
	public override bool TestCanEndPhase(string actor) {
		// There are three checks in order: the base test, all attacks resolved, and this actor not
		// yet ended. tooltipEndPhase records the first one that failed.
		canEndPhase = base.TestCanEndPhase(actor);
		if (canEndPhase) {
			foreach (CloseCombatAttack ccA in ww2t.scenario.closeCombatAttacks) {
				if (!ccA.isResolved) {
					tooltipEndPhase = Tooltip.TOOLTIP_CLOSE_COMBAT_CLOSE_COMBAT_NOT_RESOLVED;
					canEndPhase = false;
					break;
				}
			}
			if (canEndPhase) {
				if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) {
					tooltipEndPhase = AbstractPhase.TOOLTIP_PHASE_ALREADY_ENDED;
					canEndPhase = false;
				} else if (actor == ww2t.scenario.defender && ww2t.scenario.defenderHasEndedPhase) {
					tooltipEndPhase = AbstractPhase.TOOLTIP_PHASE_ALREADY_ENDED;
					canEndPhase = false;
				}
			}
		}
		return canEndPhase;
	}
	
	public override void EndPhaseCommand(string actor) {
		if (TestCanEndPhase(actor)) {
			string opponent = string.Empty;
			// Any actor that is not the attacker is treated as the defender.
			if (actor == ww2t.scenario.attacker) {
				ww2t.scenario.attackerHasEndedPhase = true;
				opponent = ww2t.scenario.defender;
			} else {
				ww2t.scenario.defenderHasEndedPhase = true;
				opponent = ww2t.scenario.attacker;
			}
			vM.Log("Phase ended for player " + actor);
			vM.Display("DisableButton", new string[] { "End Phase" });
			// The second side to end triggers EndPhase. After the first, the actor passes to the
			// opponent and the UI is re-tested for the side that just ended.
			if (ww2t.scenario.attackerHasEndedPhase && ww2t.scenario.defenderHasEndedPhase) {
				EndPhase();
			} else {
				ww2t.scenario.actor = opponent;
				Test_UI(actor);
			}
		} else {
			// The tooltip from TestCanEndPhase doubles as the error message.
			vM.Log(tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh() {
		// The close combat menu is enabled for the GUI actor before the base refresh runs.
		vM.Display("EnableScenarioCloseCombatMenu", new string[] { ww2t.guiActor });
		base.Refresh();
	}
}

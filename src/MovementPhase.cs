/*
 * Runs the attacker's movement phase. StartPhase turns exhaustion into wasExhausted and resets
 * movement for the attacker's units. EndPhase removes residual firepower and smoke grenade
 * counters, restores units that moved or were exhausted, places demolition charges marked for
 * placement and drops covered arcs before the next phase. While this is the current phase, every
 * selection command recomputes the "would be" MF and PP previews through GrantMFWouldBeBonuses and
 * then reruns the rules' UI tests for the GUI actor. GrantUnitMF sets the base movement factors by
 * unit type.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovementPhase : AbstractPhase
{
	public MovementPhase() : base() {
		priority = 150;
	}
	
	public override void IsInitialized() {
		base.IsInitialized();
		rules.Add(new MovementRule(this));
		rules.Add(new MinimumMovementRule(this));
		rules.Add(new AssaultMovementRule(this));
		rules.Add(new BypassRule(this));
		rules.Add(new DoubleTimeRule(this));
		rules.Add(new RecoverSWRule(this));
		rules.Add(new PlaceDCRule(this));
		rules.Add(new DropSWRule(this));
		rules.Add(new SearchRule(this));
		rules.Add(new PlaceSmokeRule(this));
		rules.Add(new DashRule(this));
		foreach (Rule rule in rules) {
			ww2t.Add(rule);
		}
	}
	
	public override void StartPhase() {
		ww2t.scenario.actor = ww2t.scenario.attacker;
		// A unit exhausted at the start of movement loses the flag for this phase but keeps
		// wasExhausted, which EndPhase clears.
		foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.attacker)) {
			if (u.isExhausted) {
				u.wasExhausted = true;
				u.isExhausted = false;
			}
			u.ResetMovement();
		}
		// Per-phase bookkeeping is reset so recovery attempts and moving stacks from an earlier
		// movement phase don't carry over.
		ww2t.scenario.infantryRecoveryAttempts.Clear();
		ww2t.scenario.ResetMovingStacks();
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_DURING;
		vM.Log("Movement Phase started");
	}
	
	public override void EndPhase() {
		// The loop runs over a snapshot copy, so RemoveCounter can change the counter collection
		// without disturbing the enumeration.
		foreach (Counter counter in ww2t.scenario.counters.ToArray()) {
			if (counter.Is(typeof(ResidualFirepower))) {
				ResidualFirepower rfp = (ResidualFirepower) counter;
				ww2t.scenario.RemoveCounter(rfp);
			} else if (counter.Is(typeof(SmokeGrenade))) {
				SmokeGrenade sm = (SmokeGrenade) counter;
				ww2t.scenario.RemoveCounter(sm);
			} else if (counter.Is(typeof(Unit))) {
				Unit u = (Unit) counter;
				if (u.owner == ww2t.scenario.attacker) {
					bool refresh = false;
					// Only attacker units that spent MF or were exhausted are reset and refreshed;
					// untouched units are left alone.
					if (u.mfSpent > 0 || u.wasExhausted) {
						u.wasExhausted = false;
						u.ResetMovement();
						refresh = true;
					}
					if (refresh) {
						u.Refresh();
					}
				}
			} else if (counter.Is(typeof(SupportWeapon))) {
				SupportWeapon sw = (SupportWeapon) counter;
				if (counter.Is(typeof(DemolitionCharge))) {
					DemolitionCharge dc = (DemolitionCharge) counter;
					// A charge marked for placement is set at its stored placedLocation and
					// dropped only if its holder is neither broken nor pinned; either way the
					// intent flag is cleared.
					if (dc.isIntendedToPlace) {
						if (dc.isPossessed && !dc.isPossessedByInfantry.isBroken && !dc.isPossessedByInfantry.isPinned) {
							dc.isIntendedToPlace = false;
							dc.isOperablyPlaced = true;
							dc.SetLocation(ww2t.map.GetLocationByID(dc.placedLocation));
							dc.DropFromInfantry();
						} else { // it's ok if we don't place it because the owner fails morale to not appear as if he were carrying something disappears
							dc.isIntendedToPlace = false;
						}
					}
				} else if (sw.HasCoveredArc()) {
					if (sw.isPossessed) {
						if (!sw.isPossessedByInfantry.isPinned) {
							sw.RemoveSWCoveredArc();
						}
					} else {
						sw.RemoveSWCoveredArc();
					}
				}
			}
		}
		ww2t.scenario.ResetMovingStacks();
		vM.Display("ClearLineOfSights", null);
		vM.Log("Movement Phase ended");
		ww2t.scenarioPlayer.NextPhase();		
	}
	
	/// <summary>
	/// Each selection command runs only while this is the current phase; the previews are
	/// recomputed for any actor, but the UI is retested only for the GUI actor.
	/// </summary>
	public override void Command_SelectCounter(string actor, string id) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	
	public override void Command_SelectHex(string actor, string x_, string y_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectHexAdd(string actor, string x_, string y_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectHexSide(string actor, string x_, string y_, string direction_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectHexSideAdd(string actor, string x_, string y_, string direction_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectHexVertex(string actor, string x_, string y_, string direction_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectHexVertexAdd(string actor, string x_, string y_, string direction_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	
	public override void Command_SelectLocation(string actor, string type) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectLocationAdd(string actor, string locationID_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	
	public override void Command_SelectPlayerCountersAdd(string actor, string x_, string y_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}
	public override void Command_SelectPlayerCountersNew(string actor, string x_, string y_) {
		if (ww2t.scenarioPlayer.GetCurrentPhase() == this) {
			GrantMFWouldBeBonuses(ww2t, actor);
			if (actor == ww2t.guiActor) {
				Test_UI(actor);
			}
		}
	}	
	
	public override void Test_UI(string actor) {
		base.Test_UI(actor);
		if (actor == ww2t.guiActor) {
			foreach (Rule rule in rules) {
				rule.Test_UI(actor);
			}
		}
	}
	
	/// <summary>
	/// Computes preview values for the selected attacker units without spending anything: road
	/// bonus, PP malus, a leader MF bonus and a leader PP bonus. If the selected units stand in
	/// more than one location, the loop breaks and no preview is granted. roadBonusCouldApply ends
	/// up as the value computed for the last unit checked.
	/// </summary>
	public static void GrantMFWouldBeBonuses(WW2T ww2t, string actor) {
		if (actor == ww2t.scenario.attacker && ww2t.selection.GetUnits(actor, actor).Count > 0) { // Don't forget attacker can't select defender units so if player x selects units of player x it means he's selecting his own units
			List<Unit> selectedUnits = ww2t.selection.GetUnits(actor, actor);
			int numLeaders = 0;
			Location previousLocation = null;
			List<Leader> units_l = new List<Leader>();
			List<MMC> units_m = new List<MMC>();
			bool allUnitsAreFromTheSameLocation = true;
			bool roadBonusCouldApply = false;
			foreach (Unit u in selectedUnits) {
				// The road preview is zeroed first for every unit reached, so a stale value from a
				// previous selection doesn't remain when the bonus no longer applies.
				u.mfRoadBonusWouldBe = 0f;
				if (previousLocation == null) {
					previousLocation = u.location;
				} else {
					if (previousLocation != u.location) {
						allUnitsAreFromTheSameLocation = false;
						break;
					}
				}
				roadBonusCouldApply = false;
				// The road bonus can apply only if the attacker's target location is road terrain
				// and the hexside from this hex toward it is also a road.
				if (ww2t.selection.GetAttackerLocation() != null && ww2t.selection.GetAttackerLocation().terrain.Is(typeof(Road))) {
					LocationDirection lD = previousLocation.GetLocationDirectionTo(ww2t.selection.GetAttackerLocation());
					HexSide hS = u.hex.GetHexSideByDirection((Direction) lD);
					if (hS != null && hS.terrain.id == Terrain2D.ID_ROAD) {
						roadBonusCouldApply = true;
					}
				}
				if (u.Is(typeof(Leader))) {
					Leader l = (Leader) u;
					if (l.IsInGoodOrder() && !l.hasMoveEnded && !l.isPinned) {
						units_l.Add(l);
						// numLeaders counts only usable leaders with pp of 0; each such leader can
						// lend the PP bonus to one MMC further down.
						if (l.pp == 0f) {
							numLeaders++;
						}
					}
				} else if (u.Is(typeof(MMC))) {
					MMC m = (MMC) u;
					m.mfLeaderBonusWouldBe = 0f;
					m.ppLeaderBonusWouldBe = 0f;
					if (m.IsInGoodOrder() && !m.hasMoveEnded && !m.isPinned) {
						units_m.Add(m);
					}
				}
			}
			if (allUnitsAreFromTheSameLocation) {
				MovingStackQuery query = ww2t.scenario.QueryMovingStack(selectedUnits);
				// Previews are skipped when the selection mixes units new to the moving stack with
				// units already in it, unless only non-movement MF have been spent.
				if (!query.containsNewUnit || !query.containsOldUnit || query.hasSpentNonMovementMFOnly) {
					foreach (MMC um in units_m) {
						GrantMFWouldBeRoadBonus(um, roadBonusCouldApply);
						GrantMFWouldBePPMalus(um);
						// With any usable leader present, an MMC previews the leader MF bonus: 2
						// if none was granted or spent yet, or its current bonus if already
						// granted.
						if (units_l.Count > 0) {
							if (um.mfLeaderBonus == 0f) {
								if (um.mfLeaderBonusSpent == 0f) {
									um.mfLeaderBonusWouldBe = 2f;
									um.Refresh();
								}
							} else {
								um.mfLeaderBonusWouldBe = um.mfLeaderBonus;
								um.Refresh();
							}
							float ppmfMalus = um.GetPPMFMalus();
							// The PP bonus goes to MMCs carrying a PP-caused MF malus, one per
							// counted leader. For example, 2 leaders with pp 0 and 3 burdened
							// MMCs: the first two get a preview of 1 and the third none.
							if (ppmfMalus > 0f && numLeaders > 0) {
								if (um.ppLeaderBonus == 0f) {
									if (um.ppLeaderBonusSpent == 0f) {
										um.ppLeaderBonusWouldBe = 1f;
										um.Refresh();
									}
								} else {
									um.ppLeaderBonusWouldBe = um.ppLeaderBonus;
									um.Refresh();
								}
								numLeaders--;
							}
						}
					}
					foreach (Leader ul in units_l) {
						GrantMFWouldBeRoadBonus(ul, roadBonusCouldApply);
						GrantMFWouldBePPMalus(ul);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// If no malus is recorded yet and the computed malus is positive, that malus is previewed;
	/// otherwise the preview mirrors the recorded ppMalus, which may be 0.
	/// </summary>
	public static void GrantMFWouldBePPMalus(Infantry infantry) {
		float malus = infantry.GetPPMFMalus();
		if (infantry.ppMalus == 0f && malus > 0f) {
			infantry.ppMalusWouldBe = malus;
			infantry.Refresh();
		} else {
			infantry.ppMalusWouldBe = infantry.ppMalus;
			infantry.Refresh();
		}
	}
	
	public static void GrantMFWouldBeRoadBonus(Unit u, bool roadBonusCouldApply) {
		if (roadBonusCouldApply) {
			// Eligible when no hexside has been crossed yet, or when every hexside crossed was on
			// road or offboard: 3 passed with 3 on road qualifies, while 3 passed with 2 on road
			// does not.
			if ((u.HexSidesPassed() > 0 && u.HexSidesPassed() == u.HexSidesPassedOnRoadOrOffboard()) || u.HexSidesPassed() == 0) {
				// A fresh bonus previews as 1 only if none has been spent; an already granted
				// bonus is shown as it stands.
				if (u.mfRoadBonus == 0f) {
					if (u.mfRoadBonusSpent == 0f) {
						u.mfRoadBonusWouldBe = 1f;
						u.Refresh();
					}
				} else {
					u.mfRoadBonusWouldBe = u.mfRoadBonus;
					u.Refresh();
				}
			}
		}
	}
	
	public static void ResetUnitMF(Unit u) {
		GrantUnitMF(u);
	}
	
	public static void GrantUnitMF(Unit u) {
		// Base MF is granted only to units in good order that are neither pinned, prep-fired nor
		// bounding-firing, and only before any MF is spent: leaders get 6 (3 when wounded), MMCs 4
		// and dummies 6.
		if (!u.hasPrepFired && !u.isBoundingFire && u.IsInGoodOrder() && !u.isPinned) {
			if (u.Is(typeof(Leader))) {
				Leader leader = (Leader) u;
				if (!leader.hasMoveEnded && leader.mfSpent == 0f) {
					if (leader.isWounded) {
						leader.mf = 3f;
					} else {
						leader.mf = 6f;
					}
				}
			} else if (u.Is(typeof(MMC))) {
				MMC mmc = (MMC) u;
				if (!mmc.hasMoveEnded && mmc.mfSpent == 0f) {
					mmc.mf = 4f;
				}
			} else if (u.Is(typeof(Dummy))) {
				Dummy dummy = (Dummy) u;
				if (!dummy.hasMoveEnded && dummy.mfSpent == 0f) {
					dummy.mf = 6f;
				}
			}
			// The refresh runs whenever the outer test passes, even if no MF was assigned.
			u.Refresh();
		}
	}
	
	public override bool TestCanEndPhase(string actor) {
		canEndPhase = base.TestCanEndPhase(actor);
		if (canEndPhase) {
			// The defender is never the active player here, and the attacker can end the phase
			// only once.
			if (actor == ww2t.scenario.defender) {
				tooltipEndPhase = Tooltip.TOOLTIP_ACTIVE_PLAYER;
				canEndPhase = false;
			} else if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) {
				tooltipEndPhase = AbstractPhase.TOOLTIP_PHASE_ALREADY_ENDED;
				canEndPhase = false;
			}
		}
		// Even the attacker is blocked while a bypass move is still unfinished, so the phase can't
		// close in the middle of a bypass.
		if (canEndPhase) {
			MovingStack ms = ww2t.scenario.GetLastUnfinishedBypassStack();
			if (ms != null) {
				tooltipEndPhase = Tooltip.TOOLTIP_MOVEMENT_BYPASS_NOT_ENDED;
				canEndPhase = false;
			}
		}
		return canEndPhase;
	}
	
	public override void EndPhaseCommand(string actor) {
		if (TestCanEndPhase(actor)) {
			if (actor == ww2t.scenario.attacker) {
				ww2t.scenario.attackerHasEndedPhase = true;
			} else {
				ww2t.scenario.defenderHasEndedPhase = true;
			}
			vM.Log("Phase ended for player " + actor);
			vM.Display("DisableButton", new string[] { "End Phase" });
			// Only the attacker's flag ends the phase; otherwise the actor's UI is retested.
			if (ww2t.scenario.attackerHasEndedPhase) {
				EndPhase();
			} else {
				Test_UI(actor);
			}
		} else {
			vM.Log(tooltipEndPhase, Game.LOG_TYPE_ERROR);
		}
	}
	
	public override void Refresh() {
		vM.Display("EnableScenarioMovementMenu", new string[] { ww2t.guiActor });
		base.Refresh();
	}
}

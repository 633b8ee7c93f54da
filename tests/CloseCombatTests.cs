using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CloseCombatTests {
	// From the Rally phase (Play.SET_UP): the Germans move 2 2 -> 3 2, then advance into 4 2, where Russian squad 7 is.
	private static readonly string[] TO_CLOSE_COMBAT = {
		"EndPhase", "click Switch Player", "EndPhase", "click Switch Player", "EndPhase", "DeselectAll",
		"SelectCounter 2", "SelectCounter 4", "SelectCounter 5", "SelectHex 3 2", "Move", "click Switch Player", "click Pass", "click Switch Player",
		"EndPhase", "click Switch Player", "EndPhase", "click Switch Player", "EndPhase", "EndPhase", "click Switch Player", "EndPhase", "click Switch Player",
		"DeselectAll", "SelectCounter 2", "SelectCounter 4", "SelectCounter 5", "SelectHex 4 2", "Advance", "EndPhase" };

	// Play.SET_UP, the Russian leader 8 set up with squad 7 in 4 2.
	private static readonly string[] SET_UP_LEADER_8_WITH_SQUAD_7 =
		Play.SET_UP.Where(l => l != "SelectCounter 8").SelectMany(l => l == "SelectCounter 7" ? new[] { l, "SelectCounter 8" } : new[] { l }).ToArray();

	private static string[] Repeat(int n, params string[] lines) {
		return Enumerable.Repeat(lines, n).SelectMany(l => l).ToArray();
	}

	private static Unit U(Play play, int id) {
		return (Unit)play.ww2t.scenario.GetCounterByID(id);
	}

	// Objective. Replaces the sample scenario's victory condition (before the match is loaded).
	private static void Objective(string condition) {
		string path = Path.Combine(Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], "TestScenario");
		string text = File.ReadAllText(path);
		int start = text.IndexOf("<victoryCondition"), end = text.IndexOf("</victoryCondition>") + "</victoryCondition>".Length;
		File.WriteAllText(path, text.Substring(0, start) + condition + text.Substring(end));
	}

	[Fact]
	public void UnitsThatAdvancedIntoAnEnemyHexFightACloseCombatAndTheMeleeGoesOnNextTurn() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			Assert.Contains("Close Combat Phase started", play.Run(TO_CLOSE_COMBAT));
			Assert.Contains("Error: You must resolve all Close Combat Attacks first", play.Run("EndPhase"));
			Assert.Contains("Error: Both player have to lock their SMC first", play.Run("CloseCombat 26"));
			Assert.Contains("Error: Wait for Attacker to submit Close Combat attack first", play.Run("click Switch Player", "CloseCombat 26"));
			play.Run("click Switch Player", "DeselectAll", "SelectHex 4 2", "click Lock Leader");
			Assert.Contains("Close Combat submitted German", play.Run("click Close Combat"));
			string output = play.Run("click Switch Player", "DeselectAll", "SelectHex 4 2", "click Close Combat");
			Assert.Contains("CC Attacks of German \nGroup #0 originalDR 5 (3,2) \nAgainst Unit #7 +0 DRM = 5 \nPartial kill/CR: finalDR == kill number 5", output);
			Assert.Contains("CC Attacks of Russian \nGroup #0 originalDR 4 (1,3)", output);
			Assert.Contains("Squad reduced to Half Squad by CR", output);
			Assert.Contains("Error: Close Combat attack has been resolved already", play.Run("CloseCombat 26"));
			Assert.True(U(play, 2).isInMelee);
			// the Russian squad reduced to its half squad: the Russians are still there in the melee, so the location stays theirs
			Assert.Equal(Scenario.SCENARIO_DEFENDER, play.ww2t.map.GetLocationByID(26).GetControl());

			// the Russians' player turn: the melee is fought again, and the Germans withdraw from it
			Assert.Contains("Close Combat Phase ended", play.Run("EndPhase", "click Switch Player", "EndPhase"));
			play.Run(Repeat(13, "EndPhase", "click Switch Player"));
			Assert.Equal(Scenario.SCENARIO_DEFENDER, play.ww2t.scenario.attacker);
			Assert.Equal(Scenario.PHASE_NAME_CLOSE_COMBAT, play.ww2t.scenario.phaseName);
			Assert.True(play.ww2t.scenario.IsCloseCombatAttackLocation(play.ww2t.map.GetLocationByID(26)));
			play.Run("click Switch Player", "DeselectAll", "SelectHex 4 2", "click Lock Leader", "DeselectAll", "SelectCounter 2", "SelectHex 5 2");
			Assert.Contains("Error: Cannot withdraw into location containing Known Enemy", play.Run("WithdrawFromMelee"));
			output = play.Run("DeselectAll", "SelectCounter 2", "SelectHex 3 2", "click Withdraw from Melee");
			Assert.Contains("Withdraw from Melee German \nTo hex 3,2 \nUnit #2", output);
			play.Run("click Switch Player", "DeselectAll", "SelectHex 4 2", "click Don't attack", "click Close Combat", "click Switch Player", "DeselectAll", "SelectHex 4 2");
			Assert.Contains("CC Attacks of Russian \nGroup # 0 is not attacking", play.Run("click Close Combat"));
			Assert.Equal(20, U(play, 2).locationID);
			Assert.False(U(play, 2).isInMelee);
			Assert.True(U(play, 4).isInMelee);
		}
	}

	[Fact]
	public void TheSidesLockTheirLeadersArrangeTheirGroupsAndChooseWhichAttack() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_CLOSE_COMBAT);
			CloseCombatAttack cc = play.ww2t.scenario.GetCloseCombatAttack(play.ww2t.map.GetLocationByID(26));
			play.Run("DeselectAll", "SelectHex 4 2");
			// a counter of the inspector dragged and let go outside any row or counter: the copy goes, the counter is white again
			CloseCombatAttackView view = play.game.vM.closeCombatInspector.GetComponent<CloseCombatAttackView>();
			CloseCombatInspectorDropDragHandlerCounter dragged = Object.FindObjectsOfType<CloseCombatInspectorDropDragHandlerCounter>().Single(h => h.unit.id == 2);
			dragged.OnBeginDrag(new PointerEventData());
			foreach (IEndDragHandler handler in dragged.GetComponents<IEndDragHandler>()) {
				handler.OnEndDrag(new PointerEventData());
			}
			play.Run("");
			Assert.Equal(Color.white, view.counterSprites[2].GetComponent<SpriteRenderer>().color);
			Assert.DoesNotContain(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name == view.counterSprites[2].name + "(Clone)");
			Assert.Contains("Error: You cannot change group assignments before not both players have locked their SMC", play.Run("AssignUnitToCCGroup 26 1 2"));
			Assert.Contains("Error: Row to be assigned to does not exist", play.Run("AssignUnitToCCGroup 26 5 4"));
			Assert.Contains("Error: No valid row index or unit ID", play.Run("AssignUnitToCCGroup 26 x 4"));
			Assert.Contains("Error: Not your units", play.Run("AssignSMCToCCMMC 26 4 7"));
			Assert.Contains("Error: Row to be assigned to does not exist", play.Run("SwitchCCAttackMode 4 2 center 1"));
			Assert.Contains("Assigned SMC to MMC", play.Run("AssignSMCToCCMMC 26 4 2"));
			Assert.Equal(U(play, 2), cc.smcToMMC[(SMC)U(play, 4)]);
			Assert.Equal(-1, cc.attackerDRMs[0].result); // the leader's leadership
			Assert.Contains("Switched Close Combat Attack Mode", play.Run("click Don't attack"));
			Assert.False(cc.attackerGroupsOfAttacker[0].isAttacking);
			Assert.Contains("Assigned Unit to Group", play.Run("AssignUnitToCCGroup 26 1 4"));
			Assert.Null(cc.smcToMMC[(SMC)U(play, 4)]);
			Assert.Equal(new[] { 2, 4 }, cc.attackerGroupsOfAttacker.Select(g => g.units.Single().id));
			play.Run("click Lock Leader");
			Assert.Contains("Error: SMC already locked", play.Run("LockCCSMC 26"));
			play.Run("click Attack", "click Close Combat", "click Switch Player", "DeselectAll", "SelectHex 4 2");
			string output = play.Run("click Close Combat");
			Assert.Contains("FP Ratio 1-1, Kill Number 5", output);
			Assert.Contains("CC Attacks of German \nGroup #0 originalDR 5 (3,2) \nAgainst Unit #7 +0 DRM = 5 \nPartial kill/CR", output);
			Assert.Contains("Group # 1 is not attacking", output);
		}
	}

	// Opened by a command before the player looked at it, the close combat inspector shows the player's own side.
	[Fact]
	public void TheCloseCombatInspectorFirstOpenedByACommandShowsThePlayersSide() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_CLOSE_COMBAT);
			Assert.Contains("Assigned SMC to MMC", play.Run("AssignSMCToCCMMC 26 4 2"));
			Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "1-1");
			Assert.DoesNotContain("Don't attack (disabled)", play.Run("buttons"));
		}
	}

	[Fact]
	public void ALeaderAssignedToAnotherSquadLeavesTheFirstAndAKilledUnitsWeaponIsCheckedOnce() {
		using (Play play = new Play()) {
			// the LMG set up with squad 2; squad 3 rallied by leader 4 goes into the close combat too
			play.Run(Play.SET_UP.Select((l, i) => i == 30 ? "SelectCounter 2" : l).ToArray());
			play.Run("DeselectAll", "SelectCounter 3", "SelectCounter 4", "Rally");
			play.Run(TO_CLOSE_COMBAT.SelectMany(l => l == "SelectCounter 2" ? new[] { l, "SelectCounter 3" } : new[] { l }).ToArray());
			CloseCombatAttack cc = play.ww2t.scenario.GetCloseCombatAttack(play.ww2t.map.GetLocationByID(26));
			play.Run("DeselectAll", "SelectHex 4 2", "AssignSMCToCCMMC 26 4 2");
			Assert.Contains("Assigned SMC to MMC", play.Run("AssignSMCToCCMMC 26 4 3"));
			Assert.Equal(U(play, 3), cc.smcToMMC[(SMC)U(play, 4)]);
			Assert.Empty(cc.mmcToSMC[(MMC)U(play, 2)]);
			Assert.Single(cc.mmcToSMC[(MMC)U(play, 3)]);
			// the Russian's colored 1 kills 2, 3 and 4: the LMG of squad 2 is checked once, not at each later kill
			string output = play.Run("click Lock Leader", "click Close Combat", "click Switch Player", "DeselectAll", "SelectHex 4 2", "SetRandomSeed 37", "click Close Combat");
			Assert.Contains("CC Attacks of Russian \nGroup #0 originalDR 2 (1,1)", output);
			Assert.Single(output.Split('\n'), l => l.Contains("Subsequent dr"));
		}
	}

	// A leader is assigned only to a squad in the same close combat: squad 3, rallied by leader 4, stays out of it.
	[Fact]
	public void ALeaderIsNotAssignedToASquadOutsideTheCloseCombat() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run("DeselectAll", "SelectCounter 3", "SelectCounter 4", "Rally");
			play.Run(TO_CLOSE_COMBAT);
			Assert.Contains("Error: Unit is not part of CC in this location", play.Run("DeselectAll", "SelectHex 4 2", "AssignSMCToCCMMC 26 4 3"));
			Assert.Contains("Assigned SMC to MMC", play.Run("AssignSMCToCCMMC 26 4 2"));
		}
	}

	// A unit moved out of a row that it leaves empty: the rows after it move up, and their units with them.
	[Fact]
	public void AGroupLeftEmptyIsRemovedAndTheGroupsAfterItMoveUp() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_CLOSE_COMBAT);
			CloseCombatAttack cc = play.ww2t.scenario.GetCloseCombatAttack(play.ww2t.map.GetLocationByID(26));
			play.Run("DeselectAll", "SelectHex 4 2", "AssignUnitToCCGroup 26 1 4", "click Lock Leader");
			Assert.Contains("Assigned Unit to Group", play.Run("AssignUnitToCCGroup 26 2 2"));
			Assert.Equal(new[] { 4, 2 }, cc.attackerGroupsOfAttacker.Select(g => g.units.Single().id));
			string printed = play.Run("AssignUnitToCCGroup 26 1 4");
			Assert.DoesNotContain("Error", printed);
			Assert.Equal(new[] { 2, 4 }, cc.attackerGroupsOfAttacker.Single().units.Select(u => u.id));
		}
	}

	// A row of the other side left empty goes, and the row across from it, set to attack it, attacks no more.
	[Fact]
	public void TheRowAcrossFromARowLeftEmptyNoLongerAttacks() {
		using (Play play = new Play()) {
			play.Run(SET_UP_LEADER_8_WITH_SQUAD_7);
			play.Run(TO_CLOSE_COMBAT);
			CloseCombatAttack cc = play.ww2t.scenario.GetCloseCombatAttack(play.ww2t.map.GetLocationByID(26));
			play.Run("DeselectAll", "SelectHex 4 2", "AssignUnitToCCGroup 26 1 4", "AssignUnitToCCGroup 26 1 8", "SwitchCCAttackMode 4 2 center 1");
			Assert.True(cc.attackerGroupsOfAttacker[1].isAttacking);
			Assert.Contains("Assigned Unit to Group", play.Run("AssignUnitToCCGroup 26 0 8"));
			Assert.False(cc.attackerGroupsOfAttacker[1].isAttacking);
			play.Run("click Lock Leader", "click Close Combat", "click Switch Player", "DeselectAll", "SelectHex 4 2", "click Lock Leader");
			Assert.Contains("Group # 1 is not attacking", play.Run("click Close Combat"));
		}
	}

	// The Russian leader 8 in a row of his own, the German leader 4 assigned to squad 2: squad 2 dropped on the row past the
	// Germans' new one is refused, not lost; dropped on the new row, where leader 4 follows it and their old row goes, it attacks from the
	// row it ends in.
	[Fact]
	public void ASquadMovedToAnotherRowIsNotLostAndAttacksFromTheRowItEndsIn() {
		using (Play play = new Play()) {
			play.Run(SET_UP_LEADER_8_WITH_SQUAD_7);
			play.Run(TO_CLOSE_COMBAT);
			CloseCombatAttack cc = play.ww2t.scenario.GetCloseCombatAttack(play.ww2t.map.GetLocationByID(26));
			play.Run("DeselectAll", "SelectHex 4 2", "AssignUnitToCCGroup 26 1 8", "AssignSMCToCCMMC 26 4 2", "click Lock Leader",
				"click Switch Player", "DeselectAll", "SelectHex 4 2", "click Lock Leader", "click Switch Player", "DeselectAll", "SelectHex 4 2");
			Assert.Contains("Error: Row to be assigned to does not exist", play.Run("AssignUnitToCCGroup 26 2 2"));
			Assert.Equal(new[] { 2, 4 }, cc.attackerGroupsOfAttacker.Single().units.Select(u => u.id));
			Assert.Contains("Assigned Unit to Group", play.Run("AssignUnitToCCGroup 26 1 2"));
			Assert.Equal(new[] { 2, 4 }, cc.attackerGroupsOfAttacker.Single().units.Select(u => u.id));
			Assert.True(cc.attackerGroupsOfAttacker[0].isAttacking);
		}
	}

	// A close combat saved and loaded in its phase: before the leader is assigned to the squad, and after the squad,
	// reduced to a half squad, left the combat with the leader assigned to it.
	[Fact]
	public void ACloseCombatSavedInItsPhaseLoadsBack() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP);
			play.Run(TO_CLOSE_COMBAT);
			string printed = play.Run("SaveMatchAs cc", "click Exit Play", "click Play Match", "click Hotseat", "click cc", "click Load");
			Assert.Contains("Assigned SMC to MMC", play.Run("DeselectAll", "SelectHex 4 2", "AssignSMCToCCMMC 26 4 2"));
			play.Run("click Lock Leader", "click Close Combat", "click Switch Player", "DeselectAll", "SelectHex 4 2", "SetRandomSeed 1");
			Assert.Contains("Against Unit #2 +0 DRM = 4 \nPartial kill/CR", play.Run("click Close Combat"));
			printed += play.Run("SaveMatchAs cc", "click Exit Play", "click Play Match", "click Hotseat", "click cc", "click Load", "DeselectAll", "SelectHex 4 2");
			Assert.DoesNotContain("Error", printed);
			CloseCombatAttack cc = play.ww2t.scenario.GetCloseCombatAttack(play.ww2t.map.GetLocationByID(26));
			Assert.Null(cc.smcToMMC[(SMC)U(play, 4)]);
		}
	}

	[Fact]
	public void ASideWithAmbushStatusWithdrawsFromTheCloseCombat() {
		using (Play play = new Play()) {
			play.Run(Play.SET_UP.Select(l => l == "SelectHex 4 2" ? "SelectLocation 48" : l).ToArray());
			play.Run(TO_CLOSE_COMBAT.Take(14).ToArray());
			play.Run("SelectHex 3 2", "SelectHex 4 2", "Move", "click Switch Player", "click Pass", "click Switch Player");
			play.Run(TO_CLOSE_COMBAT.Skip(14).Take(13).ToArray());
			play.Run("SelectHex 5 2", "Advance", "SetRandomSeed 4");
			Assert.Contains("Qualified for ambush German", play.Run("EndPhase"));
			Assert.Contains("Error: You don't have Ambush status in this CC location", play.Run("click Switch Player", "SelectLocation 48", "SelectHexAdd 6 2", "WithdrawFromAmbush"));
			string output = play.Run("click Switch Player", "DeselectAll", "SelectLocation 48", "SelectHexAdd 4 2", "click Withdraw from Ambush");
			Assert.Contains("Withdraw from Ambush German \nTo hex 4,2", output);
			Assert.Equal(26, U(play, 2).locationID);
			Assert.Contains("Close Combat Phase ended", play.Run("EndPhase", "click Switch Player", "EndPhase"));
		}
	}

	[Fact]
	public void AfterTheLastTurnTheScenarioEndsAndTheAttackerWinsWhenHeHoldsTheObjective() {
		using (Play play = new Play()) {
			Objective("<victoryCondition xsi:type=\"VictoryConditionObjectiveControlHex\"><player>scenarioAttacker</player><data>"
				+ "<anyType xsi:type=\"xsd:int\">2</anyType><anyType xsi:type=\"xsd:int\">2</anyType></data></victoryCondition>");
			play.Run(Play.SET_UP);
			Assert.Contains("Attacker wins\nYes", Object.FindObjectsOfType<Text>().Select(t => t.text));
			string output = play.Run(Repeat(17, "EndPhase", "click Switch Player"));
			Assert.Equal(Scenario.SCENARIO_DEFENDER, play.ww2t.scenario.attacker);
			Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text.StartsWith("Turn\n1 of 3"));
			output += play.Run(Repeat(70, "EndPhase", "click Switch Player"));
			Assert.Equal(6, output.Split("Close Combat Phase ended").Length - 1);
			Assert.Equal(2, play.ww2t.scenario.turn);
			Assert.Contains("Dummy Counter #12, Loc #27  removed from Play\nScenaro ended, Scenario attacker won", output);
		}
	}

	// A location only a dummy took in the setup (it was set up there, then elsewhere) is no one's again when the scenario ends.
	[Fact]
	public void ControlGainedByADummyEndsWithTheScenario() {
		using (Play play = new Play()) {
			int dummy = System.Array.IndexOf(Play.SET_UP, "CreateDummyUnit") + 1;
			play.Run(Play.SET_UP.Take(dummy).Concat(new[] { "DeselectAll", "SelectCounter 12", "SelectHex 4 2", "SetupUnit" }).Concat(Play.SET_UP.Skip(dummy)).ToArray());
			Location left = play.ww2t.map.GetHex(4, 3).GetLocation();
			Assert.Equal(Scenario.SCENARIO_DEFENDER, left.GetControl());
			Assert.Contains("Scenaro ended", play.Run(Repeat(87, "EndPhase", "click Switch Player")));
			Assert.Equal("-", left.GetControl());
		}
	}

	[Fact]
	public void TheVictoryConditionsOfAScenarioAreTestedAndShownOnTheMap() {
		using (Play play = new Play()) {
			Objective("<victoryCondition xsi:type=\"VictoryConditionOr\"><orConditions>"
				+ "<AVictoryConditionBool xsi:type=\"VictoryConditionObjectiveControlBuilding\"><player>scenarioAttacker</player><data><anyType xsi:type=\"xsd:int\">48</anyType></data></AVictoryConditionBool>"
				+ "<AVictoryConditionBool xsi:type=\"VictoryConditionObjectiveControlHex\"><player>scenarioAttacker</player><data><anyType xsi:type=\"xsd:int\">5</anyType><anyType xsi:type=\"xsd:int\">2</anyType></data></AVictoryConditionBool>"
				+ "<AVictoryConditionBool xsi:type=\"VictoryConditionGreaterEquals\"><conditionA xsi:type=\"VictoryConditionMultiply\"><multiplyCondition xsi:type=\"VictoryConditionObjectiveUnbrokenSquadEquivalent\"><player>scenarioAttacker</player></multiplyCondition><factor>2</factor></conditionA>"
				+ "<conditionB xsi:type=\"VictoryConditionValueInt\"><value>22</value></conditionB></AVictoryConditionBool></orConditions></victoryCondition>");
			play.Run(Play.SET_UP);
			WW2T ww2t = play.ww2t;
			VictoryConditionOr or = (VictoryConditionOr)ww2t.scenario.victoryCondition;
			AVictoryConditionObjectiveBool building = (AVictoryConditionObjectiveBool)or.orConditions[0], hex = (AVictoryConditionObjectiveBool)or.orConditions[1];
			VictoryConditionGreaterEquals greaterEquals = (VictoryConditionGreaterEquals)or.orConditions[2];
			VictoryConditionMultiply multiply = (VictoryConditionMultiply)greaterEquals.conditionA;
			Assert.False(building.Test(ww2t) || hex.Test(ww2t));
			Assert.Equal(11, multiply.multiplyCondition.Compute(ww2t)); // squad 2, leader 4 (squad 3 is broken)
			Assert.Equal(22, multiply.Compute(ww2t));
			Assert.Equal(22, greaterEquals.conditionB.Compute(ww2t));
			Assert.True(greaterEquals.Test(ww2t) && or.Test(ww2t));
			building.player = hex.player = Scenario.SCENARIO_DEFENDER;
			Assert.True(building.Test(ww2t) && hex.Test(ww2t));
			((VictoryConditionValueInt)greaterEquals.conditionB).value = 23;
			Assert.False(greaterEquals.Test(ww2t));

			MapToolBarInput toolBar = GameObject.Find("Canvas/Layout/Center/Center/Panel MapToolBar").GetComponent<MapToolBarInput>();
			toolBar.Clicked(MapToolBarView.TOOLTIP_OBJECTIVES);
			Assert.Equal(new[] { "Victory Condition L#32", "Victory Condition L#48", "Victory Condition L#48" }, Object.FindObjectsOfType<Transform>().Select(t => t.name).Where(n => n.StartsWith("Victory Condition")).OrderBy(n => n));
			toolBar.Clicked(MapToolBarView.TOOLTIP_OBJECTIVES);
			Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Victory Condition"));
		}
	}
}

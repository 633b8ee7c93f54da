using System.IO;
using System.Linq;
using Xunit;

// The fire phases of the sample match (German squads 2, 3, leader 4 with the LMG 5 at hex 2 2; Russian squad 7
// at 4 2; squad 6, leader 8 and LMG 9 in the building, location 48 at 5 2) and the fire attack's resolution on
// fixed dice: SetRandomSeed N before the roll.
public class FireTests {
	// From the rally phase of Play.SET_UP to the German's screen in Prep Fire (half squads 13, 14 from squad 2).
	private static readonly string[] TO_PREP_FIRE = { "DeselectAll", "SelectCounter 3", "SelectCounter 4", "Rally", "DeselectAll",
		"SelectCounter 2", "SelectCounter 4", "DeploySquad", "EndPhase", "click Switch Player", "EndPhase", "click Switch Player", "DeselectAll" };

	// A prep fire that misses, half squad 13 moves to 3 2 and the defender first fires at it (it breaks), and
	// half squad 14 follows into the residual firepower; then the Defensive Fire phase on the Russian's screen.
	private static readonly string[] FIRST_FIRE = { "SelectCounter 3", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7",
		"SetRandomSeed 14", "PrepFire", "EndPhase", "DeselectAll", "SelectCounter 13", "SelectHex 3 2", "Move", "click Switch Player",
		"DeselectAll", "SelectCounter 6", "SelectCounter 8", "SelectCounter 9", "SelectHex 3 2", "SetRandomSeed 23", "FirstFire" };
	private static readonly string[] TO_DEFENSIVE_FIRE = { "Pass", "click Switch Player", "DeselectAll", "SelectCounter 14", "SelectHex 3 2",
		"SetRandomSeed 14", "Move", "click Switch Player", "Pass", "click Switch Player", "EndPhase", "click Switch Player" };

	private static Play PrepFire(string scenarioCounters = null) {
		Play play = new Play();
		if (scenarioCounters != null) {
			string scenario = Path.Combine(Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], "TestScenario");
			File.WriteAllText(scenario, File.ReadAllText(scenario).Replace("  </counters>", scenarioCounters + "  </counters>"));
		}
		play.Run(Play.SET_UP);
		play.Run(TO_PREP_FIRE);
		return play;
	}

	private static T C<T>(Play play, int id) where T : Counter {
		return (T)play.ww2t.scenario.GetCounterByID(id);
	}

	// A support weapon counter of the scenario file, possessed by the unit.
	private static string SW(string type, int id, int location, string nationality, string owner, int fp, int rof, int possessedBy) {
		return "<Counter xsi:type=\"" + type + "\"><id>" + id + "</id><locationID>" + location + "</locationID><nationality>" + nationality
			+ "</nationality><owner>" + owner + "</owner><setupCondition><turn>0</turn><phase>0</phase><setupAreaID>0</setupAreaID></setupCondition>"
			+ "<fp>" + fp + "</fp><range>10</range><pp>1</pp><isPossessed>true</isPossessed><isPossessedBy>" + possessedBy + "</isPossessedBy>"
			+ "<rateOfFire>" + rof + "</rateOfFire><breakdownNumber>12</breakdownNumber><variant>std</variant></Counter>\n";
	}

	[Fact]
	public void ASquadWithItsLeaderAndLMGPrepFiresAtAnEnemySquadAndBreaksIt() {
		using (Play play = PrepFire()) {
			Assert.Contains("Prep Fire | Opportunity Fire", play.Run("SelectCounter 3", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7", "buttons"));
			string printed = play.Run("SetRandomSeed 18", "click Prep Fire");
			Assert.DoesNotContain("Error", printed);
			Assert.Contains("PrepFire German LOS \nOriginal DR 5 (3,2) \nLOC #26 DRM -1  = Final DR 4 \nMC/1 4 FP (5.5) Units #7", printed);
			Assert.Contains("DRM Debug: Leadership=-1;Hindrance=0;Loc 26 TEM=0;", printed);
			Assert.Contains("Infantry # 7 performs Morale Check +1, originalDR of 8, finalDR 9\nUnit # 7 breaks", printed);
			Assert.True(C<Unit>(play, 7).isBroken);
			Assert.True(C<Unit>(play, 3).hasPrepFired && C<SupportWeapon>(play, 5).hasPrepFired);
			Assert.Contains("Error: One ore more Attacker Units/Support Weapons has Prep Fired already", play.Run("PrepFire"));
			Assert.Contains("Error: Select Units/Locations to be attacked", play.Run("DeselectAll", "SelectCounter 13", "PrepFire"));
		}
	}

	[Fact]
	public void TheDefenderFirstFiresAtAMovingUnitOncePerMFAndLeavesResidualFirepower() {
		using (Play play = PrepFire()) {
			string printed = play.Run(FIRST_FIRE);
			Assert.Contains("Move German \nFrom/to Hex (Loc#) 2,2 (#14) to 3,2 (#20) \n1 MF spent \nUnits  #13", printed);
			Assert.Contains("FirstFire Russian LOS \nOriginal DR 7 (6,1) \nLOC #20 DRM -2  = Final DR 5 \nMC/1 6 FP (6) Units #13", printed);
			Assert.Contains("Non-Assault Movement=-1;Movement in Open Ground=-1;", printed);
			Assert.Contains("Unit # 13 breaks", printed);
			Assert.Equal(2f, play.ww2t.map.GetLocationByID(20).GetResidualFirepower().fp);
			Assert.Contains("Error: Defensive First Fire is not allowed more often than MF spent in that location by ATTACKER", play.Run("FirstFire"));
			// the LMG that fired with the squad fires no more than the squad
			Assert.Contains("Error: Defensive First Fire is not allowed more often than MF spent in that location by ATTACKER",
				play.Run("DeselectAll", "SelectCounter 9", "SelectHex 3 2", "FirstFire"));
			printed = play.Run(TO_DEFENSIVE_FIRE.Take(7).ToArray());
			Assert.Contains("Residual FP NONE/0 \n2 FP DR (6,3), 9 -2 DRM =  7", printed);
			Assert.Equal(20, C<Unit>(play, 14).locationID);
		}
	}

	// A moving squad that a morale check's original DR 12 reduces stays in the moving stack as the half squad.
	[Fact]
	public void ASquadReducedByItsMoraleCheckInFirstFireStaysInTheMovingStack() {
		using (Play play = PrepFire()) {
			string printed = play.Run("EndPhase", "DeselectAll", "SelectCounter 3", "SelectHex 3 2", "Move", "click Switch Player",
				"DeselectAll", "SelectCounter 6", "SelectCounter 8", "SelectCounter 9", "SelectHex 3 2", "SetRandomSeed 46", "FirstFire");
			Assert.Contains("Infantry # 3 performs Morale Check +1, originalDR of 12, finalDR 13", printed);
			Assert.Contains("Squad reduced to Half Squad by CR\nUnit # 16 breaks", printed);
			Assert.Equal(new[] { 16 }, play.ww2t.scenario.GetLastMovingStackAtHex(play.ww2t.map.GetHex(3, 2)).GetUnits().Select(u => u.id));
		}
	}

	[Fact]
	public void TheDefenderFinalFiresOnceAndUnitsThatFirstFiredOnlyAtAdjacentUnits() {
		using (Play play = PrepFire()) {
			play.Run(FIRST_FIRE);
			Assert.Contains("Defensive Fire Phase started", play.Run(TO_DEFENSIVE_FIRE));
			Assert.Contains("Error: Defender Units that already have First Fired can only attack against adjacent or same hex Attacker as Area Fire",
				play.Run("DeselectAll", "SelectCounter 6", "SelectCounter 9", "SelectHex 3 2", "FinalFire"));
			string printed = play.Run("DeselectAll", "SelectCounter 7", "SelectHex 3 2", "SetRandomSeed 16", "FinalFire");
			Assert.Contains("FinalFire Russian LOS \nOriginal DR 10 (6,4) \nLOC #20 DRM +0  = Final DR 10 \nNONE/0 8 FP (8) Units #13 #14", printed);
			Assert.True(C<Unit>(play, 7).hasFinalFired);
			Assert.Contains("Error: Unit(s) have Final Fired already", play.Run("FinalFire"));
		}
	}

	[Fact]
	public void TheAttackerAdvancingFiresWithAUnitThatHasNotFired() {
		using (Play play = PrepFire()) {
			play.Run(FIRST_FIRE);
			play.Run(TO_DEFENSIVE_FIRE);
			Assert.Contains("Advancing Fire Phase started", play.Run("EndPhase", "click Switch Player"));
			Assert.Contains("Error: One ore more Attacker Units/Support Weapons has Prep Fired already", play.Run("DeselectAll", "SelectCounter 3", "SelectCounter 7", "AdvanceFire"));
			string printed = play.Run("DeselectAll", "SelectCounter 14", "SelectCounter 7", "SetRandomSeed 2", "AdvanceFire");
			// half squad 14: 2 FP, halved for advancing fire, doubled at point blank range
			Assert.Contains("AdvFire German LOS \nOriginal DR 8 (6,2) \nLOC #26 DRM +0  = Final DR 8 \nNONE/0 2 FP (2) Units #7", printed);
			Assert.True(C<Unit>(play, 14).hasPrepFired);
			Assert.Contains("Rout Phase started", play.Run("EndPhase"));
		}
	}

	// Assault fire's +1 FP is not for an attack at long range (squad 31: range 1, 2 hexes from squad 7): 4 FP, halved twice.
	[Fact]
	public void AnAssaultFiringSquadGetsNoBonusAtLongRange() {
		using (Play play = PrepFire("<Counter xsi:type=\"Squad\"><id>31</id><locationID>14</locationID><nationality>German</nationality><owner>scenarioAttacker</owner>"
			+ "<setupCondition><turn>0</turn><phase>0</phase><setupAreaID>0</setupAreaID></setupCondition><morale>7</morale><brokenMorale>7</brokenMorale>"
			+ "<clazz>1</clazz><variant>467</variant><fp>4</fp><range>1</range><assaultFire>true</assaultFire></Counter>\n")) {
			play.Run(FIRST_FIRE);
			play.Run(TO_DEFENSIVE_FIRE);
			play.Run("EndPhase", "click Switch Player");
			string printed = play.Run("DeselectAll", "SelectCounter 31", "SelectCounter 7", "SetRandomSeed 2", "AdvanceFire");
			Assert.Contains("AdvFire German LOS \nOriginal DR 8 (6,2) \nLOC #26 DRM +0  = Final DR 8 \nNONE/0 1 FP (1) Units #7", printed);
		}
	}

	// The fire table's results applied to squad 7 (KIA, K, NMC, PTC, none), cowering and the LMG's breakdown.
	[Theory]
	[InlineData(76, "3 4 5", "KIA/1 4 FP (5.5) Units #7", "Unit #7(Squad 4-4-7) killed in action")]
	[InlineData(3, "3 4 5", "K/2 4 FP (5.5) Units #7", "Squad reduced to Half Squad by CR\nInfantry # 16 performs Morale Check +2")]
	[InlineData(66, "3 4 5", "NMC/0 4 FP (5.5) Units #7", "Infantry # 7 performs Morale Check +0, originalDR of 6, finalDR 6\nInfantry # 7 passed Morale Check")]
	[InlineData(2, "3 4 5", "PTC/0 4 FP (5.5) Units #7", "Infantry # 7 performs Pin Task Check, original DR of 11, finalDR 11\nInfantry # 7 pinned due to PTC")]
	[InlineData(14, "3 4 5", "NONE/0 4 FP (5.5) Units #7", "KIA 0 CR 0 Broken 0 Pinned 0")]
	[InlineData(41, "3", "PrepFire German LOS COWERING \nOriginal DR 6 (3,3) \nLOC #26 DRM +0  = Final DR 6 \nPTC/0 2 FP (4) Units #7", "pinned due to PTC")]
	[InlineData(15, "3 4 5", "NONE/0 4 FP (5.5) Units #7", "LightMachineGun malfunctioned  German \n# 5")]
	public void TheFireTableResultIsAppliedToTheTarget(int seed, string firing, string result, string effect) {
		using (Play play = PrepFire()) {
			play.Run(firing.Split(' ').Select(id => "SelectCounter " + id).ToArray());
			string printed = play.Run("SelectCounter 7", "SetRandomSeed " + seed, "PrepFire");
			Assert.Contains(result, printed);
			Assert.Contains(effect, printed);
			Assert.Equal(seed == 76 || seed == 3, C<Unit>(play, 7) == null);
			Assert.Equal(seed == 3, play.ww2t.scenario.counters.OfType<HalfSquad>().Any(h => h.owner == Scenario.SCENARIO_DEFENDER));
			Assert.Equal(seed == 2 || seed == 41, C<Unit>(play, 7)?.isPinned == true);
			Assert.Equal(seed == 15, C<SupportWeapon>(play, 5).isMalfunctioned);
		}
	}

	// A pin task check is passed on a final DR (original DR and modifiers, here a leader's -1) not above the morale.
	[Fact]
	public void TheLeadersDRMCountsInThePinTaskCheckOfTheUnitsWithHim() {
		using (Play play = PrepFire("<Counter xsi:type=\"Leader\"><id>31</id><locationID>26</locationID><nationality>Russian</nationality><owner>scenarioDefender</owner>"
			+ "<setupCondition><turn>0</turn><phase>0</phase><setupAreaID>1</setupAreaID></setupCondition><morale>8</morale><brokenMorale>8</brokenMorale>"
			+ "<leadershipDRM>-1</leadershipDRM></Counter>\n")) {
			string printed = play.Run("SelectCounter 3", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7", "SetRandomSeed 4", "PrepFire");
			Assert.Contains("PTC/0 4 FP (5.5) Units #7 #31", printed);
			Assert.Contains("Infantry # 7 performs Pin Task Check, original DR of 8, finalDR 7\nInfantry # 7 passed PTC", printed);
			Assert.False(C<Unit>(play, 7).isPinned);
		}
	}

	[Fact]
	public void AnLMGThatKeepsItsRateOfFirePrepFiresAgain() {
		using (Play play = PrepFire()) {
			string printed = play.Run("SelectCounter 3", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7", "SetRandomSeed 11", "PrepFire");
			Assert.Contains("Original DR 8 (2,6)", printed);
			Assert.Contains("Support Weapon # 5 retains multiple rate of fire", printed);
			Assert.False(C<SupportWeapon>(play, 5).hasPrepFired);
			printed = play.Run("DeselectAll", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7", "SetRandomSeed 66", "PrepFire");
			Assert.Contains("PrepFire German LOS \nOriginal DR 7 (4,3)", printed);
			Assert.True(C<SupportWeapon>(play, 5).hasPrepFired);
		}
	}

	[Fact]
	public void ASniperActivatedByTheFireDRAttacksAndTheSideItHitChecksIt() {
		using (Play play = PrepFire()) {
			string printed = play.Run("SelectCounter 3", "SelectCounter 4", "SelectCounter 5", "SelectCounter 7", "SetRandomSeed 76", "PrepFire");
			Assert.Contains("Effective Sniper Attack by Russian \nKills SMC, Sniper; breaks MMC; inflicts DM \nSniper Attack dr 1", printed);
			Assert.Contains("Forfeit & Place Sniper | Target Sniper", play.Run("click Switch Player", "buttons"));
			printed = play.Run("SetRandomSeed 1", "click Target Sniper");
			Assert.Contains("Sniper moved to Hex 2,2", printed);
			Assert.Contains("MMC #13 broken", printed);
			Assert.Contains("Sniper Check Request for German \nLocation #14", printed);
			printed = play.Run("click Switch Player", "click Check Sniper");
			Assert.Contains("Sniper Check by German \nOriginalDR 4 DRM -1 =  3 \nEnemy Sniper pinned for remainder of Player Turn", printed);
			Assert.True(play.ww2t.scenario.GetSniper(Scenario.SCENARIO_DEFENDER).isPinned && C<Unit>(play, 14).isTemporarilyImmobilized);
			Assert.Contains("Prep Fire", play.Run("buttons"));
		}
	}

	// Same hex, locations not ADJACENT (a sewer below the ground): no line of sight, no firepower reaches the target.
	[Fact]
	public void AFireWithoutLineOfSightHasNoEffect() {
		using (Play play = PrepFire()) {
			Hex hex = play.ww2t.map.GetHex(4, 2);
			hex.AddLocation(Location.TYPE_SEWAGE, -1, -1, hex.GetLocation().terrain);
			C<Unit>(play, 7).SetLocation(hex.locations.Last());
			C<Unit>(play, 3).SetLocation(hex.GetLocation());
			string printed = play.Run("SelectCounter 3", "SelectCounter 7", "SetRandomSeed 76", "PrepFire");
			Assert.Contains("PrepFire German No LOS", printed);
			Assert.Contains("NONE/0 0 FP (0) Units #7", printed);
		}
	}

	// A placed DC attacks its own location: the line of sight of a location to itself.
	[Fact]
	public void ADemolitionChargePlacedInTheMovementPhaseIsResolvedInAdvancingFire() {
		using (Play play = PrepFire(SW("DemolitionCharge", 30, 15, "German", "scenarioAttacker", 30, 0, 3))) {
			string printed = play.Run("EndPhase", "DeselectAll", "SelectCounter 3", "SelectCounter 30", "SelectHex 3 2", "Move", "click Switch Player",
				"Pass", "click Switch Player", "DeselectAll", "SelectCounter 3", "SelectCounter 30", "SelectLocation 26", "PlaceDC");
			Assert.Contains("Place DC (MF spent) German \nFrom/to Hex (Loc#) 3,2 (#20) to 3,2 (#20)", printed);
			printed += play.Run("click Switch Player", "Pass", "click Switch Player", "EndPhase", "click Switch Player", "EndPhase", "click Switch Player");
			Assert.True(C<DemolitionCharge>(play, 30).isOperablyPlaced);
			Assert.Equal(26, C<DemolitionCharge>(play, 30).locationID);
			printed += play.Run("DeselectAll", "SelectCounter 30", "SetRandomSeed 1", "click Resolve Placed Demolition Charge");
			Assert.Contains("Placed DC Detonation German \nOriginal DR 5 (3,2) \nLOC #26 DRM +0  = Final DR 5 \nKIA/2 30 FP (30) Units #7", printed);
			Assert.Null(C<Unit>(play, 7));
			Assert.DoesNotContain("Error", printed);
		}
	}

	// A placed DC's KIA or K result on squad 7 and two half squads, 31 and 32, broken, concealed or neither. Each group of a
	// location eliminates as many units as its own result says; a broken half squad that is not picked is reduced, that is
	// eliminated. A K result reduces the one unit picked (half squad 32, eliminated), then the others take the MC.
	[Theory]
	[InlineData("isBroken", 1, "KIA/2 30 FP (30) Units #31 #32 #7", "Half Squad killed by CR", "KIA 3 CR 0 Broken 0 Pinned 0")]
	[InlineData("isConcealed", 76, "KIA/4 30 FP (30) Units #7  \nKIA/2 12 FP (15) ?Units #31 #32", "Unit #31(HalfSquad 2-4-7) killed in action", "KIA 3 CR 0 Broken 0 Pinned 0")]
	[InlineData("hasFired", 47, "K/4 30 FP (30) Units #31 #32 #7", "Half Squad killed by CR\nInfantry # 31 performs Morale Check +4", "KIA 1 CR 0 Broken 2 Pinned 0")]
	public void AKIAOrKResultEliminatesOrReducesTheUnitsPicked(string state, int seed, string result, string effect, string counts) {
		string halfSquad = "<Counter xsi:type=\"HalfSquad\"><id>31</id><locationID>26</locationID><nationality>Russian</nationality><owner>scenarioDefender</owner>"
			+ "<setupCondition><turn>0</turn><phase>0</phase><setupAreaID>1</setupAreaID></setupCondition><morale>7</morale><brokenMorale>7</brokenMorale>"
			+ "<" + state + ">true</" + state + "><clazz>1</clazz><variant>447</variant><fp>2</fp><range>4</range></Counter>\n";
		using (Play play = PrepFire(SW("DemolitionCharge", 30, 15, "German", "scenarioAttacker", 30, 0, 3) + halfSquad + halfSquad.Replace("<id>31<", "<id>32<"))) {
			play.Run("EndPhase", "DeselectAll", "SelectCounter 3", "SelectCounter 30", "SelectHex 3 2", "Move", "click Switch Player",
				"Pass", "click Switch Player", "DeselectAll", "SelectCounter 3", "SelectCounter 30", "SelectLocation 26", "PlaceDC",
				"click Switch Player", "Pass", "click Switch Player", "EndPhase", "click Switch Player", "EndPhase", "click Switch Player");
			string printed = play.Run("DeselectAll", "SelectCounter 30", "SetRandomSeed " + seed, "click Resolve Placed Demolition Charge");
			Assert.Contains(result, printed);
			Assert.Contains(effect, printed);
			Assert.Contains(counts, printed);
			Assert.DoesNotContain("Error", printed);
		}
	}

	// A DC thrown in advancing fire also attacks the thrower's own location, at +3.
	[Fact]
	public void ADemolitionChargeThrownInAdvancingFireAttacksTheTargetAndTheThrowersLocation() {
		using (Play play = PrepFire(SW("DemolitionCharge", 30, 15, "German", "scenarioAttacker", 30, 0, 3))) {
			play.Run("EndPhase", "DeselectAll", "SelectCounter 3", "SelectCounter 30", "SelectHex 3 2", "Move", "click Switch Player", "Pass",
				"click Switch Player", "EndPhase", "click Switch Player", "EndPhase", "click Switch Player");
			string printed = play.Run("DeselectAll", "SelectCounter 30", "SelectLocation 26", "SetRandomSeed 1", "click Throw Demolition Charge");
			Assert.Contains("Thrown DC Detonation German \nOriginal DR 5 (3,2) \nLOC #26 DRM +3  = Final DR 8 \nMC/4 30 FP (30) Units #7", printed);
			Assert.Contains("Thrown DC Detonation German \nOriginal DR 5 (4,1) \nLOC #20 DRM +4  = Final DR 9 \nMC/3 30 FP (30) Units #3", printed);
			Assert.True(C<Unit>(play, 7).isBroken && C<Unit>(play, 3).isBroken);
		}
	}

	// A DC that malfunctions (original DR 10: -2 for a thrower that is not elite) does not detonate.
	[Fact]
	public void AThrownDemolitionChargeThatMalfunctionsDoesNotDetonate() {
		using (Play play = PrepFire(SW("DemolitionCharge", 30, 15, "German", "scenarioAttacker", 30, 0, 3))) {
			play.Run("EndPhase", "DeselectAll", "SelectCounter 3", "SelectCounter 30", "SelectHex 3 2", "Move", "click Switch Player", "Pass",
				"click Switch Player", "EndPhase", "click Switch Player", "EndPhase", "click Switch Player");
			string printed = play.Run("DeselectAll", "SelectCounter 30", "SelectLocation 26", "SetRandomSeed 6", "click Throw Demolition Charge");
			Assert.Contains("DC malfunctioned on original DR: 10 (5,5)", printed);
			Assert.Contains("Thrown DC Detonation German \nOriginal DR 10 (5,5) \nLOC #26 DRM +3  = Final DR 13 \nNONE/0 0 FP (30) Units #7", printed);
			Assert.False(C<Unit>(play, 7).isBroken || C<Unit>(play, 7).isPinned);
			Assert.Null(C<DemolitionCharge>(play, 30));
		}
	}

	// A machine gun in a building that keeps its rate of fire gets a covered arc, turned until it covers the target.
	[Fact]
	public void AnMMGKeepingItsRateOfFireSetsItsCoveredArc() {
		using (Play play = PrepFire(SW("MediumMachineGun", 31, 48, "Russian", "scenarioDefender", 4, 2, 6))) {
			string printed = play.Run("EndPhase", "DeselectAll", "SelectCounter 13", "SelectHex 3 2", "Move", "click Switch Player",
				"DeselectAll", "SelectCounter 31", "SelectHex 3 2", "SetRandomSeed 3", "FirstFire");
			Assert.Contains("Support Weapon # 31 retains multiple rate of fire", printed);
			Assert.Contains("Set Covered Arc Russian \nSupport Weapon # 31 in Loc #48 \nSo it covers the target Locations(s)  #20", printed);
			Assert.Contains("Error: Turn the CA unit it becomes valid", play.Run("CommitCA"));
			play.Run("click Turn CA ->", "click Turn CA ->", "click Turn CA ->", "click Turn CA ->");
			Assert.Contains("Covered Arc Set Russian", play.Run("click Commit CA"));
			Assert.True(C<SupportWeapon>(play, 31).coveredArc.IsValid(play.ww2t.map.GetLocationByID(20)));
		}
	}

	// A unit or support weapon attacks no farther than twice its range: the flamethrower (range 1) of squad 3 at 2 2 does
	// not reach the building at 5 2, three hexes away.
	[Fact]
	public void AFlamethrowerDoesNotAttackBeyondTwiceItsRange() {
		using (Play play = PrepFire(SW("Flamethrower", 30, 15, "German", "scenarioAttacker", 24, 0, 3).Replace("<range>10<", "<range>1<"))) {
			string printed = play.Run("SelectCounter 30", "SelectLocation 48", "SetRandomSeed 1", "PrepFire");
			Assert.Contains("Error: Units and Support Weapons can attack only up to twice their normal range", printed);
			Assert.False(C<Unit>(play, 6).isBroken || C<Unit>(play, 8).isBroken);
			Assert.False(C<SupportWeapon>(play, 30).hasPrepFired);
		}
	}
}

/*
 * Runs play of a loaded match. It registers the fixed rules, the infantry fire table and
 * concealment handling with ww2t, builds the match for hotseat, LAN or WAN play, and then creates
 * the phase objects. It moves through them turn by turn, swapping the attacking and defending
 * sides. Before play, the scenario hash and game version must match the other player's. After each
 * save or autosave, hashes are exchanged again, and a mismatch is only accepted once both sides'
 * values have arrived. The event queue is handled one event per call, and a blocking event stays
 * pending until UnblockEvent removes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScenarioPlayer : AbstractFact {
	public static string MULTIPLAYER_ROLE_MASTER = "master";
	public static string MULTIPLAYER_ROLE_CLIENT = "client";
	public string scenarioMD5;
	public string matchFileNameChoice;
	public string scenarioFileNameChoice;
	public string wanMatchLastSave;
	public string wanMatchLastAutoSave;
	public string attackerOrDefenderChoice;
	public string multiPlayerChoice;
	public string masterOrClientChoice;
	public bool syncScenarioWithMaster;
	public bool fromAutosaveChoice;	
	public bool onHoldTillOtherPlayerIsReady;	
	public bool isScenarioHashInSync;	
	public InfantryFireTable ift;
	public ConcealmentLossGain concealmentLossGain;
	public SetupPhase setupPhase;
	public RallyPhase rally;
	public PrepFirePhase prepFirePhase;
	public MovementPhase infantryMovement;
	public DefensiveFirePhase defensiveFire;
	public AdvancingFirePhase advancingFirePhase;
	public RoutPhase rout;
	public AdvancePhase advance;
	public CloseCombatPhase closeCombat;
	/// <summary>
	/// Phase objects in the order they are created in StartGamePlay. currentPhase indexes into this
	/// list and into Scenario.PHASE_NAMES.
	/// </summary>
	private List<Phase> phases;
	private int currentPhase;
	/// <summary>
	/// The event that is currently holding up play, or null. It is set by CheckEventQueue and
	/// cleared by UnblockEvent.
	/// </summary>
	private WW2TEvent blockingEvent;
	private List<Rule> rules;
	/// <summary>
	/// These two fields hold the pending hash handshake. An empty string means that side's hash has
	/// not arrived yet.
	/// </summary>
	private string myScenarioMD5ToVerify;
	private string otherScenarioMD5ToVerify;
	
	public ScenarioPlayer(WW2T ww2t_) : base () {
		ww2t = ww2t_;
		priority = 200;
	}
	
	/// <summary>
	/// The phase list starts empty here and is filled only when StartGamePlay runs.
	/// </summary>
	public override void IsInitialized() {
		base.IsInitialized();
		attackerOrDefenderChoice = string.Empty;
		matchFileNameChoice = string.Empty;
		rules = new List<Rule>();
		rules.Add(new ExitPlayRule());
		rules.Add(new SwitchPlayerRule());
		rules.Add(new ReadLogFileRule());
		rules.Add(new WriteLogFileRule());
		rules.Add(new StopLogFileRule());
		rules.Add(new SaveMatchRule());
		rules.Add(new SaveMatchAsRule());
		rules.Add(new SendMessageRule());
		foreach (Rule r in rules) {
			ww2t.Add(r);
		}
		ift = InfantryFireTable.LoadChart(vM);
		ww2t.Add(ift);
		
		concealmentLossGain = new ConcealmentLossGain();
		ww2t.Add(concealmentLossGain);
		
		phases = new List<Phase>();
		
		vM.Display("EnableScenarioPlayerMenu");
	}
	
	/// <summary>
	/// The fire table is unregistered first and its chart unloaded last.
	/// </summary>
	public override void Remove() {
		foreach (Phase p in phases) {
			ww2t.Remove(p);
		}
		foreach (Rule r in rules) {
			ww2t.Remove(r);
		}
		ww2t.Remove(ww2t.match);
		ww2t.Remove(ift);
		ww2t.Remove(concealmentLossGain);
		ift.UnloadChart();
	}
	
	public void Test() {
		foreach (Rule r in rules) {
			r.Test_UI(ww2t.guiActor);
		}
	}
	
	/// <summary>
	/// Handles at most one event per call, the first in the queue. It is displayed only once. A
	/// blocking event stays in the queue and is blocked again on each later call until UnblockEvent
	/// removes it, so later events wait behind it. A non-blocking event is removed and freed
	/// straight away.
	/// </summary>
	public void CheckEventQueue() {
		WW2TEvent[] eventQueue = ww2t.scenario.GetEventQueue().ToArray();
		for (int i = 0; i < eventQueue.Length; i++) {
			WW2TEvent e = eventQueue[i];
			if (!e.hasBeenDisplayed) {
				e.Display();
			}
			if (e.isBlocking) {
				blockingEvent = e;
				e.Block();
			} else {
				ww2t.scenario.RemoveEvent(e);
				e.Free();
			}
			break;
		}		
	}
	
	public void UnblockEvent(WW2TEvent e) {
		blockingEvent = null;
		ww2t.scenario.RemoveEvent(e);
	}
				
	public WW2TEvent GetBlockingEvent() {
		return blockingEvent;
	}
	
	/// <summary>
	/// Used when this side starts alone. It passes its own hash and the built-in version, so the
	/// sync checks in StartMatchInternal always pass. WAN builds a new Match from the stored
	/// choices and loads the scenario from the autosave or scenario folder. Other modes load a
	/// saved match file.
	/// </summary>
	public void StartMatch(bool fromAutosave) {
		Match m;
		
		if (multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
			m = new Match(matchFileNameChoice, scenarioFileNameChoice, attackerOrDefenderChoice, false);
			m.lastSave = wanMatchLastSave;
			m.lastAutosave = wanMatchLastAutoSave;
			m.scenario = Scenario.LoadScenario(scenarioFileNameChoice, vM, ref scenarioMD5, 
				fromAutosave ? Game.CONFIG[Game.CONFIG_DIR_AUTOSAVE] : Game.CONFIG[Game.CONFIG_DIR_SCENARIOS]);
		} else {
			m = Match.Load(vM, matchFileNameChoice, ref scenarioMD5, fromAutosave);	
		}

		StartMatchInternal(Game.GetRandomSeed(), m, scenarioMD5, "v0.1.61a" );
	}
	
	/// <summary>
	/// Used when the other player's seed, hash and version are known. Hotseat and the LAN master
	/// load the match file. A client builds the match from its choices, and for WAN it also copies
	/// the last save names.
	/// </summary>
	public void StartMatch(int randomSeed, string otherPlayersScenarioMD5, bool fromAutosave, string otherPlayersGameVersion) {
		Match m;

		if (multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT) {
			m = Match.Load(vM, matchFileNameChoice, ref scenarioMD5, fromAutosave);	
		} else 
		if (masterOrClientChoice == MULTIPLAYER_ROLE_MASTER) {
			m = Match.Load(vM, matchFileNameChoice, ref scenarioMD5, fromAutosave);	
		} else {
			m = new Match(matchFileNameChoice, scenarioFileNameChoice, attackerOrDefenderChoice, true);
			m.scenario = Scenario.LoadScenario(scenarioFileNameChoice, vM, ref scenarioMD5, 
				fromAutosave ? Game.CONFIG[Game.CONFIG_DIR_AUTOSAVE] : Game.CONFIG[Game.CONFIG_DIR_SCENARIOS]);	
			if (multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
				m.lastSave = wanMatchLastSave;
				m.lastAutosave = wanMatchLastAutoSave;
			}
		}

StartMatchInternal(randomSeed, m, otherPlayersScenarioMD5, otherPlayersGameVersion);
	}
	
	/// <summary>
	/// Builds the scenario from bytes received from the other player. The hash computed from them
	/// is passed as the other side's hash, so only the version is checked.
	/// </summary>
	public void StartMatch(byte[] utf8ByteArray, int randomSeed, string otherPlayersGameVersion) {
		Match m = new Match(matchFileNameChoice, scenarioFileNameChoice, attackerOrDefenderChoice, true);
		m.scenario = Scenario.CreateScenario(utf8ByteArray, vM, ref scenarioMD5);
		if (multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
			m.lastSave = wanMatchLastSave;
			m.lastAutosave = wanMatchLastAutoSave;
		}
		StartMatchInternal(randomSeed, m, scenarioMD5, otherPlayersGameVersion);
	}
	
	/// <summary>
	/// Checks in order: scenario hash, then game version, then that a scenario was loaded. Play
	/// starts only if all three pass. Seeding Random with the shared seed keeps both players' dice
	/// rolls the same. Hotseat always plays the attacking side first, and the master takes the host
	/// role from the match. Clients keep their earlier choice.
	/// </summary>
	private void StartMatchInternal(int randomSeed, Match match, string otherPlayersScenarioMD5, string otherPlayersGameVersion) {
		isScenarioHashInSync = true;
		if (scenarioMD5 != otherPlayersScenarioMD5) {
			Debug.Log(scenarioMD5 + " - " + otherPlayersScenarioMD5);
			isScenarioHashInSync = false;
			vM.Log("Scenarios not the same, check that both players have loaded the same Scenario", Game.LOG_TYPE_ERROR);
		} else
		if (otherPlayersGameVersion != "v0.1.61a") {
			Debug.Log("Game version: v0.1.61a != " + otherPlayersGameVersion);
			isScenarioHashInSync = false;
			vM.Log("Game version not the same, check that both players are running the same game version", Game.LOG_TYPE_ERROR);
		} else if (match.scenario != null) {
			Random.seed = randomSeed;

			ww2t.match = match;
			ww2t.Add(match);
			
			if (multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT) {
				attackerOrDefenderChoice = Scenario.SCENARIO_ATTACKER;
				onHoldTillOtherPlayerIsReady = false;
			} else
			if (masterOrClientChoice == MULTIPLAYER_ROLE_MASTER) {
				attackerOrDefenderChoice = match.hostRole;				
			}

			StartGamePlay();
			otherScenarioMD5ToVerify = string.Empty;
			myScenarioMD5ToVerify = string.Empty;
		}
	}
	
	public void Command_PlayHotseat(string actor) {
		if (ww2t.ww2tmode == WW2TMode.ScenarioPlayer) {
			multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_HOTSEAT;
			vM.fileInspector.SetActive(true);
			vM.Display("EnableMatchLoadMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_MATCHES] });
		}
	}
	
	public void Command_PlayOnline(string actor) {
		if (ww2t.ww2tmode == WW2TMode.ScenarioPlayer) {
			multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_WAN;
			vM.webService.SetActive(true);
			vM.Display("EnableWebServiceMenu");
			// Sends the WSSession command as the engine actor, marked not to go over the network.
			ww2t.Do(WW2T.ACTOR_ENGINE, "WSSession", null, false, Net.DONT_SEND_OVER_NETWORK, true);
		}
	}

	/// <summary>
	/// Saves a new match file at once and reopens the match list, so the new match can be picked
	/// there.
	/// </summary>
	public void Command_CreateMatch(string actor, string matchName, string scenarioName, string role) {
		Match m = new Match(matchName, scenarioName, role);
		Match.SaveAs(m, m.name, vM, ref scenarioMD5);
		
		vM.fileInspector.SetActive(true);
		vM.Display("EnableMatchLoadMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_MATCHES] });
	}
	
	public void CreateMatch() {
		vM.fileInspector.SetActive(false);
		vM.createMatch.SetActive(true);
		vM.Display("EnableCreateMatchMenu");
	}
	
	/// <summary>
	/// Only the exact string "true" selects the autosave; any other value loads the normal save.
	/// </summary>
	public void Command_Play(string actor, string filename, string fromAutosave) {
		matchFileNameChoice = filename;
		StartMatch(fromAutosave == "true" ? true : false);	
	}

	public void Command_StartMultiplayerHotseat(string actor, string filename, string fromAutosave) {
		matchFileNameChoice = filename;
		StartMatch(fromAutosave == "true" ? true : false);	
	}
	
	public void Command_PlayLANMaster(string actor) {
		if (ww2t.ww2tmode == WW2TMode.ScenarioPlayer) {
			masterOrClientChoice = MULTIPLAYER_ROLE_MASTER;
			multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_LAN;
			vM.fileInspector.SetActive(true);
			vM.Display("EnableMatchLoadMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_MATCHES] });		
		}
	}
	
	/// <summary>
	/// As master, the IP is broadcast and the autosave choice stored only if the server starts. The
	/// master role itself is set earlier by Command_PlayLANMaster. As client, listening starts with
	/// the password. The file name is stored in every case, even an invalid role.
	/// </summary>
	public void Command_PlayLANClientOrMaster(string actor, string password, string masterOrClient, string filename, string fromAutosave, string syncScenarioWithMaster_) {
		if (masterOrClient == MULTIPLAYER_ROLE_MASTER) {
			if (ww2t.game.net.StartServer(password)) {
				ww2t.game.net.StartBroadcastingIP();
				this.fromAutosaveChoice = fromAutosave == "true" ? true : false;
			}
		} else if (masterOrClient == MULTIPLAYER_ROLE_CLIENT) {
			masterOrClientChoice = MULTIPLAYER_ROLE_CLIENT;
			multiPlayerChoice = Scenario.MULTIPLAYER_TYPE_LAN;
			syncScenarioWithMaster = syncScenarioWithMaster_ == "true" ? true : false;
			ww2t.game.net.StartReceivingIP(password);
		} else {
			vM.Log("Choose master or client", Game.LOG_TYPE_ERROR);
		}
		this.matchFileNameChoice = filename;
	}

	/// <summary>
	/// The current phase comes from the scenario's saved phase name, so a resumed match continues
	/// where it stopped. StartPhase runs only if the saved step is the start step, so a match saved
	/// mid-phase is not restarted. All counters are then refreshed so their display matches the
	/// loaded state.
	/// </summary>
	public void StartGamePlay() {
		ww2t.ww2tmode = WW2TMode.Scenario;
		vM.fileInspector.SetActive(false);
		vM.createMatch.SetActive(false);
		vM.closeCombatInspector.SetActive(false);
		vM.webService.SetActive(false);
		
		ww2t.guiActor = attackerOrDefenderChoice;

		setupPhase = new SetupPhase();
		ww2t.Add(setupPhase);
		phases.Add(setupPhase);

		rally = new RallyPhase();
		ww2t.Add(rally);
		phases.Add(rally);
		
		prepFirePhase = new PrepFirePhase();
		ww2t.Add(prepFirePhase);
		phases.Add(prepFirePhase);
		
		infantryMovement = new MovementPhase();
		ww2t.Add(infantryMovement);
		phases.Add(infantryMovement);
		
		defensiveFire = new DefensiveFirePhase();
		ww2t.Add(defensiveFire);
		phases.Add(defensiveFire);
		
		advancingFirePhase = new AdvancingFirePhase();
		ww2t.Add(advancingFirePhase);
		phases.Add(advancingFirePhase);
		
		rout = new RoutPhase();
		ww2t.Add(rout);
		phases.Add(rout);
		
		advance = new AdvancePhase();
		ww2t.Add(advance);
		phases.Add(advance);

		closeCombat = new CloseCombatPhase();
		ww2t.Add(closeCombat);
		phases.Add(closeCombat);

		currentPhase = Scenario.PHASES_INDICES[ww2t.scenario.phaseName];
		if (ww2t.scenario.phaseStep == Scenario.PHASE_STEP_START) {
			phases[currentPhase].StartPhase();
		}
		
		phases[currentPhase].Refresh();
		foreach (Counter c in ww2t.scenario.counters) {
			c.Refresh();
		}
		
		vM.Display("ShowActivePlayerColor");
		vM.Display("ShowEventPanel");
		
		Test();
	}
	
	/// <summary>
	/// Returns null instead of throwing when currentPhase is outside the list or the list does not
	/// exist yet.
	/// </summary>
	public Phase GetCurrentPhase() {
		Phase p = null;
		try {
			p = phases[currentPhase];
		} catch (System.Exception e) {
			Game.DefNull(e);
		}
		return p;
	}
	
	/// <summary>
	/// Example: after the last phase with the scenario's original side attacking, the sides swap
	/// and play restarts at rally in the same turn. After the last phase with the sides already
	/// swapped, they swap back. With maxTurns 5 and turn 4 the scenario ends; with turn 3, turn
	/// becomes 4 and rally starts.
	/// </summary>
	public void NextPhase() {
		ww2t.scenario.attackerHasEndedPhase = false;
		ww2t.scenario.defenderHasEndedPhase = false;
		vM.Display("ResetEvents");
		if (currentPhase == (Scenario.PHASES_INDICES.Count - 1)) {
			if (ww2t.scenario.attacker == Scenario.SCENARIO_ATTACKER) {
				ww2t.scenario.attacker =  Scenario.SCENARIO_DEFENDER;
				ww2t.scenario.defender = Scenario.SCENARIO_ATTACKER;
				EndLastPhase();
				StartPhase();
			} else {
				ww2t.scenario.attacker = Scenario.SCENARIO_ATTACKER;
				ww2t.scenario.defender = Scenario.SCENARIO_DEFENDER;
				if (ww2t.scenario.turn == (ww2t.scenario.maxTurns - 1)) {
					EndScenario();
				} else {
					EndLastPhase();
					EndTurn();
					StartPhase();
				}				
			}						
		} else {
			currentPhase++;
			StartPhase();
		}		
	}
	
	private void StartPhase() {
		ww2t.scenario.phaseName = Scenario.PHASE_NAMES[currentPhase];
		ww2t.scenario.phaseStep = Scenario.PHASE_STEP_START;
		phases[currentPhase].StartPhase();
		phases[currentPhase].Refresh();		
		// No autosave is made while a log from disk is being replayed, so replay does not
		// overwrite saves.
		if (!ww2t.isLogReadFromDisk) {
			ww2t.scenario.commandIndex++; // never cached, since save happens after Do append to log
			AutoSaveMatch(WW2T.ACTOR_ENGINE);
			ww2t.scenario.commandIndex--;
		}
	}
	
	private void EndLastPhase() {
		currentPhase = Scenario.PHASES_INDICES[Scenario.PHASE_NAME_RALLY];
	}
	
	private void EndTurn() {
		ww2t.scenario.turn++;
	}
	
	public void Command_SetRandomSeed(string actor, string seed_) {
		Debug.Log("random seed was " + Random.seed);
		int seed = int.Parse(seed_.Trim());
		Random.seed = seed;
		vM.Log("Random Seed set to: " + seed);
		Debug.Log("random seed is now " + Random.seed);
	}
	
	/// <summary>
	/// Dummy units of both sides leave play, and dummy control of locations is cleared before the
	/// victory condition is tested. The unit lists are copied to arrays because RemoveCounter
	/// changes them during the loop.
	/// </summary>
	private void EndScenario() {
		foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.attacker).ToArray()) {
			if (u.Is(typeof(Dummy))) {
				vM.Log("Dummy Counter #" + u.id + ", Loc #" + u.location.id + " removed from Play");
				ww2t.scenario.RemoveCounter(u);
			}
		}
		foreach (Unit u in ww2t.scenario.GetUnits(ww2t.scenario.defender).ToArray()) {
			if (u.Is(typeof(Dummy))) {
				vM.Log("Dummy Counter #" + u.id + ", Loc #" + u.location.id + "  removed from Play");
				ww2t.scenario.RemoveCounter(u);
			}
		}
		foreach (KeyValuePair<int, LocControl> entry in ww2t.scenario.GetLocationControlList()) {
			if (entry.Value.byDummyUnit) {
				entry.Value.RemoveDummyControl(ww2t);
			}
		}	
		vM.Log("Scenaro ended, Scenario attacker " + (ww2t.scenario.victoryCondition.Test(ww2t) ?  "won" : "lost"));
        ww2t.scenario.actor = WW2T.ACTOR_ENGINE;

		// Only non-transient WAN matches report their end to the web service.
		if (ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN 
			&& !ww2t.match.isTransient) {
            ww2t.webService.FinishMatch(ww2t.match.name);
		}
	}
	
	/// <summary>
	/// The current seed is written to the log before each save, so a replay can be reseeded to the
	/// same state.
	/// </summary>
	public void SaveMatch() {
		ww2t.LogToDisk("# Random seed is " + Random.seed);
		Match.Save(ww2t.match, vM, ref scenarioMD5, false);
		VerifyScenarioHash();
	}
	
	public void SaveMatchAs(string filename) {
		ww2t.LogToDisk("# Random seed is " + Random.seed);
		Match.SaveAs(ww2t.match, filename, vM, ref scenarioMD5);
		VerifyScenarioHash();
	}
	
	private void AutoSaveMatch(string actor) {
		ww2t.LogToDisk("# Random seed is " + Random.seed);
		Debug.Log("Random seed is " + Random.seed);
		Match.Save(ww2t.match, vM, ref scenarioMD5, true);
		VerifyScenarioHash();
	}

	/// <summary>
	/// Applies only during play in LAN or WAN mode. It records this side's fresh hash and tries the
	/// comparison with whatever other hash is stored, then sends its own hash to the other player.
	/// </summary>
	private void VerifyScenarioHash() {
		if (ww2t.ww2tmode == WW2TMode.Scenario && (ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_LAN 
			|| ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN)) {
			myScenarioMD5ToVerify = scenarioMD5;
			VerifyScenarioHash(otherScenarioMD5ToVerify, "v0.1.61a");
			ww2t.game.net.netSync.SendScenarioHash();
		}		
	}

	/// <summary>
	/// Whichever hash arrives second triggers the comparison. For example, if the other hash
	/// arrives first it is stored, and the later local save compares the two. Both are then cleared
	/// for the next round. The version check runs on every call, whether or not a comparison
	/// happened.
	/// </summary>
	public void VerifyScenarioHash(string scenarioMD5_, string otherPlayersGameVersion) {
		otherScenarioMD5ToVerify = scenarioMD5_;
		if (myScenarioMD5ToVerify != string.Empty && otherScenarioMD5ToVerify != string.Empty) {
			if (myScenarioMD5ToVerify == otherScenarioMD5ToVerify) {
				isScenarioHashInSync = true;
				vM.Log("Scenario hash verified");
			} else {
				isScenarioHashInSync = false;
				GetCurrentPhase().Refresh();
				vM.Log("Scenario hash is not the same!", Game.LOG_TYPE_ERROR);
			}
			otherScenarioMD5ToVerify = string.Empty;
			myScenarioMD5ToVerify = string.Empty;
		}
		if (otherPlayersGameVersion != "v0.1.61a") {
			isScenarioHashInSync = false;
			GetCurrentPhase().Refresh();
			vM.Log("Both player do not use the same Game Version!", Game.LOG_TYPE_ERROR); 
		}
	}
	
	public void Log(string output) {
		vM.Log(output);
	}
}

/*
 * Holds the XML-serialized state of a game in progress: turn, phase, sides, counters, moving
 * stacks, fire groups, close combat attacks, location control and queued events. It also keeps
 * lookup tables that are not serialized and must be rebuilt. LoadScenario or CreateScenario turns
 * XML bytes into an instance and an MD5 hash. IsInitialized then loads the map, indexes every
 * counter by id and owner, registers them with ww2t and builds a line-of-sight cache between enemy
 * units. AddCounter and RemoveCounter keep the list, the indexes and that cache in step, so
 * IsInitialized must run before them. Moving stacks are kept oldest first, and most lookups scan
 * backward only until they reach a stack whose move has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using System.Security.Cryptography;

public class Scenario : AbstractFact
{
		public string				name;
		public string				description;
		public string				descriptionVictoryConditions;

		/// <summary>
		/// Id that AddCounter gives to the next counter. It is serialized, so ids stay unique after
		/// a reload, and it is never reused after a counter is removed.
		/// </summary>
		public int					nextCounterID;
		public int					commandIndex;
		
		public string				mapName;

		public int 					turn;
		public int					maxTurns;

		public bool					attackerHasEndedPhase;
		public bool					defenderHasEndedPhase;
												
		/// <summary>
		/// Nationality strings for each side. IsInitialized copies them into nationalityBySide
		/// under the SCENARIO_ATTACKER and SCENARIO_DEFENDER keys.
		/// </summary>
		public string				scenarioAttacker;
		public string				scenarioDefender;

		public string				setupFirst;
		public string				moveFirst;

		/// <summary>
		/// PassToOtherPlayer flips this between WW2T.ACTOR_ATTACKER and WW2T.ACTOR_DEFENDER.
		/// </summary>
		public string				actor;
		/// <summary>
		/// GetOtherSide compares against these two to return the opposite side.
		/// </summary>
		public string				attacker;
		public string				defender;		

		public string				phaseName;
		public string				phaseNumber;
		public string				phaseStep;

		public int 					attackerFieldPromotionMMC;
		public int					sanAttacker;
		public int					sanDefender;

		public List<string>			players;		

		public List<int>			infantriesAttemptedRally;
		public List<int>			infantriesAttemptedDeploy;
		public List<int>			infantriesAttemptedRecombine;

		public List<KeyPair>		infantryRecoveryAttempts;
		public List<KeyPair>		infantrySWRepairAttempts;

		// Relevant during all MoveLocations
		public List<MovingStack>	movingStacks;
			
		//Relevant during FireGroup and DefensiveFireSubPhase and ClearHindrancesSubPhase	
		public List<FireGroup>		fireGroups;
		
		//Relevant during CloseComat-Phase
		public List<CloseCombatAttack>		closeCombatAttacks;

		public AVictoryConditionBool victoryCondition;

		//Defaults		
		public List<Counter>		counters;
		/// <summary>
		/// AddUnitToKIA appends here only; the id lookup unitsKIAByID is built from this list in
		/// IsInitialized.
		/// </summary>
		public List<Unit>			unitsKIA;
		public List<SupportWeapon>	supportWeaponsDestroyed;
		
		/// <summary>
		/// Persisted control entries, mirrored by locationControlByLocationID; IsInitialized
		/// reapplies each one to its map location.
		/// </summary>
		public List<LocControl>		locationControl;

		/// <summary>
		/// Order matters: QueueEventFirst and QueueEventAfter insert into the middle, and
		/// QueueEvent appends.
		/// </summary>
		public List<WW2TEvent>		eventQueue;

		public List<int>			buildingsMoppedUp;
		
		/// <summary>
		/// Set by LoadScenario to the newline-normalized bytes that were hashed; XmlIgnore keeps it
		/// out of the saved XML.
		/// </summary>
		[XmlIgnore]
		public byte[] utf8ByteArray;
		
		//Player & Sanpos
		public static string							NATIONALITY_GERMAN = "German";
		public static string							NATIONALITY_RUSSIAN = "Russian";
		public static string							NATIONALITY_AMERICAN = "American";
		public static string							NATIONALITY_BRITISH = "British";
		public static string							NATIONALITY_KMT = "Kuomintang";
		public static string							NATIONALITY_ITALIAN = "Italian";
		
		private Dictionary<string,string>				nationalityBySide;
				
		public static string							SCENARIO_ATTACKER = "scenarioAttacker";
		public static string							SCENARIO_DEFENDER = "scenarioDefender";
		public static string[]							SCENARIO_SIDES = { SCENARIO_ATTACKER,SCENARIO_DEFENDER };
		
		
		//Phases
		public static string							PHASE_NAME_SETUP = "Setup";
		public static string							PHASE_NAME_RALLY = "Rally";
		public static string							PHASE_NAME_PREP_FIRE = "Prep Fire";
		public static string							PHASE_NAME_MOVEMENT = "Movement";
		public static string							PHASE_NAME_DEFENSIVE_FIRE = "Defensive Fire";
		public static string							PHASE_NAME_ADVANCING_FIRE = "Advancing Fire";
		public static string							PHASE_NAME_ROUT = "Rout";
		public static string							PHASE_NAME_ADVANCE = "Advance";
		public static string							PHASE_NAME_CLOSE_COMBAT = "Close Combat";
		/// <summary>
		/// Gives each phase name its position; the numbers must match the order of PHASE_NAMES, so
		/// that PHASE_NAMES[PHASES_INDICES[n]] == n.
		/// </summary>
		public static Dictionary<string,int>			PHASES_INDICES = new Dictionary<string, int>{
			{ PHASE_NAME_SETUP, 0 },
			{ PHASE_NAME_RALLY, 1 },
			{ PHASE_NAME_PREP_FIRE, 2 },
			{ PHASE_NAME_MOVEMENT, 3 },
			{ PHASE_NAME_DEFENSIVE_FIRE, 4 },
			{ PHASE_NAME_ADVANCING_FIRE, 5 },
			{ PHASE_NAME_ROUT, 6 },
			{ PHASE_NAME_ADVANCE, 7 },
			{ PHASE_NAME_CLOSE_COMBAT, 8 }
		};
		public static string[]							PHASE_NAMES = { 
			PHASE_NAME_SETUP,
			PHASE_NAME_RALLY,
			PHASE_NAME_PREP_FIRE,
			PHASE_NAME_MOVEMENT,
			PHASE_NAME_DEFENSIVE_FIRE,
			PHASE_NAME_ADVANCING_FIRE,
			PHASE_NAME_ROUT,
			PHASE_NAME_ADVANCE,
			PHASE_NAME_CLOSE_COMBAT
		};
		public static string							PHASE_STEP_START = "start";
		public static string							PHASE_STEP_DURING = "during";
		public static string							PHASE_STEP_END = "end";
		
		public static string							MULTIPLAYER_TYPE_HOTSEAT = "hotseat";
		public static string							MULTIPLAYER_TYPE_LAN = "lan";	
		public static string							MULTIPLAYER_TYPE_WAN = "wan";	
		
		
		/// <summary>
		/// XmlSerializer needs this parameterless constructor. Only the private indexes and some
		/// lists are created here; movingStacks, closeCombatAttacks, fireGroups and eventQueue are
		/// left as they are.
		/// </summary>
		public Scenario()
		{
			//Only for default constructor
			if(counters==null) {
				counters=new List<Counter>();
				countersByID = new Dictionary<int, Counter>();
				unitsByOwner = new Dictionary<string,List<Unit>>();

				unitsKIA = new List<Unit>();

				supportWeaponsDestroyed = new List<SupportWeapon>();

				locationControl = new List<LocControl>();

				infantriesAttemptedRally = new List<int>();
				infantriesAttemptedDeploy = new List<int>();
				infantriesAttemptedRecombine = new List<int>();

				infantryRecoveryAttempts = new List<KeyPair>();
				infantrySWRepairAttempts = new List<KeyPair>();

				buildingsMoppedUp = new List<int>();

				attackerFieldPromotionMMC = Counter.NONE;

				nextCounterID=0;
				commandIndex=0;
			}
		}
		
		
		/** NotSerialized **/
		//Referenes
		private Dictionary<int,Unit> 				unitsKIAByID;

		/// <summary>
		/// Every live counter by id. Dictionary.Add throws on a duplicate id, so ids must be unique
		/// in the loaded XML.
		/// </summary>
		private Dictionary<int, Counter>			countersByID;
		
		private Dictionary<string,List<Unit>>		unitsByOwner;

		/// <summary>
		/// One close combat attack per location id; GetCloseCombatAttack reuses an existing entry.
		/// </summary>
		private Dictionary<int, CloseCombatAttack>	closeCombatAttacksByLocation;
		
		private Dictionary<int, LocControl>			locationControlByLocationID;

		/// <summary>
		/// At most one sniper per owner; AddSniper throws if the owner already has one.
		/// </summary>
		private Dictionary<string, Sniper>			sniperByOwner;

		// Defaults
		private Dictionary<Unit, List<LOSUnit>>		losBetweenUnits;

		/// <summary>
		/// Kept false while IsInitialized registers units, so UpdateLOSUnit does nothing until both
		/// sides' units are in unitsByOwner. The cache losBetweenUnits maps each unit to the enemy
		/// units it can see, with a hindrance flag per entry.
		/// </summary>
		private bool								gatherLOSBetweenUnits = false;

		// *** AbstractFact-Methods ***
		
		public override void IsInitialized()
		{
			// SetMap must run before the location-control loop below, which reads
			// ww2t.map.GetLocationByID.
			base.IsInitialized();							// IMPORTANT	
			
			SetMap(mapName);							// IMPORTANT
			
			nationalityBySide = new Dictionary<string, string>();
			nationalityBySide.Add(SCENARIO_ATTACKER,scenarioAttacker);
			nationalityBySide.Add(SCENARIO_DEFENDER,scenarioDefender);

			sniperByOwner = new Dictionary<string, Sniper>();

			// The side keys are added here with Add, so calling IsInitialized twice on one
			// instance throws.
			unitsByOwner.Add(SCENARIO_ATTACKER, new List<Unit>());
			unitsByOwner.Add(SCENARIO_DEFENDER, new List<Unit>());

			losBetweenUnits = new Dictionary<Unit, List<LOSUnit>>();
			gatherLOSBetweenUnits = false;

			// Three passes: map counters are registered with ww2t first, then units and snipers,
			// then every remaining counter.
			if(counters.Count>0) {
				foreach(Counter c in counters) {
					if(c.Is(typeof(MapCounter))) {
						countersByID.Add(c.id,c);						// IMPORTANT
						ww2t.Add(c);									// IMPORTANT
					}
				}
				foreach(Counter c in counters) {
					if(c.Is(typeof(Unit))) {
						Unit u = (Unit)c;
						
						unitsByOwner[u.owner].Add(u);
						
						countersByID.Add(c.id,c);						// IMPORTANT
						// Gives the unit an empty LOS list; nothing is computed yet because
						// gathering is still off.
						AddLOSUnit(u);
						ww2t.Add(c);									// IMPORTANT
					}
					else if(c.Is(typeof(Sniper))) {
						Sniper s = (Sniper)c;
						
						sniperByOwner.Add(s.owner, s);
						countersByID.Add(c.id,c);						// IMPORTANT
						ww2t.Add(c);									// IMPORTANT
					}
				}
				foreach(Counter c in counters) {
					if(!c.Is(typeof(Unit)) && !c.Is(typeof(Sniper)) && !c.Is(typeof(MapCounter))) {
						countersByID.Add(c.id,c);						// IMPORTANT
						ww2t.Add(c);									// IMPORTANT
					}
				}
			}

			// Once every unit is indexed, LOS is computed per unit. When attacker units are
			// processed, each enters its visible defenders' lists. Each defender then clears its
			// own entries from attacker lists and recomputes both directions, so the final cache
			// is symmetric.
			gatherLOSBetweenUnits = true;
			GatherLOSBetweenUnits(Scenario.SCENARIO_ATTACKER);
			GatherLOSBetweenUnits(Scenario.SCENARIO_DEFENDER);
			
			unitsKIAByID = new Dictionary<int, Unit>();			
			foreach(Unit u in unitsKIA) {
				unitsKIAByID.Add(u.id,u);							// IMPORTANT
			}
			
			foreach(MovingStack ms in movingStacks) {
				ww2t.Add(ms);										// IMPORTANT
				ms.Refresh();
			}

			closeCombatAttacksByLocation = new Dictionary<int, CloseCombatAttack>();
			foreach(CloseCombatAttack ccA in closeCombatAttacks) {
				closeCombatAttacksByLocation.Add(ccA.locationID,ccA);	// IMPORTANT
				ww2t.Add(ccA);											// IMPORTANT
			}
			
			ww2t.selection.IsInitialized();								// IMPORTANT
			
			// A save without fire groups starts with an empty list.
			if(fireGroups==null) {
				ResetFireGroups();
			}
			
			locationControlByLocationID = new Dictionary<int, LocControl>();
			foreach(LocControl l in locationControl) {
				locationControlByLocationID.Add(l.loc,l);							// IMPORTANT
				// Pushes the stored control back onto the map location, including whether it was
				// gained by a dummy unit.
				ww2t.map.GetLocationByID(l.loc).SetControl(l.side,l.byDummyUnit);	// IMPORTANT
			}

			foreach(WW2TEvent e in eventQueue) {
				ww2t.Add(e);
			}
		}
		
		public override void Remove()
		{
			// Iterates over copies so each loop stays valid if the removal changes the list;
			// RemoveEvent does this to eventQueue.
			foreach(Counter c in counters.ToArray()) {
				ww2t.Remove(c);
			}
			
			foreach(MovingStack ms in movingStacks.ToArray()) {
				ww2t.Remove(ms);
			}
			
			foreach(CloseCombatAttack cCA in closeCombatAttacks.ToArray()) {
				ww2t.Remove(cCA);
			}
			
			foreach(WW2TEvent e in eventQueue.ToArray()) {
				RemoveEvent(e);
			}
			
			if(ww2t.map!=null) {
				ww2t.Remove(ww2t.map);
			}
		}
		
		
		// *** Scenario-Methods ***
		
		public void PassToOtherPlayer(string actor)
		{		
			// Toggles the shared scenario's actor; any value other than ACTOR_ATTACKER becomes
			// ACTOR_ATTACKER. The current phase is then refreshed for the new actor.
			if(ww2t.scenario.actor==WW2T.ACTOR_ATTACKER) {
				ww2t.scenario.actor = WW2T.ACTOR_DEFENDER;
			}
			else {
				ww2t.scenario.actor = WW2T.ACTOR_ATTACKER;				
			}			
			ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
		}

		// -- Getter --
		public string GetNationalityBySide(string attackerOrDefender)
		{
			// Only SCENARIO_ATTACKER or SCENARIO_DEFENDER are keys; any other value throws
			// KeyNotFoundException.
			return nationalityBySide[attackerOrDefender];
		}

		public string GetOtherSide(string side)
		{
			// Anything that is not the attacker, including an unknown string, yields the attacker.
			return (side == ww2t.scenario.attacker) ? ww2t.scenario.defender : ww2t.scenario.attacker;
		}
		
		public Counter GetCounterByID(int id)
		{
			Counter c = null;
			try{
				// An unknown id throws, the exception goes to Game.DefNull, and null is returned.
				c = countersByID[id];
			}
			catch(Exception exc)
			{
				Game.DefNull(exc);
			}
			return c;
		}
		public Unit GetUnitKIAOrNotByID(int id)
		{
			Unit u = null;
			
			try{
				// Live counters are checked first, then killed units. If the id belongs to a
				// counter that is not a Unit, the cast throws and the result is null.
				u = (Unit)GetCounterByID(id);
				if(u==null) {
					u = unitsKIAByID[id];
				}
			}
			catch(Exception exc)
			{
				Game.DefNull(exc);
			}
			return u;
		}
		public Unit GetUnitKIAByID(int id)
		{
			Unit u = null;
			
			try{
				u = unitsKIAByID[id];
			}
			catch(Exception exc)
			{
				Game.DefNull(exc);
			}
			return u;
		}

		public List<Unit> GetUnits(string owner)
		{
			// Returns the live per-owner list, so changes to it change the index.
			return unitsByOwner[owner];
		}

		public Sniper GetSniper(string owner)
		{
			return sniperByOwner.ContainsKey(owner) ? sniperByOwner[owner] : null;
		}

		public void ResetFireGroups()
		{
			fireGroups=new List<FireGroup>();
		}
		
		public void AddFireGroup(FireGroup fG)
		{
			fireGroups.Add(fG);
		}
		
		public bool IsLeaderDirectingSameOrNewFireGroup(FireGroup nFG)
		{
			// Finds the first existing fire group that shares any leader id with nFG. With none,
			// nFG is marked new and the result is true. Otherwise the result is true only if every
			// unit id and support weapon id of nFG is already in that group. Example: an existing
			// group has leader 5 and units {1,2}; a new group with leader 5 and units {1,3} gives
			// false.
			bool sameFG = true;
			FireGroup sameLeaderFG = null;
			foreach(FireGroup oFG in fireGroups) {
				foreach(int leaderID in nFG.leaderIDs) {
					if(oFG.leaderIDs.Contains(leaderID)) {
						sameLeaderFG = oFG;
						break;
					}
				}
				if(sameLeaderFG!=null) {
					break;
				}
			}
			
			if(sameLeaderFG==null)	{ // OF YES
				nFG.isNewFireGroup = true;
			}
			else { // SCR NO
				foreach(int uID in nFG.unitIDs) {
					if(!sameLeaderFG.unitIDs.Contains(uID)) {
						sameFG = false;
						break;
					}
				}
				if(sameFG) {
					foreach(int uSW in nFG.swIDs) {
						if(!sameLeaderFG.swIDs.Contains(uSW)) {
							sameFG = false;
							break;
						}
					}
				}
			}
			
			return sameFG;
		}
		
		public void ResetMovingStacks()
		{
			// Each old stack is unregistered from ww2t and cleared before the list is replaced.
			if(movingStacks!=null) {
				foreach(MovingStack ms in movingStacks) {
					ww2t.Remove(ms);
					ms.Clear();
				}
			}
			movingStacks=new List<MovingStack>();
		}
		
		public MovingStack GetMovingStack(MovingStackQuery movingStackQuery, List<Unit> movingUnits,Location originLocationMove)
		{
			MovingStack ret;
			
			// Picks the stack from the QueryMovingStack result. New units only: unfinished stacks
			// end and a fresh stack starts. A subset of a stack: it is split off. Mixed units with
			// only non-movement MF spent: the new units join the stack. Otherwise the queried
			// stack is reused.
			if(movingStackQuery.containsNewUnit && !movingStackQuery.containsOldUnit) {
				// Normal case; if move has ended, or a different unit is selected for this move
				ww2t.scenario.EndMovesOfAllPreviousMovingStacks();
				ret = ww2t.scenario.CreateNewMovingStack(movingUnits,originLocationMove);
			}
			else if(movingStackQuery.isSubStack) {
				ret = ww2t.scenario.SplitMovingStack(movingStackQuery.movingStack, movingUnits, originLocationMove);
			}
			else if(movingStackQuery.containsNewUnit && movingStackQuery.containsOldUnit && movingStackQuery.hasSpentNonMovementMFOnly) {
				foreach(Unit u in movingUnits) {
					if(!movingStackQuery.movingStack.GetUnits().Contains(u)) {
						movingStackQuery.movingStack.AddUnit(u);
					}
				}
				ret = movingStackQuery.movingStack;
			}
			else {
				ret = movingStackQuery.movingStack;
			}
			
			return ret;
		}

		public MovingStackQuery QueryMovingStack(List<Unit> unitsMoving)
		{
			MovingStackQuery msQ = new MovingStackQuery();
			msQ.containsNewUnit = true;

			// Scans from newest to oldest and stops at the first stack that has ended its move.
			// containsOldUnit is not reset between stacks, so it reports whether any examined
			// stack held a moving unit.
			for(int i=movingStacks.Count; i>0; i--) {
				MovingStack ms = movingStacks[i-1];
				// Stacks that have ended move will end phase
				if(ms.hasMoveEnded) {
					i=0;
					break;
				}
				msQ.hasSpentNonMovementMFOnly = ms.HasSpentNonMovementMFOnly();
				msQ.movingStack = ms;

				msQ.containsNewUnit = false;
				List<Unit> stackInMoveUnits = ms.GetUnits();
				foreach(Unit u in unitsMoving) {
					if(!stackInMoveUnits.Contains(u)) {
						msQ.containsNewUnit = true;
					}
					else {
						msQ.containsOldUnit = true;
					}
				}
				// The moving units are all in this stack. If the stack has more units, it is a
				// sub-stack. The ...WithoutUnitsIncapableOfMovement flag stays true only if every
				// unit left behind is pinned, broken, KIA or removed. Example: stack {A,B,C}
				// moving {A,B} with C pinned sets both flags.
				if(!msQ.containsNewUnit) {
					foreach(Unit u in stackInMoveUnits) {
						msQ.isSubStackButOnlyWithoutUnitsIncapableOfMovement = true;
						if(!unitsMoving.Contains(u)) {
							msQ.isSubStack = true;
							if(!u.isPinned && !u.isBroken && !u.isKIA && !u.isRemoved) {
								msQ.isSubStackButOnlyWithoutUnitsIncapableOfMovement = false;
								break;
							}
						}
					}
				}
				if(!msQ.isSubStack && !msQ.containsNewUnit) {
					msQ.isSameStack = true;
				}

				if(msQ.isSubStack || msQ.isSameStack) {
					i=0;
					break;
				}
				// Reset before the next older stack, so when no stack matches, the query reports a
				// new unit. movingStack and hasSpentNonMovementMFOnly keep the values from the
				// last stack examined.
				msQ.containsNewUnit=true;
			}
			return msQ;
		}

		public void EndMovesOfAllPreviousMovingStacks()
		{
			// Ends moves backward until an already ended stack; the ended stacks are expected to
			// sit before the unfinished ones.
			for(int i=movingStacks.Count; i>0; i--) {
				MovingStack ms = movingStacks[i-1];
				if(ms.hasMoveEnded) {
					i=0;
					break;
				}
				ms.EndMove();
			}
		}
		
		public MovingStack CreateNewMovingStack(List<Unit> unitsMoving,Location originLocation)
		{
			MovingStack ms = new MovingStack(originLocation);
			movingStacks.Add(ms);
			ww2t.Add(ms);
			
			foreach(Unit u in unitsMoving) {
				ms.AddUnit(u);
			}
			
			return ms;
		}
		
		public MovingStack SplitMovingStack(MovingStack splitMovingStack, List<Unit> unitsMoving,Location originLocation)
		{
			MovingStack ms = new MovingStack(originLocation);
			
			// The split-off stack takes over the parent's path state and spent MF, so the units
			// keep what they have already used this move.
			ms.dashLocations = splitMovingStack.dashLocations;
			ms.bypassDirections = splitMovingStack.bypassDirections;
			ms.bypassedHexSides = splitMovingStack.bypassedHexSides;
			
			ms.mfSpent = splitMovingStack.mfSpent;
			ms.smokePlacedMF = splitMovingStack.smokePlacedMF;
			ms.nonMovementMF = splitMovingStack.nonMovementMF;
			
			movingStacks.Add(ms);
			ww2t.Add(ms);

			// Iterates over a copy because RemoveUnit changes the parent's unit list.
			foreach(Unit u in splitMovingStack.GetUnits().ToArray()) {
				if(unitsMoving.Contains(u)) {
					ms.AddUnit(u);
					splitMovingStack.RemoveUnit(u);
				}
			}
			
			return ms;
		}

		public MovingStack GetLastUnfinishedBypassStack()
		{
			MovingStack ms = null;
			// Returns the newest unfinished stack that bypassed in its last move and still has
			// moveable units. Returns null if an ended stack comes first.
			for(int i=movingStacks.Count; i>0; i--) {	
				MovingStack tempMS = movingStacks[i-1];
				if(tempMS.hasMoveEnded) {
					i=0;
					break;
				}		
				if(tempMS.HasBypassedDuringLastMove() && tempMS.ContainsMoveableUnits()) {
					ms=tempMS;
					i=0;
					break;
				}
			}
			return ms;
		}
		
		public MovingStack GetLastUnfinishedDashStack()
		{
			MovingStack ms = null;
			
			for(int i=movingStacks.Count; i>0; i--) {
				MovingStack tempMS = movingStacks[i-1];
				if(tempMS.hasMoveEnded) {
					i=0;
					break;
				}
				if(tempMS.HasDashedDuringLastMove() && tempMS.ContainsMoveableUnits()) {
					ms=tempMS;
					i=0;
					break;
				}
			}
			
			return ms;
		}

		public MovingStack GetLastMovingStackAtLocation(Location l)
		{
			MovingStack ms = null;

			if(movingStacks!=null) {
				// Unlike the bypass and dash lookups, this scan passes over ended stacks too and
				// returns the newest stack whose last location is l.
				for(int i=movingStacks.Count; i>0; i--) {	
					MovingStack tempMS = movingStacks[i-1];
					if(tempMS.GetLastLocation()==l) {
						ms=tempMS;
						i=0;
						break;
					}
				}
			}
			return ms;
		}
		
		public MovingStack GetLastMovingStackAtHex(Hex h)
		{
			MovingStack ms = null;
			
			if(movingStacks!=null) {
				for(int i=movingStacks.Count; i>0; i--) {	
					MovingStack tempMS = movingStacks[i-1];
					if(tempMS.GetLastLocation().hex==h) {
						ms=tempMS;
						i=0;
						break;
					}
				}
			}
			return ms;
		}

		public void RemoveCloseCombatAttack(CloseCombatAttack ccA)
		{
			closeCombatAttacks.Remove(ccA);
			closeCombatAttacksByLocation.Remove(ccA.location.id);
			ww2t.Remove(ccA);
		}
		
		public void ResetCloseCombatAttacks() {			
			foreach(CloseCombatAttack ccA in closeCombatAttacks) {
				ww2t.Remove(ccA);
			}
			
			closeCombatAttacks = new List<CloseCombatAttack>();
			closeCombatAttacksByLocation = new Dictionary<int, CloseCombatAttack>();
		}

		public CloseCombatAttack GetCloseCombatAttack(Location l)
		{
			CloseCombatAttack ccA = null;
			// Get-or-create: a location without an attack gets a new one, which is listed, indexed
			// and registered with ww2t.
			if(closeCombatAttacksByLocation.ContainsKey(l.id)) {
				ccA = closeCombatAttacksByLocation[l.id];
			}
			else {
				ccA = new CloseCombatAttack(l);
				closeCombatAttacks.Add(ccA);
				closeCombatAttacksByLocation.Add(l.id,ccA);						// IMPORTANT
				ww2t.Add(ccA);													// IMPORTANT
			}
			return ccA;
		}
		
		public bool IsCloseCombatAttackLocation(Location l)
		{
			if(closeCombatAttacksByLocation.ContainsKey(l.id)) {
				return true;
			}
			return false;
		}
		
		// Default
		public void AddPlayer(string player)
		{
			if(players==null) {
				players = new List<string>();
			}
						
			players.Add(player);
		}
						
		public void AddSniper(Sniper s)
		{
			// The owner is registered before AddCounter runs, so a duplicate owner throws before
			// the counter is added.
			sniperByOwner.Add(s.owner, s);
			AddCounter(s);
		}
				
		public void AddCounter(Counter c)
		{			
			// Overwrites any id the counter had. Example: with nextCounterID at 12 the counter
			// gets id 12 and the next one 13. A unit's owner must be a side key, or unitsByOwner
			// throws. Its LOS list starts empty until UpdateLOSUnit is called.
			c.id = nextCounterID;
			nextCounterID++;
			
			counters.Add(c);
			countersByID.Add(c.id,c);
			
			if(c.Is(typeof(Unit))) {
				Unit u = (Unit)c;
				
				unitsByOwner[u.owner].Add(u);
				
				AddLOSUnit(u);
			}
			
			ww2t.Add(c);
		}

		public void RemoveCounter(Counter c)
		{
			// Skipped for counters already flagged isRemoved.
			if(!c.isRemoved) {
				c.hex.RemoveCounter(c);
				counters.Remove(c);
				countersByID.Remove(c.id);

				if(c.Is(typeof(Unit))) {
					Unit u = (Unit)c;

					unitsByOwner[u.owner].Remove(u);

					RemoveLOSUnit(u);

					// If the removed unit leaves its location with enemies and none of its own
					// units, control passes to the enemy. A good-order MMC sets real control and
					// stops the loop. A Dummy sets dummy control, but the loop goes on, so a later
					// good-order MMC can still set real control.
					string sideEnemy = ww2t.scenario.GetOtherSide(u.owner);
					if(u.location.ContainsEnemyUnit(sideEnemy) && u.location.GetUnits(u.owner).Count==0) {
						foreach(Unit uEnemy in u.location.GetUnits(sideEnemy)) {
							if(uEnemy.Is(typeof(MMC))) {
								MMC m = (MMC)uEnemy;
								if(m.IsInGoodOrder()) {
									u.location.SetControl(sideEnemy,false);
									break;
								}
							}
							else if(uEnemy.Is(typeof(Dummy))) {
								u.location.SetControl(sideEnemy,true);
							}
						}
					}
				}

				ww2t.Remove(c);
			}
		}

		public void AddUnitToKIA(Unit u)
		{
			unitsKIA.Add(u);
		}

		public void SupportWeaponDestroy(SupportWeapon sw)
		{
			supportWeaponsDestroyed.Add(sw);
		}
		
		public void SetMap(string filename)
		{
			mapName = filename;
			// Loads the map named by filename and registers it with ww2t; mapName is persisted so
			// IsInitialized can reload it.
			ww2t.map = Map.LoadMap(filename, this.vM);
			ww2t.Add(ww2t.map);
		}

		public static void SaveScenario(Scenario scenario_, string path, string filename,ViewManager vM, ref string scenarioMD5)
		{

			vM.Log("Saving scenario...");
			byte[] scenarioBytes = Game.SerializeObjectGetBytes(scenario_, new XmlSerializer(typeof(Scenario)));

			string xmlString = Game.SerializeObject(scenarioBytes);
			// Newlines are normalized before writing and hashing, so the MD5 matches the one
			// LoadScenario computes from the same file.
			xmlString = xmlString.Replace(System.Environment.NewLine, "\n");
			
			using(StreamWriter writer = new StreamWriter(Path.Combine(path,filename))) {
				writer.Write(xmlString);
			}
			scenarioMD5 = Game.GetMD5(Game.StringToUTF8ByteArray(xmlString));
			vM.Log("Scenario saved with Hash "+scenarioMD5);
		}
				
		public static Scenario LoadScenario(string filename,ViewManager vM, ref string scenarioMD5, string path)
		{
			Scenario tempScenario = null;
			try {
				vM.Log("Loading scenario...");
				string xmlString;
				using(StreamReader reader = new StreamReader(Path.Combine(path,filename))) {
					xmlString = reader.ReadToEnd();
				}
				// Both the platform newline and CRLF are reduced to LF, so a file written on
				// another platform gives the same bytes and hash. Any failure is logged and the
				// method returns null.
				xmlString = xmlString.Replace(System.Environment.NewLine, "\n");
				xmlString = xmlString.Replace("\r\n", "\n");
				byte[] scenarioBytes = Game.StringToUTF8ByteArray(xmlString);
												
				tempScenario = (Scenario)Game.DeserializeObject(scenarioBytes, new XmlSerializer(typeof(Scenario)));
				scenarioMD5 = Game.GetMD5(scenarioBytes);
				tempScenario.utf8ByteArray = scenarioBytes;
				
				vM.Log("Scenario loaded with Hash "+scenarioMD5);
			}
			catch (Exception e) {
				Debug.Log("e "+e);
				Game.DefNull(e);
				vM.Log("Could not find/load scenario "+filename+" "+path);
			}
			
			return tempScenario;
		}

		public static Scenario CreateScenario(byte[] utf8ByteArrayNew, ViewManager vM, ref string scenarioMD5)
		{
			Scenario tempScenario = null;
			try {
				vM.Log("Loading synced scenario from Master...");
				// Hashes the received bytes as they are; utf8ByteArray is not set on this path.
				tempScenario = (Scenario)Game.DeserializeObject(utf8ByteArrayNew, new XmlSerializer(typeof(Scenario)));
				scenarioMD5 = Game.GetMD5(utf8ByteArrayNew);
				vM.Log("Scenario loaded with Hash "+scenarioMD5);
			}
			catch (Exception e) {
				Debug.Log("e "+e);
				Game.DefNull(e);
				vM.Log("Could not load synced scenario from Master!");
			}
			
			return tempScenario;
		}

		public void SetLocationControl(int locationID, string side, bool byDummyUnit)
		{
			// Does nothing before IsInitialized has built the index. It changes only the persisted
			// entry, not the map location.
			if(locationControlByLocationID!=null) {
				if(locationControlByLocationID.ContainsKey(locationID)) {
					locationControlByLocationID[locationID].SetControl(side,byDummyUnit);
				}
				else {
					LocControl lC = new LocControl(locationID,side);
					lC.byDummyUnit = byDummyUnit;
					locationControl.Add(lC);
					locationControlByLocationID.Add(locationID,lC);
				}
			}
		}

		public void QueueEvent(WW2TEvent e)
		{
			if(eventQueue==null) {
				eventQueue = new List<WW2TEvent>();
			}
			
			eventQueue.Add(e);
			ww2t.Add(e);
		}
		
		public void QueueEventAfter(WW2TEvent e, WW2TEvent afterEvent)
		{
			if(eventQueue==null) {
				eventQueue = new List<WW2TEvent>();
			}
			
			// e takes the index afterEvent holds, shifting afterEvent one place back. If
			// afterEvent is not queued, IndexOf gives -1 and Insert throws
			// ArgumentOutOfRangeException.
			eventQueue.Insert(eventQueue.IndexOf(afterEvent),e);
			ww2t.Add(e);
		}
		
		public void QueueEventFirst(WW2TEvent e)
		{
			if(eventQueue==null) {
				eventQueue = new List<WW2TEvent>();
			}
			
			eventQueue.Insert(0,e);
			ww2t.Add(e);
		}

		public void RemoveEvent(WW2TEvent e)
		{
			eventQueue.Remove(e);
			ww2t.Remove(e);
		}
				
		public List<WW2TEvent> GetEventQueue()
		{
			if(eventQueue==null) {
				eventQueue = new List<WW2TEvent>();
			}
			return eventQueue;
		}

		private void GatherLOSBetweenUnits(string side)
		{
			// Recomputes LOS for each unit of one side; each call also updates the enemy side's
			// lists.
			foreach(Unit attUnit in unitsByOwner[side]) {
				UpdateLOSUnit(attUnit);
			}
		}

		private void AddLOSUnit(Unit unit)
		{
			losBetweenUnits.Add(unit,new List<LOSUnit>());
		}

		private void RemoveLOSUnit(Unit unit, bool fromLOSOnly=false)
		{
			// A probe with a false hindrance flag is removed from each partner's list through
			// LOSUnit equality. A partner with no cache entry raises KeyNotFoundException, which
			// is logged and skipped. fromLOSOnly keeps the unit's key with an empty list;
			// otherwise the key is dropped.
			LOSUnit myLOSUnit = new LOSUnit(unit,false);
			foreach(LOSUnit enemyLOSUnit in losBetweenUnits[unit].ToArray()) {
				try{
					losBetweenUnits[enemyLOSUnit.unit].Remove(myLOSUnit);
				}
				catch(System.Collections.Generic.KeyNotFoundException exc) {
					Game.DefNull(exc);
					Debug.Log("KNF exc enemyUnit "+enemyLOSUnit.unit.id+" unit "+unit.id);
				}
			}
			if(fromLOSOnly) {
				losBetweenUnits[unit].Clear();
			}
			else {
				losBetweenUnits.Remove(unit);
			}
		}

		public void UpdateLOSUnit(Unit unit)
		{
			
			// Does nothing until gathering is switched on. An off-board unit ends with an empty
			// list. An onboard unit is checked against every onboard enemy, and each visible pair
			// is recorded in both directions, flagged as hindered when hindranceDRM > 0.
			if(gatherLOSBetweenUnits) {
				RemoveLOSUnit(unit,true);

				if(unit.IsOnboard()) {
					List<LOSUnit> lUL = new List<LOSUnit>();
					foreach(Unit enemyUnit in unitsByOwner[GetOtherSide(unit.owner)]) {
						if(enemyUnit.IsOnboard()) {
							LineOfSight losOfsLocated = new LineOfSight(ww2t, unit.location, enemyUnit.location);
							if(losOfsLocated.hasLOS) {
								lUL.Add(new LOSUnit(enemyUnit,losOfsLocated.hindranceDRM>0));
								losBetweenUnits[enemyUnit].Add(new LOSUnit(unit,losOfsLocated.hindranceDRM>0));
							}
						}
					}
					
					losBetweenUnits[unit] = lUL;
				}
			}
		}
		
		public List<LOSUnit> GetListOfUnitsInLOSOf(Unit u)
		{
			// Throws KeyNotFoundException for a unit that has no cache entry.
			return losBetweenUnits[u];
		}
		
		public bool IsLOSBetweenUnitsWithHindrance(Unit a, Unit b)
		{
			bool hasBetweenLOSHindrance = false;
			
			// False when a has no entry or b is not in a's list; otherwise it returns the stored
			// hindrance flag.
			if(losBetweenUnits.ContainsKey(a)) {
				LOSUnit bT = new LOSUnit(b,false);
				int bI = losBetweenUnits[a].IndexOf(bT);
				if(bI>=0) {
					hasBetweenLOSHindrance = losBetweenUnits[a][bI].isLOSWithHindrance;
				}
			}
			return hasBetweenLOSHindrance;
		}
	
		public bool HasUnitLOSToUnit(Unit a, Unit b)
		{
			bool hasLOS = false;
			if(losBetweenUnits.ContainsKey(a)) {
				hasLOS = losBetweenUnits[a].Contains(new LOSUnit(b,false));
			}
			return hasLOS;
		}	

		public Dictionary<int, LocControl>	GetLocationControlList()
		{
			// Returns the live dictionary, which is null before IsInitialized.
			return locationControlByLocationID;
		}		
}

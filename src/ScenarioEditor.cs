/*
 * Runs the scenario editor mode, keeping the scenario being edited in ww2t.scenario. The scenario
 * is registered with ww2t when it is loaded and unregistered when it is closed or the editor is
 * removed. Each Command_ method handles one editor command: it reads the current selection for the
 * given actor and then adds, removes or changes counters and setup areas in that scenario. New
 * units are built from national capability chart entries, and the concrete class is chosen by
 * comparing a type-name string with typeof(...).ToString(). Thin wrapper commands pass in the
 * matching name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScenarioEditor : AbstractFact {
	public ScenarioEditor(WW2T ww2t_) : base () {
		ww2t = ww2t_;
		priority = 25;
	}
	
	/// <summary>
	/// Gives GUI control to the engine actor, hides the close combat inspector and shows the editor
	/// menu, whether or not a scenario is loaded.
	/// </summary>
	public override void IsInitialized() {
		base.IsInitialized();
		ww2t.guiActor = WW2T.ACTOR_ENGINE;
		vM.closeCombatInspector.SetActive(false);
		vM.Display("EnableScenarioEditorMenu");
		vM.Log("Scenario Editor opened");
	}
	
	/// <summary>
	/// Unregisters and drops the edited scenario, the same way Command_CloseScenario does, but
	/// leaves the menus alone.
	/// </summary>
	public override void Remove() {
		ww2t.Remove(ww2t.scenario);
		ww2t.scenario = null;
		vM.Log("Scenario Editor closed");
	}

	public void Command_CloseScenario(string actor) {
		ww2t.Remove(ww2t.scenario);
		ww2t.scenario = null;
		vM.Display("EnableScenarioEditorMenu");
	}
	
	public void Command_SelectScenario(string actor) {
		vM.fileInspector.SetActive(true);
		vM.Display("EnableScenarioLoadMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_SCENARIOS] });
	}

	/// <summary>
	/// Replaces the edited scenario only if loading succeeds. The old scenario is unregistered
	/// before the new one is registered, so ww2t never holds both. On failure the file inspector
	/// stays open. The md5 filled in by the loader is not used here.
	/// </summary>
	public void Command_LoadScenario(string actor, string filename) {
		string md5 = string.Empty;
		Scenario scenario = Scenario.LoadScenario(filename, vM, ref md5, Game.CONFIG[Game.CONFIG_DIR_SCENARIOS]);
		if (scenario != null) {
			ww2t.Remove(ww2t.scenario);
			ww2t.scenario = scenario;
			ww2t.Add(ww2t.scenario);
			vM.fileInspector.SetActive(false);
			vM.Display("EnableScenarioEditorLoadedMenu");
		}	
	}

	public void Command_SaveScenario(string actor) {
		string md5 = string.Empty;
		Scenario.SaveScenario(ww2t.scenario, Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], ww2t.scenario.name, vM, ref md5);
	}
	
	/// <summary>
	/// The scenario's name is changed before saving, so a later Command_SaveScenario writes to this
	/// new file name.
	/// </summary>
	public void Command_SaveScenarioAs(string actor, string filename) {
		string md5 = string.Empty;
		ww2t.scenario.name = filename;
		Scenario.SaveScenario(ww2t.scenario, Game.CONFIG[Game.CONFIG_DIR_SCENARIOS], filename, vM, ref md5);
	}
	
	/// <summary>
	/// A setup area needs at least one selected hex. It covers every location the selection returns
	/// for the actor.
	/// </summary>
	public void Command_AddSetupArea(string actor) {
		if (ww2t.selection.IsAttackerHexSelected()) {
			SetupArea sa = new SetupArea(ww2t.selection.GetLocations(actor));
			ww2t.scenario.AddCounter(sa);
		} else {
			vM.Log("No Location(s) selected", Game.LOG_TYPE_ERROR);
		}
	}
	
	/// <summary>
	/// Besides removing the area, every PlayerCounter whose setup condition points at the removed
	/// area's id is reset to the default condition and refreshed. This keeps counters from
	/// referring to an area that no longer exists.
	/// </summary>
	public void Command_RemoveSetupArea(string actor) {
		SetupArea sa = ww2t.selection.GetSetupArea(actor);
		if (sa != null) {
			ww2t.scenario.RemoveCounter(sa);
			ww2t.selection.DeselectAllSetupAreas(actor);
			// deassign removed SetupArea from any PlayerCounter
			foreach (Counter c in ww2t.scenario.counters) {
				if (c.Is(typeof(PlayerCounter))) {
					PlayerCounter pc = (PlayerCounter) c;
					if (pc.setupCondition.setupAreaID == sa.id) {
						pc.setupCondition = SetupCondition.DEFAULT();	
						pc.Refresh();
					}
				}
			}
		} else {
			vM.Log("No SetupArea selected", Game.LOG_TYPE_ERROR);
		}
	}
	
	/// <summary>
	/// points_ goes through int.Parse, so text that is not a whole number throws before the area is
	/// changed.
	/// </summary>
	public void Command_SetConcealmentPoints(string actor, string points_) {
		SetupArea sa = ww2t.selection.GetSetupArea(actor);
		if (sa != null) {
			int points = int.Parse(points_);
			sa.concealmentPoints = points;
			sa.Refresh();
			vM.Log("Set Concealment Points of Setup Area to : " + points);
		} else {
			vM.Log("Select a Setup Area", Game.LOG_TYPE_ERROR);
		}
	}
	
	/// <summary>
	/// The same turn, phase and setup area id are written into the setup condition of every
	/// selected PlayerCounter. A setup area and at least one counter must both be selected, or
	/// nothing changes.
	/// </summary>
	public void Command_AssignSetupCondition(string actor, string turn, string phase) {
		SetupArea sa = ww2t.selection.GetSetupArea(actor);
		if (sa != null && ww2t.selection.GetPlayerCounters(actor).Count > 0) {
			foreach (PlayerCounter pc in ww2t.selection.GetPlayerCounters(actor)) {
				pc.setupCondition.setupAreaID = sa.id;
				pc.setupCondition.turn = int.Parse(turn);
				pc.setupCondition.phase = int.Parse(phase);				
			}
			vM.Log("Assigned Turn, Phase, SetupArea # to PlayerCounters: " + turn + ", " + phase + ", " + sa.id);
		} else {
			vM.Log("No SetupArea or Player Counter(s) selected", Game.LOG_TYPE_ERROR);
		}
	}

	/// <summary>
	/// Shared by Command_AddSquad and Command_AddHalfSquad. The location id must exist on the map.
	/// If type names neither Squad nor HalfSquad, no unit is added, but the inspection view is
	/// still refreshed.
	/// </summary>
	public void Command_AddMMC(string actor, string nationality_, string owner_, string clazz_, string type, string variant_, string locationID_) {
		int locationID = int.Parse(locationID_);
		Location loc = ww2t.map.GetLocationByID(locationID);
		if (loc != null) {
			MMCCapability mmcc = ww2t.nationalCapabilitiesChart.GetMMCCapability(nationality_, clazz_, type, variant_);
			Infantry mmc = null;
			// typeof(T).ToString() gives the type's full name, so the caller must pass exactly
			// that string. The wrapper commands do this for you.
			if (type == typeof(Squad).ToString()) {
				mmc = new Squad(nationality_, owner_, mmcc, locationID);
			} else if (type  == typeof(HalfSquad).ToString()) {
				mmc = new HalfSquad(nationality_, owner_, mmcc, locationID);
			}
			if (mmc != null) {
				ww2t.scenario.AddCounter(mmc);
				vM.Log("Unit #" + mmc.id + "(" + type + " " + mmcc.fp + "-" + mmcc.range + "-" + mmcc.morale + ") added");
			}
			ww2t.inspection.Refresh();
		} else {
			vM.Log("Location or hex not found", Game.LOG_TYPE_ERROR);
		}
	}
	
	public void Command_AddSquad(string actor, string nationality_, string owner_, string clazz_, string variant_, string locationID_) {
		Command_AddMMC(actor, nationality_, owner_, clazz_, typeof(Squad).ToString(), variant_, locationID_);	
	}
	
	public void Command_AddHalfSquad(string actor, string nationality_, string owner_, string clazz_, string variant_, string locationID_) {
		Command_AddMMC(actor, nationality_, owner_, clazz_, typeof(HalfSquad).ToString(), variant_, locationID_);	
	}

	/// <summary>
	/// Works like Command_AddMMC for single-man counters. Only the Leader type name creates a
	/// counter; any other name adds nothing.
	/// </summary>
	public void Command_AddSMC(string actor, string nationality_, string owner_, string type, string morale_, string leadershipDRM_, string locationID_) {
		int locationID = int.Parse(locationID_);
		Location loc =  ww2t.map.GetLocationByID(locationID);
		if (loc != null) {
			SMCCapability smcc = ww2t.nationalCapabilitiesChart.GetSMCCapability(nationality_, type, morale_, leadershipDRM_);
			SMC smc = null;
			if (type == typeof(Leader).ToString()) {
				smc = new Leader(nationality_, owner_, smcc, locationID);
			} 
			if (smc != null) {
				ww2t.scenario.AddCounter(smc);
				vM.Log("Unit #" + smc.id + "(" + type + " " + smcc.morale + "-" + smcc.leadershipDRM + ") added");
			}
			ww2t.inspection.Refresh();		
		} else {
			vM.Log("Location or hex not found", Game.LOG_TYPE_ERROR);
		}
	}
	
	public void Command_AddLeader(string actor, string nationality_, string owner_, string morale_, string leadershipDRM_, string locationID_) {
		Command_AddSMC(actor, nationality_, owner_, typeof(Leader).ToString(), morale_, leadershipDRM_, locationID_);
	}
	
	/// <summary>
	/// Five support weapon types are recognised here, while wrapper commands exist only for the
	/// three machine guns. Flamethrowers and demolition charges must be added through this command
	/// with their full type names.
	/// </summary>
	public void Command_AddSW(string actor, string nationality_, string owner_, string type, string variant_, string locationID_) {
		int locationID = int.Parse(locationID_);
		Location loc =  ww2t.map.GetLocationByID(locationID);
		if (loc != null) {
			SWCapability swc = ww2t.nationalCapabilitiesChart.GetSWCapability(nationality_, type, variant_);
			SupportWeapon sw = null;
			if (type == typeof(LightMachineGun).ToString()) {
				sw = new LightMachineGun(nationality_, owner_, swc, locationID);
			} else if (type == typeof(MediumMachineGun).ToString()) {
				sw = new MediumMachineGun(nationality_, owner_, swc, locationID);
			} else if (type == typeof(HeavyMachineGun).ToString()) {
				sw = new HeavyMachineGun(nationality_, owner_, swc, locationID);
			} else if (type == typeof(Flamethrower).ToString()) {
				sw = new Flamethrower(nationality_, owner_, swc, locationID);
			} else if (type == typeof(DemolitionCharge).ToString()) {
				sw =  new DemolitionCharge(nationality_, owner_, swc, locationID);
			}
			if (sw != null) {
				ww2t.scenario.AddCounter(sw);
				vM.Log("SW #" + sw.id + "(" + type + " " + swc.fp + "-" + swc.range + ") added");
			}
			ww2t.inspection.Refresh();
		} else {
			vM.Log("Location or hex not found", Game.LOG_TYPE_ERROR);
		}
		
	}
	
	public void Command_AddLightMachineGun(string actor, string nationality_, string owner_, string variant_, string locationID_) {
		Command_AddSW(actor, nationality_, owner_, typeof(LightMachineGun).ToString(), variant_, locationID_);	
	}
	
	public void Command_AddMediumMachineGun(string actor, string nationality_, string owner_, string variant_, string locationID_) {
		Command_AddSW(actor, nationality_, owner_, typeof(MediumMachineGun).ToString(), variant_, locationID_);		
	}
	
	public void Command_AddHeavyMachineGun(string actor, string nationality_, string owner_, string variant_, string locationID_) {
		Command_AddSW(actor, nationality_, owner_, typeof(HeavyMachineGun).ToString(), variant_, locationID_);		
	}
	
	/// <summary>
	/// Acts only when exactly two counters are selected. One is taken as the support weapon and the
	/// other as the infantry carrying it. The weapon is recovered by that infantry and moved to its
	/// location. If the pair is not one of each kind, nothing is assigned.
	/// </summary>
	public void Command_AssignSW(string actor) {
		if (ww2t.selection.GetPlayerCounters(actor).Count == 2) {
			SupportWeapon sw = null;
			Infantry m = null;
			foreach (PlayerCounter counter in ww2t.selection.GetPlayerCounters(ww2t.scenario.attacker)) {
				if (counter.Is(typeof(SupportWeapon))) {
					sw = (SupportWeapon) counter;
				} else if (counter.Is(typeof(Infantry))) {
					m = (Infantry) counter;
				}
			}
			if (sw != null && m != null) {
				sw.RecoverByInfantry(m);
				sw.SetLocation(m.location);
			}
			ww2t.inspection.Refresh();
		}
	}
	
	/// <summary>
	/// Units leave play through RemoveFromPlay. Any other counter is removed from the scenario
	/// directly. An unknown id does nothing.
	/// </summary>
	public void Command_RemoveCounterByID(string actor, int counterID) {
		Counter c = ww2t.scenario.GetCounterByID(counterID);
		if (c != null && c.Is(typeof(Unit))) {
			((Unit) c).RemoveFromPlay();
		} else if (c != null) {
			ww2t.scenario.RemoveCounter(c);
		}		
	}
	
	public void Command_RemoveCounter(string actor) {
		// The loop runs over an array copy of the selection, so deselecting counters inside it
		// does not change the collection being looped over.
		foreach (PlayerCounter counter in ww2t.selection.GetPlayerCounters(actor).ToArray()) {
			ww2t.selection.DeselectCounterOnRemove(counter);
			if (counter.Is(typeof(Unit))) {
				((Unit) counter).RemoveFromPlay();
			} else {
				ww2t.scenario.RemoveCounter(counter);
			}
		}
		ww2t.inspection.Refresh();
	}
	
	/// <summary>
	/// If hexes of the attacking side are selected, the selection menu is shown. If nothing at all
	/// is selected, the plain editor menu comes back. In any other case the menu stays as it is.
	/// </summary>
	public void Command_SelectHex(string actor, string x_, string y_) {
		if (ww2t.selection.IsAttackerHexSelected()) {
			vM.Display("EnableScenarioEditorSelectionMenu");
		} else if (ww2t.selection.GetPlayerCounters(ww2t.scenario.attacker).Count == 0) {
			vM.Display("EnableScenarioEditorMenu");
		}
	}
	
	/// <summary>
	/// Mirrors Command_SelectHex, with selected counters checked first.
	/// </summary>
	public void Command_SelectCounter(string actor, string id_) {
		if (ww2t.selection.GetPlayerCounters(ww2t.scenario.attacker).Count > 0) {
			vM.Display("EnableScenarioEditorSelectionMenu");
		} else if (!ww2t.selection.IsAttackerHexSelected()) {
			vM.Display("EnableScenarioEditorMenu");
		}
	}
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

// WW2T. The engine: the registry of facts and the command bus.
// Do(actor, "X", params) calls Command_X(actor, params) of every registered fact, in ascending priority,
// until one of them sets stopExecution. A command is a text line in Command's field order
// (index actor action isLogged doSendOverNetwork isShownInLog params...), written to the log file
// and sent to the other player.
public class WW2T : AbstractFact {
  public static string ACTOR_ATTACKER = Scenario.SCENARIO_ATTACKER;
  public static string ACTOR_DEFENDER = Scenario.SCENARIO_DEFENDER;
  public static string ACTOR_BOTH = "both";
  public static string ACTOR_ENGINE = "engine";
  public static int DONT_INCREASE_COMMAND_INDEX = -1;
  public static int SELECT_COMMAND_INDEX = -2;

  public Game game;
  public string guiActor;
  public WW2TMode ww2tmode;
  public bool stopExecution;
  public bool isLogReadFromDisk;

  public Scenario scenario;
  public ScenarioPlayer scenarioPlayer;
  public Map map;
  public Match match;
  public Selection selection;
  public Inspection inspection;
  public Dice dice;
  public TerrainChart terrainChart;
  public NationalCapabilitiesChart nationalCapabilitiesChart;
  public WebService webService;
  public MapEditor mapEditor;
  public ScenarioEditor scenarioEditor;

  private HashSet<Fact> facts = new HashSet<Fact>();
  private Dictionary<string, List<FactDispatcher>> methods = new Dictionary<string, List<FactDispatcher>>();
  private StreamWriter logWriter;
  private Coroutine logReader;

  public WW2T(Game game_) {
    game = game_;
  }

  public bool isLogWrittenToDisk {
    get { return logWriter != null; }
  }

  public InfantryFireTable infantryFireTable {
    get { return scenarioPlayer != null ? scenarioPlayer.ift : null; }
  }

  public override void IsInitialized() {
    guiActor = ACTOR_ENGINE;
    ww2tmode = WW2TMode.None;
    selection = new Selection(this);
    Add(selection);
    inspection = new Inspection();
    Add(inspection);
    dice = new Dice();
    Add(dice);
    terrainChart = TerrainChart.LoadChart(vM);
    Add(terrainChart);
    nationalCapabilitiesChart = NationalCapabilitiesChart.LoadChart(vM);
    Add(nationalCapabilitiesChart);
    webService = new WebService();
    Add(webService);
  }

  // %%%%% Registry %%%%%
  public void Add(Fact f) {
    if (f == null || facts.Contains(f)) {
      return;
    }
    facts.Add(f);
    foreach (MethodInfo mI in f.GetType().GetMethods()) {
      if (mI.Name.StartsWith("Command_")) {
        List<FactDispatcher> fds;
        if (!methods.TryGetValue(mI.Name, out fds)) {
          fds = new List<FactDispatcher>();
          methods.Add(mI.Name, fds);
        }
        fds.Add(new FactDispatcher(f, mI));
      }
    }
    f.Initialize(this);
  }

  public void Remove(Fact f) {
    if (f == null || !facts.Remove(f)) {
      return;
    }
    foreach (List<FactDispatcher> fds in methods.Values) {
      fds.RemoveAll(fd => fd.GetFactInterface() == f);
    }
    f.Remove();
  }

  // %%%%% Command bus %%%%%
  public bool Do(string actor, string action, params object[] paras) {
    return Do(actor, action, paras, true, true, true);
  }

  public bool Do(string actor, string action, object[] paras, bool isLogged, bool doSendOverNetwork, bool isShownInLog) {
    return Do(scenario != null ? scenario.commandIndex : 0, actor, action, paras, isLogged, doSendOverNetwork, isShownInLog);
  }

  public bool Do(int commandIndex, string actor, string action, object[] paras, bool isLogged, bool doSendOverNetwork, bool isShownInLog) {
    if (paras == null) {
      paras = new object[0];
    }
    string line = CommandLine(commandIndex, actor, action, isLogged, doSendOverNetwork, isShownInLog, paras);
    if (isLogged) {
      LogToDisk(line);
    }
    if (doSendOverNetwork && ww2tmode == WW2TMode.Scenario && game.net.netSync != null && game.net.isConnected) {
      game.net.netSync.SendCommand(line);
    }
    if (isShownInLog) {
      vM.Log(actor + ": " + string.Join(" ", new object[] { action }.Concat(paras)), Game.LOG_TYPE_COMMAND);
    }
    bool result = Dispatch(actor, action, paras);
    if (commandIndex >= 0 && isLogged && ww2tmode == WW2TMode.Scenario && scenario != null) {
      scenario.commandIndex++;
    }
    return result;
  }

  // CommandLine. A command as a text line, in Command's field order.
  private static string CommandLine(int commandIndex, string actor, string action, bool isLogged, bool doSendOverNetwork, bool isShownInLog, object[] paras) {
    return string.Join(" ", new object[] { commandIndex, actor, action, isLogged, doSendOverNetwork, isShownInLog }.Concat(paras));
  }

  private bool Dispatch(string actor, string action, object[] paras) {
    List<FactDispatcher> fds;
    if (!methods.TryGetValue("Command_" + action, out fds)) {
      vM.Log("Unknown command: " + action, Game.LOG_TYPE_ERROR);
      return false;
    }
    // a snapshot: commands add and remove facts while they run
    List<FactDispatcher> calls = fds.Where(fd => fd.GetMethodInfo().GetParameters().Length == paras.Length + 1)
      .OrderBy(fd => fd.GetFactInterface().GetPriority()).ToList();
    if (calls.Count == 0) {
      // the surplus words of a typed line go into the last string parameter (e.g. a message)
      calls = fds.Where(fd => fd.GetMethodInfo().GetParameters().Length > 1 && fd.GetMethodInfo().GetParameters().Length <= paras.Length
        && fd.GetMethodInfo().GetParameters().Last().ParameterType == typeof(string))
        .OrderBy(fd => fd.GetFactInterface().GetPriority()).ToList();
    }
    if (calls.Count == 0) {
      vM.Log("Wrong number of parameters for " + action, Game.LOG_TYPE_ERROR);
      return false;
    }
    bool outerStopExecution = stopExecution;
    stopExecution = false;
    bool result = false;
    foreach (FactDispatcher fd in calls) {
      if (!facts.Contains(fd.GetFactInterface())) {
        continue;
      }
      try {
        result |= fd.Call(Arguments(fd.GetMethodInfo().GetParameters(), actor, paras));
      } catch (Exception e) {
        Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
        vM.Log(action + " failed: " + inner.Message, Game.LOG_TYPE_ERROR);
        Debug.LogError(inner.ToString());
      }
      if (stopExecution) {
        break;
      }
    }
    stopExecution = outerStopExecution;
    return result;
  }

  private static object[] Arguments(ParameterInfo[] pIs, string actor, object[] paras) {
    object[] args = new object[pIs.Length];
    args[0] = actor;
    for (int i = 1; i < pIs.Length; i++) {
      object p = i == pIs.Length - 1 && paras.Length > pIs.Length - 1 ? string.Join(" ", paras.Skip(i - 1)) : paras[i - 1];
      Type t = pIs[i].ParameterType;
      if (p == null || t.IsInstanceOfType(p)) {
        args[i] = p;
      } else if (t == typeof(string)) {
        args[i] = Convert.ToString(p, CultureInfo.InvariantCulture);
      } else {
        args[i] = Convert.ChangeType(p, t, CultureInfo.InvariantCulture);
      }
    }
    return args;
  }

  public void ParseNetworkCommandString(string line) {
    Command c = new Command(line.TrimEnd('\r', '\n').Split(' '));
    if (c.hasParsingError) {
      vM.Log("Could not parse command: " + line, Game.LOG_TYPE_ERROR);
    } else {
      Do(c.index, c.actor, c.action, c.methodParametersOnly, c.isLogged, Net.DONT_SEND_OVER_NETWORK, c.isShownInLog);
    }
  }

  public Counter GetCounterByID(int id) {
    return scenario != null ? scenario.GetCounterByID(id) : null;
  }

  public void PlaySound(int id) {
    game.PlaySound(id);
  }

  // %%%%% Modes %%%%%
  public void Command_OpenMapEditor(string actor) {
    if (ww2tmode == WW2TMode.None) {
      ww2tmode = WW2TMode.MapEditor;
      mapEditor = new MapEditor(this);
      Add(mapEditor);
    }
  }

  public void Command_CloseMapEditor(string actor) {
    if (ww2tmode == WW2TMode.MapEditor) {
      Remove(mapEditor);
      mapEditor = null;
      CloseMode();
    }
  }

  public void Command_OpenScenarioEditor(string actor) {
    if (ww2tmode == WW2TMode.None) {
      ww2tmode = WW2TMode.ScenarioEditor;
      scenarioEditor = new ScenarioEditor(this);
      Add(scenarioEditor);
    }
  }

  public void Command_CloseScenarioEditor(string actor) {
    if (ww2tmode == WW2TMode.ScenarioEditor) {
      Remove(scenarioEditor);
      scenarioEditor = null;
      CloseMode();
    }
  }

  public void Command_OpenScenarioPlayer(string actor) {
    if (ww2tmode == WW2TMode.None) {
      ww2tmode = WW2TMode.ScenarioPlayer;
      scenarioPlayer = new ScenarioPlayer(this);
      Add(scenarioPlayer);
    }
  }

  public void CloseScenarioPlayer() {
    if (scenarioPlayer == null) {
      return;
    }
    if (scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_LAN || scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
      game.net.StopNetwork();
      game.net.isConnected = false;
      game.net.SetNetSync(null);
    }
    if (isLogReadFromDisk) {
      game.StopCoroutine(logReader);
      isLogReadFromDisk = false;
    }
    StopLogFile(ACTOR_ENGINE);
    Remove(scenarioPlayer);
    scenarioPlayer = null;
    match = null;
    stopExecution = true;
    vM.Display("ResetEvents");
    vM.Display("HideEventPanel");
    CloseMode();
  }

  private void CloseMode() {
    Remove(map);
    map = null;
    scenario = null;
    selection.Clear();
    inspection.Clear();
    guiActor = ACTOR_ENGINE;
    ww2tmode = WW2TMode.None;
    game.SetGameMode(GameMode.None);
  }

  // %%%%% Log file %%%%%
  public void StartLogFile(string fileName) {
    if (isLogReadFromDisk) {
      vM.Log("A log is currently read from disk, wait until it is read", Game.LOG_TYPE_ERROR);
      return;
    }
    logWriter = new StreamWriter(Path.Combine(Game.CONFIG[Game.CONFIG_DIR_LOG], fileName));
    logWriter.AutoFlush = true;
    LogToDisk(CommandLine(DONT_INCREASE_COMMAND_INDEX, ACTOR_ENGINE, "SetRandomSeed", true, false, false, new object[] { UnityEngine.Random.seed }));
  }

  public void StopLogFile(string actor) {
    if (logWriter != null) {
      logWriter.Close();
      logWriter = null;
    }
  }

  public void LogToDisk(string line) {
    if (logWriter != null) {
      logWriter.WriteLine(line);
    }
  }

  public void CleanUpLogOnDestroy() {
    StopLogFile(ACTOR_ENGINE);
  }

  public void ReadLogFileTimed(string actor, string fileName, string deltaSeconds) {
    string path = Path.Combine(Game.CONFIG[Game.CONFIG_DIR_LOG], fileName);
    if (!File.Exists(path)) {
      vM.Log("Log file not found: " + fileName, Game.LOG_TYPE_ERROR);
      return;
    }
    if (isLogReadFromDisk) {
      vM.Log("A log is currently read from disk, wait until it is read", Game.LOG_TYPE_ERROR);
      return;
    }
    isLogReadFromDisk = true;
    logReader = game.StartCoroutine(ReadLogFile(File.ReadAllLines(path), float.Parse(deltaSeconds, CultureInfo.InvariantCulture)));
  }

  private IEnumerator ReadLogFile(string[] lines, float deltaSeconds) {
    foreach (string line in lines) {
      if (line.Trim() != string.Empty && !line.StartsWith(Game.CONFIG_COMMENT)) {
        yield return new WaitForSeconds(deltaSeconds);
        ParseNetworkCommandString(line);
      }
    }
    isLogReadFromDisk = false;
    vM.Log("Log file read");
  }
}

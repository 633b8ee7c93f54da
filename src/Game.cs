/*
 * Acts as the persistent root object that builds the game's managers, wires the UI panels to them
 * and holds shared static helpers. Initialize reads the directory configuration into the static
 * CONFIG, initializes GameState, and creates WW2T, InputManager and ViewManager. It then finds
 * each panel's GameObject, cross-links the panel's view and input components and registers them
 * with the two managers. The one-time setup is guarded by isInitialized, while enabling input and
 * choosing the game mode run on every call. The static helpers cover UTF-8 XML (de)serialization,
 * MD5 hex digests, random seeds and sizing sprites to UI rectangles, and the sound and music
 * toggles persist through PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

using System.Security.Cryptography;

public class Game : MonoBehaviour {

  // Layers - see http://docs.unity3d.com/Documentation/ScriptReference/Physics.Raycast.html
  public static int LAYER_MASK_UI = 5;
  public static int LAYER_MASK_RAYCASTEABLE = 8;
  public static int LAYER_MASK_MAP_TERRAIN = 10;
  public static int LAYER_MASK_MAP_COUNTER = 11;
  public static int LAYER_MASK_PLAYER_COUNTER = 12;
  public static int LAYER_MASK_INSPECTOR_COUNTER = 13;
  public static int LAYER_MASK_MAP_COLLIDER = 14;

  // Sorting Layers - see http://docs.unity3d.com/ScriptReference/Renderer-sortingLayerName.html
  public static int SORTING_LAYER_UI = 1;

  // Prefabs
  public GameObject spritePrefab;
  public GameObject mmcPrefab;
  public GameObject leaderPrefab;
  public GameObject supportWeaponPrefab;
  public GameObject counterFlagPrefab;
  public GameObject mapInputPrefab;
  public GameObject mapViewPrefab;
  public GameObject scenarioDescriptionDialogPrefab;
  public GameObject residualFirepowerPrefab;
  public GameObject smokeGrenadePrefab;
  public GameObject setupAreaPrefab;
  public Material[] spriteMaterials;
  public GameObject[] terrainColliderSpriteBuildingWoodPrefabs;
  public GameObject[] terrainColliderSpriteBuildingStonePrefabs;
  public GameObject[] terrainColliderSpriteGrainPrefabs;
  public GameObject[] terrainColliderSpriteWoodPrefabs;
  public GameObject[] terrainColliderSpriteTerrainPrefabs;

  // Version
  public const string VERSION = "v0.1.61a";

  // Config
  public static Dictionary<string, string> CONFIG;
  public static string CONFIG_EMPTY = string.Empty;
  public static string CONFIG_COMMENT = "#";
  public static string CONFIG_DIR = "dir";
  public static string CONFIG_DIR_CHARTS = "charts";
  public static string CONFIG_DIR_SCENARIOS = "scenarios";
  public static string CONFIG_DIR_MAPS = "maps";
  public static string CONFIG_DIR_LOG = "logs";
  public static string CONFIG_DIR_AUTOSAVE = "autosave";
  public static string CONFIG_DIR_MATCHES = "matches";

public TextAsset configAsset;

  // Game play preferences
  public bool isSoundOn = false;
  public bool isMusicOn = false;

public AudioClip[] audioClips;

  // Game state
  public GameState state;
  public GameInput gameInput;

  public bool isInitialized = false;

  private Image clearBackgroundImage;

  // Managers
  public InputManager iM;
  public ViewManager vM;
  public WW2T ww2t;
  public Net net;

  // PlayerPrefs 
  public static string PLAYER_PREF_USER_NAME = "username";
  public static string PLAYER_PREF_SESSION_ID = "session_id";

  AudioSource sounds;
  AudioSource music;

  // global variables

 public static float INSPECTOR_VIEW_Z_POS;
 public static int SORTING_LAYER_DEFAULT = 0;
 public static int LOG_TYPE_COMMAND = 0;
 public static int LOG_TYPE_INFO = 1;
 public static int LOG_TYPE_ERROR = 2;
 public static int LOG_TYPE_MESSAGE = 3;

  public Game() {
  }

  void Awake() {
    // Keeps this object, and so the managers it holds, alive across scene loads; the isInitialized
    // guard in Initialize keeps a later call from building them twice.
    DontDestroyOnLoad(gameObject);
  }

  // this starts a new game
  public void Initialize(GameMode m) {
    // Only initialize once
    if (!isInitialized) {

      // configure the runtime local directories
      CONFIG = new Dictionary<string, string>();
      // Runs before vM is created below, so on this first pass a missing config file is reported
      // through Debug.LogError rather than the view manager, unless vM was set beforehand.
      ReadConfigFile();

      // Get the state of the game and initialize it
      state = GetComponent<GameState>();
      state.Initialize(this);

      // Get the input source (single instance)
      gameInput = GetComponent<GameInput>();

      // Get the actors of the game
      ww2t = new WW2T(this);
      // WW2T is created first because InputManager takes it as a constructor argument; the line
      // after ViewManager hands the WW2T object to its own Add.
      iM = new InputManager(this, gameInput, ww2t);
      vM = new ViewManager(this);
      ww2t.Add(ww2t);

      //the photon shit
      net = GetComponent<Net>();
      net.Initialize(this);

      // Tool bar
      GameObject setupToolBarGOUI = GameObject.Find("Canvas/Layout/ToolBarNew");
      // Each panel block follows the same steps: find the GameObject by hierarchy path, fetch its
      // view and input components, link them to each other, then register the input with iM and
      // the view with vM. If a path does not match, Find returns null and the next GetComponent
      // call throws.
      ToolBarView toolBarView = setupToolBarGOUI.GetComponent<ToolBarView>();
      ToolBarInput toolBarInput = setupToolBarGOUI.GetComponent<ToolBarInput>();
      toolBarInput.SetToolBarView(toolBarView);
      toolBarView.SetToolBarInput(toolBarInput);
      iM.AddInput(toolBarInput);
      vM.AddView(toolBarView);

      // Info bar
      setupToolBarGOUI = GameObject.Find("Canvas/Layout/Panel InfoBar/InfoBar");
      InfoBarView infoBarView = setupToolBarGOUI.GetComponent<InfoBarView>();
      InfoBarInput infoBarInput = setupToolBarGOUI.GetComponent<InfoBarInput>();
      infoBarInput.SetInfoBarView(infoBarView);
      infoBarView.SetInfoBarInput(infoBarInput);
      iM.AddInput(infoBarInput);
      vM.AddView(infoBarView);

      // Game bar
      setupToolBarGOUI = GameObject.Find("Canvas/Layout/GameBar");
      GameBarView gameBarView = setupToolBarGOUI.GetComponent<GameBarView>();
      GameBarInput gameBarInput = setupToolBarGOUI.GetComponent<GameBarInput>();
      gameBarInput.SetGameBarView(gameBarView);
      gameBarView.SetGameBarInput(gameBarInput);
      iM.AddInput(gameBarInput);
      vM.AddView(gameBarView);

      // Console
      GameObject consoleTMP = GameObject.Find("Canvas/Layout/Center/Right/Console");
      ConsoleViewNew consoleView = consoleTMP.GetComponent<ConsoleViewNew>();
      ConsoleInputNew consoleInput = consoleTMP.GetComponent<ConsoleInputNew>();
      consoleInput.SetConsoleView(consoleView);
      consoleView.SetConsoleInput(consoleInput);
      iM.AddInput(consoleInput);
      vM.AddView(consoleView);

      // File Manager
      consoleTMP = GameObject.Find("/Canvas/Layout/Center/Center/Spacer/File Inspector");
      FileExplorerView fileExplorerView = consoleTMP.GetComponent<FileExplorerView>();
      FileExplorerInput fileExplorerInput = consoleTMP.GetComponent<FileExplorerInput>();
      fileExplorerView.SetFileExplorerInput(fileExplorerInput);
      fileExplorerInput.SetFileExplorerView(fileExplorerView);
      iM.AddInput(fileExplorerInput);
      vM.AddView(fileExplorerView);
      // ViewManager also keeps the panel's GameObject itself, not just the view; the same is done
      // for createMatch, webService, closeCombatInspector and mapToolBar.
      vM.fileInspector = consoleTMP;

      // MatchMaking: Create new Match
      consoleTMP = GameObject.Find("/Canvas/Layout/Center/Center/Spacer/Create Match");
      CreateMatchView createMatchView = consoleTMP.GetComponent<CreateMatchView>();
      CreateMatchInput createMatchInput = consoleTMP.GetComponent<CreateMatchInput>();
      createMatchView.SetCreateMatchInput(createMatchInput);
      createMatchInput.SetCreateMatchView(createMatchView);
      iM.AddInput(createMatchInput);
      vM.AddView(createMatchView);
      vM.createMatch = consoleTMP;

      // Web Service
      consoleTMP = GameObject.Find("/Canvas/Layout/Center/Center/Spacer/Web Service");
      WebServiceView webServiceView = consoleTMP.GetComponent<WebServiceView>();
      WebServiceInput webServiceInput = consoleTMP.GetComponent<WebServiceInput>();
      webServiceView.SetWebServiceInput(webServiceInput);
      webServiceInput.SetWebServiceView(webServiceView);
      iM.AddInput(webServiceInput);
      vM.AddView(webServiceView);
      vM.webService = consoleTMP;

      // Inspector counters
      GameObject inspectorGameObject = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector");
      InspectorCountersView inspectorView = inspectorGameObject.GetComponent<InspectorCountersView>();
      InspectorCountersInput inspectorInput = inspectorGameObject.GetComponent<InspectorCountersInput>();
      inspectorInput.SetInspectorView(inspectorView);
      inspectorView.SetInspectorInput(inspectorInput);
      iM.AddInput(inspectorInput);
      vM.AddView(inspectorView);

      // Inspector hex
      inspectorGameObject = GameObject.Find("Canvas/Layout/Center/Right/Hex Inspector");
      InspectorHexView inspectorViewHex = inspectorGameObject.GetComponent<InspectorHexView>();
      InspectorHexInput inspectorInputHex = inspectorGameObject.GetComponent<InspectorHexInput>();
      inspectorInputHex.SetInspectorView(inspectorViewHex);
      inspectorViewHex.SetInspectorInput(inspectorInputHex);
      iM.AddInput(inspectorInputHex);
      vM.AddView(inspectorViewHex);

      // CC Inspector
      consoleTMP = GameObject.Find("Canvas/Layout/Center/Center/Spacer/Close Combat Inspector");
      CloseCombatAttackView cCView = consoleTMP.GetComponent<CloseCombatAttackView>();
      CloseCombatAttackInput cCInput = consoleTMP.GetComponent<CloseCombatAttackInput>();
      cCInput.SetView(cCView);
      cCView.SetInput(cCInput);
      iM.AddInput(cCInput);
      vM.AddView(cCView);
      vM.closeCombatInspector = consoleTMP;

      // Phase button
      GameObject phaseBarGO = GameObject.Find("Canvas/Layout/Center/Center/Event Panel");
      EventPanelView eventPanelView2D = phaseBarGO.GetComponent<EventPanelView>();
      EventPanelInput eventPanelInput2D = phaseBarGO.GetComponent<EventPanelInput>();
      eventPanelInput2D.SetEventPanelView(eventPanelView2D);
      eventPanelView2D.SetEventPanelInput(eventPanelInput2D);
      iM.AddInput(eventPanelInput2D);
      vM.AddView(eventPanelView2D);

      // MapToolBar
      GameObject mapToolBarGO = GameObject.Find("Canvas/Layout/Center/Center/Panel MapToolBar");
      MapToolBarView mapToolBarView2D = mapToolBarGO.GetComponent<MapToolBarView>();
      MapToolBarInput mapToolBarInput2D = mapToolBarGO.GetComponent<MapToolBarInput>();
      mapToolBarInput2D.SetMapToolBarView(mapToolBarView2D);
      mapToolBarView2D.SetMapToolBarInput(mapToolBarInput2D);
      iM.AddInput(mapToolBarInput2D);
      vM.AddView(mapToolBarView2D);
      vM.mapToolBar = mapToolBarGO;
      // The map tool bar is the only panel deactivated during setup.
      vM.mapToolBar.SetActive(false);

      // Clear Background image
      clearBackgroundImage = GameObject.Find("/Canvas/Layout").GetComponent<Image>();

      Application.targetFrameRate = 60;

//get the audio channel components.
      AudioSource[] tmp = GetComponents<AudioSource>();
      // Only the first AudioSource on this object becomes the effects channel used by PlaySound;
      // the object needs at least one, or this indexing throws.
      sounds = tmp[0];

      isInitialized = true;
    }

    // Outside the once-only block, so input is re-enabled on every call to Initialize, including
    // repeat calls.
    gameInput.enabled = true; // this looks like a sketchy shit but it is a bug fix after paper work, things break on face only. see; http://answers.unity3d.com/questions/1032952/solvedhow-destroy-dont-destroy-when-scene-changes.html

    // Select next phase (if match has been loaded then that phase can be different)
    if (state.gameMode != GameMode.None) {
      SetGameMode(state.gameMode);
    } else {
      SetGameMode(m);
    }
  }

private void ReadConfigFile() {
  // In the editor the config comes from the configAsset text as key=value lines and the value is
  // kept as given. In a build it comes from ww2t_config.txt under Application.dataPath, and only
  // the key is used to build the path.
  if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
    char splitOn = '\n';
    string[] linesArray = configAsset.text.Split(splitOn);
    foreach (string lineUnTrimmed in linesArray) {
      // Blank lines and lines starting with # are skipped.
      if (lineUnTrimmed != Game.CONFIG_EMPTY && !lineUnTrimmed.StartsWith(Game.CONFIG_COMMENT)) {
        string[] dataArray = ParseConfigLine(lineUnTrimmed.Trim());
        string path = dataArray[1].Trim();
        // Dictionary.Add throws ArgumentException on a repeated key, so each key may appear only
        // once in the file.
        Game.CONFIG.Add(dataArray[0].Trim(), path);
      }
    } 
  } else { // desktop
    try {
      using (StreamReader
          sr = new StreamReader(Path.Combine(Application.dataPath, "ww2t_config.txt"))) {
        String line;
        while ((line = sr.ReadLine()) != null)
        {
	  if (line != Game.CONFIG_EMPTY && !line.StartsWith(Game.CONFIG_COMMENT)) {
            string[] dataArray = ParseConfigLine(line.Trim());
            // Example: a line maps=anything gives <dataPath>/fileassets/maps followed by the
            // platform's directory separator.
            string path = Path.Combine(Path.Combine(Application.dataPath, "fileassets"), dataArray[0].Trim()) + Path.DirectorySeparatorChar;
            Game.CONFIG.Add(dataArray[0].Trim(), path);
            GrantDirectoryAccess(path);
	  }
        }
      }
    } catch (FileNotFoundException e) {
      DefNull(e);
      if (vM != null) {
        vM.Log("Couldn't find config file", Game.LOG_TYPE_ERROR);
      } else {
        Debug.LogError("Couldn't find config file");
      }
    }
  }
}

private string[] ParseConfigLine(string line) {
  // Splits on every '=', so index 0 is the key and index 1 is the text up to any second '='. A
  // line with no '=' yields one element, and the caller's dataArray[1] then throws.
  char splitOn = '=';
  return line.Split(splitOn);
}

  public void SetGameMode(GameMode mode) {
    // Only GameMode.None triggers a view change, asking vM to show the main menu; other modes are
    // just stored.
    state.gameMode = mode;
    if (mode == GameMode.None) {
      vM.Display("EnableMainMenu", null);
    }
  }

  public MapView CreateMapView() {
    // Each call instantiates a new copy of mapViewPrefab; DestroyMapView removes that copy's
    // GameObject.
    MapView mapView2D = ((GameObject)Instantiate(mapViewPrefab)).GetComponent<MapView>();
    return mapView2D;
  }

  public void DestroyMapView(MapView mapView2D) {
    Destroy(mapView2D.gameObject);
  }

  public MapInput CreateMapInput() {
    MapInput mapInput = ((GameObject)Instantiate(mapInputPrefab)).GetComponent<MapInput>();
    return mapInput;
  }

  public GameObject CreateScenarioDescriptionDialog() {
    return (GameObject)Instantiate(scenarioDescriptionDialogPrefab);
  }

  public void DestroyScenarioDescriptionDialog(ScenarioDescriptionDialogView view) {
    Destroy(view.gameObject);
  }

  public void ShowBackgroundImage() {
    clearBackgroundImage.enabled = true;
  }

  public void HideBackgroundImage() {
    clearBackgroundImage.enabled = false;
  }

  public static string UTF8ByteArrayToString(Byte[] characters) {
    UTF8Encoding encoding = new UTF8Encoding();
    String constructedString = encoding.GetString(characters);
    return constructedString;
  }

  public static Byte[] StringToUTF8ByteArray(String pXmlString) {
    UTF8Encoding encoding = new UTF8Encoding();
    Byte[] byteArray = encoding.GetBytes(pXmlString);
    return byteArray;
  }

  /// <summary>
  /// Writes indented XML through a UTF-8 XmlTextWriter into memory, then decodes the buffer back to
  /// a string; the cast of BaseStream returns the same MemoryStream the writer was built on.
  /// </summary>
  public static String SerializeObject(object pObject, XmlSerializer xs) {
    String XmlizedString = null;
    MemoryStream memoryStream = new MemoryStream();
    XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
    xmlTextWriter.Formatting = Formatting.Indented;
    xs.Serialize(xmlTextWriter, pObject);
    memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
    XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
    return XmlizedString;
  }

  public static Byte[] SerializeObjectGetBytes(object pObject, XmlSerializer xs) {
    MemoryStream memoryStream = new MemoryStream();
    XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
    xmlTextWriter.Formatting = Formatting.Indented;
    xs.Serialize(xmlTextWriter, pObject);
    memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
    return memoryStream.ToArray();
  }

  /// <summary>
  /// Only decodes the given UTF-8 bytes into a string; no XmlSerializer is involved.
  /// </summary>
  public static String SerializeObject(Byte[] utf8ByteArray) {
    String XmlizedString = null;
    XmlizedString = UTF8ByteArrayToString(utf8ByteArray);
    return XmlizedString;
  }

  public static object DeserializeObject(String pXmlizedString, XmlSerializer xs) {
    // The string is re-encoded to UTF-8 bytes, so both overloads read from a byte stream with the
    // same reader settings.
    MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
    return xs.Deserialize(XmlReader.Create(memoryStream, GetSafeReaderSettings()));
  }

  public static object DeserializeObject(Byte[] utf8ByteArray, XmlSerializer xs) {
    MemoryStream memoryStream = new MemoryStream(utf8ByteArray);
    return xs.Deserialize(XmlReader.Create(memoryStream, GetSafeReaderSettings()));
  }

  /// <summary>
  /// Deserialization reads with DTD processing prohibited, so input containing a DTD raises
  /// XmlException, and with no XmlResolver, so external references are not fetched.
  /// </summary>
  private static XmlReaderSettings GetSafeReaderSettings() {
    XmlReaderSettings settings = new XmlReaderSettings();
    settings.DtdProcessing = DtdProcessing.Prohibit;
    settings.XmlResolver = null;
    return settings;
  }

  void OnDestroy() {
    // Lets WW2T clean up its log when this persistent object is destroyed, for example when the
    // application quits.
    ww2t.CleanUpLogOnDestroy();
  }

    public static int GetRandomSeed() {
        // Random.Range with int bounds excludes the maximum, so seeds fall between 1 and
        // 99,999,999; each seed is written to the console log.
        int ret = UnityEngine.Random.Range(1, 100000000);
        Debug.Log("randomSeed " + ret);
        return ret;
    }

  /// <summary>
  /// Returns the 16-byte MD5 digest as 32 lowercase hex characters, two per byte via x2; for
  /// example, a byte of 10 becomes 0a.
  /// </summary>
  public static string GetMD5(Byte[] input) { 
    MD5 md5 = System.Security.Cryptography.MD5.Create();

    Byte[] hash = md5.ComputeHash(input);

    StringBuilder sb = new StringBuilder();
    for (int i = 0; i < hash.Length; i++)
    {
      sb.Append(hash[i].ToString("x2"));
    }

    return sb.ToString();
  }

  public static void ScaleTransformToRectTransform(Transform t, RectTransform rT, float scale) {
    Vector3[] corners = new Vector3[4];
    // Corner 0 is bottom left and corner 2 is top right, so their differences give the rect's
    // world width and height.
    rT.GetWorldCorners(corners); // bottom left, top left, top right, bottom right

    float width = corners[2].x - corners[0].x;
    float height = corners[2].y - corners[0].y;

    // Multiplies the current scale by the target size over the renderer's current world size, then
    // by scale. Example: localScale.x 1, bounds width 2, rect width 4 and scale 0.5 give 1 * (4 /
    // 2) * 0.5 = 1. z is reset to 1. Needs a Renderer on t; a zero-size bound gives an infinite or
    // NaN scale, since float division does not throw.
    t.localScale = new Vector3(
      (t.localScale.x * (width / t.GetComponent<Renderer>().bounds.size.x)) * scale,
      (t.localScale.y * (height / t.GetComponent<Renderer>().bounds.size.y)) * scale,
      1
    );
  }

  public static void ScaleTransformToWorldSize(Transform t, Vector2 worldSize, float scale) {
    // Same rule as ScaleTransformToRectTransform, but with the target size given directly in world
    // units, such as a value from GetRTWorldSize.
    t.localScale = new Vector3(
      (t.localScale.x * (worldSize.x / t.GetComponent<Renderer>().bounds.size.x)) * scale,
      (t.localScale.y * (worldSize.y / t.GetComponent<Renderer>().bounds.size.y)) * scale,
      1
    );
  }

  public static Vector2 GetRTWorldSize(RectTransform rT) {
    Vector3[] corners = new Vector3[4];
    rT.GetWorldCorners(corners); // bottom left, top left, top right, bottom right

    float width = corners[2].x - corners[0].x;
    float height = corners[2].y - corners[0].y;

    return new Vector2(width, height);
  }

  public static void DefNull(object o) {
    o = null;
  }

  public static void GrantDirectoryAccess(string fullPath) {
  }

  public void SwitchSound() {
    // Turning sound off also turns music off and stops it; turning sound back on leaves music off
    // until SwitchMusic is called. Both flags persist to PlayerPrefs as 0 or 1.
    if(isSoundOn) {
      isSoundOn = false;
      PlayerPrefs.SetInt("isSoundOn", 0);
      isMusicOn = false;
      PlayerPrefs.SetInt("isMusicOn", 0);
      if (music != null) {
        music.Stop(); 
      }
    } else {
      isSoundOn = true;
      PlayerPrefs.SetInt("isSoundOn", 1);
    }
  }

  public void PlaySound(int id) {
    // Nothing plays while sound is off; id indexes audioClips, and an out-of-range id throws
    // IndexOutOfRangeException.
    if(isSoundOn)
      sounds.PlayOneShot(audioClips[id]);
  }

  public void SwitchMusic() {
    // Music toggles on its own flag without checking isSoundOn; playback is skipped when no music
    // AudioSource is set.
    if(isMusicOn) {
      isMusicOn = false;
      PlayerPrefs.SetInt("isMusicOn", 0);
      if (music != null) {
        music.Stop();  
      }
    } else {
      isMusicOn = true; 
      PlayerPrefs.SetInt("isMusicOn", 1);
      if (music != null) {
        music.Play();
      }
    }
  }
}

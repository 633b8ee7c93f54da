/*
 * Draws a hex map and what is laid over it in Unity: one terrain sprite per location, a grid
 * sprite per hex, cursors, per-side hex, hexside and hexvertex selections, counter stacks, path
 * dots, line-of-sight segments, area highlights, and the camera. SetMap must be called before
 * RefreshMap. RefreshMap rebuilds terrain and grid, and the first time it runs it creates the
 * hidden template objects that later methods clone with Instantiate. Counter changes go through
 * ShowHideCounter, SelectCounter and DeselectCounter, which move counters between MapViewStack
 * objects and queue changed stacks in dirtyStacks; LateUpdate then calls Show once per queued
 * stack. Hexside and hexvertex selections are children of their hex selection, so destroying the
 * hex selection removes them too.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClipperLib;

/// <summary>
/// MapView reaches game state, sprites and button display through vM. Most of its state is created
/// in RefreshMap, so the public methods other than SetMap expect RefreshMap to have run.
/// </summary>
public class MapView : AbstractView {
    public GameObject cursorTextPrefab;
    public GameObject buildingLineCastIdentfier;
    public GameObject hexPolygon;
    public GameObject hexSidePrefab;
    public GameObject hexVertexPrefab;
    public GameObject movingStackMFPrefab;
    public Camera mapCamera;
    /// <summary>
    /// Mirrors the culling mask chosen by ShowHideCounters: true means the counter layers are
    /// rendered. Awake sets it to true, so the first ShowHideCounters call hides the counters.
    /// </summary>
    public bool areCountersVisible;
    public bool areVictoryConditionLocationsVisible;
    /// <summary>
    /// Read only by FollowOpponent. WatchOpponent toggles it, and only in a LAN or WAN scenario.
    /// </summary>
    public bool isWatchOpponentModeOn;

    private Map map;
    private Transform cameraAnchor;
    /// <summary>
    /// Recomputed by CenterCamera from the map dimensions every time it is called.
    /// </summary>
    private Vector3 mapCenter;
    /// <summary>
    /// Handle of the running camera pan. FollowOpponent uses it to stop the previous pan before
    /// starting a new one; without that, two coroutines would set the camera position in the same
    /// frames.
    /// </summary>
    private Coroutine followOpponentCoroutine;

    //Cell Sizes
    private static float OVERSIZE_SCALE = 1.025f;
    /// <summary>
    /// The oversize factors multiply the fit-to-hex scale used throughout: scale = Map.SCALE /
    /// rendered width × factor. For a sprite 2 units wide at unit scale and a Map.SCALE of 1, the
    /// grid scale is 1 / 2 × 1.0175 ≈ 0.509, so the sprite ends about 1.0175 units wide and
    /// slightly overlaps its neighbours. Terrain uses OVERSIZE_SCALE; cursors and selection
    /// overlays use OVERSIZE_SCALE_CURSOR.
    /// </summary>
    private static float OVERSIZE_SCALE_GRID = 1.0175f;
    private static float OVERSIZE_SCALE_CURSOR = 1.075f;
    public static float INFANTRY_SCALE = 0.35f;
    private static float STAIRWELL_SCALE = 0.03f;
    private static float LOS_SCALE = 0.035f;
    /// <summary>
    /// Extra factor applied to the counter cursor when the hovered counter is a Sniper, on top of
    /// counterCursorScale.
    /// </summary>
    public static float SNIPER_SCALE = 1.5f;

    //Selections & movement
    private static float SELECTION_COUNTER_SCALE = 0.425f;
    /// <summary>
    /// Multiplies the scale of each path dot clone in AddPathDot. The dot template keeps its
    /// original scale, so dots do not grow from one call to the next.
    /// </summary>
    private static float MOVEMENT_PATH_DOT_SCALE = 4;
    /// <summary>
    /// Scale of the counter cursor after SELECTION_COUNTER_SCALE was applied, recorded once in
    /// RefreshMap. ShowCounterCursor always assigns from this base. A sniper therefore shows at 1.5
    /// × base, and a later non-sniper returns to base instead of compounding the factor.
    /// </summary>
    public Vector2 counterCursorScale;

    //Clipper Scale Factor
    private static float CLIPPER_FLOAT_SCALE = 100000000f;

    //Sprite Layers all z = 0
    public static float MAPVIEW_Z_POS_MAP = 0f;
    /// <summary>
    /// Hex selections and their colliders sit at z -1. The other objects created here use
    /// MAPVIEW_Z_POS_MAP, so draw order among them comes from sortingOrder alone.
    /// </summary>
    public static float MAPVIEW_Z_POS_HEX_SELECTION = -1f;
    public static float MAPVIEW_Z_POS_COUNTERS = -5f;
    
    /// <summary>
    /// Sorting orders for base hex terrain, keyed by the terrain's runtime type name. AddOpenGround
    /// and AddOffboard look up GetType().ToString() of the terrain object. A runtime type other
    /// than these two exact classes therefore finds no key and throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, int> SPRITE_HEX_TERRAIN_SORTING_ORDER = new Dictionary<string, int> {
        {typeof(Offboard).ToString(), 0},
        {typeof(OpenGround).ToString(), 1}
    };
    /// <summary>
    /// Sorting orders for overlay sprites, keyed by sprite name; a higher value draws on top within
    /// a sorting layer. The grid is at 10 and covers every terrain order from 0 to 7. Cursors and
    /// selections sit in the 20s, counter colour markers in the 50s, and path dots at 1000000,
    /// above all. LOS segments use the SPRITE_MAP_LOS entry whatever their colour, so colours used
    /// only for LOS need no key here.
    /// </summary>
    private static Dictionary<string, int> SPRITE_MAP_SORTING_ORDER = new Dictionary<string, int> {
        {SpriteManager.SPRITE_MAP_GRID, 10},
        {SpriteManager.SPRITE_MAP_LOS, 11},
        {SpriteManager.SPRITE_MAP2_CA_NOT_VALID, 12},
        {SpriteManager.SPRITE_MAP2_CA_VALID, 12},
        {SpriteManager.SPRITE_MAP_SETUP_AREA, 12},
        {SpriteManager.SPRITE_MAP_SETUP_AREA_SELECT, 12},
        {SpriteManager.SPRITE_MAP_ROUT_TARGET_HEX, 18},
        {SpriteManager.SPRITE_MAP_CURSOR_HEX, 20},
        {SpriteManager.SPRITE_MAP_SELECTION_HEX_OTHER, 21},
        {SpriteManager.SPRITE_MAP_SELECTION_HEX, 22},
        {SpriteManager.SPRITE_MAP_CURSOR_HEXSIDE, 23},
        {SpriteManager.SPRITE_MAP_STAIRWELL, 24},
        {SpriteManager.SPRITE_MAP_SELECTION_HEXSIDE_SELF, 25},
        {SpriteManager.SPRITE_MAP_CURSOR_HEXVERTEX, 26},
        {SpriteManager.SPRITE_MAP_SELECTION_HEXVERTEX_OTHER, 27},
        {SpriteManager.SPRITE_MAP_SELECTION_HEXVERTEX_SELF, 28},
        {SpriteManager.SPRITE_COLOR_IS_BROKEN, 50},
        {SpriteManager.SPRITE_COLOR_PURPLE, 51},
        {SpriteManager.SPRITE_COLOR_YELLOW, 52},
        {SpriteManager.SPRITE_COLOR_CAN_ROUT, 53},
        {SpriteManager.SPRITE_COLOR_MUST_ROUT, 54},
        {SpriteManager.SPRITE_COLOR_TURQUOISE, 55},
        {SpriteManager.SPRITE_MAP2_VICTORY_LOCATION, 56},
        {SpriteManager.SPRITE_MAP_MOVEMENT_PATH, 1000000},
        {SpriteManager.SPRITE_MAP_ROUT_PATH, 1000000}
    };
    /// <summary>
    /// Terrain overlay orders: wood, grain and orchard at 5, roads at 6 over them, and buildings at
    /// 7 over roads. All of them are above the base terrain orders 0 and 1 and below the grid at
    /// 10.
    /// </summary>
    private static int SPRITE_BUILDING_SORTING_ORDER = 7;
    private static int SPRITE_ROAD_SORTING_ORDER = 6;
    private static int SPRITE_WOOD_SORTING_ORDER = 5;
    private static int SPRITE_GRAIN_SORTING_ORDER = 5;
    private static int SPRITE_ORCHARD_SORTING_ORDER = 5;

    //Terrain
    private Dictionary<int, GameObject> hexTerrainSprites;
    /// <summary>
    /// Indexed [h.x, h.y] and sized map.dimX by map.dimY in RefreshMap, so every hex coordinate
    /// must lie inside those dimensions.
    /// </summary>
    private GameObject[,] hexGridSprites;
    /// <summary>
    /// GetStackByHex creates entries on demand. They are discarded only when RefreshMap replaces
    /// the whole dictionary.
    /// </summary>
    private Dictionary<Hex, Dictionary<string, MapViewStack>> stacksByHex; //1st key is hex the stack is on and 2nd key is the owner of the stack
    /// <summary>
    /// Reverse index from counter id to the stack that currently shows the counter. ShowHideCounter
    /// needs it because the counter's location only gives the next stack. The stack that held the
    /// counter before can be found only through this index.
    /// </summary>
    private Dictionary<int, MapViewStack> stacksByCounterID;
    /// <summary>
    /// Stacks whose contents or selection changed since the last frame. Each stack appears at most
    /// once because every add first checks Contains. RenderDirtyStacks shows and clears them in
    /// LateUpdate.
    /// </summary>
    private List<MapViewStack> dirtyStacks;
    /// <summary>
    /// Selection visuals per side. In every Select and Deselect method the engine actor uses the
    /// attacker container.
    /// </summary>
    public SelectionContainerMapView selectionAttacker;
    public SelectionContainerMapView selectionDefender;
    private Transform hexCursor;
    private Transform counterCursor;
    private Transform hexSideCursor;
    private Transform hexVertexCursor;
    public TextMesh cursorText;
    public TextMesh movingStackMFText;
    private Transform hexSelectionTemplate;
    private Transform victoryConditionLocationTemplate;
    private Transform hexSideSelectionTemplate;
    private Transform hexVertexSelectionTemplate;
    private Transform routTargetHexTemplate;
    /// <summary>
    /// Hexes with rout-target markers and hexes with target highlights. Both follow h.isTarget, but
    /// RefreshHexRoutTarget and RefreshTarget keep them separately.
    /// </summary>
    private Dictionary<Hex, Transform> routTargetHexes;
    private Dictionary<Hex, Transform> targetHexes;
    public Transform counterSelectionTemplate;
    public Transform unitsMustDoTemplate;
    public Transform unitsCanDoTemplate;
    public Transform unitsBrokenTemplate;
    /// <summary>
    /// Path dots for the moving stack and for rout paths. Each list is cleared and rebuilt as a
    /// whole, never edited in place.
    /// </summary>
    private List<Transform> movementPathDots;
    private List<Transform> routPathDots;
    private Transform pathDotTemplate;
    private Transform movingStackHighlight;
    private Transform hexHighlightTemplate;
    /// <summary>
    /// One highlight per hex: a hex in two shown setup areas gets a single highlight, and hiding
    /// either area destroys it.
    /// </summary>
    private Dictionary<Hex, Transform> setupAreaHexes;
    private Dictionary<Hex, Transform> coveredArcHexes;
    private Dictionary<int, SetupArea> setupAreasShown; //Key is setup area id (can be multiple setupareas shown at a time in designer)
    private List<GameObject> lineOfSights;
    private Dictionary<int, GameObject> stairwells;
    /// <summary>
    /// AddBuilding adds the id before creating the sprite. RefreshHexLocation uses the list to
    /// decide whether to tear down and rebuild a whole building.
    /// </summary>
    private List<int> terrainIDsAddedToMap; //This is necessary since the same building script is on all of the hexes the building occupies to access Methods from the hexes
    /// <summary>
    /// One hex-shaped polygon is reused for every hex. AddBuilding moves it to each hex centre and
    /// reads its path as the clip polygon.
    /// </summary>
    private GameObject hexPolygonCollider;
    private PolygonCollider2D hexPolygonCollider2D;
    /// <summary>
    /// Victory marker clones. ShowHideVictoryConditions creates them, and
    /// ClearVictoryConditionLocations destroys them together.
    /// </summary>
    private List<Transform> victoryConditionLocations;

    /// <summary>
    /// Transform.Find returns null when there is no child named CameraAnchor, and CenterCamera and
    /// MoveCamera would then throw. GetComponentInChildren also searches this object itself, and
    /// its result replaces any camera assigned in the inspector.
    /// </summary>
    private void Awake() {
        cameraAnchor = this.transform.Find("CameraAnchor");
        mapCamera = GetComponentInChildren<Camera>();
        areCountersVisible = true;
        areVictoryConditionLocationsVisible = false;
        isWatchOpponentModeOn = false;
    }

    /// <summary>
    /// Stores the model only; nothing is redrawn until RefreshMap runs. RefreshMap and CenterCamera
    /// both read the map's dimensions and hexagons.
    /// </summary>
    public void SetMap(Map map_) {
        map = map_;
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so several counter changes in one frame
    /// lead to a single Show per stack. dirtyStacks is created in RefreshMap, which therefore has
    /// to run before the first LateUpdate.
    /// </summary>
    private void LateUpdate() {
        RenderDirtyStacks();
    }

    /// <summary>
    /// Rebuilds the view for the current map. Terrain and grid sprites are destroyed and recreated,
    /// and the bookkeeping collections are replaced. The cursors and templates, guarded by null
    /// checks, are created only on the first call and reused afterwards. Destroy takes effect at
    /// the end of the frame, so old and new sprites coexist until then.
    /// </summary>
    public void RefreshMap() {
        //1-Clear stuff if it was set
        if (hexTerrainSprites != null) {
            foreach (KeyValuePair<int, GameObject> pair in hexTerrainSprites) {
                Destroy(pair.Value);
            }
        }

        if (hexGridSprites != null) {
            for (int row = 0; row < hexGridSprites.GetLength(0); row++) {
                for (int col = 0; col < hexGridSprites.GetLength(1); col++) {
                    GameObject hG = hexGridSprites[row, col];
                    Destroy(hG);
                }
            }
        }

        //2-Create stacks and sprites
        dirtyStacks = new List<MapViewStack>();
        hexTerrainSprites = new Dictionary<int, GameObject>();
        hexGridSprites = new GameObject[map.dimX, map.dimY];
        // The new stack dictionaries drop every reference to earlier MapViewStack objects. A
        // counter reappears only when ShowHideCounter is called for it again.
        stacksByHex = new Dictionary<Hex, Dictionary<string, MapViewStack>>();
        stacksByCounterID = new Dictionary<int, MapViewStack>();
        setupAreasShown = new Dictionary<int, SetupArea>();
        // The new selection containers start empty. Deselect calls for hexes selected before the
        // refresh therefore find nothing to remove.
        selectionAttacker = new SelectionContainerMapView();
        selectionDefender = new SelectionContainerMapView();
        // Cleared before the loop so that AddBuilding creates each building sprite again on this
        // pass.
        terrainIDsAddedToMap = new List<int>();

        ClearVictoryConditionLocations(); //this will clear all the hex highlights that represent the victory condition locations
        victoryConditionLocations = new List<Transform>();

        ClearStairwells(); //This will clear all the stairwell sprites
        stairwells = new Dictionary<int, GameObject>();

        // Reset so that the first hex of the loop below creates the clip polygon. The polygon has
        // to exist before RefreshHex, because AddBuilding clips against it.
        hexPolygonCollider = null;
        foreach (Hex h in map.hexagons) {
            // The world position is the hex centre times Map.SCALE, with z on the map plane.
            hexGridSprites[h.x, h.y] = Instantiate(vM.game.spritePrefab, new Vector3(h.xCenter * Map.SCALE, h.yCenter * Map.SCALE, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            SpriteRenderer hexGridSpritesRenderer = hexGridSprites[h.x, h.y].GetComponent<SpriteRenderer>();
            hexGridSpritesRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_GRID);
            hexGridSpritesRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_GRID];
            hexGridSprites[h.x, h.y].transform.localScale = new Vector3(Map.SCALE / hexGridSpritesRenderer.bounds.size.x * OVERSIZE_SCALE_GRID, Map.SCALE / hexGridSpritesRenderer.bounds.size.x * OVERSIZE_SCALE_GRID, 1f);
            hexGridSprites[h.x, h.y].transform.parent = this.transform;
            // Grid, terrain and cursors go on the terrain layer, which ShowHideCounters keeps in
            // the culling mask in both of its states.
            hexGridSprites[h.x, h.y].layer = Game.LAYER_MASK_MAP_TERRAIN;
            hexGridSprites[h.x, h.y].name = "Grid " + h.x + "," + h.y;

            if (hexPolygonCollider == null) {
                hexPolygonCollider = Instantiate(hexPolygon); //Used to help create custom colliders for buildings
                hexPolygonCollider2D = hexPolygonCollider.GetComponent<PolygonCollider2D>();
                hexPolygonCollider.transform.localScale *= Map.HEIGHT_SCALE * 1.1f;
                hexPolygonCollider.transform.parent = this.transform;
            }

            // Draws the terrain of every location in this hex. hexTerrainSprites was just emptied,
            // so the RemoveLocation calls inside find nothing to remove.
            RefreshHex(h);
        }

        // Each cursor and template block below runs only while its field is null, which means on
        // the first RefreshMap. Later refreshes keep the same objects, and their scale stays based
        // on that first measurement.
        if (hexCursor == null) {
            GameObject hCursor = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Centered on 0,0
            SpriteRenderer hCursorRenderer = hCursor.GetComponent<SpriteRenderer>();
            hCursorRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_CURSOR_HEX);
            hCursorRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_CURSOR_HEX];
            hCursor.layer = Game.LAYER_MASK_MAP_TERRAIN;
            hexCursor = hCursor.transform;
            hexCursor.name = "Cursor Hex";
            hexCursor.localScale = new Vector3(Map.SCALE / hCursorRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / hCursorRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexCursor.parent = this.transform;

            GameObject cText = Instantiate(cursorTextPrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            cText.layer = Game.LAYER_MASK_MAP_TERRAIN;
            cursorText = cText.GetComponent<TextMesh>();
            // An order of 20000 puts the coordinate text above every map sprite except the path
            // dots and the moving-stack MF text, which sort at 1000000 and above.
            cursorText.GetComponent<Renderer>().sortingOrder = 20000;
            cText.transform.parent = hexCursor;
            // The text is a child of the cursor, with its offset and size expressed relative to
            // the cursor's own scale. It therefore follows the cursor without being positioned
            // itself.
            cText.transform.localPosition = new Vector3(0, hexCursor.localScale.y * 8, 0);
            cText.transform.localScale = new Vector3(hexCursor.localScale.y * .25f, hexCursor.localScale.y * .25f, 1);
        }

        if (hexSideCursor == null) {
            GameObject hSCursor = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Centered on 0,0
            SpriteRenderer hSCursorRenderer = hSCursor.GetComponent<SpriteRenderer>();
            hSCursorRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_CURSOR_HEXSIDE);
            hSCursorRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_CURSOR_HEXSIDE];
            hSCursor.layer = Game.LAYER_MASK_MAP_TERRAIN;
            hexSideCursor = hSCursor.transform;
            hexSideCursor.name = "Cursor HexSide";
            hexSideCursor.localScale = new Vector3(Map.SCALE / hSCursorRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / hSCursorRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexSideCursor.parent = this.transform;
            // Hidden until ShowHexSideCursor positions and rotates it.
            hexSideCursor.GetComponent<Renderer>().enabled = false;
        }

        if (hexVertexCursor == null) {
            GameObject hVCursor = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Centered on 0,0
            SpriteRenderer hVCursorRenderer = hVCursor.GetComponent<SpriteRenderer>();
            hVCursorRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_CURSOR_HEXVERTEX);
            hVCursorRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_CURSOR_HEXVERTEX];
            hVCursor.layer = Game.LAYER_MASK_MAP_TERRAIN;
            hexVertexCursor = hVCursor.transform;
            hexVertexCursor.name = "Cursor HexVertex";
            hexVertexCursor.localScale = new Vector3(Map.SCALE / hVCursorRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / hVCursorRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexVertexCursor.parent = this.transform;
            hexVertexCursor.GetComponent<Renderer>().enabled = false;
        }

        if (counterCursor == null) {
            // Built from the turquoise colour sprite through CreateSprite; the scale it comes with
            // is then shrunk by SELECTION_COUNTER_SCALE.
            GameObject cCursor = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(SpriteManager.SPRITE_COLOR_TURQUOISE), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_COLOR_TURQUOISE], Game.LAYER_MASK_MAP_TERRAIN, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            counterCursor = cCursor.transform;
            counterCursor.localScale *= SELECTION_COUNTER_SCALE;

            counterCursor.parent = this.transform;
            counterCursorScale = counterCursor.localScale;
            counterCursor.name = "Cursor Counter";
            counterCursor.GetComponent<Renderer>().enabled = false;
        }

        // Besides sizing selections, the scale of hexSelectionTemplate also sizes the highlights
        // made by CreateHexHighlight and the victory markers.
        if (hexSelectionTemplate == null) {
            GameObject hSelection = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            hSelection.layer = Game.LAYER_MASK_MAP_TERRAIN;
            SpriteRenderer hSelectionRenderer = hSelection.GetComponent<SpriteRenderer>();
            hSelectionRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_SELECTION_HEX);
            hSelectionRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_SELECTION_HEX];
            hexSelectionTemplate = hSelection.transform;
            hexSelectionTemplate.localScale = new Vector3(Map.SCALE / hSelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / hSelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexSelectionTemplate.parent = this.transform;
            // Templates stay disabled. Each clone turns its own renderer on, so the template
            // itself never shows on the map.
            hexSelectionTemplate.GetComponent<Renderer>().enabled = false;
        }

        if (victoryConditionLocationTemplate == null) {
            GameObject vTemplate = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            vTemplate.layer = Game.LAYER_MASK_MAP_TERRAIN;
            SpriteRenderer vTemplateRenderer = vTemplate.GetComponent<SpriteRenderer>();
            vTemplateRenderer.sprite = vM.spriteManager.GetMap2Sprite(SpriteManager.SPRITE_MAP2_VICTORY_LOCATION);
            vTemplateRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP2_VICTORY_LOCATION];
            victoryConditionLocationTemplate = vTemplate.transform;
            victoryConditionLocationTemplate.localScale = new Vector3(Map.SCALE / vTemplateRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / vTemplateRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            victoryConditionLocationTemplate.parent = this.transform;
            victoryConditionLocationTemplate.GetComponent<Renderer>().enabled = false;
        }

        if (hexSideSelectionTemplate == null) {
            GameObject hSSelection = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            hSSelection.layer = Game.LAYER_MASK_MAP_TERRAIN;
            SpriteRenderer hSSelectionRenderer = hSSelection.GetComponent<SpriteRenderer>();
            hSSelectionRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_SELECTION_HEXSIDE_SELF);
            hSSelectionRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_SELECTION_HEXSIDE_SELF];
            hexSideSelectionTemplate = hSSelection.transform;
            hexSideSelectionTemplate.localScale = new Vector3(Map.SCALE / hSSelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / hSSelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexSideSelectionTemplate.parent = this.transform;
            hexSideSelectionTemplate.GetComponent<Renderer>().enabled = false;
        }

        if (hexVertexSelectionTemplate == null) {
            GameObject hVSelection = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            hVSelection.layer = Game.LAYER_MASK_MAP_TERRAIN;
            SpriteRenderer hVSelectionRenderer = hVSelection.GetComponent<SpriteRenderer>();
            hVSelectionRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_SELECTION_HEXVERTEX_SELF);
            hVSelectionRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_SELECTION_HEXVERTEX_SELF];
            hexVertexSelectionTemplate = hVSelection.transform;
            hexVertexSelectionTemplate.localScale = new Vector3(Map.SCALE / hVSelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / hVSelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexVertexSelectionTemplate.parent = this.transform;
            hexVertexSelectionTemplate.GetComponent<Renderer>().enabled = false;
        }


        // This block also creates the setup-area and covered-arc dictionaries, so they persist
        // across refreshes together with any highlights in them. The template sits on the
        // map-counter layer. Its clones, including target highlights, therefore disappear when
        // ShowHideCounters hides counters.
        if (hexHighlightTemplate == null) {
            setupAreaHexes = new Dictionary<Hex, Transform>();
            coveredArcHexes = new Dictionary<Hex, Transform>();

            GameObject sASelection = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            sASelection.layer = Game.LAYER_MASK_MAP_COUNTER;
            SpriteRenderer sASelectionRenderer = sASelection.GetComponent<SpriteRenderer>();
            sASelectionRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_SETUP_AREA);
            sASelectionRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_SETUP_AREA];
            hexHighlightTemplate = sASelection.transform;
            hexHighlightTemplate.localScale = new Vector3(Map.SCALE / sASelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / sASelectionRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            hexHighlightTemplate.parent = this.transform;
            hexHighlightTemplate.GetComponent<Renderer>().enabled = false;
        }

        // Also creates the rout-target and target dictionaries. RefreshTarget borrows this
        // template's scale for its highlights.
        if (routTargetHexTemplate == null) {
            routTargetHexes = new Dictionary<Hex, Transform>();
            targetHexes = new Dictionary<Hex, Transform>();

            GameObject rTarget = Instantiate(vM.game.spritePrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            rTarget.layer = Game.LAYER_MASK_MAP_TERRAIN;
            SpriteRenderer rTargetRenderer = rTarget.GetComponent<SpriteRenderer>();
            rTargetRenderer.sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_ROUT_TARGET_HEX);
            rTargetRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_ROUT_TARGET_HEX];
            routTargetHexTemplate = rTarget.transform;
            routTargetHexTemplate.localScale = new Vector3(Map.SCALE / rTargetRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, Map.SCALE / rTargetRenderer.bounds.size.x * OVERSIZE_SCALE_CURSOR, 1f);
            routTargetHexTemplate.parent = this.transform;
            routTargetHexTemplate.name = "Target Hex Template";
            routTargetHexTemplate.GetComponent<Renderer>().enabled = false;
        }

        // The highlight and its MF text child live on the player-counter layer, so
        // ShowHideCounters hides them together with the counters.
        if (movingStackHighlight == null) {
            GameObject mShighlight = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(SpriteManager.SPRITE_COLOR_PURPLE), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_COLOR_PURPLE], Game.LAYER_MASK_PLAYER_COUNTER, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            movingStackHighlight = mShighlight.transform;
            movingStackHighlight.localScale *= SELECTION_COUNTER_SCALE;
            movingStackHighlight.parent = this.transform;
            movingStackHighlight.name = "Moving Stack Highlight";
            movingStackHighlight.GetComponent<Renderer>().enabled = false;

            GameObject movingStackMFText_temp = Instantiate(movingStackMFPrefab, new Vector3(0, 0, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            movingStackMFText_temp.layer = Game.LAYER_MASK_PLAYER_COUNTER;
            movingStackMFText = movingStackMFText_temp.GetComponent<TextMesh>();
            movingStackMFText_temp.name = "MovingStackMF";
            movingStackMFText.GetComponent<Renderer>().sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_MOVEMENT_PATH] + 1;//There is an odd bug that happens when the color is grey, the sorting order has to be on top of the of the TextBox
            movingStackMFText_temp.transform.parent = movingStackHighlight;
            // The text sits up and to the right of the highlight. Its offset and size are
            // proportional to the highlight's scale.
            movingStackMFText_temp.transform.localPosition = new Vector3(movingStackHighlight.localScale.y * 1, movingStackHighlight.localScale.y * .75f, 0);
            movingStackMFText_temp.transform.localScale = new Vector3(movingStackHighlight.localScale.y * .035f, movingStackHighlight.localScale.y * .035f, 1);
        }

        if (counterSelectionTemplate == null) {
            GameObject cSelection = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(SpriteManager.SPRITE_COLOR_YELLOW), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_COLOR_YELLOW], Game.LAYER_MASK_PLAYER_COUNTER, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            counterSelectionTemplate = cSelection.transform;
            counterSelectionTemplate.localScale *= SELECTION_COUNTER_SCALE;
            counterSelectionTemplate.parent = this.transform;
            counterSelectionTemplate.name = "Counter Selection Template";
            counterSelectionTemplate.GetComponent<Renderer>().enabled = false;
        }
        
        // The must, can and broken templates keep the scale CreateSprite gives them. The cursor
        // and selection templates, by contrast, are multiplied by SELECTION_COUNTER_SCALE.
        if (unitsMustDoTemplate == null) {
            GameObject uRout = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(SpriteManager.SPRITE_COLOR_MUST_ROUT), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_COLOR_MUST_ROUT], Game.LAYER_MASK_PLAYER_COUNTER, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            unitsMustDoTemplate = uRout.transform;
            unitsMustDoTemplate.parent = this.transform;
            unitsMustDoTemplate.name = "Must Rout Template";
            unitsMustDoTemplate.GetComponent<Renderer>().enabled = false;
        }
    
        if (unitsCanDoTemplate == null) {
            GameObject uRout = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(SpriteManager.SPRITE_COLOR_CAN_ROUT), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_COLOR_CAN_ROUT], Game.LAYER_MASK_PLAYER_COUNTER, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            unitsCanDoTemplate = uRout.transform;
            unitsCanDoTemplate.parent = this.transform;
            unitsCanDoTemplate.name = "Can Rout Template";
            unitsCanDoTemplate.GetComponent<Renderer>().enabled = false;
        }

        if (unitsBrokenTemplate == null) {
            GameObject uBroken = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(SpriteManager.SPRITE_COLOR_IS_BROKEN), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_COLOR_IS_BROKEN], Game.LAYER_MASK_PLAYER_COUNTER, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            unitsBrokenTemplate = uBroken.transform;
            unitsBrokenTemplate.parent = this.transform;
            unitsBrokenTemplate.name = "Can Rout Template";
            unitsBrokenTemplate.GetComponent<Renderer>().enabled = false;
        }

        // Also creates both dot lists, which AddPathDot and ClearPathDots need to exist.
        if (pathDotTemplate == null) {
            movementPathDots = new List<Transform>();
            routPathDots = new List<Transform>();
            
            GameObject pDot = vM.spriteManager.CreateSprite(vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_MOVEMENT_PATH], Game.LAYER_MASK_PLAYER_COUNTER, new Vector3(0, 0, MAPVIEW_Z_POS_MAP));
            pathDotTemplate = pDot.transform;
            pathDotTemplate.parent = this.transform;
            pathDotTemplate.name = "Path Dot Template";
            pathDotTemplate.GetComponent<Renderer>().enabled = false;
        }
        
        if (lineOfSights == null) {//only need to do this one time
            lineOfSights = new List<GameObject>();
        }

        // Called last so the camera is centred on the current map dimensions.
        CenterCamera();
    }

    /// <summary>
    /// Moves the single hex cursor to the hex centre and labels it with grid coordinates, for
    /// example "(3,5)" for hex x 3, y 5.
    /// </summary>
    public void SetHexCursorPosition(Hex h) {
        hexCursor.position = new Vector3(h.xCenter * Map.SCALE, h.yCenter * Map.SCALE, MAPVIEW_Z_POS_MAP);
        cursorText.text = "(" + h.x + "," + h.y + ")";
        hexCursor.GetComponent<Renderer>().enabled = true;
    }

    public void HideHexCursorPosition() {
        hexCursor.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Rotation is reset first because Rotate is relative; without the reset, each call would add
    /// to the previous angle. The sprite turns -60° per direction step, so direction 2 gives -120°,
    /// a clockwise turn from the sprite's drawn orientation.
    /// </summary>
    public void ShowHexSideCursor(HexSide hS) {
        hexSideCursor.position = new Vector3(hS.hex.xCenter * Map.SCALE, hS.hex.yCenter * Map.SCALE, MAPVIEW_Z_POS_MAP);
        hexSideCursor.rotation = Quaternion.identity;
        hexSideCursor.Rotate(Vector3.forward, ((int)hS.direction) * -60);
        hexSideCursor.GetComponent<Renderer>().enabled = true;
    }

    public void HideHexSideCursor() {
        hexSideCursor.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Same rotation rule as the hexside cursor, using the vertex's direction.
    /// </summary>
    public void ShowHexVertexCursor(HexVertex hV) {
        hexVertexCursor.position = new Vector3(hV.hex.xCenter * Map.SCALE, hV.hex.yCenter * Map.SCALE, MAPVIEW_Z_POS_MAP);
        hexVertexCursor.rotation = Quaternion.identity;
        hexVertexCursor.Rotate(Vector3.forward, ((int)hV.direction) * -60);
        hexVertexCursor.GetComponent<Renderer>().enabled = true;
    }

    public void HideHexVertexCursor() {
        hexVertexCursor.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Counters have their own position inside a hex, so the cursor uses GetPositionInHex rather
    /// than the hex centre. That position is scaled by Map.SCALE, like hex positions.
    /// </summary>
    public void ShowCounterCursor(Counter c) {
        Vector2 cPositionInHex = c.GetPositionInHex();
        counterCursor.position = new Vector3(cPositionInHex.x * Map.SCALE, cPositionInHex.y * Map.SCALE, MAPVIEW_Z_POS_MAP);
        counterCursor.GetComponent<Renderer>().enabled = true;
        if (c.Is(typeof(Sniper))) {
            counterCursor.localScale = counterCursorScale * SNIPER_SCALE;
        } else {
            counterCursor.localScale = counterCursorScale;
        }
    }

    public void HideCounterCursor() {
        counterCursor.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Engine and attacker actions go to the attacker container, and defender actions to the
    /// defender container. In both cases the shared selection model must already list the hex for
    /// that side. mySelection is true when the GUI actor plays that side, with the engine counting
    /// as attacker; it decides colour, sorting and colliders. Setup mode means a scenario in its
    /// setup phase.
    /// </summary>
    public void SelectSourceHex(Hex h, string actor) {
        bool isInSetupMode = (vM.game.ww2t.ww2tmode == WW2TMode.Scenario && vM.game.ww2t.scenario.phaseName == Scenario.PHASE_NAME_SETUP ? true : false);
        if (actor == WW2T.ACTOR_ENGINE || actor == vM.game.ww2t.scenario.attacker) {
            if (vM.game.ww2t.selection.IsAttackerHex(h)) {
                SelectHexInternal(h, selectionAttacker, (vM.game.ww2t.guiActor == WW2T.ACTOR_ENGINE || vM.game.ww2t.guiActor == vM.game.ww2t.scenario.attacker), isInSetupMode);
            }
        } else if (actor == vM.game.ww2t.scenario.defender) {
            if (vM.game.ww2t.selection.IsDefenderHex(h)) {
                SelectHexInternal(h, selectionDefender, (vM.game.ww2t.guiActor == vM.game.ww2t.scenario.defender), isInSetupMode);
            }
        }
    }

    /// <summary>
    /// During setup only the local player's own selections are drawn; in every other phase both
    /// sides are drawn. An opponent's selection is tinted green, sorts below own selections, and
    /// pans the camera when watch mode is on. Dictionary.Add throws if the hex is already in the
    /// container, so a hex must be deselected before the same side selects it again.
    /// </summary>
    private void SelectHexInternal(Hex h, SelectionContainerMapView selectionContainer, bool mySelection, bool isInSetupMode) {
        if ((isInSetupMode == false) || (isInSetupMode == true && mySelection == true)) {
            Transform hS = Instantiate(hexSelectionTemplate.gameObject).transform;
            hS.name = "Hex Selection " + h.x + "," + h.y;
            hS.GetComponent<Renderer>().enabled = true;
            SpriteRenderer hSSpriterRenderer = hS.GetComponent<SpriteRenderer>();
            if (mySelection) {
                hSSpriterRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_SELECTION_HEX];
            } else {
                hSSpriterRenderer.sortingOrder = SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_SELECTION_HEX_OTHER];
                hSSpriterRenderer.color = Color.green;
                FollowOpponent(h.worldPos);
            }
            hS.parent = this.transform;
            hS.localScale = hexSelectionTemplate.localScale;
            // z -1 keeps selections in front of the map plane.
            hS.position = new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_HEX_SELECTION);
            selectionContainer.hexes.Add(h, hS);

            if (mySelection) {
                if (vM.game.ww2t.guiActor == WW2T.ACTOR_ENGINE || vM.game.ww2t.guiActor == vM.game.ww2t.scenario.actor) {//These are only created when you are in scenario and can interact w/ the boards, this way I can insure the hexside and hexvertex of the Tooltip layer assures BooleanActions Validity
                    CreateSelectedHexColliders(h, selectionContainer);
                }
            }
        }
    }

    /// <summary>
    /// In Unity, destroying the selection transform also destroys its children, including hexside
    /// and hexvertex selections. Their entries stay in hexSides and hexVertices, which is why the
    /// Deselect methods for those check for a destroyed transform.
    /// </summary>
    public void DeselectSourceHex(Hex h, string actor) {
        if (actor == WW2T.ACTOR_ENGINE || actor == vM.game.ww2t.scenario.attacker) {
            if (selectionAttacker.hexes.ContainsKey(h)) {
                Destroy(selectionAttacker.hexes[h].gameObject);
                selectionAttacker.hexes.Remove(h);
                //no need to destroy child colliders, were destroyed in CreateSelectedHexColliders b/c they have the script that destroys their parent
            }
        } else if (actor == vM.game.ww2t.scenario.defender) {
            if (selectionDefender.hexes.ContainsKey(h)) {
                Destroy(selectionDefender.hexes[h].gameObject);
                selectionDefender.hexes.Remove(h);
                //no need to destroy child colliders, were destroyed in CreateSelectedHexColliders b/c they have the script that destroys their parent
            }
        }
    }

    /// <summary>
    /// Only hides the rout-target template. Clones placed by RefreshHexRoutTarget stay until that
    /// method sees h.isTarget false.
    /// </summary>
    public void DeselectTargetHex() {
        routTargetHexTemplate.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// For each of the six directions, one hexside collider and one hexvertex collider are made,
    /// twelve per hex. Each is rotated by -60° per step and tagged with a TerrainLinecastIdentifier
    /// naming the hex location and the side or vertex. Index i serves as both the Direction and the
    /// vertex index. A local scale of one after parenting makes them share the selection's scale,
    /// and the collider layer lets linecasts find them.
    /// </summary>
    private void CreateSelectedHexColliders(Hex h, SelectionContainerMapView selectionContainer) {
        for (int i = 0; i < 6; i++) {//Select all 6 HexSides and all 6 HexVertices (I just iterate of the directions cause they are in the same order)
            GameObject hC = Instantiate(hexSidePrefab, new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_HEX_SELECTION), Quaternion.identity) as GameObject;
            TerrainLinecastIdentifier hCLinecastIdentifier = hC.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
            hCLinecastIdentifier.Configure(h.GetLocation(), h.GetHexSideByDirection((Direction)i));
            hC.transform.Rotate(Vector3.forward, i * -60);
            hC.transform.parent = selectionContainer.hexes[h];
            hC.transform.localScale = Vector3.one;
            hC.layer = Game.LAYER_MASK_MAP_COLLIDER;
            hC.name = "HexSide Collider " + (Direction)i;
            hC = Instantiate(hexVertexPrefab, new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_HEX_SELECTION), Quaternion.identity) as GameObject;
            hCLinecastIdentifier = hC.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
            hCLinecastIdentifier.Configure(h.GetLocation(), h.GetHexVertexByIndex(i));
            hC.transform.Rotate(Vector3.forward, i * -60);
            hC.transform.parent = selectionContainer.hexes[h];
            hC.transform.localScale = Vector3.one;
            hC.layer = Game.LAYER_MASK_MAP_COLLIDER;
            hC.name = "HexVertex Collider " + (Direction)i;
        }
    }

    /// <summary>
    /// Same actor routing as SelectSourceHex. The side's hex must already be selected for that
    /// side, because SelectHexSideInternal parents to selectionContainer.hexes[hS.hex] and that
    /// lookup throws otherwise.
    /// </summary>
    public void SelectHexSide(HexSide hS, string actor) {
        if (actor == WW2T.ACTOR_ENGINE || actor == vM.game.ww2t.scenario.attacker) {
            if (vM.game.ww2t.selection.IsAttackerHexSide(hS)) {
                SelectHexSideInternal(hS, selectionAttacker, (vM.game.ww2t.guiActor == WW2T.ACTOR_ENGINE || vM.game.ww2t.guiActor == vM.game.ww2t.scenario.attacker));
            }
        } else if (actor == vM.game.ww2t.scenario.defender) {
            if (vM.game.ww2t.selection.IsDefenderHexSide(hS)) {
                SelectHexSideInternal(hS, selectionDefender, (vM.game.ww2t.guiActor == vM.game.ww2t.scenario.defender));
            }
        }
    }

    /// <summary>
    /// An opponent's side is tinted grey. It is placed at the hex centre and rotated like the
    /// hexside cursor, and a local scale of one makes it share the hex selection's scale.
    /// </summary>
    private void SelectHexSideInternal(HexSide hS, SelectionContainerMapView selectionContainer, bool mySelection) {
        Transform hSS = Instantiate(hexSideSelectionTemplate.gameObject).transform;
        hSS.name = "HexSide Selection " + hS.direction;
        hSS.GetComponent<Renderer>().enabled = true;
        SpriteRenderer hSSSpriteRenderer = hSS.GetComponent<SpriteRenderer>();
        if (!mySelection) {
            hSSSpriteRenderer.color = Color.grey;
        }
        hSS.Rotate(Vector3.forward, ((int)hS.direction) * -60);
        hSS.position = new Vector3(hS.hex.worldPos.x, hS.hex.worldPos.y, MAPVIEW_Z_POS_MAP);
        hSS.parent = selectionContainer.hexes[hS.hex];
        hSS.localScale = Vector3.one;

        selectionContainer.hexSides.Add(hS, hSS);
    }

    /// <summary>
    /// The null check relies on Unity's overloaded equality, which reports a transform destroyed
    /// together with its parent hex selection as null. The entry is removed in either case.
    /// </summary>
    public void DeselectHexSide(HexSide hS, string actor) {
        if (actor == WW2T.ACTOR_ENGINE || actor == vM.game.ww2t.scenario.attacker) {
            if (selectionAttacker.hexSides.ContainsKey(hS)) {
                if (selectionAttacker.hexSides[hS] != null) {
                    Destroy(selectionAttacker.hexSides[hS].gameObject);
                }
                selectionAttacker.hexSides.Remove(hS);
            }
        } else if (actor == vM.game.ww2t.scenario.defender) {
            if (selectionDefender.hexSides.ContainsKey(hS)) {
                if (selectionDefender.hexSides[hS] != null) {
                    Destroy(selectionDefender.hexSides[hS].gameObject);
                }
                selectionDefender.hexSides.Remove(hS);
            }
        }
    }

    /// <summary>
    /// Same routing, and the same requirement that the hex is already selected, as SelectHexSide,
    /// applied to vertices.
    /// </summary>
    public void SelectHexVertex(HexVertex hV, string actor) {
        if (actor == WW2T.ACTOR_ENGINE || actor == vM.game.ww2t.scenario.attacker) {
            if (vM.game.ww2t.selection.IsAttackerHexVertex(hV)) {
                SelectHexVertexInternal(hV, selectionAttacker, (vM.game.ww2t.guiActor == WW2T.ACTOR_ENGINE || vM.game.ww2t.guiActor == vM.game.ww2t.scenario.attacker));
            }
        } else if (actor == vM.game.ww2t.scenario.defender) {
            if (vM.game.ww2t.selection.IsDefenderHexVertex(hV)) {
                SelectHexVertexInternal(hV, selectionDefender, (vM.game.ww2t.guiActor == vM.game.ww2t.scenario.defender));
            }
        }
    }

    private void SelectHexVertexInternal(HexVertex hV, SelectionContainerMapView selectionContainer, bool mySelection) {
        Transform hVS = Instantiate(hexVertexSelectionTemplate.gameObject).transform;
        hVS.name = "HexVertex Selection " + hV.direction;
        hVS.GetComponent<Renderer>().enabled = true;
        SpriteRenderer hVSSpriteRenderer = hVS.GetComponent<SpriteRenderer>();
        if (!mySelection) {
            hVSSpriteRenderer.color = Color.grey;
        }
        hVS.Rotate(Vector3.forward, ((int)hV.direction) * -60);
        hVS.position = new Vector3(hV.hex.worldPos.x, hV.hex.worldPos.y, MAPVIEW_Z_POS_MAP);
        hVS.parent = selectionContainer.hexes[hV.hex];
        hVS.localScale = Vector3.one;

        selectionContainer.hexVertices.Add(hV, hVS);
    }

    /// <summary>
    /// Mirrors DeselectHexSide for vertices, including the check for a transform destroyed with its
    /// hex.
    /// </summary>
    public void DeselectHexVertex(HexVertex hV, string actor) {
        if (actor == WW2T.ACTOR_ENGINE || actor == vM.game.ww2t.scenario.attacker) {
            if (selectionAttacker.hexVertices.ContainsKey(hV)) {
                if (selectionAttacker.hexVertices[hV] != null) {
                    Destroy(selectionAttacker.hexVertices[hV].gameObject);
                }
                selectionAttacker.hexVertices.Remove(hV);
            }
        } else if (actor == vM.game.ww2t.scenario.defender) {
            if (selectionDefender.hexVertices.ContainsKey(hV)) {
                if (selectionDefender.hexVertices[hV] != null) {
                    Destroy(selectionDefender.hexVertices[hV].gameObject);
                }
                selectionDefender.hexVertices.Remove(hV);
            }
        }
    }

    public void HideCounter(Counter c) {
        ShowHideCounter(c, false);
    }

    /// <summary>
    /// HideCounter and RefreshCounter both pass through ShowHideCounter. RefreshCounter only asks
    /// for the counter to be shown, and ShowHideCounter may still hide it.
    /// </summary>
    public void RefreshCounter(Counter c) {
        ShowHideCounter(c, true);
    }

    /// <summary>
    /// Moves a counter's visual from the stack that held it to the stack for its current hex and
    /// owner. A counter is hidden when the scenario cannot find it, when it is an enemy unit that
    /// is hidden, or when it is a weapon possessed by such a unit. For example, a unit moved from
    /// hex A to hex B is removed from A's stack and added to B's, and both stacks are queued for
    /// redrawing in LateUpdate. Player counters stack by owner; all other counters stack under the
    /// engine actor.
    /// </summary>
    public void ShowHideCounter(Counter c, bool isShown = true) {
        if (vM.game.ww2t.scenario.GetCounterByID(c.id) == null) {//Is this counter on the board
            isShown = false;
        }
        MapViewStack previousStack;
        MapViewStack nextStack;
        if (c.Is(typeof(PlayerCounter))) {
            PlayerCounter pC = (PlayerCounter)c;
            if (c.Is(typeof(Unit))) {
                Unit u = (Unit)c;
                // A hidden unit is drawn only for its owner's GUI.
                if (u.owner != vM.game.ww2t.guiActor && u.IsHidden()) {
                    isShown = false;
                }
            } else if (c.Is(typeof(SupportWeapon))) {
                SupportWeapon sW = (SupportWeapon)c;
                if (sW.isPossessed && sW.isPossessedByInfantry != null && sW.isPossessedByInfantry.owner != vM.game.ww2t.guiActor && sW.isPossessedByInfantry.IsHidden()) {
                    isShown = false;
                }
                // A covered arc is drawn only when the weapon is selected by the side the local
                // GUI plays.
                if (sW.HasCoveredArc()) {
                    if ((sW.isSelectedByAttacker && vM.game.ww2t.guiActor == vM.game.ww2t.scenario.attacker) || (sW.isSelectedByDefender && vM.game.ww2t.guiActor == vM.game.ww2t.scenario.defender)) {
                        ShowCoveredArc(sW.coveredArc);
                    }
                }
            }
            // Removing the counter from its old stack and from the id index first means
            // stacksByCounterID.Add below never meets a duplicate id.
            previousStack = GetStackByCounterID(pC.id);
            if (previousStack != null) {
                previousStack.RemoveCounter(pC);
                stacksByCounterID.Remove(pC.id);
            }
            nextStack = GetStackByHex(pC.location.hex, pC.owner);
        } else {
            previousStack = GetStackByCounterID(c.id);
            if (previousStack != null) {
                previousStack.RemoveCounter(c);
                stacksByCounterID.Remove(c.id);
            }
            nextStack = GetStackByHex(c.location.hex, WW2T.ACTOR_ENGINE);
        }

        // The Contains check keeps a stack from being shown twice in one frame.
        if (previousStack != null && previousStack.isDirty && !dirtyStacks.Contains(previousStack)) {
            dirtyStacks.Add(previousStack);
        }
        // A hidden counter is still removed from its old stack but is not added to any stack. It
        // stays out of stacksByCounterID until it is shown again.
        if (isShown) {
            nextStack.AddCounter(c);
            stacksByCounterID.Add(c.id, nextStack);
        }
        if (nextStack.isDirty && !dirtyStacks.Contains(nextStack)) {
            dirtyStacks.Add(nextStack);
        }
    }

    /// <summary>
    /// Creates the per-hex owner dictionary and the stack on first use, so it never returns null.
    /// For example, the first counter of owner A on hex (2,3) creates both the dictionary for (2,3)
    /// and A's stack there. A later counter of owner B on that hex adds only B's stack.
    /// </summary>
    private MapViewStack GetStackByHex(Hex h, string owner) {
        if (!stacksByHex.ContainsKey(h)) {//Is there a dictionary of the hex we are looking up the counter in?
            Dictionary<string, MapViewStack> stacksByOwner = new Dictionary<string, MapViewStack>();
            stacksByOwner.Add(owner, new MapViewStack(this,vM,owner));
            stacksByHex.Add(h, stacksByOwner);
        } else if (!stacksByHex[h].ContainsKey(owner)) {//is there a hash of the owner in the hex we are looking up
            stacksByHex[h].Add(owner, new MapViewStack(this,vM,owner));
        }
        return stacksByHex[h][owner];
    }

    /// <summary>
    /// Returns null when the counter is not currently shown in any stack.
    /// </summary>
    private MapViewStack GetStackByCounterID(int counterID) {
        MapViewStack returnStack = null;
        if (stacksByCounterID.ContainsKey(counterID)) {
            returnStack = stacksByCounterID[counterID];
        }
        return returnStack;
    }

    /// <summary>
    /// Looks up the stack from the counter's current location, so the selection mark applies only
    /// if the counter is already in that stack. The stack's isDirty flag decides whether it is
    /// queued for redrawing. A weapon's covered arc is shown only when the GUI actor makes the
    /// selection.
    /// </summary>
    public void SelectCounter(PlayerCounter pC, string actor) {
        MapViewStack stack = GetStackByHex(pC.location.hex, pC.owner);
        if (stack.ContainsCounter(pC)) {
            stack.SelectCounter(pC,actor);
        }
        if (stack.isDirty && !dirtyStacks.Contains(stack)) {
            dirtyStacks.Add(stack);
        }
        
        if (pC.Is(typeof(SupportWeapon))) {//Covered Arc is Shown/Refreshed, on Select 
            SupportWeapon sW = (SupportWeapon)pC;
            if (sW.HasCoveredArc() && (actor == vM.game.ww2t.guiActor)) {
                ShowCoveredArc(sW.coveredArc);
            }
        }
    }

    /// <summary>
    /// Mirrors SelectCounter. The covered arc is hidden only when the GUI actor makes the
    /// deselection.
    /// </summary>
    public void DeselectCounter(PlayerCounter pC, string actor) {
        MapViewStack stack = GetStackByHex(pC.location.hex, pC.owner);
        if (stack.ContainsCounter(pC)) {
            stack.DeselectCounter(pC,actor);
        }
        if (stack.isDirty && !dirtyStacks.Contains(stack)) {
            dirtyStacks.Add(stack);
        }
        if (pC.Is(typeof(SupportWeapon))) {//Covered Arc is Hidden/Refreshed, on Deselect
            SupportWeapon sW = (SupportWeapon)pC;
            if (sW.HasCoveredArc() && (actor == vM.game.ww2t.guiActor)) {
                HideCoveredArc(sW.coveredArc);
            }
        }
    }

    /// <summary>
    /// Hiding first lets the area be shown again with the selection sprite. It also keeps
    /// setupAreasShown.Add from throwing on a duplicate id.
    /// </summary>
    public void SelectSetupArea(SetupArea sA, string actor) {
        if (actor == vM.game.ww2t.guiActor) {
            if (setupAreasShown.ContainsKey(sA.id)) {//in designer mode you can show 2 setup areas
                HideSetupArea(sA);
            }
            ShowSetupArea(sA, true);
        }
    }

    /// <summary>
    /// Only the GUI actor's own deselection hides the area.
    /// </summary>
    public void DeselectSetupArea(SetupArea sA, string actor) {
        if (actor == vM.game.ww2t.guiActor) {
            HideSetupArea(sA);
        }
    }

    /// <summary>
    /// Toggles an area by id. When the id is not found, sA is null and ShowSetupArea and
    /// HideSetupArea do nothing. A counter of another type with that id makes the cast throw.
    /// </summary>
    public void ShowHideSetupArea(int setupAreaID) { 
        SetupArea sA = (SetupArea)vM.game.ww2t.scenario.GetCounterByID(setupAreaID);
        if (setupAreasShown.ContainsKey(setupAreaID)) {
            HideSetupArea(sA);
        } else {
            ShowSetupArea(sA);
        }
    }

    /// <summary>
    /// The template's sprite is switched before highlights are cloned, so new clones carry either
    /// the select sprite or the normal sprite. The template keeps that sprite afterwards.
    /// RefreshTarget clones the same template without setting a sprite, so its highlights show
    /// whichever sprite was set last.
    /// </summary>
    private void ShowSetupArea(SetupArea sA, bool isSelect = false) {
        if (sA != null) {
            sA.Show();
            setupAreasShown.Add(sA.id, sA);
            if (isSelect) {
                hexHighlightTemplate.GetComponent<SpriteRenderer>().sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_SETUP_AREA_SELECT);
            } else {
                hexHighlightTemplate.GetComponent<SpriteRenderer>().sprite = vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_SETUP_AREA);
            }
            // Hexes that are already highlighted keep their existing highlight and sprite.
            foreach (Hex h in sA.hexes) {
                if (!setupAreaHexes.ContainsKey(h)) {
                    setupAreaHexes.Add(h, CreateHexHighlight(h));
                } 
            }
        }
    }

    /// <summary>
    /// Removes the highlight of every hex in the area, even if another shown area also covers that
    /// hex.
    /// </summary>
    private void HideSetupArea(SetupArea sA) {
        if (sA != null) {
            sA.Hide();
            setupAreasShown.Remove(sA.id);
            foreach (Hex h in sA.hexes) {
                if (setupAreaHexes.ContainsKey(h)) {
                    Destroy(setupAreaHexes[h].gameObject);
                    setupAreaHexes.Remove(h);
                }
            }
        }
    }

    /// <summary>
    /// Valid and invalid arcs get different sprites, but highlights are created only for hexes not
    /// already highlighted. A hex highlighted earlier keeps its old sprite until HideCoveredArc
    /// removes it.
    /// </summary>
    public void ShowCoveredArc(SWCoveredArc cA) {
        if (cA.isValid) {
            hexHighlightTemplate.GetComponent<SpriteRenderer>().sprite = vM.spriteManager.GetMap2Sprite(SpriteManager.SPRITE_MAP2_CA_VALID);
        } else {
            hexHighlightTemplate.GetComponent<SpriteRenderer>().sprite = vM.spriteManager.GetMap2Sprite(SpriteManager.SPRITE_MAP2_CA_NOT_VALID);
        }
        foreach (Hex h in cA.hexes) {
            if (!coveredArcHexes.ContainsKey(h)) {
                coveredArcHexes.Add(h, CreateHexHighlight(h));
            }
        }
    }

    /// <summary>
    /// Does nothing for a null arc. It removes the highlight of each hex of this arc, including
    /// hexes that another arc also covers.
    /// </summary>
    public void HideCoveredArc(SWCoveredArc cA) {
        if (cA != null) {
            foreach (Hex h in cA.hexes) {
                if (coveredArcHexes.ContainsKey(h)) {
                    Destroy(coveredArcHexes[h].gameObject);
                    coveredArcHexes.Remove(h);
                }
            }
        }
    }

    /// <summary>
    /// Each location is redrawn on its own, and every Add method keys its sprite by location id.
    /// </summary>
    public void RefreshHex(Hex h) {
        foreach (Location l in h.locations) {
            RefreshHexLocation(l);
        }
    }

    /// <summary>
    /// Dispatches on terrain type. Each non-building branch removes the old sprite first, because
    /// the Add methods call Dictionary.Add keyed by location id, which throws on a duplicate. A
    /// building that is already drawn is removed as a whole and rebuilt, since one sprite spans all
    /// its hexes. A terrain type that matches none of these branches leaves any existing sprite in
    /// place.
    /// </summary>
    public void RefreshHexLocation(Location l) {
        if (l.terrain.Is(typeof(OpenGround))) {
            OpenGround hT = (OpenGround)l.terrain;
            RemoveLocation(l);
            AddOpenGround(l, hT);
        } else if (l.terrain.Is(typeof(Offboard))) {
            Offboard hT = (Offboard)l.terrain;
            RemoveLocation(l);
            AddOffboard(l, hT);
        } else if (l.terrain.Is(typeof(Road))) {
            Road hT = (Road)l.terrain;
            RemoveLocation(l);
            AddRoad(l, hT);
        } else if (l.terrain.Is(typeof(Building))) {
            Building hT = (Building)l.terrain;
            if (terrainIDsAddedToMap.Contains(l.terrain.terrainID)) {//Buildings are a merge of multiple hexes
                RemoveBuilding(hT);
                AddBuilding(l, hT);
            } else {
                AddBuilding(l, hT);
            }
        } else if (l.terrain.Is(typeof(Wood))) {
            Wood hT = (Wood)l.terrain;
            RemoveLocation(l);
            AddWood(l, hT);
        } else if (l.terrain.Is(typeof(Orchard))) {
            Orchard hT = (Orchard)l.terrain;
            RemoveLocation(l);
            AddOrchard(l, hT);
        } else if (l.terrain.Is(typeof(Grain))) {
            Grain hT = (Grain)l.terrain;
            RemoveLocation(l);
            AddGrain(l, hT);
        }
    }

    /// <summary>
    /// Brings the marker in line with h.isTarget. It destroys the marker when isTarget is false and
    /// one exists, and creates one when isTarget is true and none exists. In every other case it
    /// does nothing, so repeated calls create no duplicates.
    /// </summary>
    public void RefreshHexRoutTarget(Hex h) {
        if (!h.isTarget && routTargetHexes.ContainsKey(h)) { //The Unit is no longer a target
            Destroy(routTargetHexes[h].gameObject);
            routTargetHexes.Remove(h);
        } else if (h.isTarget && !routTargetHexes.ContainsKey(h)) { //The Unit is now a target
            Transform r = Instantiate(routTargetHexTemplate.gameObject).transform;
            r.name = "Target Hex " + h.x + "," + h.y;
            r.GetComponent<Renderer>().enabled = true;
            r.parent = this.transform;
            r.localScale = routTargetHexTemplate.localScale;
            r.position = new Vector3(h.xCenter * Map.SCALE, h.yCenter * Map.SCALE, MAPVIEW_Z_POS_MAP);
            routTargetHexes.Add(h, r);
        }
    }

    /// <summary>
    /// Same rule as RefreshHexRoutTarget, but the marker is a clone of the highlight template on
    /// the map-counter layer, scaled like the rout-target markers.
    /// </summary>
    public void RefreshTarget(Hex h) {
        if (!h.isTarget && targetHexes.ContainsKey(h)) { //The Unit is no longer a target
            Destroy(targetHexes[h].gameObject);
            targetHexes.Remove(h);
        } else if (h.isTarget && !targetHexes.ContainsKey(h)) { //The Unit is now a target
            Transform t = Instantiate(hexHighlightTemplate.gameObject).transform;
            t.name = "Target Hex " + h.x + "," + h.y;
            t.GetComponent<Renderer>().enabled = true;
            t.parent = this.transform;
            t.localScale = routTargetHexTemplate.localScale;
            t.position = new Vector3(h.xCenter * Map.SCALE, h.yCenter * Map.SCALE, MAPVIEW_Z_POS_MAP);
            targetHexes.Add(h, t);
        }
    }

    /// <summary>
    /// Clears every rout dot, then redraws all paths. Each location gets a dot at its hex centre,
    /// and from the second location on, a further dot halfway from the previous dot. For centres at
    /// (0,0) and (2,0) that gives dots at (0,0), (1,0) and (2,0). Paths are drawn independently,
    /// and no connector joins the end of one path to the start of the next.
    /// </summary>
    public void RefreshRoutPaths(Dictionary<int, List<Location>> paths) { //int key is the stack id
        ClearPathDots(routPathDots);//all dirty stacks
        foreach (KeyValuePair<int, List<Location>> entry in paths) {
            bool isFirstLocation = true;
            foreach (Location path in entry.Value) {
                Hex curHex = path.hex;
                Vector3 curPos = new Vector3(curHex.worldPos.x, curHex.worldPos.y, MAPVIEW_Z_POS_MAP); 
                if (!isFirstLocation) {
                    Vector3 tempPositonPos = Vector3.Lerp(routPathDots[routPathDots.Count - 1].position, curPos, 0.5f);
                    AddPathDot(tempPositonPos, "Hex Side " + curHex.x + "," + curHex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_ROUT_PATH), routPathDots);
                }
                AddPathDot(curPos, curHex.x + "," + curHex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_ROUT_PATH), routPathDots);
                isFirstLocation = false;
            }
        }
    }

    /// <summary>
    /// Draws the moving stack's state. The highlight sits on the first unit, and the label reads
    /// last MF spent over maximum remaining, for example "2/6 MF". All path dots are then rebuilt.
    /// Location i of the path is paired with GetBypassedHexSides(i), so the index must follow the
    /// path order. A stack with no units clears everything instead.
    /// </summary>
    public void ShowMovingStackPath(MovingStack mS) {
        if (mS.GetUnits().Count > 0) {
            Vector2 mSPosInHex = mS.GetUnits()[0].GetPositionInHex();
            movingStackHighlight.position = new Vector3(mSPosInHex.x * Map.SCALE, mSPosInHex.y * Map.SCALE, MAPVIEW_Z_POS_MAP);
            movingStackHighlight.GetComponent<Renderer>().enabled = true;
            movingStackMFText.text = mS.GetLastMFSpent() + "/" + mS.GetMaxMFRemaining() + " MF";

            ClearPathDots(movementPathDots);
            int i = 0;
            foreach (Location l in mS.GetPath()) {
                List<HexSide> bypasses = mS.GetBypassedHexSides(i);
                if (bypasses.Count > 0) { //Is there a bypass in this location
                    Vector3 lastBypassOutsideHex = Vector3.zero;
                    bool isFirstLocation = true;
                    foreach (HexSide hS in bypasses) {
                        Vector3 curPos = new Vector3(l.hex.worldPos.x, l.hex.worldPos.y, MAPVIEW_Z_POS_MAP); //curPos = current Hex Center
                        // A point 0.4 × Map.SCALE straight above the hex centre. It is rotated
                        // about the centre to land near the bypassed hexside.
                        Vector3 hexSideCenter = new Vector3(l.hex.worldPos.x, l.hex.worldPos.y + (Map.SCALE * 0.4f), MAPVIEW_Z_POS_MAP);

                        //Since I am only refreshing on the paths that are out of moves I should only have problems with 3 sequential bypass
                        float rotationFactor = ((int)hS.direction) * -60 + 30 * mS.GetDirectionOfLastBypass(); ;//Getting the hexside is complicated due to a sequence of bypasses on the same hex, just my method not the best idea
                        // The entry point is at the hexside angle (-60° per direction step) offset
                        // by +30 × the last-bypass value. With direction 1 and a value of 1, the
                        // entry is at -30°, and the exit computed below with -30 is at -90°. The
                        // two points therefore lie on either side of the hexside angle of -60°.
                        Vector3 tempBypassPositonPos = RotatePointAroundPivot(hexSideCenter, curPos, rotationFactor); //part of this shows me the path is out of moves
                        if (isFirstLocation) {
                            // Only the first bypass of a location gets a connector, placed halfway
                            // between the previous dot and the entry point.
                            Vector3 tempPositonPos = Vector3.Lerp(movementPathDots[movementPathDots.Count - 1].position, tempBypassPositonPos, 0.5f);
                            AddPathDot(tempPositonPos, "Connecting " + l.hex.x + "," + l.hex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), movementPathDots);
                            isFirstLocation = false;
                        }
                        AddPathDot(tempBypassPositonPos, "Bypass " + l.hex.x + "," + l.hex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), movementPathDots);

                        rotationFactor = ((int)hS.direction) * -60 - 30 * mS.GetDirectionOfLastBypass(); //part of this shows me the path is out of moves
                        lastBypassOutsideHex = RotatePointAroundPivot(hexSideCenter, curPos, rotationFactor);

                        // Dot at the midpoint between this bypass's entry and exit. Exits are not
                        // drawn inside the loop, so when a location has several bypasses only the
                        // last exit gets a dot, added after the loop.
                        AddPathDot(Vector3.Lerp(tempBypassPositonPos, lastBypassOutsideHex, 0.5f), "Bypass " + l.hex.x + "," + l.hex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), movementPathDots);
                    }
                    AddPathDot(lastBypassOutsideHex, "Bypass " + l.hex.x + "," + l.hex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), movementPathDots);
                } else { //no bypasses on this path so just draw the locations
                    Vector3 curPos = new Vector3(l.hex.worldPos.x, l.hex.worldPos.y, MAPVIEW_Z_POS_MAP); //curPos = current Hex
                    // The first location of the path has no earlier dot, so it gets only its
                    // centre dot.
                    if (movementPathDots.Count > 0) {
                        Vector3 tempPositonPos = Vector3.Lerp(movementPathDots[movementPathDots.Count - 1].position, curPos, 0.5f);
                        AddPathDot(tempPositonPos, "Hex Side " + l.hex.x + "," + l.hex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), movementPathDots);
                    }
                    AddPathDot(curPos, l.hex.x + "," + l.hex.y, vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_MOVEMENT_PATH), movementPathDots);
                }
                i++;
            }
        } else {
            ClearMovingStackPath(mS);
        }
    }

    /// <summary>
    /// Rotates point about pivot around the z axis. For point (0,1), pivot (0,0) and angle -90, the
    /// offset (0,1) turns to (1,0), giving the point (1,0); negative angles therefore turn
    /// clockwise.
    /// </summary>
    private Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, float angle) { //http://answers.unity3d.com/questions/828734/rotate-an-object-around-another-object.html
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(new Vector3(0, 0, angle)) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }

    /// <summary>
    /// Leaves rout dots untouched; only RefreshRoutPaths clears those.
    /// </summary>
    public void ClearMovingStackPath(MovingStack mS) {
        movingStackHighlight.GetComponent<Renderer>().enabled = false;
        movingStackMFText.text = string.Empty;
        ClearPathDots(movementPathDots);
    }

    /// <summary>
    /// Each dot is a clone of the hidden template with its own sprite, so rout and movement dots
    /// share size and sorting but not their image. The clone starts with the template's scale and
    /// is multiplied by MOVEMENT_PATH_DOT_SCALE, which leaves the template as it was.
    /// </summary>
    private void AddPathDot(Vector3 pos, string name, Sprite sprite, List<Transform> pathDots) {
        Transform pathDot = Instantiate(pathDotTemplate.gameObject).transform;
        pathDot.GetComponent<SpriteRenderer>().sprite = sprite;
        pathDot.name = "Path Dot " + name;
        pathDot.GetComponent<Renderer>().enabled = true;
        pathDot.localScale *= MOVEMENT_PATH_DOT_SCALE;
        pathDot.parent = this.transform;
        pathDot.position = pos;
        pathDots.Add(pathDot);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the list is emptied now, so dots added in
    /// the same call start a fresh list.
    /// </summary>
    private void ClearPathDots(List<Transform> pathDots) {
        foreach (Transform pD in pathDots) {
            Destroy(pD.gameObject);
        }
        pathDots.Clear();
    }

    /// <summary>
    /// Clones take the template's current sprite and the selection template's scale. Callers set
    /// the sprite on hexHighlightTemplate before calling when they need a particular one.
    /// </summary>
    private Transform CreateHexHighlight(Hex h) {
        Transform t = Instantiate(hexHighlightTemplate.gameObject).transform;
        t.name = "Hex Highlight " + h.x + "," + h.y;
        t.GetComponent<Renderer>().enabled = true;
        t.parent = this.transform;
        t.localScale = hexSelectionTemplate.localScale;
        t.position = new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP);
        return t;
    }

    /// <summary>
    /// The prefab from the sprite manager already carries a collider. The added
    /// TerrainLinecastIdentifier records this location, so a linecast hit on that collider resolves
    /// to it. Sorting comes from the type-name table.
    /// </summary>
    public void AddOpenGround(Location l, OpenGround og) {
        Hex h = l.hex;
        GameObject oGSprite = Instantiate(vM.spriteManager.GetOpenGroundTerrainWithCollider(og), new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
        hexTerrainSprites.Add(l.id, oGSprite);
        SpriteRenderer oGSpriteRenderer = oGSprite.GetComponent<SpriteRenderer>();
        TerrainLinecastIdentifier oGLinecastIdentifier = oGSprite.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
        oGSpriteRenderer.sortingOrder = SPRITE_HEX_TERRAIN_SORTING_ORDER[og.GetType().ToString()];
        oGLinecastIdentifier.location = l;
        oGSprite.transform.localScale = new Vector3(Map.SCALE / oGSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, Map.SCALE / oGSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, 1f);
        oGSprite.transform.parent = this.transform;
        oGSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
        oGSprite.name = "Hex " + h.x + "," + h.y + " OpenGround";
    }

    /// <summary>
    /// Same steps as AddOpenGround, applied to offboard terrain.
    /// </summary>
    public void AddOffboard(Location l, Offboard ob) {
        Hex h = l.hex;
        GameObject oBSprite = Instantiate(vM.spriteManager.GetOffboardTerrainWithCollider(ob), new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
        hexTerrainSprites.Add(l.id, oBSprite);
        SpriteRenderer oBSpriteRenderer = oBSprite.GetComponent<SpriteRenderer>();
        TerrainLinecastIdentifier oBLinecastIdentifier = oBSprite.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
        oBSpriteRenderer.sortingOrder = SPRITE_HEX_TERRAIN_SORTING_ORDER[ob.GetType().ToString()];
        oBLinecastIdentifier.location = l;
        oBSprite.transform.localScale = new Vector3(Map.SCALE / oBSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, Map.SCALE / oBSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, 1f);
        oBSprite.transform.parent = this.transform;
        oBSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
        oBSprite.name = "Hex " + h.x + "," + h.y + " Offboard";
    }

    /// <summary>
    /// One sprite is drawn for the whole building, using the building's own world position, scale
    /// and rotation, and it is stored under the location that triggered it. Its polygon collider is
    /// then cut into pieces, one per building hex and collider path, each tagged with that hex's
    /// location, so a linecast reports which hex of the building it hit. The original collider is
    /// destroyed at the end, leaving only the pieces. Stairwell markers are added for hexes that
    /// have a stairwell up.
    /// </summary>
    private void AddBuilding(Location l, Building b) {//Special Scenario since this is a merge of multiple hex
        // Every later location of the same building skips all of this, since the building's id is
        // already listed.
        if (!terrainIDsAddedToMap.Contains(b.terrainID)) {
            terrainIDsAddedToMap.Add(b.terrainID);
            Hex h = l.hex;
            GameObject bSprite = Instantiate(vM.spriteManager.GetBuildingTerrainWithCollider(b), new Vector3(b.worldPosX, b.worldPosY, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject;
            hexTerrainSprites.Add(l.id, bSprite);
            bSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
            SpriteRenderer bSpriteRenderer = bSprite.GetComponent<SpriteRenderer>();
            bSpriteRenderer.sortingOrder = SPRITE_BUILDING_SORTING_ORDER;
            PolygonCollider2D bPolygonCollider2D = bSprite.GetComponent<PolygonCollider2D>();
            // Same fit-to-hex scale as other terrain, further multiplied by the building's own
            // scale factor. Rotating about -forward turns the sprite clockwise by b.rotation
            // degrees.
            bSprite.transform.localScale = new Vector3(Map.SCALE / bSpriteRenderer.bounds.size.x * OVERSIZE_SCALE * b.scale, Map.SCALE / bSpriteRenderer.bounds.size.x * OVERSIZE_SCALE * b.scale, 1f);
            bSprite.transform.Rotate(-Vector3.forward, b.rotation);
            bSprite.transform.parent = this.transform;
            bSprite.name = "Hex " + h.x + "," + h.y + " Building";
            foreach (Hex hex in b.hexes) {
                Location cLoc = hex.GetLocation();
                //Creates Building Colliders Start--
                for (int p = 0; p < bPolygonCollider2D.pathCount; p++) {
                    Vector2[] path = bPolygonCollider2D.GetPath(p);//In Local Coordinates of bSprite
                    GameObject cBuildingLinecast = Instantiate(buildingLineCastIdentfier);

                    List<IntPoint> subj = new List<IntPoint>();//was encountering errors calculating edges when all float, some scale needed
                    foreach (Vector2 point in path) {
                        Vector2 worldPoint = V2ToWorldPos(point, bSprite.transform);
                        // Clipper works in integer coordinates, so world positions are multiplied
                        // by CLIPPER_FLOAT_SCALE before conversion and divided by it again
                        // afterwards; for example, 0.5 becomes 50000000.
                        subj.Add(new IntPoint(worldPoint.x * CLIPPER_FLOAT_SCALE, worldPoint.y * CLIPPER_FLOAT_SCALE));
                    }
                    List<IntPoint> clip = new List<IntPoint>(); //was rotated during creation of prefab
                    // The shared hex polygon is moved to this hex's centre before its path is
                    // read, so its world points outline this hex.
                    hexPolygonCollider.transform.position = cLoc.hex.worldPos;
                    Vector2[] path2 = hexPolygonCollider2D.GetPath(0);
                    foreach (Vector2 point in path2) {
                        Vector2 worldPoint = V2ToWorldPos(point, hexPolygonCollider.transform);
                        clip.Add(new IntPoint(worldPoint.x * CLIPPER_FLOAT_SCALE, worldPoint.y * CLIPPER_FLOAT_SCALE));
                    }

                    Clipper clipper = new Clipper();
                    clipper.AddPath(subj, PolyType.ptSubject, true);
                    clipper.AddPath(clip, PolyType.ptClip, true);

                    List<List<IntPoint>> solution = new List<List<IntPoint>>();
                    // The intersection of the building outline with the hex outline is the part of
                    // the building that lies inside this hex.
                    clipper.Execute(ClipType.ctIntersection, solution);

                    // Only the first polygon of the solution becomes a collider piece.
                    if (solution.Count > 0) { //There is an intersection
                        Vector2[] finalPath = new Vector2[solution[0].Count];
                        for (int s = 0; s < solution[0].Count; s++) {
                            Vector2 wPoint = new Vector2(solution[0][s].X / CLIPPER_FLOAT_SCALE, solution[0][s].Y / CLIPPER_FLOAT_SCALE);
                            // Points are converted back from integers and into the building
                            // sprite's local space. The piece is a child with an identity local
                            // transform, so its path must be in the same frame as the original
                            // collider.
                            Vector2 lPoint = V2ToLocalPos(wPoint, bSprite.transform);
                            finalPath[s] = lPoint;
                        }
                        PolygonCollider2D tempPolygonCollider2D = cBuildingLinecast.AddComponent(typeof(PolygonCollider2D)) as PolygonCollider2D;
                        tempPolygonCollider2D.SetPath(0, finalPath);
                        cBuildingLinecast.GetComponent<TerrainLinecastIdentifier>().location = cLoc;
                        cBuildingLinecast.transform.parent = bSprite.transform;
                        cBuildingLinecast.transform.localPosition = Vector3.zero;
                        cBuildingLinecast.transform.localRotation = Quaternion.identity;
                        cBuildingLinecast.transform.localScale = Vector3.one;
                    } else {//Special Situation where the hex does not intersect with the building collider
                        // The linecast object was instantiated before the intersection was known,
                        // so it is removed when no piece is made.
                        Destroy(cBuildingLinecast);
                    }
                }
                //Creates Building Colliders End--

                //Checks For Stairwell_Up Start
                if (cLoc.HasStairwellUp()) {
                    GameObject stairwell = vM.spriteManager.CreateSprite(vM.spriteManager.GetMapSprite(SpriteManager.SPRITE_MAP_STAIRWELL), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_STAIRWELL], Game.LAYER_MASK_MAP_TERRAIN, new Vector3(hex.worldPos.x, hex.worldPos.y, MAPVIEW_Z_POS_MAP));
                    stairwell.name = "Stairwell " + hex.x + "," + hex.y;
                    stairwell.transform.parent = this.transform;
                    // Fits the stairwell to STAIRWELL_SCALE of a hex width. For a marker 2 units
                    // wide and a Map.SCALE of 1, the scale is 1 / 2 × 0.03 = 0.015.
                    float stairwellSpriteScale = Map.SCALE / stairwell.GetComponent<Renderer>().bounds.size.x * STAIRWELL_SCALE;
                    stairwell.transform.localScale = new Vector3(stairwellSpriteScale, stairwellSpriteScale, 1f);
                    // Keyed by location id so that RemoveBuilding and ClearStairwells can find the
                    // marker.
                    stairwells.Add(cLoc.id, stairwell);
                }
                //Checks For Stairwell_Up End

            }
            // Removes the full collider, leaving only the per-hex pieces as colliders under the
            // building. Destroy runs at the end of the frame, after all paths have been read.
            Destroy(bPolygonCollider2D);
        }
    }

    /// <summary>
    /// The Vector2 widens to a Vector3 with z 0 for TransformPoint, and the result drops z again.
    /// V2ToLocalPos below is its inverse.
    /// </summary>
    public static Vector2 V2ToWorldPos(Vector2 localPos, Transform t) {
        return t.TransformPoint(localPos);
    }

    public static Vector2 V2ToLocalPos(Vector2 worldPos, Transform t) {
        return t.InverseTransformPoint(worldPos);
    }

    /// <summary>
    /// Roads have no collider prefab: a plain sprite is used, and its identifier points at the
    /// hex's centre location rather than at l.
    /// </summary>
    public void AddRoad(Location l, Road r) {
        Hex h = l.hex;
        GameObject rSprite = Instantiate(vM.game.spritePrefab, new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Adds a new GameObject in the Map MonoBehavior and gives it a position
        hexTerrainSprites.Add(l.id, rSprite);
        rSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
        SpriteRenderer rSpriteRenderer = rSprite.GetComponent<SpriteRenderer>();
        rSpriteRenderer.sprite = vM.spriteManager.GetRoadSprite(r);
        rSpriteRenderer.sortingOrder = SPRITE_ROAD_SORTING_ORDER;
        rSprite.transform.localScale = new Vector3(Map.SCALE / rSpriteRenderer.bounds.size.x * OVERSIZE_SCALE * 1.05f, Map.SCALE / rSpriteRenderer.bounds.size.x * OVERSIZE_SCALE * 1.05f, 1f); //Road Sprites seem to be off size 512x512, to cover the hex need an extra 5%
        rSprite.transform.Rotate(-Vector3.forward, r.rotation);
        rSprite.transform.parent = this.transform; //Sets the Map MonoBehavior as the parent of the new GameObject, so it will be children of the Map MonoBehavior
        rSprite.name = "Hex " + h.x + "," + h.y + " Road";
        TerrainLinecastIdentifier rSpriteLinecastIdentifier = rSprite.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
        rSpriteLinecastIdentifier.location = h.GetLocation(Location.TYPE_CENTER);
    }

    /// <summary>
    /// Wood, grain and orchard share this pattern. Each uses a collider prefab from the sprite
    /// manager, the fit-to-hex scale, a clockwise rotation by the terrain's rotation, and an
    /// identifier naming the hex's centre location.
    /// </summary>
    public void AddWood(Location l, Wood w) {
        Hex h = l.hex;
        GameObject wSprite = Instantiate(vM.spriteManager.GetWoodTerrainWithCollider(w), new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Adds a new GameObject in the Map MonoBehavior and gives it a position
        hexTerrainSprites.Add(l.id, wSprite);
        wSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
        SpriteRenderer wSpriteRenderer = wSprite.GetComponent<SpriteRenderer>();
        wSpriteRenderer.sortingOrder = SPRITE_WOOD_SORTING_ORDER;
        wSprite.transform.localScale = new Vector3(Map.SCALE / wSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, Map.SCALE / wSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, 1f);
        wSprite.transform.Rotate(-Vector3.forward, w.rotation);
        wSprite.transform.parent = this.transform;
        wSprite.name = "Hex " + h.x + "," + h.y + " Wood";
        TerrainLinecastIdentifier wSpriteLinecastIdentifier = wSprite.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
        wSpriteLinecastIdentifier.location = h.GetLocation(Location.TYPE_CENTER);
    }

    /// <summary>
    /// Same pattern as AddWood, with the grain prefab and sorting order.
    /// </summary>
    public void AddGrain(Location l, Grain g) {
        Hex h = l.hex;
        GameObject gSprite = Instantiate(vM.spriteManager.GetGrainTerrainWithCollider(g), new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Adds a new GameObject in the Map MonoBehavior and gives it a position
        hexTerrainSprites.Add(l.id, gSprite);
        gSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
        SpriteRenderer gSpriteRenderer = gSprite.GetComponent<SpriteRenderer>();
        gSpriteRenderer.sortingOrder = SPRITE_GRAIN_SORTING_ORDER;
        gSprite.transform.localScale = new Vector3(Map.SCALE / gSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, Map.SCALE / gSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, 1f);
        gSprite.transform.Rotate(-Vector3.forward, g.rotation);
        gSprite.transform.parent = this.transform;
        gSprite.name = "Hex " + h.x + "," + h.y + " Grain";
        TerrainLinecastIdentifier gSpriteLinecastIdentifier = gSprite.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
        gSpriteLinecastIdentifier.location = h.GetLocation(Location.TYPE_CENTER);
    }

    /// <summary>
    /// Same pattern as AddWood, with the orchard prefab and sorting order.
    /// </summary>
    public void AddOrchard(Location l, Orchard o) {
        Hex h = l.hex;
        GameObject oSprite = Instantiate(vM.spriteManager.GetOrchardTerrainWithCollider(o), new Vector3(h.worldPos.x, h.worldPos.y, MAPVIEW_Z_POS_MAP), Quaternion.identity) as GameObject; //Adds a new GameObject in the Map MonoBehavior and gives it a position
        hexTerrainSprites.Add(l.id, oSprite);
        oSprite.layer = Game.LAYER_MASK_MAP_TERRAIN;
        SpriteRenderer oSpriteRenderer = oSprite.GetComponent<SpriteRenderer>();
        oSpriteRenderer.sortingOrder = SPRITE_ORCHARD_SORTING_ORDER;
        oSprite.transform.localScale = new Vector3(Map.SCALE / oSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, Map.SCALE / oSpriteRenderer.bounds.size.x * OVERSIZE_SCALE, 1f);
        oSprite.transform.Rotate(-Vector3.forward, o.rotation);
        oSprite.transform.parent = this.transform;
        oSprite.name = "Hex " + h.x + "," + h.y + " Orchard";
        TerrainLinecastIdentifier oSpriteLinecastIdentifier = oSprite.AddComponent(typeof(TerrainLinecastIdentifier)) as TerrainLinecastIdentifier;
        oSpriteLinecastIdentifier.location = h.GetLocation(Location.TYPE_CENTER);
    }

    /// <summary>
    /// Returns whether a sprite existed. RefreshHexLocation ignores the result and calls this
    /// before every non-building Add.
    /// </summary>
    public bool RemoveLocation(Location l) {
        bool wasRemoved = false;
        if (hexTerrainSprites.ContainsKey(l.id)) {
            Destroy(hexTerrainSprites[l.id]); //Destroy the object
            hexTerrainSprites.Remove(l.id); //Dereference it so it can be garbage collected
            wasRemoved = true;
        }
        return wasRemoved;
    }

    /// <summary>
    /// Walks every location of the building. Its terrain id is unlisted so that AddBuilding will
    /// draw it again, and its sprite is destroyed under whichever location id it was stored. Its
    /// stairwell markers are removed as well. The collider pieces are children of the sprite and
    /// are destroyed with it.
    /// </summary>
    public void RemoveBuilding(Building b) { //Special Scenario since this is a merge of multiple hex
        foreach (Location l in b.locations) {
            if (terrainIDsAddedToMap.Contains(l.terrain.terrainID)) {
                terrainIDsAddedToMap.Remove(l.terrain.terrainID);
            }
            if (hexTerrainSprites.ContainsKey(l.id)) {
                Destroy(hexTerrainSprites[l.id]); //Destroy the object
                hexTerrainSprites.Remove(l.id);//Dereference it so it can be garbage collected
            }
            if (stairwells != null && stairwells.ContainsKey(l.id)) {
                Destroy(stairwells[l.id]);
                stairwells.Remove(l.id);
            }
        }
    }

    /// <summary>
    /// Draws one LOS as coloured segments under a single parent: light green up to a hindrance or
    /// obstacle, yellow from a hindrance onward, and red from the obstacle to the target. A blocked
    /// line with a hindrance, for example, yields green, yellow and red segments meeting at
    /// hindrancePoint and obstaclePoint.
    /// </summary>
    public void ShowLOS(LineOfSight los) {
        Vector2 from = los.fromWorldPos;
        Vector2 to = los.toWorldPos;

        GameObject losGo = new GameObject();
        losGo.name = "LOS";
        if (los.hasLOS) {
            if (los.hindranceDRM > 0) {
                AddLOSSpriteToGameObject(losGo, from, los.hindrancePoint, SpriteManager.SPRITE_COLOR_LIGHT_GREEN);
                AddLOSSpriteToGameObject(losGo, los.hindrancePoint, to, SpriteManager.SPRITE_COLOR_YELLOW);
            } else {
                AddLOSSpriteToGameObject(losGo, from, to, SpriteManager.SPRITE_COLOR_LIGHT_GREEN);
            }
        } else {
            if (los.hindranceDRM > 0) {
                AddLOSSpriteToGameObject(losGo, from, los.hindrancePoint, SpriteManager.SPRITE_COLOR_LIGHT_GREEN);
                AddLOSSpriteToGameObject(losGo, los.hindrancePoint, los.obstaclePoint, SpriteManager.SPRITE_COLOR_YELLOW);
                AddLOSSpriteToGameObject(losGo, los.obstaclePoint, to, SpriteManager.SPRITE_COLOR_RED);
            } else {
                AddLOSSpriteToGameObject(losGo, from, los.obstaclePoint, SpriteManager.SPRITE_COLOR_LIGHT_GREEN);
                AddLOSSpriteToGameObject(losGo, los.obstaclePoint, to, SpriteManager.SPRITE_COLOR_RED);
            }
        }
        losGo.transform.parent = this.transform;
        // Kept so that ClearLineOfSights can destroy every line; destroying the parent also
        // removes its segments.
        lineOfSights.Add(losGo);
    }

    public void ClearLineOfSights() {
        foreach (GameObject lOS in lineOfSights) {
            Destroy(lOS);
        }
        lineOfSights.Clear();
    }

    /// <summary>
    /// A colour sprite is centred on the segment midpoint, stretched along x to the segment length,
    /// and rotated to the segment's angle. Bounds grow in proportion to scale, so multiplying the x
    /// scale by length / width makes the width equal the length. For a segment from (0,0) to (3,4),
    /// the length is 5 and the angle is atan2(4,3) ≈ 53.13°. Thickness scales with Map.SCALE ×
    /// LOS_SCALE.
    /// </summary>
    private GameObject AddLOSSpriteToGameObject(GameObject parent, Vector2 from, Vector2 to, string color) {
        GameObject sprite = vM.spriteManager.CreateSprite(vM.spriteManager.GetColorSprite(color), SPRITE_MAP_SORTING_ORDER[SpriteManager.SPRITE_MAP_LOS], Game.LAYER_MASK_MAP_TERRAIN, Vector2.Lerp(from, to, 0.5f));
        float tempMag = (from - to).magnitude;
        SpriteRenderer spriteSpriteRenderer = sprite.GetComponent<SpriteRenderer>();
        sprite.transform.localScale = new Vector3(tempMag / spriteSpriteRenderer.bounds.size.x * sprite.transform.localScale.x, Map.SCALE / spriteSpriteRenderer.bounds.size.x * LOS_SCALE * sprite.transform.localScale.x, 1);
        float angle = Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
        sprite.transform.Rotate(Vector3.forward, angle);
        sprite.transform.parent = parent.transform;
        return sprite;
    }

    /// <summary>
    /// The null check lets the first RefreshMap call this before the dictionary exists.
    /// </summary>
    public void ClearStairwells() {
        if (stairwells != null) {
            foreach (KeyValuePair<int, GameObject> s in stairwells) {
                Destroy(s.Value);
            }
            stairwells.Clear();
        }
    }

    /// <summary>
    /// The centre is half the column count times the column spacing in x, and half the row count
    /// times the row spacing in negative y, both times Map.SCALE, so rows run downward. For dimX 10
    /// and dimY 8 that is (5 × X_DISTANCE, -4 × Y_DISTANCE) × Map.SCALE. Both the anchor and the
    /// camera move there, and the camera keeps its z.
    /// </summary>
    public void CenterCamera() {
        mapCenter = new Vector3(Map.SCALE * ((map.dimX / 2f) * MapEditor.X_DISTANCE), -Map.SCALE * ((map.dimY / 2f) * MapEditor.Y_DISTANCE), 0);
        cameraAnchor.position = new Vector3(mapCenter.x, mapCenter.y, 0);
        mapCamera.transform.position = new Vector3(mapCenter.x, mapCenter.y, mapCamera.transform.position.z);
        mapCamera.transform.LookAt(mapCenter);
    }

    /// <summary>
    /// Translates the anchor, not the camera, and by Translate's default it moves along the
    /// anchor's own local axes.
    /// </summary>
    public void MoveCamera(Vector3 move) {
        cameraAnchor.Translate(move);
    }

    /// <summary>
    /// Sets the camera's x and y directly and keeps its z; the follow pan goes through this method.
    /// </summary>
    public void MoveCameraTo(Vector2 newPos) {
        mapCamera.transform.position = new Vector3(newPos.x, newPos.y, mapCamera.transform.position.z);
    }

    /// <summary>
    /// Sets the orthographic size at once; a larger value shows more of the map.
    /// </summary>
    public void ZoomCameraKeyboard(float zoom) {
        mapCamera.orthographicSize = zoom;
    }

    /// <summary>
    /// Starts a 0.1 second animated zoom to the requested size.
    /// </summary>
    public void ZoomCameraMouseWheel(float zoom) {
        StartCoroutine(ZoomCamera(.1f, zoom));
    }

    /// <summary>
    /// Each frame sets the size by linear interpolation from the starting size to the target, using
    /// elapsed time over duration; Mathf.Lerp clamps that fraction at 1.
    /// </summary>
    public IEnumerator ZoomCamera(float duration, float zoom)  //http://forum.unity3d.com/threads/is-there-an-iscomplete-for-maketranstransformtransition.317966/#post-2047531
    {
        float startTime = Time.time;
        float startZoom = mapCamera.orthographicSize;
        while (Time.time <= startTime + duration) {
            mapCamera.orthographicSize = Mathf.Lerp(startZoom, zoom, (Time.time - startTime) / (duration));
            yield return null;
        }
    }

    /// <summary>
    /// Each mask bit is 1 shifted left by a layer number, so layer 9 contributes 512. Hiding drops
    /// the map-counter and player-counter layers and keeps the raycast, inspector, collider and
    /// terrain layers; showing adds the two back. The button is switched on while counters are
    /// hidden.
    /// </summary>
    public void ShowHideCounters(string buttonItem) {
        if (areCountersVisible) {
            mapCamera.cullingMask = (1 << Game.LAYER_MASK_RAYCASTEABLE | 1 << Game.LAYER_MASK_INSPECTOR_COUNTER | 1 << Game.LAYER_MASK_MAP_COLLIDER | 1 << Game.LAYER_MASK_MAP_TERRAIN);
            areCountersVisible = false;
            vM.Display("SwitchButtonStateOn", new object[] { buttonItem });
        } else {
            mapCamera.cullingMask = (1 << Game.LAYER_MASK_RAYCASTEABLE | 1 << Game.LAYER_MASK_INSPECTOR_COUNTER | 1 << Game.LAYER_MASK_MAP_COLLIDER | 1 << Game.LAYER_MASK_MAP_COUNTER | 1 << Game.LAYER_MASK_MAP_TERRAIN | 1 << Game.LAYER_MASK_PLAYER_COUNTER);
            areCountersVisible = true;
            vM.Display("SwitchButtonStateOff", new object[] { buttonItem });
        }
    }

    /// <summary>
    /// Works only in scenario and scenario editor modes. Showing asks the victory condition for its
    /// locations and places one marker per location; hiding destroys every marker.
    /// </summary>
    public void ShowHideVictoryConditions(string buttonItem) {
        if (vM.game.ww2t.ww2tmode == WW2TMode.Scenario || vM.game.ww2t.ww2tmode == WW2TMode.ScenarioEditor) {
            if (areVictoryConditionLocationsVisible) {
                ClearVictoryConditionLocations();
                areVictoryConditionLocationsVisible = false;
                vM.Display("SwitchButtonStateOff", new object[] { buttonItem });
            } else {
                AVictoryConditionBool avcb = vM.game.ww2t.scenario.victoryCondition;
                List<Location> vcls = avcb.GetLocations(vM.game.ww2t);
                foreach (Location l in vcls) {
                    ShowVictoryConditionLocation(l);
                }
                areVictoryConditionLocationsVisible = true;
                vM.Display("SwitchButtonStateOn", new object[] { buttonItem });
            }
        }
    }

    /// <summary>
    /// Places the marker at the location's hex centre, sized like hex selections.
    /// </summary>
    private void ShowVictoryConditionLocation(Location l) {
        Transform t = Instantiate(victoryConditionLocationTemplate.gameObject).transform;
        t.name = "Victory Condition L#" + l.id;
        t.GetComponent<Renderer>().enabled = true;
        t.parent = this.transform;
        t.localScale = hexSelectionTemplate.localScale;
        t.position = new Vector3(l.hex.worldPos.x, l.hex.worldPos.y, MAPVIEW_Z_POS_MAP);
        victoryConditionLocations.Add(t);
    }

    /// <summary>
    /// The null check covers the first RefreshMap, which calls this before the list is created.
    /// </summary>
    private void ClearVictoryConditionLocations() {
        if (victoryConditionLocations != null) {
            foreach (Transform t in victoryConditionLocations) {
                Destroy(t.gameObject);
            }
            victoryConditionLocations.Clear();
        }
    }

    /// <summary>
    /// Toggles watch mode only in a LAN or WAN scenario; in every other case the flag and the
    /// button stay as they are.
    /// </summary>
    public void WatchOpponent(string buttonItem) {//Multiplayer Feature for Camera to follow Opponents Actions
        if (vM.game.ww2t.ww2tmode == WW2TMode.Scenario) {
            if (vM.game.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_LAN || vM.game.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
                if (isWatchOpponentModeOn) {
                    isWatchOpponentModeOn = false;
                    vM.Display("SwitchButtonStateOff", new object[] { buttonItem });
                } else {
                    isWatchOpponentModeOn = true;
                    vM.Display("SwitchButtonStateOn", new object[] { buttonItem });
                }
            }
        }
    }

    /// <summary>
    /// Turns watch mode off by delegating to the toggle, and only when watch mode is on.
    /// </summary>
    public void WatchOpponentOff(string buttonItem) {//Multiplayer Feature for Camera to follow Opponents Actions
        if (vM.game.ww2t.ww2tmode == WW2TMode.Scenario) {
            if (isWatchOpponentModeOn) {
                WatchOpponent(buttonItem);
            }
        }
    }

    /// <summary>
    /// With watch mode on, any running pan is stopped and a one-second pan toward the given
    /// position begins. Rapid opponent selections therefore retarget the camera instead of stacking
    /// pans.
    /// </summary>
    public void FollowOpponent(Vector2 newPos) {
        if (isWatchOpponentModeOn) {
            if (followOpponentCoroutine != null) {
                StopCoroutine(followOpponentCoroutine);
            }
            followOpponentCoroutine = StartCoroutine(MoveCameraTowards(1f, newPos));//one second standard to get moving
        }
    }

    /// <summary>
    /// Each frame moves the camera from its starting position toward newPos by the fraction of
    /// duration that has elapsed.
    /// </summary>
    private IEnumerator MoveCameraTowards(float duration, Vector2 newPos) {
        float startTime = Time.time;
        Vector2 startPos = mapCamera.transform.position;
        while (Time.time < startTime + duration) {
            MoveCameraTo(Vector2.Lerp(startPos, newPos, (Time.time - startTime) / duration));
            yield return null;
        }
    }

    /// <summary>
    /// Shows each queued stack once, then empties the queue for the next frame.
    /// </summary>
    private void RenderDirtyStacks() {
        foreach (MapViewStack s in dirtyStacks) {
            s.Show();
        }
        dirtyStacks.Clear();
    }

    /// <summary>
    /// Both Log overrides do nothing, so log output sent to this view is dropped.
    /// </summary>
    public override void Log(string output) {
        //Not Implemented
    }

    public override void Log(string output, int logType) {
        //Not Implemented
    }
}

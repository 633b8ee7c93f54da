/*
 * Loads the game's sprite atlases from Resources once and turns counters, map markers and terrain
 * into scaled, depth-sorted Unity objects. The constructor fills the public sprite arrays. Static
 * string and type-name tables then map a counter type, marker name, color or terrain variant to a
 * position in one of those arrays or in the collider prefab arrays held on Game.
 * CreateCounterSprite works in two passes: it first picks a prefab and writes the stat labels,
 * then assigns the sprite, attaches flag and overlay children, and scales the whole object last.
 * Every instantiated object comes from a prefab on the Game passed to the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An instance is usable only after its constructor has run, because every getter and creator reads
/// the arrays the constructor fills.
/// </summary>
public class SpriteManager {
	/// <summary>
	/// Supplies every prefab instantiated here and the terrain collider prefab arrays. Its
	/// ww2t.guiActor is the side whose view decides which counters are drawn concealed.
	/// </summary>
	Game game;

	/// <summary>
	/// Read at the SPRITE_TERRAIN_* positions: 0 for open ground, 1 for orchard, 2 for offboard.
	/// </summary>
	public Sprite[] terrainSprites;
	/// <summary>
	/// The building sheets are indexed directly by Building.variantType. GetBuildingSprite picks
	/// the sheet from sizeType.
	/// </summary>
	public Sprite[] buildingWoodSize1Sprites;
	public Sprite[] buildingWoodSize2Sprites;
	public Sprite[] buildingStoneSize1Sprites;
	public Sprite[] buildingStoneSize2Sprites;
	public Sprite[] buildingStoneSize3Sprites;
	public Sprite[] buildingStoneSize4Sprites;
	public Sprite[] buildingStoneSize5Sprites;
	public Sprite[] buildingStoneSize6Sprites;
	public Sprite[] buildingStoneSize9Sprites;
	/// <summary>
	/// Both road sheets are indexed directly by Road.junctionType.
	/// </summary>
	public Sprite[] roadPavedSprites;
	public Sprite[] roadDirtSprites;
	public Sprite[] woodSprites;
	public Sprite[] grainSprites;
	/// <summary>
	/// mapSprites is read through SPRITE_MAP_INDICES. map2Sprites is read through
	/// SPRITE_MAP2_INDICES, and AddLevelFlag also indexes it directly by level.
	/// </summary>
	public Sprite[] mapSprites;
	public Sprite[] map2Sprites;
	/// <summary>
	/// Each nationality has a normal and a broken sheet, both read at the same
	/// SPRITE_INFANTRY_INDICES positions, so a broken squad uses the same index as an unbroken one.
	/// </summary>
	public Sprite[] infantrySpritesGerman;
	public Sprite[] infantrySpritesGermanBroken;
	public Sprite[] infantrySpritesRussian;
	public Sprite[] infantrySpritesRussianBroken;
	public Sprite[] infantrySpritesAmerican;
	public Sprite[] infantrySpritesAmericanBroken;
	public Sprite[] supportWeaponSpritesGerman;
	public Sprite[] supportWeaponSpritesRussian;
	public Sprite[] supportWeaponSpritesAmerican;
	/// <summary>
	/// Read through CounterFlag.SPRITE_ATLAS_INDICES, the same index that picks the label color in
	/// COUNTER_FLAG_LABEL_COLORS.
	/// </summary>
	public Sprite[] counterFlagSprites;
	public Sprite[] specialCountersSprites;
	public Sprite[] colorSprites;
	public Sprite[] uiSprites;

	public SpriteManager(Game game_) {
		game = game_;

		// Resources.LoadAll returns the sprites found at each path. Every index table below
		// assumes a fixed position for each sprite in these arrays, so re-slicing an atlas shifts
		// every index that points into it.
		colorSprites = Resources.LoadAll<Sprite> ("atlas_colors");
		uiSprites = Resources.LoadAll<Sprite> ("atlas_ui");

		terrainSprites = Resources.LoadAll<Sprite> ("terrain/atlas_terrain_sprites");
		buildingWoodSize1Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_wood_size1_sprites");
		buildingWoodSize2Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_wood_size2_sprites");
		buildingStoneSize1Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size1_sprites");
		buildingStoneSize2Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size2_sprites");
		buildingStoneSize3Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size3_sprites");
		buildingStoneSize4Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size4_sprites");
		buildingStoneSize5Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size5_sprites");
		buildingStoneSize6Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size6_sprites");
		buildingStoneSize9Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_building_stone_size9_sprites");
		roadPavedSprites = Resources.LoadAll<Sprite> ("terrain/atlas_road_paved_sprites");
		roadDirtSprites = Resources.LoadAll<Sprite> ("terrain/atlas_road_dirt_sprites");
		woodSprites = Resources.LoadAll<Sprite> ("terrain/atlas_woods_sprites");
		grainSprites = Resources.LoadAll<Sprite> ("terrain/atlas_grain_sprites");
		mapSprites = Resources.LoadAll<Sprite> ("terrain/atlas_map_sprites");
		map2Sprites = Resources.LoadAll<Sprite> ("terrain/atlas_map2_sprites");

		// These sheets are read at the SPRITE_INFANTRY_INDICES positions, which makes position 4
		// the face shown for any concealed unit.
		infantrySpritesGerman = Resources.LoadAll<Sprite> ("infantry/atlas_infantry_german_0");
		infantrySpritesGermanBroken = Resources.LoadAll<Sprite> ("infantry/atlas_infantry_german_broken_0");
		infantrySpritesRussian = Resources.LoadAll<Sprite> ("infantry/atlas_infantry_russian_0");
		infantrySpritesRussianBroken = Resources.LoadAll<Sprite> ("infantry/atlas_infantry_russian_broken_0");
		infantrySpritesAmerican = Resources.LoadAll<Sprite> ("infantry/atlas_infantry_american_0");
		infantrySpritesAmericanBroken = Resources.LoadAll<Sprite> ("infantry/atlas_infantry_american_broken_0");

		// Read at the SPRITE_SW_INDICES positions, with position 5 used for a weapon held by
		// concealed enemy infantry.
		supportWeaponSpritesGerman = Resources.LoadAll<Sprite> ("sw/atlas_sw_german_0");
		supportWeaponSpritesRussian = Resources.LoadAll<Sprite> ("sw/atlas_sw_russian_0");
		supportWeaponSpritesAmerican = Resources.LoadAll<Sprite> ("sw/atlas_sw_american_0");

		counterFlagSprites = Resources.LoadAll<Sprite> ("status/atlas_status_counters_0");
		// Serves both the map counters, looked up by type name, and the dismantled and
		// malfunctioned overlays, looked up by string key.
		specialCountersSprites = Resources.LoadAll<Sprite> ("special counters/special_counters_0");
	}

	/// <summary>
	/// Positions in terrainSprites. The collider getters below use the same numbers 0, 1 and 2 as
	/// literals into terrainColliderSpriteTerrainPrefabs.
	/// </summary>
	public static int SPRITE_TERRAIN_OPEN_GROUND = 0;
	public static int SPRITE_TERRAIN_ORCHARD = 1;
	public static int SPRITE_TERRAIN_OFFBOARD = 2;

	/// <summary>
	/// String keys accepted by GetMapSprite, resolved through SPRITE_MAP_INDICES.
	/// </summary>
	public static string SPRITE_MAP_LOS = "los";
	public static string SPRITE_MAP_SELECTION_HEX = "selectionhex";
	public static string SPRITE_MAP_SELECTION_HEX_OTHER = "selectionhexother";
	public static string SPRITE_MAP_SELECTION_HEXSIDE_SELF = "selectionhexsideself";
	public static string SPRITE_MAP_STAIRWELL = "stairwell";
	public static string SPRITE_MAP_SELECTION_HEXVERTEX_SELF = "selectionhexvertexself";
	public static string SPRITE_MAP_SELECTION_HEXVERTEX_OTHER = "selectionhexvertexother";
	public static string SPRITE_MAP_GRID = "grid";
	public static string SPRITE_MAP_CURSOR_HEX = "cursorhex";
	public static string SPRITE_MAP_CURSOR_HEXSIDE = "cursorhexside";
	public static string SPRITE_MAP_CURSOR_HEXVERTEX = "cursorhexvertex";
	public static string SPRITE_MAP_ROUT_TARGET_HEX = "routtarget";
	public static string SPRITE_MAP_SETUP_AREA = "setuparea";
	public static string SPRITE_MAP_SETUP_AREA_SELECT = "setupareaselect";
	public static string SPRITE_MAP_MOVEMENT_PATH = "movementpath";
	public static string SPRITE_MAP_ROUT_PATH = "routpath";

	/// <summary>
	/// Keys for GetMap2Sprite. level0 to level3 sit at positions 0 to 3, and AddLevelFlag depends
	/// on this because it indexes map2Sprites with the level number itself.
	/// </summary>
	public static string SPRITE_MAP2_LEVEL_0 = "level0";
	public static string SPRITE_MAP2_LEVEL_1 = "level1";
	public static string SPRITE_MAP2_LEVEL_2 = "level2";
	public static string SPRITE_MAP2_LEVEL_3 = "level3";
	public static string SPRITE_MAP2_VICTORY_LOCATION = "victorylocation";
	public static string SPRITE_MAP2_CA_NOT_VALID = "coveredarcnotvalid";
	public static string SPRITE_MAP2_CA_VALID = "coveredarcvalid";

	/// <summary>
	/// Keys for GetColorSprite, resolved through SPRITE_COLOR_INDICES.
	/// </summary>
	public static string SPRITE_COLOR_YELLOW = "yellow";
	public static string SPRITE_COLOR_PURPLE = "purple";
	public static string SPRITE_COLOR_TURQUOISE = "turquoise";
	public static string SPRITE_COLOR_ORANGE_DARK = "orangedark";
	public static string SPRITE_COLOR_ORANGE_LIGHT = "orangelight";
	public static string SPRITE_COLOR_RED = "red";
	/// <summary>
	/// Resolves to index 5, the same sprite as SPRITE_COLOR_RED.
	/// </summary>
	public static string SPRITE_COLOR_IS_BROKEN = "isbroken";
	public static string SPRITE_COLOR_BLUE_DARK = "bluedark";
	public static string SPRITE_COLOR_GREEN = "green";
	public static string SPRITE_COLOR_LIGHT_GREEN = "lightgreen";
	public static string SPRITE_COLOR_MUST_ROUT = "mustrout";
	public static string SPRITE_COLOR_CAN_ROUT = "canrout";

	/// <summary>
	/// Keys into SPRITE_SPECIAL_COUNTERS_INDICES, used by AddDismantledOverlay and
	/// AddMalfunctionedOverlay.
	/// </summary>
	public static string SPRITE_DISMANTLED_SW = "dismantledsw";
	public static string SPRITE_MALFUNCTIONED_SW = "malfunctionedsw";

	/// <summary>
	/// Both scales are local scales set after parenting, so they are relative to the counter's own
	/// size. The counter's final scale from CreateCounterSprite multiplies them.
	/// </summary>
	private static float LEVEL_FLAG_SCALE = 0.24f;
	private static float DISMANTLED_OVERLAY_SCALE = 0.4f;

	/// <summary>
	/// Positions 4 and 5 of mapSprites are reached by no key. Looking up a string not listed here
	/// throws KeyNotFoundException.
	/// </summary>
	private static Dictionary<string, int> SPRITE_MAP_INDICES = new Dictionary<string, int> () {
		{ SPRITE_MAP_SELECTION_HEX, 0},
		{ SPRITE_MAP_GRID, 1},
		{ SPRITE_MAP_CURSOR_HEX, 2},
		{ SPRITE_MAP_CURSOR_HEXSIDE, 3},
		{ SPRITE_MAP_ROUT_TARGET_HEX, 6},
		{ SPRITE_MAP_SELECTION_HEX_OTHER, 7},
		{ SPRITE_MAP_SELECTION_HEXSIDE_SELF, 8},
		{ SPRITE_MAP_STAIRWELL, 9},
		{ SPRITE_MAP_SETUP_AREA, 10},
		{ SPRITE_MAP_MOVEMENT_PATH, 11},
		{ SPRITE_MAP_SELECTION_HEXVERTEX_SELF, 12},
		{ SPRITE_MAP_SETUP_AREA_SELECT, 13},
		{ SPRITE_MAP_CURSOR_HEXVERTEX, 14},
		{ SPRITE_MAP_ROUT_PATH, 15}
	};

	/// <summary>
	/// Maps GetMap2Sprite keys to map2Sprites positions 0 to 6; an unlisted key throws
	/// KeyNotFoundException.
	/// </summary>
	private static Dictionary<string, int> SPRITE_MAP2_INDICES = new Dictionary<string, int> () {
		{ SPRITE_MAP2_LEVEL_0, 0},
		{ SPRITE_MAP2_LEVEL_1, 1},
		{ SPRITE_MAP2_LEVEL_2, 2},
		{ SPRITE_MAP2_LEVEL_3, 3},
		{ SPRITE_MAP2_VICTORY_LOCATION, 4},
		{ SPRITE_MAP2_CA_NOT_VALID, 5},
		{ SPRITE_MAP2_CA_VALID, 6}
	};

	/// <summary>
	/// Eleven distinct positions, 0 to 10; the twelfth key, isbroken, reuses 5.
	/// </summary>
	private static Dictionary<string, int> SPRITE_COLOR_INDICES = new Dictionary<string, int> () {
		{ SPRITE_COLOR_YELLOW, 0},
		{ SPRITE_COLOR_PURPLE, 1},
		{ SPRITE_COLOR_TURQUOISE, 2},
		{ SPRITE_COLOR_ORANGE_DARK, 3},
		{ SPRITE_COLOR_ORANGE_LIGHT, 4},
		{ SPRITE_COLOR_RED, 5},
		{ SPRITE_COLOR_BLUE_DARK, 6},
		{ SPRITE_COLOR_GREEN, 7},
		{ SPRITE_COLOR_LIGHT_GREEN, 8},
		{ SPRITE_COLOR_MUST_ROUT, 9},
		{ SPRITE_COLOR_CAN_ROUT, 10},
		{ SPRITE_COLOR_IS_BROKEN, 5}
	};

	/// <summary>
	/// Keys are full type names from Type.ToString and are matched against the counter's runtime
	/// GetType().ToString(). A runtime subclass with no entry therefore throws KeyNotFoundException
	/// instead of falling back to its base type's sprite. "Concealed" is a plain string key chosen
	/// when the first pass of CreateCounterSprite hid the unit.
	/// </summary>
	private static Dictionary<string, int> SPRITE_INFANTRY_INDICES = new Dictionary<string, int> () {
		{typeof(Squad).ToString(), 0},
		{typeof(HalfSquad).ToString(), 1},
		{typeof(Leader).ToString(), 2},
		{typeof(Sniper).ToString (), 3},
		{"Concealed", 4}
	};

	/// <summary>
	/// Same scheme for support weapons: the runtime type name selects the sprite, and "Concealed"
	/// selects the hidden face at position 5.
	/// </summary>
	private static Dictionary<string, int> SPRITE_SW_INDICES = new Dictionary<string, int> () {
		{typeof(LightMachineGun).ToString(), 0},
		{typeof(MediumMachineGun).ToString(), 1 },
		{typeof(HeavyMachineGun).ToString(), 2 },
		{typeof(Flamethrower).ToString(), 3 },
		{typeof(DemolitionCharge).ToString(), 4 },
		{"Concealed", 5}
	};

	/// <summary>
	/// Mixes type-name keys, used for map counters in CreateCounterSprite, with the two overlay
	/// string keys used by the overlay methods.
	/// </summary>
	private static Dictionary<string, int> SPRITE_SPECIAL_COUNTERS_INDICES = new Dictionary<string, int> () {
		{typeof(ResidualFirepower).ToString(), 0},
		{typeof(SetupArea).ToString(), 1},
		{typeof(SmokeGrenade).ToString (), 2},
		{SPRITE_DISMANTLED_SW, 3},
		{SPRITE_MALFUNCTIONED_SW, 4}

	};

	/// <summary>
	/// Each collider table maps a terrain's connection or variant number to an index in one of
	/// Game's collider prefab arrays. Grain is an identity map over 0 to 4.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_GRAIN = new Dictionary<int, int> () {
		{ 0, 0 },
		{ 1, 1 },
		{ 2, 2 },
		{ 3, 3 },
		{ 4, 4 },
	};

	/// <summary>
	/// Wooden buildings of both sizes share terrainColliderSpriteBuildingWoodPrefabs: size 1 uses
	/// prefabs 0 and 1. For example, size 2 variant 1 lands on prefab 3 through the next table.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_WOOD_SIZE_1 = new Dictionary<int, int> () {
		{ 0, 0 },
		{ 1, 1 }
	};

	/// <summary>
	/// Size 2 wooden variants 0 and 1 map to prefabs 2 and 3, after the size 1 entries in the
	/// shared array.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_WOOD_SIZE_2 = new Dictionary<int, int> () {
		{ 0, 2 },
		{ 1, 3 }
	};

	/// <summary>
	/// Stone buildings of every size share terrainColliderSpriteBuildingStonePrefabs. Size 1
	/// variants 0 to 7 map to prefabs 0 to 7.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_1 = new Dictionary<int, int> () {
		{ 0, 0 },
		{ 1, 1 },
		{ 2, 2 },
		{ 3, 3 },
		{ 4, 4 },
		{ 5, 5 },
		{ 6, 6 },
		{ 7, 7 }
	};

	/// <summary>
	/// Size 2 variants are offset by 16, so variant 5 maps to prefab 21.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_2 = new Dictionary<int, int> () {
		{ 0, 16 },
		{ 1, 17 },
		{ 2, 18 },
		{ 3, 19 },
		{ 4, 20 },
		{ 5, 21 },
		{ 6, 22 },
		{ 7, 23 },
	};

	/// <summary>
	/// Size 3 variants 0 to 3 map to prefabs 24 to 27; for example, variant 2 maps to 26.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_3 = new Dictionary<int, int> () {
		{ 0, 24 },
		{ 1, 25 },
		{ 2, 26 },
		{ 3, 27 },
	};

	/// <summary>
	/// Size 4 variants 0 to 3 map to prefabs 28 to 31.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_4 = new Dictionary<int, int> () {
		{ 0, 28 },
		{ 1, 29 },
		{ 2, 30 },
		{ 3, 31 }
	};

	/// <summary>
	/// Size 5 variants 0 to 3 map to prefabs 32 to 35.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_5 = new Dictionary<int, int> () {
		{ 0, 32 },
		{ 1, 33 },
		{ 2, 34 },
		{ 3, 35 }
	};

	/// <summary>
	/// Size 6 has a single variant, 0, mapped to prefab 35.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_6 = new Dictionary<int, int> () {
		{ 0, 35 }
	};

	/// <summary>
	/// Size 9 has a single variant, 0, mapped to prefab 36. GetBuildingTerrainWithCollider also
	/// uses this table for any stone size other than 1 to 6.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_9 = new Dictionary<int, int> () {
		{ 0, 36 }
	};

	/// <summary>
	/// Identity map for woods connection types 0 to 12 into terrainColliderSpriteWoodPrefabs. A
	/// connectionType outside that range throws KeyNotFoundException.
	/// </summary>
	private static Dictionary<int, int> TERRAIN_COLLIDER_SPRITES_WOOD = new Dictionary<int, int> () {
		{ 0, 0 },
		{ 1, 1 },
		{ 2, 2 },
		{ 3, 3 },
		{ 4, 4 },
		{ 5, 5 },
		{ 6, 6 },
		{ 7, 7 },
		{ 8, 8 },
		{ 9, 9 },
		{ 10, 10 },
		{ 11, 11 },
		{ 12, 12 },
	};

	/// <summary>
	/// Raw positions in uiSprites, meant to be passed to GetUISprite. Positions 2 and 3 have no
	/// constant here.
	/// </summary>
	public static int UI_SMC_NOT_LOCKED = 0;
	public static int UI_SMC_LOCKED = 1;
	public static int UI_SHOW = 4;
	public static int UI_VICTORY_OBJECTIVES = 5;
	public static int UI_SCENARIO_DESCRIPTION = 6;
	public static int UI_SHOW_HIDE_COUNTERS = 7;
	public static int UI_FOLLOW_MODE = 8;
	public static int UI_SELECT = 9;

	/// <summary>
	/// Label text colors for counter flags, indexed by CounterFlag.SPRITE_ATLAS_INDICES, so each
	/// flag background sprite pairs with one label color. Dividing by 255.0f turns 0–255 channel
	/// values into Unity's 0–1 range. The float divisor makes even the int-literal entries, such as
	/// 43 / 255.0f, use float division.
	/// </summary>
	private static Color[] COUNTER_FLAG_LABEL_COLORS =  new Color[] { new Color (54.0f / 255.0f, 123.0f / 255.0f, 248.0f / 255.0f),
								new Color (227.0f / 255.0f, 133.0f / 255.0f, 2.0f / 255.0f),
								new Color (209.0f / 255.0f, 20.0f / 255.0f, 20.0f / 255.0f),
								new Color (189.0f / 255.0f, 43 / 255.0f, 242 / 255.0f),
								new Color (170 / 255.0f, 204 / 255.0f, 0 / 255.0f),
								new Color (0, 0, 0),
								new Color (1, 1, 1),
								new Color (0, 0, 0) 
	};


	/// <summary>
	/// Instantiates the sprite prefab and sizes it so its rendered width equals Map.SCALE world
	/// units. The bounds are measured after the sprite is assigned and with the prefab's own scale.
	/// For example, a sprite 2 units wide at scale 1 gets a factor of Map.SCALE / 2 on both axes.
	/// </summary>
	public GameObject CreateSprite(Sprite sprite, int sortingOrder, int layer, Vector3 pos) {
		GameObject spriteGO = GameObject.Instantiate (game.spritePrefab, pos, Quaternion.identity) as GameObject;
		spriteGO.layer = layer;
		SpriteRenderer spriteRenderer = spriteGO.GetComponent<SpriteRenderer> ();
		spriteRenderer.sprite = sprite;
		spriteRenderer.sortingOrder = sortingOrder;
		// The width-derived factor is applied to both x and y so the sprite keeps its aspect
		// ratio; z stays 1.
		spriteGO.transform.localScale = new Vector3 (Map.SCALE / spriteRenderer.bounds.size.x, Map.SCALE / spriteRenderer.bounds.size.x, 1.0f);
		return spriteGO;
	}

	/// <summary>
	/// The first pass picks a prefab by counter kind and fills its text children. The second pass
	/// sets the material and sprite, adds flags and overlays, scales, and tags the object for
	/// raycasts. numberOfFlagsRendered is written only when addFlag is true and the counter is a
	/// Unit or a support weapon; otherwise the caller's value is left as it was.
	/// </summary>
	public GameObject CreateCounterSprite(int layer, int sortingLayer, Counter c, Vector3 pos, Material spriteMaterial, Material fontMaterial, bool addFlag, ref int numberOfFlagsRendered) {
		GameObject unitSpriteGO = null;
		// Carries the first pass's concealment decision into the second pass, where it switches
		// the sprite lookup to the "Concealed" index.
		bool isConcealed = false;
		if (c.Is(typeof(PlayerCounter))) {
			PlayerCounter pc = (PlayerCounter)c;
			if (pc.Is(typeof(Unit))) {
				Unit u = (Unit)pc;
				// A Dummy is always drawn concealed. Any other unit is hidden only when it is
				// concealed and belongs to a side other than guiActor. Hidden units get the plain
				// sprite prefab, which has none of the stat label children, so no values show.
				if ((u.owner != game.ww2t.guiActor  && u.IsConcealed()) || u.Is (typeof(Dummy))) {
					isConcealed = true;
					unitSpriteGO = GameObject.Instantiate (game.spritePrefab, pos, Quaternion.identity) as GameObject;
					unitSpriteGO.GetComponent<Renderer>().sortingOrder = c.GetSorting();
					unitSpriteGO.name = "Concealed Unit";
				} else if (c.Is (typeof(MMC))) {
					MMC mmc = (MMC)c;
					unitSpriteGO = GameObject.Instantiate (game.mmcPrefab, pos, Quaternion.identity) as GameObject;

					// FindChild looks up a direct child by name; the names must match the mmc
					// prefab's children exactly.
					TextMesh textMesh = unitSpriteGO.transform.FindChild ("firepower").GetComponent<TextMesh> ();
					// A broken MMC shows no firepower, range, fire markers or smoke number, only
					// its broken morale.
					if (mmc.isBroken) {
						textMesh.text = "";
					} else {
						textMesh.text = mmc.fp.ToString ();
					}
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;
					textMesh.GetComponent<Renderer>().sortingLayerID = sortingLayer;

					textMesh = unitSpriteGO.transform.FindChild ("range").GetComponent<TextMesh> ();
					if (mmc.isBroken) {
						textMesh.text = "";
					} else {
						textMesh.text = mmc.range.ToString ();
					}
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;

					// When broken, the broken morale is shown, with "*" added when the unit can
					// self-rally. For example, broken morale 7 with self-rally reads "7*".
					textMesh = unitSpriteGO.transform.FindChild ("morale").GetComponent<TextMesh> ();
					if (mmc.isBroken) {
						textMesh.text = mmc.brokenMorale.ToString();
						if (mmc.canSelfRally) {
							textMesh.text += "*";
						}
					} else {
						textMesh.text = mmc.GetMorale().ToString ();
					}
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;

					// The spraying-fire and assault-fire children show "_" only for a capable unit
					// that is not broken. In every other case the text is blanked, so the child
					// stays but shows nothing.
					textMesh = unitSpriteGO.transform.FindChild ("SprayingFire").GetComponent<TextMesh> ();
					if (mmc.sprayingFire) {
						if (mmc.isBroken) {
							textMesh.text = "";
						} else {
							textMesh.text = "_";
						}
					} else {
						textMesh.text = "";
					}
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;

					textMesh = unitSpriteGO.transform.FindChild ("AssaultFire").GetComponent<TextMesh> ();
					if (mmc.assaultFire) {
						if (mmc.isBroken) {
							textMesh.text = "";
						} else {
							textMesh.text = "_";
						}
					} else {
						textMesh.text = "";
					}
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;

					// The smoke child shows the placement exponent only when it is above 0 and the
					// unit is unbroken; for example, exponent 2 reads "2".
					textMesh = unitSpriteGO.transform.FindChild ("smoke").GetComponent<TextMesh> ();
					if (mmc.smokePlacementExponent > 0) {
						if (mmc.isBroken) {
							textMesh.text = "";
						} else {
							textMesh.text = mmc.smokePlacementExponent.ToString ();
						}
					} else {
						textMesh.text = "";
					}
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;
				} else if (c.Is (typeof(Leader))) {
					Leader l = (Leader)c;
					unitSpriteGO = GameObject.Instantiate (game.leaderPrefab, pos, Quaternion.identity) as GameObject;

					TextMesh textMesh = unitSpriteGO.transform.FindChild ("DRM").GetComponent<TextMesh> ();
					// The plus sign is added for zero and positive modifiers, while negative
					// numbers already carry their minus. So 0 reads "+0", 1 reads "+1" and -2
					// reads "-2".
					string plus = l.GetLeadershipDRM () >= 0 ? "+" : "";
					textMesh.text = plus + l.GetLeadershipDRM ();
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;

					textMesh = unitSpriteGO.transform.FindChild ("Morale").GetComponent<TextMesh> ();
					textMesh.text = l.GetMorale ().ToString ();
					textMesh.GetComponent<Renderer>().material = fontMaterial;
					textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
					textMesh.gameObject.layer = layer;
				}

			}
			else if (c.Is (typeof(SupportWeapon))) {
				SupportWeapon sw = (SupportWeapon)c;
				if (sw.isPossessed && sw.isPossessedByInfantry != null && sw.isPossessedByInfantry.owner != game.ww2t.guiActor && sw.isPossessedByInfantry.IsConcealed ()) {
					isConcealed = true;
					unitSpriteGO = GameObject.Instantiate (game.spritePrefab, pos, Quaternion.identity) as GameObject;
					unitSpriteGO.GetComponent<Renderer>().sortingOrder = c.GetSorting();
					unitSpriteGO.name = "Concealed SW";
				} else {
					unitSpriteGO = GameObject.Instantiate (game.supportWeaponPrefab, pos, Quaternion.identity) as GameObject;
					// For weapons without firepower, no label is written.
					if (sw.HasFirepower ()) {
						TextMesh textMesh = unitSpriteGO.transform.FindChild ("Firepower").GetComponent<TextMesh> ();
						// A malfunctioned weapon blanks its firepower, range and spraying-fire
						// labels; its malfunction overlay is added in the second pass.
						if (sw.isMalfunctioned) {
							textMesh.text = "";
						} else {
							textMesh.text = sw.GetFP ().ToString ();
						}
						textMesh.GetComponent<Renderer>().material = fontMaterial;
						textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
						textMesh.gameObject.layer = layer;

						textMesh = unitSpriteGO.transform.FindChild ("Range").GetComponent<TextMesh> ();
						if (sw.isMalfunctioned) {
							textMesh.text = "";
						} else {
							textMesh.text = sw.GetRange ().ToString ();
						}
						textMesh.GetComponent<Renderer>().material = fontMaterial;
						textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
						textMesh.gameObject.layer = layer;

						textMesh = unitSpriteGO.transform.FindChild ("SprayingFire").GetComponent<TextMesh> ();
						if (sw.sprayingFire) {
							if (sw.isMalfunctioned) {
								textMesh.text = "";
							} else {
								textMesh.text = "_";
							}
						} else {
							textMesh.text = "";
						}
						textMesh.GetComponent<Renderer>().material = fontMaterial;
						textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
						textMesh.gameObject.layer = layer;
					}

				}
			}
			else if(c.Is(typeof(Sniper))) {
				unitSpriteGO = GameObject.Instantiate (game.spritePrefab, pos, Quaternion.identity) as GameObject;
				unitSpriteGO.GetComponent<Renderer>().sortingOrder = c.GetSorting();
				unitSpriteGO.name = "Sniper Counter";
			}


		} else if (c.Is (typeof(MapCounter))) {
			if (c.Is (typeof(ResidualFirepower))) {
				var residualFirepower = (ResidualFirepower)c;
				unitSpriteGO = GameObject.Instantiate (game.residualFirepowerPrefab, pos, Quaternion.identity) as GameObject;
				TextMesh textMesh = unitSpriteGO.transform.FindChild ("Label").GetComponent<TextMesh> ();
				// Concatenating with "" turns the residual firepower value into the label text.
				textMesh.text = residualFirepower.fp + "";

				textMesh.GetComponent<Renderer>().material = fontMaterial;
				textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
				textMesh.gameObject.layer = layer;

				unitSpriteGO.name = "Residual Firepower " + c.hex.x + "," + c.hex.y;
			} else if (c.Is (typeof(SetupArea))) {
				var setupArea = (SetupArea)c;
				unitSpriteGO = GameObject.Instantiate (game.setupAreaPrefab, pos, Quaternion.identity) as GameObject;
				TextMesh textMesh = unitSpriteGO.transform.FindChild ("Label").GetComponent<TextMesh> ();
				textMesh.text = setupArea.concealmentPoints + "";

				textMesh.GetComponent<Renderer>().material = fontMaterial;
				textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
				textMesh.gameObject.layer = layer;

				unitSpriteGO.name = "Setup Area " + c.hex.x + "," + c.hex.y;
			} else if (c.Is (typeof(SmokeGrenade))) {
				var smokeGrenade = (SmokeGrenade)c;
				unitSpriteGO = GameObject.Instantiate (game.smokeGrenadePrefab, pos, Quaternion.identity) as GameObject;
				TextMesh textMesh = unitSpriteGO.transform.FindChild ("Label").GetComponent<TextMesh> ();
				// Smoke strength is shown with a leading plus; for example, strength 2 reads "+2".
				textMesh.text = "+" + smokeGrenade.strength;

				textMesh.GetComponent<Renderer>().material = fontMaterial;
				textMesh.GetComponent<Renderer>().sortingOrder = c.GetSorting() + 1;
				textMesh.gameObject.layer = layer;

				unitSpriteGO.name = "Smoke Grenade " + c.hex.x + "," + c.hex.y;
			}
		}

		// From here the steps are shared by every counter kind. The root object gets the counter's
		// layer and the sprite material.
		unitSpriteGO.layer = layer;
		SpriteRenderer spriteRenderer = unitSpriteGO.GetComponent<SpriteRenderer> ();
		spriteRenderer.material = spriteMaterial;

		if (c.Is (typeof(PlayerCounter))) {
			PlayerCounter pc = (PlayerCounter)c;
			if (pc.Is (typeof(Unit))) {
				Unit u = (Unit)pc;

				// A Dummy always takes the concealed index, because the first pass set isConcealed
				// for it.
				int spriteIndex = isConcealed?SPRITE_INFANTRY_INDICES["Concealed"] : SPRITE_INFANTRY_INDICES[u.GetType().ToString()];
				if (c.Is (typeof(Infantry))) {
					Infantry i = (Infantry)c;
					// A broken unit uses its nationality's broken sheet even when concealed, so
					// concealed broken infantry reads position 4 of that sheet.
					if (i.isBroken) {
						if (i.nationality == Scenario.NATIONALITY_GERMAN) {
							spriteRenderer.sprite = infantrySpritesGermanBroken [spriteIndex];
						} else if (i.nationality == Scenario.NATIONALITY_RUSSIAN) {
							spriteRenderer.sprite = infantrySpritesRussianBroken [spriteIndex];
						} else if (i.nationality == Scenario.NATIONALITY_AMERICAN) {
							spriteRenderer.sprite = infantrySpritesAmericanBroken [spriteIndex];
						}
					} else {
						if (i.nationality == Scenario.NATIONALITY_GERMAN) {
							spriteRenderer.sprite = infantrySpritesGerman [spriteIndex];
						} else if (i.nationality == Scenario.NATIONALITY_RUSSIAN) {
							spriteRenderer.sprite = infantrySpritesRussian [spriteIndex];
						} else if (i.nationality == Scenario.NATIONALITY_AMERICAN) {
							spriteRenderer.sprite = infantrySpritesAmerican [spriteIndex];
						}
					}
				} else if (c.Is (typeof(Dummy))) {
					if (u.nationality == Scenario.NATIONALITY_GERMAN) {
						spriteRenderer.sprite = infantrySpritesGerman [spriteIndex];
					} else if (u.nationality == Scenario.NATIONALITY_RUSSIAN) {
						spriteRenderer.sprite = infantrySpritesRussian [spriteIndex];
					} else if (u.nationality == Scenario.NATIONALITY_AMERICAN) {
						spriteRenderer.sprite = infantrySpritesAmerican [spriteIndex];
					}
				}

				// Flags come from CounterFlag.GetCounterFlags, and AddFlags reports how many were
				// drawn back through numberOfFlagsRendered.
				if (addFlag) {
					AddFlags (u, unitSpriteGO.transform, layer, spriteMaterial, fontMaterial, ref numberOfFlagsRendered);
				}

				// Names the object by nationality and runtime type name.
				unitSpriteGO.name = u.nationality + " " + u.GetType ().ToString ();
			} else if (c.Is (typeof(SupportWeapon))) {
				SupportWeapon sw = (SupportWeapon)c;

				// Looks up the support weapon's sprite index the same way as for units:
				// "Concealed" when hidden, otherwise its runtime type name.
				int spriteIndex = isConcealed ? SPRITE_SW_INDICES ["Concealed"] : SPRITE_SW_INDICES [sw.GetType ().ToString ()];
				if (sw.nationality == Scenario.NATIONALITY_GERMAN) {
					spriteRenderer.sprite = supportWeaponSpritesGerman [spriteIndex];
				} else if (sw.nationality == Scenario.NATIONALITY_RUSSIAN) {
					spriteRenderer.sprite = supportWeaponSpritesRussian [spriteIndex];
				} else if (sw.nationality == Scenario.NATIONALITY_AMERICAN) {
					spriteRenderer.sprite = supportWeaponSpritesAmerican [spriteIndex];
				}

				// The malfunction overlay sorts at +5 and the dismantled overlay at +10, so a
				// weapon that is both shows the dismantled mark above. Both sit above the +1
				// labels and below the +10002 flags.
				if (sw.isMalfunctioned) {
					AddMalfunctionedOverlay (unitSpriteGO.transform, layer, spriteMaterial, c.GetSorting());
				}
				if (sw.isDismantled) {
					AddDismantledOverlay (unitSpriteGO.transform, layer, spriteMaterial, c.GetSorting());
				}

				if (addFlag) {
					// Only one fire-status flag is shown, chosen in the order prep, final, first.
					// The concealed flag stacks at the next slot. For example, a prep-fired weapon
					// held by concealed infantry gets flags at slots 0 and 1, and
					// numberOfFlagsRendered becomes 2.
					int flagIndex = 0;
					if (sw.hasPrepFired) {
						AddCounterFlag (unitSpriteGO.transform, CounterFlag.TYPE_PREP_FIRE, CounterFlag.TEXT [CounterFlag.TYPE_PREP_FIRE], layer, spriteMaterial, fontMaterial, c.GetSorting(), flagIndex++);
					} else if (sw.hasFinalFired) {
						AddCounterFlag (unitSpriteGO.transform, CounterFlag.TYPE_FINAL_FIRE, CounterFlag.TEXT [CounterFlag.TYPE_FINAL_FIRE], layer, spriteMaterial, fontMaterial, c.GetSorting(), flagIndex++);
					} else if (sw.hasFirstFired) {
						AddCounterFlag (unitSpriteGO.transform, CounterFlag.TYPE_FIRST_FIRE, CounterFlag.TEXT [CounterFlag.TYPE_FIRST_FIRE], layer, spriteMaterial, fontMaterial, c.GetSorting(), flagIndex++);
					}

					if (sw.isPossessed && sw.isPossessedByInfantry.IsConcealed()) {
						AddCounterFlag (unitSpriteGO.transform, CounterFlag.TYPE_CONCEALED, CounterFlag.TEXT [CounterFlag.TYPE_CONCEALED], layer, spriteMaterial, fontMaterial, c.GetSorting(), flagIndex++);
					}
					numberOfFlagsRendered = flagIndex;
				}

				unitSpriteGO.name = sw.nationality + " " + sw.GetType ().ToString ();
			} else if(c.Is(typeof(Sniper))) {
				var sniper = (Sniper)c;
				int spriteIndex = SPRITE_INFANTRY_INDICES [sniper.GetType ().ToString ()];
				if (sniper.nationality == Scenario.NATIONALITY_GERMAN) {
					spriteRenderer.sprite = infantrySpritesGerman [spriteIndex];
				} else if (sniper.nationality == Scenario.NATIONALITY_RUSSIAN) {
					spriteRenderer.sprite = infantrySpritesRussian [spriteIndex];
				} else if (sniper.nationality == Scenario.NATIONALITY_AMERICAN) {
					spriteRenderer.sprite = infantrySpritesAmerican [spriteIndex];
				}
			}

			// A level flag is added for a non-sniper player counter standing in a building, using
			// the location's level above ground.
			if (addFlag && pc.location.terrain.Is (typeof(Building)) && !pc.Is(typeof(Sniper))) {
				AddLevelFlag (unitSpriteGO.transform, layer, spriteMaterial, pc.location.GetLevelAboveGround (), c.GetSorting());
			}
		} else if (c.Is (typeof(MapCounter))) {
			// Map counters take their sprite from the special counters sheet by runtime type name.
			spriteRenderer.sprite = specialCountersSprites [SPRITE_SPECIAL_COUNTERS_INDICES [c.GetType ().ToString ()]];
		}

		// Scaling comes last because the renderer's bounds depend on the sprite just assigned.
		// Children added earlier inherit this scale, so their local sizes and offsets are in the
		// counter's unscaled units.
		unitSpriteGO.transform.localScale = new Vector3 (Map.SCALE / (spriteRenderer.bounds.size.x), Map.SCALE / (spriteRenderer.bounds.size.x), 1.0f);
		// Sets the counter's sorting order once more for every path, including concealed and
		// sniper objects that already had it set.
		spriteRenderer.sortingOrder = c.GetSorting();

		// Stores the counter id on the object so a raycast hit on it can be traced back to its
		// counter.
		CounterRaycastIdentifier identifier = unitSpriteGO.AddComponent<CounterRaycastIdentifier> ();
		identifier.counterID = c.id;

		return unitSpriteGO;
	}

	/// <summary>
	/// Stacks the flags in list order; i is the slot that decides each flag's vertical offset.
	/// </summary>
	public void AddFlags(Transform parentTransform, int layer, Material spriteMaterial, Material fontMaterial, List<CounterFlag> flags, int baseSorting) {
		int i = 0;
		foreach (var flag in flags) {
			AddCounterFlag (parentTransform, flag.type, CounterFlag.TEXT [flag.type], layer, spriteMaterial, fontMaterial, baseSorting, i);
			++i;
		}
	}

	/// <summary>
	/// Collects the unit's flags, draws them relative to the unit's own sorting order, and reports
	/// how many there were.
	/// </summary>
	public void AddFlags(Unit u, Transform parentTransform, int layer, Material spriteMaterial, Material fontMaterial, ref int numberOfFlagsRendered) {
		var flags = CounterFlag.GetCounterFlags (u);
		AddFlags (parentTransform, layer, spriteMaterial, fontMaterial, flags, u.GetSorting ());
		numberOfFlagsRendered = flags.Count;
	}

	/// <summary>
	/// flagIndex is a CounterFlag type and is turned into an atlas index used for both the
	/// background sprite and the label color. The sprite sorts at +10002 and its label at +10003,
	/// so flags draw above overlays and stat text.
	/// </summary>
	private void AddCounterFlag(Transform parentTransform, int flagIndex, string label, int layer, Material spriteMaterial, Material fontMaterial, int baseSorting, int renderIndex) {
		var flagGO = GameObject.Instantiate (game.counterFlagPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		flagGO.transform.name = "CounterFlag " + label;
		flagGO.layer = layer;

		TextMesh textMesh = flagGO.transform.FindChild ("Label").GetComponent<TextMesh>();
		textMesh.GetComponent<Renderer>().material = fontMaterial;
		textMesh.GetComponent<Renderer>().sortingOrder = baseSorting + 10003;
		textMesh.gameObject.layer = layer;
		textMesh.text = label;
		textMesh.color = COUNTER_FLAG_LABEL_COLORS[CounterFlag.SPRITE_ATLAS_INDICES[flagIndex]];

		SpriteRenderer spriteRenderer = flagGO.GetComponent<SpriteRenderer> ();
		spriteRenderer.material = spriteMaterial;
		spriteRenderer.sprite = counterFlagSprites [CounterFlag.SPRITE_ATLAS_INDICES[flagIndex]];
		spriteRenderer.sortingOrder = baseSorting + 10002;

		// Assigning transform.parent keeps the world transform, so the local scale and position
		// are reset afterwards to place the flag in the counter's units.
		flagGO.transform.parent = parentTransform;
		flagGO.transform.localScale = new Vector3 (1, 1, 1);
		// Each slot sits 1.2 above the previous one: slot 0 at 3.7, slot 1 at 4.9, slot 2 at 6.1.
		flagGO.transform.localPosition = new Vector3 (0, 3.7f + renderIndex * 1.2f, 0);
	}

	/// <summary>
	/// Draws one level flag for each value in levelFlags, each at its own level's height.
	/// </summary>
	public void AddLevelFlags(Transform parentTransform, int layer, Material spriteMaterial, List<int> levelFlags, int baseSorting) {
		foreach (var levelFlag in levelFlags) {
			AddLevelFlag (parentTransform, layer, spriteMaterial, levelFlag, baseSorting);
		}
	}

	/// <summary>
	/// CreateSprite sizes the flag to Map.SCALE, but after parenting that scale is replaced by
	/// LEVEL_FLAG_SCALE. The level indexes map2Sprites directly, so this depends on level0 to
	/// level3 sitting at positions 0 to 3.
	/// </summary>
	private void AddLevelFlag(Transform parentTransform, int layer, Material spriteMaterial, int levelAboveGround, int baseSorting) {
		var flagGO = CreateSprite(map2Sprites[levelAboveGround], baseSorting + 10003, layer, Vector3.zero);
		flagGO.transform.name = "Level Flag " + levelAboveGround;

		SpriteRenderer spriteRenderer = flagGO.GetComponent<SpriteRenderer> ();
		spriteRenderer.material = spriteMaterial;

		flagGO.transform.parent = parentTransform;
		flagGO.transform.localScale = Vector3.one * LEVEL_FLAG_SCALE;
		// The flag sits on the counter's left and rises 1.3 per level: level 0 at -1.8, level 1 at
		// -0.5, level 2 at 0.8.
		flagGO.transform.localPosition = new Vector3 (-3, -1.8f + 1.3f * levelAboveGround, 0);
	}

	/// <summary>
	/// Covers the whole counter at its own scale and position, sorted 5 above the base.
	/// </summary>
	private void AddMalfunctionedOverlay(Transform parentTransform, int layer, Material spriteMaterial, int baseSorting) {
		var flagGO = CreateSprite(specialCountersSprites [SPRITE_SPECIAL_COUNTERS_INDICES [SPRITE_MALFUNCTIONED_SW]], baseSorting + 5, layer, Vector3.zero);
		flagGO.transform.name = "Malfunctioned overlay";

		SpriteRenderer spriteRenderer = flagGO.GetComponent<SpriteRenderer> ();
		spriteRenderer.material = spriteMaterial;

		flagGO.transform.parent = parentTransform;
		flagGO.transform.localScale = Vector3.one;
		flagGO.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Draws a small dismantled mark at 0.4 scale in the counter's lower right, sorted 10 above the
	/// base.
	/// </summary>
	private void AddDismantledOverlay(Transform parentTransform, int layer, Material spriteMaterial, int baseSorting) {
		var flagGO = CreateSprite(specialCountersSprites [SPRITE_SPECIAL_COUNTERS_INDICES [SPRITE_DISMANTLED_SW]], baseSorting + 10, layer, Vector3.zero);
		flagGO.transform.name = "Dismantled overlay";

		SpriteRenderer spriteRenderer = flagGO.GetComponent<SpriteRenderer> ();
		spriteRenderer.material = spriteMaterial;

		flagGO.transform.parent = parentTransform;
		flagGO.transform.localScale = Vector3.one * DISMANTLED_OVERLAY_SCALE;
		flagGO.transform.localPosition = new Vector3 (1.5f, -1.3f, 0);
	}

	/// <summary>
	/// Resolves a SPRITE_MAP_* key to its atlas position; an unlisted key throws
	/// KeyNotFoundException.
	/// </summary>
	public Sprite GetMapSprite(string type) {
		return mapSprites [SPRITE_MAP_INDICES [type]];
	}

	public Sprite GetMap2Sprite(string type) {
		return map2Sprites [SPRITE_MAP2_INDICES [type]];
	}

	/// <summary>
	/// Takes a raw position, normally one of the UI_* constants, with no key lookup.
	/// </summary>
	public Sprite GetUISprite(int ix) {
		return uiSprites [ix];
	}

	/// <summary>
	/// Resolves a SPRITE_COLOR_* key; isbroken and red return the same sprite.
	/// </summary>
	public Sprite GetColorSprite(string type) {
		return colorSprites [SPRITE_COLOR_INDICES[type]];
	}

	/// <summary>
	/// The first matching type check wins, in the order road, building, woods, grain, orchard,
	/// offboard. Any terrain matching none of them gets the open-ground sprite.
	/// </summary>
	public Sprite GetTerrainSprite(Terrain2D terrain) {
		if (terrain.Is (typeof(Road))) {
			return GetRoadSprite ((Road)terrain);
		} else if (terrain.Is (typeof(Building))) {
			return GetBuildingSprite ((Building)terrain);
		} else if (terrain.Is (typeof(Wood))) {
			return GetWoodSprite ((Wood)terrain);
		}  else if (terrain.Is (typeof(Grain))) {
			return GetGrainSprite ((Grain)terrain);
		} else if (terrain.Is (typeof(Orchard))) {
			return terrainSprites [SPRITE_TERRAIN_ORCHARD];
		} else if(terrain.Is (typeof(Offboard))) {
			return terrainSprites[SPRITE_TERRAIN_OFFBOARD];
		}
		return terrainSprites [SPRITE_TERRAIN_OPEN_GROUND];
	}

	public Sprite GetRoadSprite(Road r) {
		// Any road type other than TYPE_DIRT uses the paved sheet.
		if (r.type == Road.TYPE_DIRT) {
			return roadDirtSprites [r.junctionType];
		}
		return roadPavedSprites [r.junctionType];
	}

	public Sprite GetWoodSprite(Wood w) {
		return woodSprites [w.connectionType];
	}

	/// <summary>
	/// Goes through the identity table, so a connectionType outside 0 to 12 throws instead of
	/// reading past the prefab array.
	/// </summary>
	public GameObject GetWoodTerrainWithCollider(Wood w) {
		return game.terrainColliderSpriteWoodPrefabs [TERRAIN_COLLIDER_SPRITES_WOOD [w.connectionType]];
	}

	public Sprite GetGrainSprite(Grain g) {
		return grainSprites [g.connectionType];
	}

	/// <summary>
	/// Goes through the grain table, so only connection types 0 to 4 resolve.
	/// </summary>
	public GameObject GetGrainTerrainWithCollider(Grain g) {
		return game.terrainColliderSpriteGrainPrefabs [TERRAIN_COLLIDER_SPRITES_GRAIN [g.connectionType]];
	}

	public Sprite GetOrchardSprite(Orchard o) {
		return terrainSprites [SPRITE_TERRAIN_ORCHARD];
	}

	public GameObject GetOrchardTerrainWithCollider(Orchard o) {
		// The literal 1 matches SPRITE_TERRAIN_ORCHARD's position in terrainSprites.
		return game.terrainColliderSpriteTerrainPrefabs [1];
	}

	public Sprite GetOpenGroundSprite(OpenGround og) {
		return terrainSprites [SPRITE_TERRAIN_OPEN_GROUND];
	}

	public GameObject GetOpenGroundTerrainWithCollider(OpenGround og) {
		// The literal 0 matches SPRITE_TERRAIN_OPEN_GROUND.
		return game.terrainColliderSpriteTerrainPrefabs [0];
	}

	public Sprite GetOffboardSprite(Offboard ob) {
		return terrainSprites [SPRITE_TERRAIN_OFFBOARD];
	}

	public GameObject GetOffboardTerrainWithCollider(Offboard ob) {
		// The literal 2 matches SPRITE_TERRAIN_OFFBOARD.
		return game.terrainColliderSpriteTerrainPrefabs [2];
	}

	/// <summary>
	/// A wooden building uses the size 1 sheet when sizeType is 1 and the size 2 sheet for any
	/// other size. A stone building uses sheets 1 to 6 by size, and any other sizeType, such as 9
	/// or 7, falls to the size 9 sheet.
	/// </summary>
	public Sprite GetBuildingSprite(Building b) {
		if (b.Is (typeof(WoodenBuilding))) {
			if (b.sizeType == 1) {
				return buildingWoodSize1Sprites [b.variantType];
			} else {
				return buildingWoodSize2Sprites [b.variantType];
			}
		}

		// stone building
		if (b.sizeType == 1) {
			return buildingStoneSize1Sprites [b.variantType];
		} else if (b.sizeType == 2) {
			return buildingStoneSize2Sprites [b.variantType];
		} else if (b.sizeType == 3) {
			return buildingStoneSize3Sprites [b.variantType];
		} else if (b.sizeType == 4) {
			return buildingStoneSize4Sprites [b.variantType];
		} else if (b.sizeType == 5) {
			return buildingStoneSize5Sprites [b.variantType];
		} else if (b.sizeType == 6) {
			return buildingStoneSize6Sprites [b.variantType];
		} else {
			return buildingStoneSize9Sprites [b.variantType];
		}
	}

	/// <summary>
	/// Uses the same branching as GetBuildingSprite, but each variant goes through a collider
	/// table; for example, stone size 3 variant 2 gives prefab 26. A variant missing from its table
	/// throws KeyNotFoundException.
	/// </summary>
	public GameObject GetBuildingTerrainWithCollider(Building b) {
		if (b.Is (typeof(WoodenBuilding))) {
			if (b.sizeType == 1) {
				return game.terrainColliderSpriteBuildingWoodPrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_WOOD_SIZE_1 [b.variantType]];
			} else {
				return game.terrainColliderSpriteBuildingWoodPrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_WOOD_SIZE_2 [b.variantType]];
			}
		}

		// stone building
		if (b.sizeType == 1) {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_1 [b.variantType]];
		} else if (b.sizeType == 2) {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_2 [b.variantType]];
		} else if (b.sizeType == 3) {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_3 [b.variantType]];
		} else if (b.sizeType == 4) {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_4 [b.variantType]];
		} else if (b.sizeType == 5) {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_5 [b.variantType]];
		} else if (b.sizeType == 6) {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_6 [b.variantType]];
		} else {
			return game.terrainColliderSpriteBuildingStonePrefabs [TERRAIN_COLLIDER_SPRITES_BUILDING_STONE_SIZE_9 [b.variantType]];
		}
	}
}

/*
 * Builds a Unity toolbar whose buttons change with the current game mode, phase or event. Each
 * public Enable method picks one fixed label array, often choosing between an attacker and a
 * defender list or between the acting and the waiting side, and hands it to AddButtons. AddButtons
 * destroys the previous buttons and creates one prefab instance per label, so only one menu is
 * shown at a time. A label is the button caption, the key in the buttons dictionary and the value
 * passed to ToolBarInput on a click, so DisableButton, EnableButton and ShowToolBarTooltip all
 * find buttons by label. SetToolBarInput must run before any menu is built, because it creates the
 * dictionary that AddButtons and RemoveButtons use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToolBarView : AbstractView
{
    /// <summary>
    /// Each string is both the caption shown on the button and the identifier passed to
    /// ToolBarInput.Clicked and to ButtonEventHandler.Initialize. Changing a value's text therefore
    /// changes what those receivers get, not just what the player reads.
    /// </summary>
    public const string BUTTON_EXIT_GAME = "Exit Game";
    public const string BUTTON_PLAY_GAME = "Play Match";
    public const string BUTTON_EXIT_PLAYER = "Exit Play";
    public const string BUTTON_PLAY_HOTSEAT = "Hotseat";
    public const string BUTTON_PLAY_LAN_MASTER = "LAN (Host)";
    public const string BUTTON_PLAY_LAN_CLIENT = "LAN (Client)";
    public const string BUTTON_PLAY_LAN_CLIENT_SYNC_WITH_MASTER = "LAN (Client sync w/Master)";
    public const string BUTTON_PLAY_ONLINE = "Online";
    public const string BUTTON_PASS = "Pass";
    public const string BUTTON_PASS_OTHER_PLAYER = "Pass other Player";
    public const string BUTTON_END_PHASE = "End Phase";
    public const string BUTTON_SETUP_UNIT = "Setup Unit";
    public const string BUTTON_SETUP_ASSIGN_SW = "Setup Assign Support Weapon";
    public const string BUTTON_CONCEAL_UNIT = "(Un-)Conceal Unit";
    public const string BUTTON_CREATE_DUMMY_UNIT = "Create Dummy Unit";
    public const string BUTTON_REMOVE_DUMMY_UNIT = "Remove Dummy Unit";
    public const string BUTTON_COMMIT_SETUP = "Commit Setup";
    public const string BUTTON_END_INSPECTION = "End Inspection";
    public const string BUTTON_PLACE_SNIPER = "Place Sniper";
    public const string BUTTON_COMMIT_SNIPER_PLACEMENT = "Commit Sniper";
    public const string BUTTON_MOVE = "Move";
    public const string BUTTON_MINIMUM_MOVE = "Minimum Move";
    public const string BUTTON_ASSAULT_MOVE = "Declare Assault Move";
    public const string BUTTON_BYPASS = "Bypass";
    public const string BUTTON_DOUBLE_TIME = "Declare Double Time";
    public const string BUTTON_DROP_SW = "Drop Support Weapon";
    public const string BUTTON_PLACE_DC = "Place Demolition Charge";
    public const string BUTTON_THROW_DC = "Throw Demolition Charge";
    public const string BUTTON_RECOVER_SW = "Recover Support Weapon";
    public const string BUTTON_TRANSFER_SW = "Transfer Support Weapon";
    public const string BUTTON_REPAIR_SW = "Repair Support Weapon";
	public const string BUTTON_SEARCH = "Search";
    public const string BUTTON_PERFORM_SEARCH = "Perform Search";
	public const string BUTTON_MOP_UP = "Mop Up Building";
    public const string BUTTON_SELF_RALLY = "Self Rally";
    public const string BUTTON_DEPLOY_SQUAD = "Deploy Squad";
    public const string BUTTON_RECOMBINE_HALF_SQUAD = "Recombine Half Squad";
    public const string BUTTON_RALLY = "Rally";
    public const string BUTTON_PREP_FIRE = "Prep Fire";
    public const string BUTTON_ROUT = "Rout";
    public const string BUTTON_LOW_CRAWL = "Crawl";
    public const string BUTTON_VOLUNTARY_BREAK = "Break";
    public const string BUTTON_ADVANCE_FIRE = "Advance Fire";
    public const string BUTTON_RESOLVE_PLACED_DC = "Resolve Placed Demolition Charge";
    public const string BUTTON_OPPORTUNITY_FIRE = "Opportunity Fire";
    public const string BUTTON_DEFENSIVE_FIRST_FIRE = "Defensive First Fire";
    public const string BUTTON_FINAL_FIRE = "Final Fire";
    public const string BUTTON_ADVANCE = "Advance";
    public const string BUTTON_CLOSE_COMBAT = "Close Combat";
    public const string BUTTON_LOCK_SMC = "Lock Leader";
    public const string BUTTON_WITHDRAW_FROM_MELEE = "Withdraw from Melee";
    public const string BUTTON_WITHDRAW_FROM_AMBUSH = "Withdraw from Ambush";
    public const string BUTTON_REVEAL_UNIT = "Reveal Unit";
    public const string BUTTON_DONT_REVEAL_UNIT = "Skip Reveal";
    public const string BUTTON_TURN_CA_CW = "Turn CA ->";
    public const string BUTTON_TURN_CA_CCW = "Turn CA <-";
    public const string BUTTON_COMMIT_CA = "Commit CA";
    public const string BUTTON_ABANDON_SW = "Abandon Support Weapon";
    public const string BUTTON_PLACE_SMOKE = "Place Smoke";
    public const string BUTTON_DISASSEMBLE_SW = "Disassemble Support Weapon";
    public const string BUTTON_REASSEMBLE_SW = "Reassemble Support Weapon";
    public const string BUTTON_FORFEIT_SNIPER = "Forfeit & Place Sniper";
    public const string BUTTON_TARGET_SNIPER = "Target Sniper";
    public const string BUTTON_CHECK_SNIPER = "Check Sniper";
    public const string BUTTON_DONT_CHECK_SNIPER = "Skip Check";
    public const string BUTTON_DASH = "Street Dash";
    public const string BUTTON_EDIT_SCENARIO = "Edit Scenario";
    public const string BUTTON_EXIT_SCENARIO_EDITOR = "Exit Scenario Editor";
    public const string BUTTON_CLOSE_SCENARIO = "Close Scenario";
    public const string BUTTON_SELECT_SCENARIO = "Select Scenario";
    public const string BUTTON_SAVE_SCENARIO = "Save Scenario";
    public const string BUTTON_REMOVE_COUNTER = "Remove Counter";
    public const string BUTTON_ADD_UNIT = "Add Unit";
    public const string BUTTON_ASSIGN_SW = "Assign SW";
    public const string BUTTON_EDIT_MAP = "Edit Map";
    public const string BUTTON_EXIT_MAP_EDITOR = "Exit Map Editor";
    public const string BUTTON_SELECT_MAP = "Select Map";
    public const string BUTTON_CLOSE_MAP = "Close Map";
    public const string BUTTON_SAVE_MAP = "Save Map";
    public const string BUTTON_NEW_MAP = "New Map";
    public const string BUTTON_SET_TERRAIN = "Set Terrain";
    public const string BUTTON_ADD_BUILDING = "Add Building";
    public const string BUTTON_ADD_ROAD = "Add Road";
    public const string BUTTON_ADD_WOOD = "Add Wood";
    public const string BUTTON_ROTATE_TERRAIN = "Rotate";
    public const string BUTTON_REMOVE_LOCATION = "Remove Location";
    public const string BUTTON_REMOVE_TERRAIN = "Remove Terrain";
    public const string BUTTON_ADD_SETUP_AREA = "Add Setup Area";
    public const string BUTTON_REMOVE_SETUP_AREA = "Remove Setup Area";
    public const string BUTTON_ASSIGN_SETUP_CONDITION = "Assign Setup Cond";

    /// <summary>
    /// The prefab must carry a Button, a ButtonEventHandler and a Text somewhere in its hierarchy.
    /// AddButtons fetches all three, so if one is missing the later member access on the null
    /// result throws.
    /// </summary>
    public GameObject toolBarButtonPrefab;

    /// <summary>
    /// Set by SetToolBarInput and captured by every click listener and ButtonEventHandler that
    /// AddButtons creates afterwards.
    /// </summary>
    private ToolBarInput toolBarInput;

    /// <summary>
    /// Found by scene path in Awake; ShowToolBarTooltip moves it next to a button and turns it on.
    /// </summary>
    private Image tooltip;
    private Text tooltipText;
    /// <summary>
    /// Maps each label to the live Button of the current menu only; it is refilled by every
    /// AddButtons call and stays null until SetToolBarInput runs.
    /// </summary>
    private Dictionary<string, Button> buttons;

    InputManager inputManager;

    /// <summary>
    /// Array order is the order in which AddButtons parents the buttons under this object, which
    /// sets their order among its children.
    /// </summary>
    static string[] ITEMS_MAIN = new string[] { BUTTON_EXIT_GAME, BUTTON_PLAY_GAME, BUTTON_EDIT_MAP, BUTTON_EDIT_SCENARIO };
    static string[] ITEMS_SCENARIO_PLAYER = new string[] { BUTTON_EXIT_PLAYER, BUTTON_PLAY_HOTSEAT, BUTTON_PLAY_LAN_MASTER, BUTTON_PLAY_LAN_CLIENT, BUTTON_PLAY_LAN_CLIENT_SYNC_WITH_MASTER, BUTTON_PLAY_ONLINE };
    static string[] ITEMS_WEB_SERVICE = new string[] { BUTTON_EXIT_PLAYER };
    /// <summary>
    /// The attacker and defender setup lists are the same, so both branches of
    /// EnableScenarioSetupMenu produce the same bar.
    /// </summary>
    static string[] ITEMS_SCENARIO_SETUP_PHASE_ATTACKER = new string[] { BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_SETUP_PHASE_DEFENDER = new string[] { BUTTON_END_PHASE };
    /// <summary>
    /// The attacker's rally list is the defender's list plus Deploy Squad, Setup Unit and Setup
    /// Assign Support Weapon.
    /// </summary>
    static string[] ITEMS_SCENARIO_RALLY_PHASE_ATTACKER = new string[] { BUTTON_RECOVER_SW, BUTTON_TRANSFER_SW, BUTTON_REPAIR_SW, BUTTON_SELF_RALLY, BUTTON_RALLY, BUTTON_DEPLOY_SQUAD, BUTTON_RECOMBINE_HALF_SQUAD, BUTTON_SETUP_UNIT, BUTTON_SETUP_ASSIGN_SW, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_RALLY_PHASE_DEFENDER = new string[] { BUTTON_RECOVER_SW, BUTTON_TRANSFER_SW, BUTTON_REPAIR_SW, BUTTON_SELF_RALLY, BUTTON_RALLY, BUTTON_RECOMBINE_HALF_SQUAD, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_PREPFIRE_PHASE_ATTACKER = new string[] { BUTTON_PREP_FIRE, BUTTON_OPPORTUNITY_FIRE, BUTTON_THROW_DC, BUTTON_MOP_UP, BUTTON_DISASSEMBLE_SW, BUTTON_REASSEMBLE_SW, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_PREPFIRE_PHASE_DEFENDER = new string[] { BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_MOVEMENT_PHASE_ATTACKER = new string[] { BUTTON_MOVE, BUTTON_ASSAULT_MOVE, BUTTON_BYPASS, BUTTON_MINIMUM_MOVE, BUTTON_DASH, BUTTON_DOUBLE_TIME, BUTTON_DROP_SW, BUTTON_RECOVER_SW, BUTTON_PLACE_DC, BUTTON_SEARCH, BUTTON_PLACE_SMOKE, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_MOVEMENT_PHASE_DEFENDER = new string[] { BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_DEFENSIVE_FIRE_PHASE_ATTACKER = new string[] { BUTTON_END_PHASE };
    /// <summary>
    /// In the defensive fire phase the roles are reversed: the defender gets the fire actions and
    /// the attacker gets End Phase only.
    /// </summary>
    static string[] ITEMS_SCENARIO_DEFENSIVE_FIRE_PHASE_DEFENDER = new string[] { BUTTON_FINAL_FIRE, BUTTON_THROW_DC, BUTTON_DISASSEMBLE_SW, BUTTON_REASSEMBLE_SW, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_ADVANCING_FIRE_PHASE_ATTACKER = new string[] { BUTTON_ADVANCE_FIRE, BUTTON_RESOLVE_PLACED_DC, BUTTON_THROW_DC, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_ADVANCING_FIRE_PHASE_DEFENDER = new string[] { BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_ROUT_PHASE_ATTACKER = new string[] { BUTTON_ROUT, BUTTON_LOW_CRAWL, BUTTON_VOLUNTARY_BREAK, BUTTON_END_PHASE };
    /// <summary>
    /// The rout lists for the two sides are identical.
    /// </summary>
    static string[] ITEMS_SCENARIO_ROUT_PHASE_DEFENDER = new string[] { BUTTON_ROUT, BUTTON_LOW_CRAWL, BUTTON_VOLUNTARY_BREAK, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_ADVANCE_PHASE_ATTACKER = new string[] { BUTTON_ADVANCE, BUTTON_TRANSFER_SW, BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_ADVANCE_PHASE_DEFENDER = new string[] { BUTTON_END_PHASE };
    static string[] ITEMS_SCENARIO_CLOSE_COMBAT_PHASE_ATTACKER = new string[] { BUTTON_LOCK_SMC, BUTTON_CLOSE_COMBAT, BUTTON_WITHDRAW_FROM_MELEE, BUTTON_WITHDRAW_FROM_AMBUSH, BUTTON_END_PHASE };
    /// <summary>
    /// Close combat also gives both sides the same list.
    /// </summary>
    static string[] ITEMS_SCENARIO_CLOSE_COMBAT_PHASE_DEFENDER = new string[] { BUTTON_LOCK_SMC, BUTTON_CLOSE_COMBAT, BUTTON_WITHDRAW_FROM_MELEE, BUTTON_WITHDRAW_FROM_AMBUSH, BUTTON_END_PHASE };

    /// <summary>
    /// The loaded menus do not add to this one. Each Enable call replaces the whole bar, so after a
    /// map is loaded only Close Map and Save Map are shown.
    /// </summary>
    static string[] ITEMS_MAP_EDITOR = new string[] { BUTTON_EXIT_MAP_EDITOR, BUTTON_SELECT_MAP, BUTTON_NEW_MAP };
    static string[] ITEMS_MAP_EDITOR_LOADED = new string[] { BUTTON_CLOSE_MAP, BUTTON_SAVE_MAP };
    static string[] ITEMS_MAP_EDITOR_SELECTION_HEX = new string[] { BUTTON_SET_TERRAIN, BUTTON_ADD_BUILDING, BUTTON_ADD_ROAD, BUTTON_ADD_WOOD, BUTTON_ROTATE_TERRAIN, BUTTON_REMOVE_TERRAIN };
    static string[] ITEMS_SCENARIO_EDITOR = new string[] { BUTTON_EXIT_SCENARIO_EDITOR, BUTTON_SELECT_SCENARIO };
    static string[] ITEMS_SCENARIO_EDITOR_LOADED = new string[] { BUTTON_CLOSE_SCENARIO, BUTTON_SAVE_SCENARIO };
    /// <summary>
    /// Exit and Save are repeated here because showing this menu removes the buttons of the editor
    /// and loaded menus.
    /// </summary>
    static string[] ITEMS_SCENARIO_EDITOR_SELECTION = new string[] { BUTTON_EXIT_SCENARIO_EDITOR, BUTTON_SAVE_SCENARIO, BUTTON_ADD_SETUP_AREA, BUTTON_REMOVE_SETUP_AREA, BUTTON_REMOVE_COUNTER, BUTTON_ASSIGN_SW, BUTTON_ASSIGN_SETUP_CONDITION };

    static string[] ITEMS_EVENT_SNIPER_OWNER = new string[] { BUTTON_FORFEIT_SNIPER, BUTTON_TARGET_SNIPER };
    /// <summary>
    /// An empty array passed to AddButtons still removes the old buttons, leaving the waiting side
    /// with an empty toolbar during the event.
    /// </summary>
    static string[] ITEMS_EVENT_SNIPER_ENEMY = new string[0];
    static string[] ITEMS_EVENT_SNIPER_CHECK_OWNER = new string[] { BUTTON_DONT_CHECK_SNIPER, BUTTON_CHECK_SNIPER };
    static string[] ITEMS_EVENT_SNIPER_CHECK_ENEMY = new string[0];
    /// <summary>
    /// The acting side during a movement-factor event can pass, take defensive first fire or throw
    /// a demolition charge.
    /// </summary>
    static string[] ITEMS_EVENT_MF_EXP_IN_MOVEMENT_PHASE_ACTOR = new string[] { BUTTON_PASS, BUTTON_DEFENSIVE_FIRST_FIRE, BUTTON_THROW_DC };
    static string[] ITEMS_EVENT_MF_EXP_IN_MOVEMENT_PHASE_NON_ACTOR_HOTSEAT = new string[] { BUTTON_PASS_OTHER_PLAYER };
    static string[] ITEMS_EVENT_MF_EXP_IN_MOVEMENT_PHASE_NON_ACTOR_LANWAN = new string[0];
    static string[] ITEMS_EVENT_SETUP_UNITS = new string[] { BUTTON_SETUP_UNIT, BUTTON_SETUP_ASSIGN_SW, BUTTON_CONCEAL_UNIT, BUTTON_CREATE_DUMMY_UNIT, BUTTON_REMOVE_DUMMY_UNIT, BUTTON_DISASSEMBLE_SW, BUTTON_REASSEMBLE_SW, BUTTON_COMMIT_SETUP };
    static string[] ITEMS_EVENT_SETUP_UNITS_ENEMY = new string[0];
    static string[] ITEMS_EVENT_INSPECT_SCENARIO = new string[] { BUTTON_END_INSPECTION };
    static string[] ITEMS_EVENT_INSPECT_SCENARIO_ENEMY = new string[0];
    static string[] ITEMS_EVENT_SETUP_SNIPER = new string[] { BUTTON_PLACE_SNIPER, BUTTON_COMMIT_SNIPER_PLACEMENT };
    static string[] ITEMS_EVENT_SETUP_SNIPER_ENEMY = new string[0];
	static string[] ITEMS_EVENT_SEARCH = new string[] { BUTTON_PERFORM_SEARCH };
    static string[] ITEMS_EVENT_SEARCH_ENEMY = new string[0];
    static string[] ITEMS_EVENT_REVEAL_UNIT = new string[] { BUTTON_DONT_REVEAL_UNIT, BUTTON_REVEAL_UNIT };
    static string[] ITEMS_EVENT_REVEAL_UNIT_ENEMY = new string[0];
    static string[] ITEMS_EVENT_SET_SW_CA = new string[] { BUTTON_TURN_CA_CW, BUTTON_TURN_CA_CCW, BUTTON_COMMIT_CA };
    static string[] ITEMS_EVENT_SET_SW_CA_ENEMY = new string[0];
    static string[] ITEMS_EVENT_ABANDON_SW = new string[] { BUTTON_ABANDON_SW };
    static string[] ITEMS_EVENT_ABANDON_SW_ENEMY = new string[0];

    /// <summary>
    /// "Canvas/Tooltip" must exist and be active when Awake runs. GameObject.Find returns null
    /// otherwise, and the GetComponent call on it throws.
    /// </summary>
    void Awake()
    {
        tooltip = GameObject.Find("Canvas/Tooltip").GetComponent<Image>();
        // GetComponentInChildren also checks the tooltip object itself, and takes the first Text
        // it finds.
        tooltipText = tooltip.gameObject.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// Must be called before any Enable method. It replaces the dictionary with an empty one, so
    /// this class no longer tracks button objects created before the call.
    /// </summary>
    public void SetToolBarInput(ToolBarInput tI)
    {
        toolBarInput = tI;
        buttons = new Dictionary<string, Button>();
    }

    public void EnableMainMenu()
    {
        AddButtons(ITEMS_MAIN);
    }

    public void EnableScenarioPlayerMenu()
    {
        AddButtons(ITEMS_SCENARIO_PLAYER);
    }

    public void EnableWebServiceMenu()
    {
        AddButtons(ITEMS_WEB_SERVICE);
    }

    /// <summary>
    /// actor is compared by string value with the scenario's attacker. Any other value, including
    /// null, takes the defender branch.
    /// </summary>
    public void EnableScenarioSetupMenu(string actor)
    {
        // Each label in these branches is passed to vM.Display together with "DisableButton" right
        // after the buttons are created.
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_SETUP_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_SETUP_UNIT);
            vM.Display("DisableButton", BUTTON_SETUP_ASSIGN_SW);
            vM.Display("DisableButton", BUTTON_PLACE_SNIPER);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_SETUP_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_SETUP_UNIT);
            vM.Display("DisableButton", BUTTON_SETUP_ASSIGN_SW);
            vM.Display("DisableButton", BUTTON_PLACE_SNIPER);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// Chooses between the rally lists. Only the attacker's branch names Deploy Squad, Setup Unit
    /// and Setup Assign Support Weapon, which matches the extra entries in its array.
    /// </summary>
    public void EnableScenarioRallyMenu(string actor)
    {
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_RALLY_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_TRANSFER_SW);
            vM.Display("DisableButton", BUTTON_SELF_RALLY);
            vM.Display("DisableButton", BUTTON_RALLY);
            vM.Display("DisableButton", BUTTON_RECOVER_SW);
            vM.Display("DisableButton", BUTTON_REPAIR_SW);
            vM.Display("DisableButton", BUTTON_DEPLOY_SQUAD);
            vM.Display("DisableButton", BUTTON_RECOMBINE_HALF_SQUAD);
            vM.Display("DisableButton", BUTTON_SETUP_UNIT);
            vM.Display("DisableButton", BUTTON_SETUP_ASSIGN_SW);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_RALLY_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_TRANSFER_SW);
            vM.Display("DisableButton", BUTTON_SELF_RALLY);
            vM.Display("DisableButton", BUTTON_RALLY);
            vM.Display("DisableButton", BUTTON_RECOVER_SW);
            vM.Display("DisableButton", BUTTON_REPAIR_SW);
            vM.Display("DisableButton", BUTTON_RECOMBINE_HALF_SQUAD);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// The attacker gets the full prep fire list of fire, demolition, mop-up and support weapon
    /// actions. The defender only gets End Phase.
    /// </summary>
    public void EnableScenarioPrepFireMenu(string actor)
    {
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_PREPFIRE_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_PREP_FIRE);
            vM.Display("DisableButton", BUTTON_OPPORTUNITY_FIRE);
            vM.Display("DisableButton", BUTTON_THROW_DC);
            vM.Display("DisableButton", BUTTON_MOP_UP);
            vM.Display("DisableButton", BUTTON_DISASSEMBLE_SW);
            vM.Display("DisableButton", BUTTON_REASSEMBLE_SW);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_PREPFIRE_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// The attacker gets the full movement list of twelve entries. The defender's array holds End
    /// Phase only.
    /// </summary>
    public void EnableScenarioMovementMenu(string actor)
    {
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_MOVEMENT_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_MOVE);
            vM.Display("DisableButton", BUTTON_MINIMUM_MOVE);
            vM.Display("DisableButton", BUTTON_ASSAULT_MOVE);
            vM.Display("DisableButton", BUTTON_BYPASS);
            vM.Display("DisableButton", BUTTON_DASH);
            vM.Display("DisableButton", BUTTON_DOUBLE_TIME);
            vM.Display("DisableButton", BUTTON_DROP_SW);
            vM.Display("DisableButton", BUTTON_RECOVER_SW);
            vM.Display("DisableButton", BUTTON_PLACE_DC);
            vM.Display("DisableButton", BUTTON_SEARCH);
            vM.Display("DisableButton", BUTTON_PLACE_SMOKE);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_MOVEMENT_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_DEFENSIVE_FIRST_FIRE);
            vM.Display("DisableButton", BUTTON_THROW_DC);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// Unlike the other phases, the fire actions here are built in the else branch, that is, for
    /// any actor that is not the scenario attacker.
    /// </summary>
    public void EnableScenarioDefensiveFireMenu(string actor)
    {

        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_DEFENSIVE_FIRE_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_DEFENSIVE_FIRE_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_FINAL_FIRE);
            vM.Display("DisableButton", BUTTON_THROW_DC);
            vM.Display("DisableButton", BUTTON_DISASSEMBLE_SW);
            vM.Display("DisableButton", BUTTON_REASSEMBLE_SW);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// Advancing fire actions go to the attacker only. Any other actor gets End Phase.
    /// </summary>
    public void EnableScenarioAdvancingFireMenu(string actor)
    {
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_ADVANCING_FIRE_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_ADVANCE_FIRE);
            vM.Display("DisableButton", BUTTON_RESOLVE_PLACED_DC);
            vM.Display("DisableButton", BUTTON_THROW_DC);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_ADVANCING_FIRE_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// Both branches build equal lists and name the same four labels, so the result does not depend
    /// on actor.
    /// </summary>
    public void EnableScenarioRoutMenu(string actor)
    {
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_ROUT_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_ROUT);
            vM.Display("DisableButton", BUTTON_LOW_CRAWL);
            vM.Display("DisableButton", BUTTON_VOLUNTARY_BREAK);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_ROUT_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_ROUT);
            vM.Display("DisableButton", BUTTON_LOW_CRAWL);
            vM.Display("DisableButton", BUTTON_VOLUNTARY_BREAK);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// Advance and Transfer Support Weapon appear only in the attacker's array. The defender's bar
    /// holds End Phase alone.
    /// </summary>
    public void EnableScenarioAdvanceMenu(string actor)
    {
        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_ADVANCE_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_ADVANCE);
            vM.Display("DisableButton", BUTTON_TRANSFER_SW);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_ADVANCE_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_TRANSFER_SW);
            vM.Display("DisableButton", BUTTON_END_PHASE);

        }
    }

    /// <summary>
    /// Both sides see the same close combat list.
    /// </summary>
    public void EnableScenarioCloseCombatMenu(string actor)
    {

        if (actor == vM.game.ww2t.scenario.attacker)
        {
            AddButtons(ITEMS_SCENARIO_CLOSE_COMBAT_PHASE_ATTACKER);

            vM.Display("DisableButton", BUTTON_CLOSE_COMBAT);
            vM.Display("DisableButton", BUTTON_LOCK_SMC);
            vM.Display("DisableButton", BUTTON_WITHDRAW_FROM_MELEE);
            vM.Display("DisableButton", BUTTON_WITHDRAW_FROM_AMBUSH);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
        else
        {
            AddButtons(ITEMS_SCENARIO_CLOSE_COMBAT_PHASE_DEFENDER);

            vM.Display("DisableButton", BUTTON_CLOSE_COMBAT);
            vM.Display("DisableButton", BUTTON_LOCK_SMC);
            vM.Display("DisableButton", BUTTON_WITHDRAW_FROM_MELEE);
            vM.Display("DisableButton", BUTTON_WITHDRAW_FROM_AMBUSH);
            vM.Display("DisableButton", BUTTON_END_PHASE);
        }
    }

    /// <summary>
    /// isSniper picks the owner's list of forfeit and target. Otherwise the empty enemy list clears
    /// the bar.
    /// </summary>
    public void EnableEventSniperMenu(Boolean isSniper)
    {
        if (isSniper)
        {
            AddButtons(ITEMS_EVENT_SNIPER_OWNER);

            vM.Display("DisableButton", BUTTON_FORFEIT_SNIPER);
            vM.Display("DisableButton", BUTTON_TARGET_SNIPER);
        }
        else
        {
            AddButtons(ITEMS_EVENT_SNIPER_ENEMY);

            vM.Display("DisableButton", BUTTON_PASS);
        }
    }

    /// <summary>
    /// The sniper check owner chooses between skipping and checking. The other side is left with no
    /// buttons.
    /// </summary>
    public void EnableEventSniperCheckMenu(Boolean isSniper)
    {
        if (isSniper)
        {
            AddButtons(ITEMS_EVENT_SNIPER_CHECK_OWNER);

            vM.Display("DisableButton", BUTTON_DONT_CHECK_SNIPER);
            vM.Display("DisableButton", BUTTON_CHECK_SNIPER);
        }
        else
        {
            AddButtons(ITEMS_EVENT_SNIPER_CHECK_ENEMY);
        }
    }

    /// <summary>
    /// Three outcomes are possible. The actor gets Pass, Defensive First Fire and Throw Demolition
    /// Charge. A non-actor gets Pass other Player only in a hotseat game, and an empty bar
    /// otherwise.
    /// </summary>
    public void EnableEventMFExpenditureInMovementPhaseMenu(Boolean isActor)
    {
        if (isActor)
        {
            AddButtons(ITEMS_EVENT_MF_EXP_IN_MOVEMENT_PHASE_ACTOR);

            vM.Display("DisableButton", BUTTON_PASS);
            vM.Display("DisableButton", BUTTON_DEFENSIVE_FIRST_FIRE);
            vM.Display("DisableButton", BUTTON_THROW_DC);
        }
        else
        {
            // Compares the player's stored multiplayer choice with the hotseat constant. Every
            // other choice falls through to the empty list.
            if (vM.game.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT)
            {
                AddButtons(ITEMS_EVENT_MF_EXP_IN_MOVEMENT_PHASE_NON_ACTOR_HOTSEAT);

                vM.Display("DisableButton", BUTTON_PASS_OTHER_PLAYER);
            }
            else
            {
                AddButtons(ITEMS_EVENT_MF_EXP_IN_MOVEMENT_PHASE_NON_ACTOR_LANWAN);
            }
        }
    }

    /// <summary>
    /// Only the actor gets End Inspection. The other side's bar is emptied.
    /// </summary>
    public void EnableEventInspectScenarioOBMenu(Boolean isActor)
    {
        if (isActor)
        {
            AddButtons(ITEMS_EVENT_INSPECT_SCENARIO);

            vM.Display("DisableButton", BUTTON_END_INSPECTION);
        }
        else
        {
            AddButtons(ITEMS_EVENT_INSPECT_SCENARIO_ENEMY);
        }
    }

	/// <summary>
	/// The actor gets the eight setup actions ending with Commit Setup. The other side gets no
	/// buttons.
	/// </summary>
	public void EnableEventSetupUnitsMenu(Boolean isActor)
	{
		if (isActor)
		{
			AddButtons(ITEMS_EVENT_SETUP_UNITS);

			vM.Display("DisableButton", BUTTON_SETUP_UNIT);
			vM.Display("DisableButton", BUTTON_SETUP_ASSIGN_SW);
			vM.Display("DisableButton", BUTTON_CONCEAL_UNIT);
			vM.Display("DisableButton", BUTTON_CREATE_DUMMY_UNIT);
			vM.Display("DisableButton", BUTTON_REMOVE_DUMMY_UNIT);
			vM.Display("DisableButton", BUTTON_DISASSEMBLE_SW);
			vM.Display("DisableButton", BUTTON_REASSEMBLE_SW);
			vM.Display("DisableButton", BUTTON_COMMIT_SETUP);
		}
		else
		{
			AddButtons(ITEMS_EVENT_SETUP_UNITS_ENEMY);
		}
	}

    /// <summary>
    /// Only the actor can place and commit the sniper. The other side's bar is cleared.
    /// </summary>
    public void EnableEventSetupSniperMenu(Boolean isActor)
    {
        if (isActor)
        {
            AddButtons(ITEMS_EVENT_SETUP_SNIPER);

            vM.Display("DisableButton", BUTTON_PLACE_SNIPER);
            vM.Display("DisableButton", BUTTON_COMMIT_SNIPER_PLACEMENT);
        }
        else
        {
            AddButtons(ITEMS_EVENT_SETUP_SNIPER_ENEMY);
        }
    }

	/// <summary>
	/// Shows the single Perform Search button to the actor and nothing to the other side.
	/// </summary>
	public void EnableEventSearchMenu(Boolean isActor)
	{
		if (isActor)
		{
			AddButtons(ITEMS_EVENT_SEARCH);

			vM.Display("DisableButton", BUTTON_PERFORM_SEARCH);
		}
		else
		{
			AddButtons(ITEMS_EVENT_SEARCH_ENEMY);
		}
	}

    /// <summary>
    /// The actor chooses between Skip Reveal and Reveal Unit. The other side sees an empty bar.
    /// </summary>
    public void EnableEventRevealUnit(Boolean isActor)
    {
        if (isActor)
        {
            AddButtons(ITEMS_EVENT_REVEAL_UNIT);

            vM.Display("DisableButton", BUTTON_DONT_REVEAL_UNIT);
            vM.Display("DisableButton", BUTTON_REVEAL_UNIT);
        }
        else
        {
            AddButtons(ITEMS_EVENT_REVEAL_UNIT_ENEMY);
        }
    }

    /// <summary>
    /// The actor can turn the covered arc either way and then commit it. The other side gets an
    /// empty bar.
    /// </summary>
    public void EnableEventSetSWCoveredArc(Boolean isActor)
    {
        if (isActor)
        {
            AddButtons(ITEMS_EVENT_SET_SW_CA);

            vM.Display("DisableButton", BUTTON_TURN_CA_CW);
            vM.Display("DisableButton", BUTTON_TURN_CA_CCW);
            vM.Display("DisableButton", BUTTON_COMMIT_CA);
        }
        else
        {
            AddButtons(ITEMS_EVENT_SET_SW_CA_ENEMY);
        }
    }

    /// <summary>
    /// Only the actor sees Abandon Support Weapon.
    /// </summary>
    public void EnableEventAbandonSW(Boolean isActor)
    {
        if (isActor)
        {
            AddButtons(ITEMS_EVENT_ABANDON_SW);

            vM.Display("DisableButton", BUTTON_ABANDON_SW);
        }
        else
        {
            AddButtons(ITEMS_EVENT_ABANDON_SW_ENEMY);
        }
    }

    /// <summary>
    /// The editor menus are built without any following vM.Display calls, so their buttons keep
    /// whatever interactable state the prefab has.
    /// </summary>
    public void EnableMapEditorMenu()
    {
        AddButtons(ITEMS_MAP_EDITOR);
    }

    public void EnableMapEditorLoadedMenu()
    {
        AddButtons(ITEMS_MAP_EDITOR_LOADED);
    }

    public void EnableMapEditorSelectionHexMenu()
    {
        AddButtons(ITEMS_MAP_EDITOR_SELECTION_HEX);
    }

    public void EnableScenarioEditorMenu()
    {
        AddButtons(ITEMS_SCENARIO_EDITOR);
    }

    public void EnableScenarioEditorLoadedMenu()
    {
        AddButtons(ITEMS_SCENARIO_EDITOR_LOADED);
    }

    public void EnableScenarioEditorSelectionMenu()
    {
        AddButtons(ITEMS_SCENARIO_EDITOR_SELECTION);
    }

    /// <summary>
    /// Replaces the current bar with one new button per label, in array order. Every Enable method
    /// ends up here.
    /// </summary>
    private void AddButtons(string[] items)
    {
        // Clearing first keeps the dictionary holding only the new menu's buttons. It also means a
        // repeated label across menus never collides with an old entry.
        RemoveButtons();

        foreach (string s in items)
        {
            // Instantiate without a parent; the object is parented under this toolbar a few lines
            // below.
            GameObject buttonObject = Instantiate(toolBarButtonPrefab) as GameObject;
            Button button = buttonObject.GetComponent<Button>();
            // Dictionary.Add throws ArgumentException on a repeated key, so each label array must
            // hold distinct labels. All the arrays above do.
            buttons.Add(s, button);
            // worldPositionStays is false, so the prefab's local position, rotation and scale are
            // kept relative to the toolbar instead of being adjusted to keep its world placement.
            buttonObject.transform.SetParent(transform, false);
            buttonObject.GetComponentInChildren<Text>().text = s;
            // A fresh local per iteration gives each listener its own label to report.
            string b = s;
            button.onClick.AddListener(() =>
            {
                toolBarInput.Clicked(b);
            });
            // The handler receives the same input target and label as the click listener.
            buttonObject.GetComponent<ButtonEventHandler>().Initialize(toolBarInput, b);
        }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the current frame, so old button objects may remain
    /// briefly. Clear runs at once, so lookups made right after this call see none of them. Before
    /// SetToolBarInput runs, buttons is null and the foreach throws.
    /// </summary>
    private void RemoveButtons()
    {
        foreach (var k in buttons)
        {
            GameObject.Destroy(k.Value.gameObject);
        }
        buttons.Clear();
    }

    /// <summary>
    /// Does nothing if item is not on the current bar; otherwise it puts the tooltip at the
    /// button's corner and shows text.
    /// </summary>
    public void ShowToolBarTooltip(string text, string item)
    {
        if (buttons.ContainsKey(item))
        {
            // GetWorldCorners fills the four corners clockwise starting at bottom-left, so index 2
            // is the button's top-right corner in world space.
            Vector3[] corners = new Vector3[4];
            buttons[item].GetComponent<RectTransform>().GetWorldCorners(corners);
            tooltip.GetComponent<RectTransform>().position = corners[2];
            // Only turns the tooltip on; no method in this class turns it off again.
            tooltip.enabled = true;
            tooltipText.text = text;
        }
    }

    /// <summary>
    /// Labels that are not on the current bar are silently ignored, so callers may name buttons
    /// that the active menu does not contain.
    /// </summary>
    public void DisableButton(string item)
    {
        if (buttons.ContainsKey(item))
        {
            buttons[item].interactable = false;
        }
    }
    /// <summary>
    /// Like DisableButton, this is a no-op for labels absent from the current menu. The state it
    /// sets lasts only until the next AddButtons replaces the button.
    /// </summary>
    public void EnableButton(string item)
    {
        if (buttons.ContainsKey(item))
        {
            buttons[item].interactable = true;
        }
    }

    /// <summary>
    /// Log output sent to this view is discarded.
    /// </summary>
    public override void Log(string output)
    {

    }

    /// <summary>
    /// The overload with a log type discards its output as well.
    /// </summary>
    public override void Log(string output, int logType)
    {
    }
}

/*
 * Builds a row of labelled buttons for the game bar and controls one shared tooltip. Awake finds
 * the tooltip in the scene, SetGameBarInput stores the input handler and creates the
 * label-to-button dictionary, and each Enable…Menu method then rebuilds the bar from a phase's
 * label list and asks vM.Display to disable five of the new buttons. Clicks and pointer events on
 * a button are passed to the GameBarInput with the button's label, which is also the button's key
 * in every lookup here. ShowToolBarTooltip places the tooltip at a button's top-right corner, and
 * HideTooltip empties it again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/**
 * View for the game bar: creates its own buttons,
 * adds listeners, shows tooltips, etc...
 */
public class GameBarView:AbstractView{
    /// <summary>
    /// Each label constant is three things at once: the text shown on the button, its key in the
    /// buttons dictionary, and the string handed to GameBarInput on click. Changing one string
    /// changes all three, so code that matches on a label should use these constants rather than
    /// literals.
    /// </summary>
    public const string BUTTON_SWITCH_PLAYER="Switch Player";
    public const string BUTTON_EXIT_PLAY="Exit Play";
    public const string BUTTON_READ_LOG="Read Log...";
    public const string BUTTON_WRITE_LOG="Write Log...";
    public const string BUTTON_STOP_LOG="Stop Log";
    public const string BUTTON_SAVE_MATCH="Save Match";
    public const string BUTTON_SAVE_MATCH_AS="Save Match As...";
    /// <summary>
    /// Assigned in the Inspector. AddButtons expects the prefab to carry a Button, a Text on itself
    /// or a child, and a ButtonEventHandler. If a component is missing, GetComponent returns null
    /// and the next call on it throws.
    /// </summary>
    public GameObject infoBarButtonPrefab;
    private GameBarInput gameBarInput;
    public GameObject uiSpacerPrefab;
    private Image tooltip;
    private Text tooltipText;
    private Image backgroundImage;
    private GameObject spacer;
	/// <summary>
	/// Keyed by label and created only in SetGameBarInput. Until that call it is null, so any
	/// method that reads it would throw.
	/// </summary>
	private Dictionary<string, Button> buttons;
    /// <summary>
    /// One label list per phase and side. The order of the labels sets the sibling order of the
    /// created buttons. Every list currently holds the same seven labels in the same order, so
    /// editing one changes the bar only for that phase and side.
    /// </summary>
    private static string[] BUTTONS_PHASE_SETUP_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_SETUP_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_RALLY_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_RALLY_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_PREP_FIRE_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_PREP_FIRE_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_MOVEMENT_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_MOVEMENT_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_DEFENSIVE_FIRE_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_DEFENSIVE_FIRE_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_ADVANCING_FIRE_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_ADVANCING_FIRE_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_ROUT_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_ROUT_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_ADVANCE_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_ADVANCE_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_CLOSE_COMBAT_ATTACKER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    private static string[] BUTTONS_PHASE_CLOSE_COMBAT_DEFENDER={
        BUTTON_EXIT_PLAY, BUTTON_SAVE_MATCH, BUTTON_SAVE_MATCH_AS, BUTTON_READ_LOG, BUTTON_WRITE_LOG, BUTTON_STOP_LOG, BUTTON_SWITCH_PLAYER
    };
    /// <summary>
    /// GameObject.Find only returns active objects, so the scene needs an active object at
    /// Canvas/Tooltip when this runs. Otherwise Find returns null and the GetComponent call throws.
    /// </summary>
    private void Awake(){
		tooltip = GameObject.Find("Canvas/Tooltip").GetComponent<Image>();
		// GetComponentInChildren checks the tooltip object itself before its children, so this
		// takes the first Text found in that order.
		tooltipText = tooltip.gameObject.GetComponentInChildren<Text>();
	}
	/// <summary>
	/// Must run before any Enable…Menu, Disable/Enable or tooltip call, because those read the
	/// dictionary created here.
	/// </summary>
	public void SetGameBarInput(GameBarInput gI){
		gameBarInput = gI;
		buttons = new Dictionary<string, Button>();
	}
    // ---------------------------------------------
	// GUI creation and disposal
    public void EnableMainMenu(){
		RemoveButtons();
    }
    public void EnableScenarioSetupMenu(string actor){
        // The actor is compared with the scenario's attacker by string equality. Any other value,
        // null included, falls to the defender branch. Both branches build the same seven buttons
        // and disable the same five, which leaves Write Log and Stop Log as the only interactable
        // buttons.
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_SETUP_ATTACKER);
            // The disable requests go through vM.Display with the method name and the label, not
            // through a direct call to DisableButton. Because AddButtons has already run, the
            // labels exist in the dictionary by the time these requests are issued.
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            // The defender path differs only in which label array it passes. A separate defender
            // list for a phase can be edited without touching the attacker's bar.
            AddButtons(BUTTONS_PHASE_SETUP_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioRallyMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_RALLY_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_RALLY_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioPrepFireMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_PREP_FIRE_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_PREP_FIRE_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioMovementMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_MOVEMENT_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_MOVEMENT_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioDefensiveFireMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_DEFENSIVE_FIRE_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_DEFENSIVE_FIRE_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioAdvancingFireMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_ADVANCING_FIRE_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_ADVANCING_FIRE_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioRoutMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_ROUT_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_ROUT_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioAdvanceMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_ADVANCE_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_ADVANCE_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
    public void EnableScenarioCloseCombatMenu(string actor){
        if (actor == vM.game.ww2t.scenario.attacker){
			AddButtons(BUTTONS_PHASE_CLOSE_COMBAT_ATTACKER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        } else {
            AddButtons(BUTTONS_PHASE_CLOSE_COMBAT_DEFENDER);
            vM.Display("DisableButton", new object[]{BUTTON_SWITCH_PLAYER});
            vM.Display("DisableButton", new object[]{BUTTON_EXIT_PLAY});
            vM.Display("DisableButton", new object[]{BUTTON_READ_LOG});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH});
            vM.Display("DisableButton", new object[]{BUTTON_SAVE_MATCH_AS});
        }
    }
	private void AddButtons(string[] items){
		// Clearing first means repeated menu calls replace the bar instead of stacking a second
		// set of buttons.
		RemoveButtons();
		foreach(string item in items){
			// One prefab instance per label, created in array order. For the seven-label lists
			// this gives seven new child objects.
			GameObject temp=(GameObject)UnityEngine.Object.Instantiate(infoBarButtonPrefab);
			Button tempButton=temp.GetComponent<Button>();
			// Dictionary.Add throws ArgumentException on a duplicate label. In that case the
			// instance from this iteration already exists but is not tracked.
			buttons.Add(item, tempButton);
			// Passing false keeps the prefab's local position, rotation and scale under the new
			// parent rather than preserving its world placement, so a layout component on the bar
			// can arrange it.
			temp.transform.SetParent(this.transform,false);
			temp.GetComponentInChildren<Text>().text=item;
			// Each listener captures its own copy of the label, so every button reports its own
			// text to Clicked rather than a shared loop value.
			string s=item;
			tempButton.onClick.AddListener(() => {gameBarInput.Clicked(s);});
			// Besides the click listener, ButtonEventHandler receives the same input handler and
			// label, so every event from this button reaches GameBarInput tagged with the
			// dictionary key.
			temp.GetComponent<ButtonEventHandler>().Initialize(gameBarInput, item);
		}
	}
	private void RemoveButtons(){
		// Destroy is deferred until the end of the current frame, so the old buttons stay in the
		// hierarchy briefly after this returns.
		foreach(KeyValuePair<string, Button> temp in buttons){
			UnityEngine.Object.Destroy(temp.Value.gameObject);
		}
		// Clearing right away lets AddButtons reuse the same labels as keys in the same frame,
		// even though the old objects are still being torn down.
		buttons.Clear();
	}
    /// <summary>
    /// A label that is not on the current bar is ignored silently, so callers may disable buttons
    /// the current phase does not show.
    /// </summary>
    public void DisableButton(string item){
        if (buttons.ContainsKey(item)){
            buttons[item].interactable=false;
        }
    }
    /// <summary>
    /// Like DisableButton, this does nothing for a label that is not on the bar.
    /// </summary>
    public void EnableButton(string item){
        if (buttons.ContainsKey(item)){
            buttons[item].interactable=true;
        }
    }
    /// <summary>
    /// The tooltip moves and shows only if the label is on the current bar. For an unknown label
    /// the tooltip keeps its previous position, visibility and text.
    /// </summary>
    public void ShowToolBarTooltip(string text, string item){
        if (buttons.ContainsKey(item)){
            Vector3[] v=new Vector3[4];
            // GetWorldCorners fills the four corners in the order bottom-left, top-left,
            // top-right, bottom-right, so index 2 is the button's top-right corner in world space.
            buttons[item].GetComponent<RectTransform>().GetWorldCorners(v);
            // The tooltip's pivot is placed on that corner. Where the box then appears relative to
            // the button depends on the pivot set on the tooltip's RectTransform.
            tooltip.GetComponent<RectTransform>().position=v[2];
            // Only the Image component is toggled. The Text stays enabled, which is why hiding
            // also empties the text.
            tooltip.enabled=true;
            tooltipText.text=text;
        }
    }
    /// <summary>
    /// Hides the background and blanks the text, so nothing of the tooltip stays visible. It can be
    /// called whether or not a tooltip is showing.
    /// </summary>
    public void HideTooltip(){
        tooltip.enabled=false;
        tooltipText.text=string.Empty;
    }
    /// <summary>
    /// Coroutine overload that must be started with StartCoroutine. It performs the same hide as
    /// the public method, but only after the delay.
    /// </summary>
    private IEnumerator HideTooltip(float waitTime){
        // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the hide does not
        // happen.
        yield return new WaitForSeconds(waitTime);
        tooltip.enabled=false;
        tooltipText.text=string.Empty;
    }
    private void AddSpacer(){
    }
    public override void Log(string output){
    }
    public override void Log(string output, int logType){
    }
}

/*
 * Builds the map toolbar of icon buttons and positions a shared tooltip over them. Awake finds the
 * tooltip and the toolbar container, and SetMapToolBarInput must run before ShowMapToolBar because
 * it creates the dictionary. ShowMapToolBar destroys and rebuilds one button per tooltip string.
 * The tooltip strings then serve as keys for enabling, recoloring and tooltip placement.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class MapToolBarView : AbstractView
{
    public const string TOOLTIP_OBJECTIVES = "Show/Hide Objectives [V]";
    public const string TOOLTIP_SCENARIO_DESCRIPTION = "Show Scenario Description";
    public const string TOOLTIP_SHOW_HIDE_COUNTERS = "Show/Hide Counters [H]";
    public const string TOOLTIP_WATCH_OPPONENT = "Watch opponent [F]";

    /// <summary>
    /// TOOLTIPS and BUTTONS are parallel: TOOLTIPS[3], "Watch opponent [F]", gets the sprite id
    /// BUTTONS[3], UI_FOLLOW_MODE, so adding a tooltip without a matching sprite id makes
    /// AddButtons index past the end.
    /// </summary>
    public static string[] TOOLTIPS = { TOOLTIP_OBJECTIVES, TOOLTIP_SCENARIO_DESCRIPTION, TOOLTIP_SHOW_HIDE_COUNTERS, TOOLTIP_WATCH_OPPONENT };
    private static int[] BUTTONS = { SpriteManager.UI_VICTORY_OBJECTIVES, SpriteManager.UI_SCENARIO_DESCRIPTION, SpriteManager.UI_SHOW_HIDE_COUNTERS, SpriteManager.UI_FOLLOW_MODE };


    public GameObject mapToolBarButtonPrefab;

    private MapToolBarInput mapToolBarInput;
    private Image tooltip;
    private Text tooltipText;

    private Transform mapToolBarContent;


    /// <summary>
    /// Keys are the tooltip strings, which are also the values passed to Clicked.
    /// </summary>
    private Dictionary<string, Button> buttons;


    // Methods
    // ------------------------------------------------------------

    void Awake()
    {
        tooltip = GameObject.Find("Canvas/Tooltip").GetComponent<Image>();
        tooltipText = tooltip.gameObject.GetComponentInChildren<Text>();

        mapToolBarContent = GameObject.Find("Canvas/Layout/Center/Center/Panel MapToolBar/MapToolBar").GetComponent<Transform>();
    }

    public void SetMapToolBarInput(MapToolBarInput iI)
    {
        mapToolBarInput = iI;
        buttons = new Dictionary<string, Button>();
    }


    /// <summary>
    /// Destroy is deferred, but clearing the dictionary right away lets ShowMapToolBar re-add the
    /// same keys.
    /// </summary>
    private void Clear()
    {
        foreach (KeyValuePair<string, Button> kvp in buttons)
        {
            GameObject.Destroy(kvp.Value.gameObject);
        }

        buttons.Clear();
    }

    public void ShowMapToolBar()
    {
        Clear();
        AddButtons(TOOLTIPS);
    }

    private void AddButtons(string[] items)
    {
        int counter = 0;
        foreach (string s in items)
        {
            GameObject newButton = GameObject.Instantiate(mapToolBarButtonPrefab);
            Button button = newButton.GetComponent<Button>();
            buttons.Add(s, button);

            // counter keeps the sprite index aligned with the position of s in TOOLTIPS.
            newButton.GetComponent<Image>().sprite = vM.spriteManager.GetUISprite(BUTTONS[counter]);
            newButton.transform.SetParent(mapToolBarContent, false);
            String tmp = s;
            button.onClick.AddListener(() => mapToolBarInput.Clicked(tmp));
            newButton.GetComponent<ButtonEventHandler>().Initialize(mapToolBarInput, tmp);
            counter++;
        }

    }

    public void DisableButton(string item)
    {
        if (buttons.ContainsKey(item))
        {
            buttons[item].interactable = false;
        }
    }
    public void EnableButton(string item)
    {
        if (buttons.ContainsKey(item))
        {
            buttons[item].interactable = true;
        }
    }

    public void SwitchButtonStateOn(string item)
    {
        if (buttons.ContainsKey(item))
        {
            // Red marks a toggled-on button and SwitchButtonStateOff restores white; unknown keys
            // are ignored.
            buttons[item].GetComponent<Image>().color = Color.red;
        }
    }

    public void SwitchButtonStateOff(string item)
    {
        if (buttons.ContainsKey(item))
        {
            buttons[item].GetComponent<Image>().color = Color.white;
        }
    }

    /// <summary>
    /// Unlike the other lookups there is no ContainsKey check, so an unknown item throws
    /// KeyNotFoundException.
    /// </summary>
    public void ShowMapToolBarTooltip(string item)
    {
        Vector3[] v = new Vector3[4];
        buttons[item].GetComponent<RectTransform>().GetWorldCorners(v);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so v[2] puts the
        // tooltip's pivot at the button's top-right corner.
        tooltip.GetComponent<RectTransform>().position = v[2];
        tooltipText.text = item;
        tooltip.enabled = true;
    }

    /// <summary>
    /// Both Log overrides are empty, so messages sent to this view are dropped.
    /// </summary>
    public override void Log(string output)
    {

    }

    public override void Log(string output, int logType)
    {

    }
}

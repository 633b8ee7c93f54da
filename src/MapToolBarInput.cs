/*
 * Turns map toolbar input into display requests on iM.ww2t.game.vM. Keyboard shortcuts and toolbar
 * clicks send the same command with the same label. Hovering shows a tooltip through mV, and
 * leaving hides it. SetInputManager must be called before Update or any click or exit callback
 * runs, and SetMapToolBarView before any hover, because both fields are used without checks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapToolBarInput : MonoBehaviour, InputInterface
    {
    private InputManager iM;
    private MapToolBarView mV;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
        }

    public void SetMapToolBarView(MapToolBarView mV_) {
        mV = mV_;
        }

    private void Update() {
        // Shortcuts are skipped while the console input field is selected, so typing H, V or F
        // there does not toggle the map. The else-if chain handles at most one key per frame.
        if (EventSystem.current.currentSelectedGameObject != iM.consoleInput.inputField.gameObject) {
            if (Input.GetKeyDown(KeyCode.H)) {
                iM.ww2t.game.vM.Display("ShowHideCounters", new object[ ] { "Show/Hide Counters [H]" });
                }
            else if (Input.GetKeyDown(KeyCode.V)) {
                iM.ww2t.game.vM.Display("ShowHideVictoryConditions", new object[ ] { "Show/Hide Objectives [V]" });
                }
            else if (Input.GetKeyDown(KeyCode.F)) {
                iM.ww2t.game.vM.Display("WatchOpponent", new object[ ] { "Watch opponent [F]" });
                }
            }
        }

    public void Clicked(string item) {
        switch (item) {
            // Case labels must match the item strings exactly, including the bracketed shortcut
            // key; any other string changes nothing but still hides the tooltip.
            case "Show/Hide Counters [H]":
                iM.ww2t.game.vM.Display("ShowHideCounters", new object[ ] { item });
                break;
            case "Show/Hide Objectives [V]":
                iM.ww2t.game.vM.Display("ShowHideVictoryConditions", new object[ ] { item });
                break;
            case "Watch opponent [F]":
                iM.ww2t.game.vM.Display("WatchOpponent", new object[ ] { item });
                break;
            case "Show Scenario Description":
                iM.ww2t.game.vM.CreateScenarioDescriptionDialog();
                break;
            }
        iM.ww2t.game.vM.Display("HideTooltip", null);
        }

    public void OnPointerEnter(string item) {
        mV.ShowMapToolBarTooltip(item);
        }

    public void OnPointerExit(string item) {
        iM.ww2t.game.vM.Display("HideTooltip", null);
        }
    }

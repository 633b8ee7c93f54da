/*
 * Handles input for the scenario description dialog. Only a "CLOSE" click acts, asking vM to
 * destroy the dialog. The hover callbacks, SetView and Reset do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScenarioDescriptionDialogInput : MonoBehaviour, InputInterface
    {
    private InputManager iM;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
    }

    public void OnPointerEnter(string item) {
    }

    public void OnPointerExit(string item) {
        }

    public void SetView(ScenarioDescriptionDialogView view_) {
    }

    /// <summary>
    /// Any item other than "CLOSE" is ignored.
    /// </summary>
    public void Clicked(string item) {
        switch (item) {
            case "CLOSE":
                iM.ww2t.game.vM.DestroyScenarioDescriptionDialog( );
                break;
            }
        }

    public void Reset() {
        }
    }

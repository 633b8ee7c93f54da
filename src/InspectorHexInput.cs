using UnityEngine;

public class InspectorHexInput : MonoBehaviour, InputInterface
{
    private InputManager iM;
    private InspectorHexView inspectorView;

    public void SetInputManager(InputManager iM_)
    {
        iM = iM_;
    }

    public void SetInspectorView(InspectorHexView inspectorView_)
    {
        inspectorView = inspectorView_;
    }

    public void Clicked(int locationIndex)
    {
        int locationID = inspectorView.locationColsToID[locationIndex];
        if (Input.GetKey(KeyCode.LeftShift))
        {
            iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectLocationAdd",
                new object[] { locationID.ToString() },
                true, true, false);
        }
        else
        {
            iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectLocation",
                new object[] { locationID.ToString() },
                true, true, false);
        }
    }

    public void ClickedSetupAreaShow(int setupAreaID)
    {
        iM.ww2t.game.vM.Display("ShowHideSetupArea", new object[] { setupAreaID });
    }

    public void ClickedSetupAreaSelect(int setupAreaID)
    {
        iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectSetupArea",
            new object[] { setupAreaID.ToString() },
            true, true, false);
    }

    public void OnPointerEnter(string item)
    {
    }

    public void OnPointerExit(string item)
    {
    }
}

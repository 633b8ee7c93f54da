using UnityEngine;

public class InspectorCountersInput : MonoBehaviour, InputInterface {
    private InputManager iM;
    private InspectorCountersView inspectorView;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
    }

    public void SetInspectorView(InspectorCountersView inspectorView_) {
        inspectorView = inspectorView_;
    }

    public void InspectAttacker() {
        iM.ww2t.Do(iM.ww2t.guiActor, "InspectCountersAttacker", null, false, Net.DONT_SEND_OVER_NETWORK, false);
    }

    public void InspectDefender() {
        iM.ww2t.Do(iM.ww2t.guiActor, "InspectCountersDefender", null, false, Net.DONT_SEND_OVER_NETWORK, false);
    }

    public void Clicked(int row, int col) {
        int counterID = inspectorView.counterRowsColsToID[new KeyPair(row, col)];
        iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectCounter",
            new object[] { counterID.ToString() },
            true, true, false);
    }

    public void OnPointerEnter(string item) {
    }

    public void OnPointerExit(string item) {
    }
}

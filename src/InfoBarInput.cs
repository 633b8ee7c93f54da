using UnityEngine;

public class InfoBarInput : MonoBehaviour, InputInterface {
    private InputManager iM;
    private InfoBarView infoBarView;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
    }

    public void SetInfoBarView(InfoBarView infoBarView_) {
        infoBarView = infoBarView_;
    }

    public void OnPointerEnter(string item) {
    }

    public void OnPointerExit(string item) {
    }
}

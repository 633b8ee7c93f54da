using UnityEngine;

public class EventPanelInput : MonoBehaviour, InputInterface {
    private InputManager iM;
    private EventPanelView eventPanelView;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
        }

    public void SetEventPanelView(EventPanelView eventPanelView_) {
        eventPanelView = eventPanelView_;
        }

    public void Dismissed(int ix) {
        eventPanelView.RemoveEvent(ix);
        }

    public void Showed(int ix) {
        eventPanelView.LocateEvent(ix);
        }

    public void OnPointerEnter(string item) {
        }

    public void OnPointerExit(string item) {
        }
    }

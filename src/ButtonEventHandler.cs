/*
 * Forwards Unity pointer enter and exit events on a UI element to an InputInterface, tagged with
 * the item string given at initialization.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonEventHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    private InputInterface input;
    private string item;

    public void Initialize(InputInterface input_, string item_) {
        input = input_;
        item = item_;
    }

    public virtual void OnPointerEnter(PointerEventData pointerData) {
        // Events that arrive before Initialize are ignored.
        if (input != null) {
            input.OnPointerEnter(item);
        }
    }

    public virtual void OnPointerExit(PointerEventData pointerData) {
        if (input != null) {
            input.OnPointerExit(item);
        }
    }
}

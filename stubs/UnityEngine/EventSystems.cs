// Stand-in for Unity's API (UnityEngine.EventSystems). Not Unity: EventSystem.current holds the selected
// object; there is no pointer, so the pointer is never over a UI object and no pointer events are sent
// unless the host calls the handlers.
namespace UnityEngine.EventSystems {

	public class UIBehaviour : MonoBehaviour {
	}

	public class EventSystem : UIBehaviour {
		private static EventSystem s_current;

		// current. Settable; an EventSystem object is created on first use.
		public static EventSystem current {
			get {
				if (s_current == null) {
					s_current = new GameObject("EventSystem").AddComponent<EventSystem>();
				}
				return s_current;
			}
			set { s_current = value; }
		}

		public GameObject currentSelectedGameObject { get; internal set; }

		public bool IsPointerOverGameObject() {
			return false;
		}
	}

	public class BaseEventData {
	}

	public class PointerEventData : BaseEventData {
		public GameObject pointerDrag { get; set; }
	}

	public interface IEventSystemHandler {
	}

	public interface IPointerEnterHandler : IEventSystemHandler {
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler {
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler {
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler {
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler {
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler {
		void OnDrop(PointerEventData eventData);
	}
}

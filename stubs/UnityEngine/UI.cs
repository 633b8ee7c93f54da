// Stand-in for Unity's API (UnityEngine.UI and UnityEngine.Events). Not Unity: UI components are plain data
// and events; nothing is drawn, and clicks and typing come from the host (Button.onClick.Invoke(),
// InputField.text and InputField.onEndEdit.Invoke(text)).
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events {

	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent {
		private List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) {
			listeners.Add(call);
		}

		public void Invoke() {
			foreach (UnityAction call in listeners.ToArray()) {
				call();
			}
		}
	}

	public class UnityEvent<T0> {
		private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) {
			listeners.Add(call);
		}

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in listeners.ToArray()) {
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI {

	public class Selectable : UIBehaviour {
		public bool interactable = true;
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

		// A copy made by Instantiate starts with no listeners.
		internal override Component CloneComponent() {
			Button copy = (Button)base.CloneComponent();
			copy.onClick = new ButtonClickedEvent();
			return copy;
		}
	}

	public class InputField : Selectable {
		public class SubmitEvent : UnityEvent<string> {
		}

		public string text = string.Empty;
		public SubmitEvent onEndEdit { get; private set; } = new SubmitEvent();

		// ActivateInputField. Selects the field in the EventSystem (the console's hotkeys are off while it is).
		public void ActivateInputField() {
			EventSystem.current.currentSelectedGameObject = gameObject;
		}

		// DeactivateInputField. Ends editing; the field stays selected, as in Unity.
		public void DeactivateInputField() {
		}

		internal override Component CloneComponent() {
			InputField copy = (InputField)base.CloneComponent();
			copy.onEndEdit = new SubmitEvent();
			return copy;
		}
	}

	public class Scrollbar : Selectable {
		public float value;
	}

	public class Graphic : UIBehaviour {
		public Color color = Color.white;

		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class MaskableGraphic : Graphic {
	}

	public class Text : MaskableGraphic {
		public string text = string.Empty;
		public FontStyle fontStyle;
	}

	public class Image : MaskableGraphic {
		public Sprite sprite;
	}

	public class LayoutElement : UIBehaviour {
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
	}

	public class AspectRatioFitter : UIBehaviour {
		public float aspectRatio = 1f;
	}
}

// Stand-in for the Unity engine's UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI): events,
// pointer handlers, EventTrigger, and the uGUI components Text, Image, Button, Slider, InputField, ScrollRect.
// PlayerLoop (Core) delivers taps to the handler interfaces and checks that the target is active and enabled.
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent {
		List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() {
			foreach (var call in calls.ToArray()) {
				call();
			}
		}
	}

	public class UnityEvent<T0> {
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) {
			foreach (var call in calls.ToArray()) {
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems {
	using UnityEngine.Events;

	public class BaseEventData {
	}

	public class PointerEventData : BaseEventData {
	}

	public interface IPointerDownHandler {
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerClickHandler {
		void OnPointerClick(PointerEventData eventData);
	}

	public enum EventTriggerType {
		PointerDown, PointerClick
	}

	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerClickHandler {
		public class Entry {
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
		}

		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData eventData) {
			foreach (var entry in triggers.ToArray()) {
				if (entry.eventID == id) {
					entry.callback.Invoke(eventData);
				}
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
	}
}

namespace UnityEngine.UI {
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : Behaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
		public Font font;
		public int fontSize = 14;
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	public struct SpriteState {
		public Sprite highlightedSprite;
	}

	public class Selectable : Behaviour {
		public bool interactable = true;
		public SpriteState spriteState;
		public Image image;
	}

	public class Button : Selectable, IPointerClickHandler {
		public UnityEvent onClick = new UnityEvent();

		/// <summary>
		/// Only interactable is checked here. Unity's Button also ignores clicks from any pointer
		/// button but the left one, and clicks while a CanvasGroup makes it non-interactable.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) {
			if (interactable) {
				onClick.Invoke();
			}
		}
	}

	public class Slider : Selectable {
		public float minValue = 0;
		public float maxValue = 1;
		float m_Value;

		public float value {
			get { return m_Value; }
			// The value is clamped as in Unity, but setting it raises no onValueChanged event,
			// which Unity's Slider does.
			set { m_Value = Mathf.Clamp(value, minValue, maxValue); }
		}
	}

	public class InputField : Selectable {
		public string text = "";
	}

	public class ScrollRect : Behaviour {
		public float verticalNormalizedPosition = 1;
	}
}

// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, Slider, Dropdown and ScrollRect (engine not available here):
// values and events as in Unity (a changed value calls onValueChanged, a tap on a Button its onClick).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public Transition transition = Transition.ColorTint;
		public Graphic targetGraphic;
		public bool interactable = true;
		bool pressed;

		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
		// The editor points a new control at the graphic on its own object.
		void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
		public virtual void OnPointerDown(PointerEventData eventData) => pressed = true;
		public virtual void OnPointerUp(PointerEventData eventData) => pressed = false;
		protected bool IsPressed() => isActiveAndEnabled && interactable && pressed;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
		// A tap: runs the bound calls and the listeners, if the button is active and interactable.
		public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
	}

	public class Toggle : Selectable
	{
		bool on;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
		// A tap flips it, if it is active and interactable.
		public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) isOn = !isOn; }
	}

	public class Slider : Selectable
	{
		float max = 1f, v;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();
		public float maxValue { get => max; set { max = value; this.value = v; } }
		public float value { get => v; set { float c = Mathf.Clamp(value, 0f, max); if (c == v) return; v = c; onValueChanged.Invoke(v); } }
	}

	public class Dropdown : Selectable
	{
		[System.Serializable] public class OptionData { public string text; }
		int v;
		public List<OptionData> options = new List<OptionData>();
		// The caption shows the picked option.
		public Text captionText;
		public UnityEvent<int> onValueChanged = new UnityEvent<int>();
		public int value { get => v; set { if (v == value) return; v = value; if (captionText != null) captionText.text = options[v].text; onValueChanged.Invoke(v); } }
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public Vector2 velocity;
		public float verticalNormalizedPosition;
	}
}

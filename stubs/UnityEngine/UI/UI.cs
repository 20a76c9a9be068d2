// Stand-in for the engine's built-in UI (UnityEngine.UI): Text, Image, Button, Toggle, ScrollRect.
// Nothing is drawn; each keeps its state, and Button / Toggle call their listeners when clicked or
// changed (the host clicks a button by invoking button.onClick, a toggle by flipping isOn). Their events
// are [Serializable], so each copy of a button or toggle has its own, as the engine's serializer gives.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Anything that draws: its colour.</summary>
	public class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		public virtual string text { get; set; } = string.Empty;
	}

	public class Image : Graphic
	{
	}

	/// <summary>The tints of a button in its states.</summary>
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
	}

	/// <summary>Anything that can be clicked or chosen.</summary>
	public class Selectable : UIBehaviour
	{
		public ColorBlock colors { get; set; }
	}

	public class Button : Selectable
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		bool m_IsOn;

		/// <summary>Whether it is on; a change runs onValueChanged.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set {
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		/// <summary>0 is the bottom, 1 the top.</summary>
		public float verticalNormalizedPosition { get; set; } = 1f;
	}
}

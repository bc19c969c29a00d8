// Stand-in for the Unity engine: the UI components (UnityEngine.UI), Canvas, CanvasGroup and UnityEvent; they keep their state and draw nothing.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> _calls = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			_calls.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in _calls.ToArray())
			{
				call();
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		[SerializeField] float m_FillAmount = 1f;

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		/// <summary>
		/// Sizes to the sprite's pixel rect without the pixels-per-unit scaling that Unity's
		/// SetNativeSize applies.
		/// </summary>
		public void SetNativeSize()
		{
			if (sprite != null)
			{
				RectTransform rt = GetComponent<RectTransform>();
				rt.anchorMax = rt.anchorMin;
				rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent _onClick;

		public ButtonClickedEvent onClick { get { return _onClick ?? (_onClick = new ButtonClickedEvent()); } }
	}

	public class Toggle : Selectable
	{
		/// <summary>
		/// A plain field here: setting it fires no onValueChanged, unlike Unity's Toggle.
		/// </summary>
		public bool isOn;
	}

	public class ScrollRect : UIBehaviour
	{
		public float horizontalNormalizedPosition;
	}
}

/*
 * Runs a modal popup. On enable it aligns its buttons, sets the blackout strength, plays a sound
 * and scales the panel in. While the progress group is active, Update fills a bar repeatedly,
 * changing colour on each cycle. Ok and Cancel hide the popup through whichever of MenuManager or
 * LevelManager exists, then run the matching callback if one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
	public RectTransform RectTransformRef;
	public GameObject PanelRef;
	public Text TitleTextRef;
	public Text BodyTextRef;
	public Button OkButtonRef;
	public Button CancelButtonRef;
	public UIAlign ButtonsAlignRef;
	public RectTransform ProgressGrpRef;
	public Image ProgressRef;
	public Image ProgressBackRef;
	public Image BlackoutRef;

	[HideInInspector]
	public System.Action okCallback;
	[HideInInspector]
	public System.Action cancelCallback;

	Color _randomColor = Color.white;
	float _progress = 0;
	public float ProgressSpeed = 0.01f;
	public bool Blackout = true;
	/// <summary>
	/// -1 marks the designer's blackout alpha as not yet recorded; it is captured on the first
	/// enable only, so later enables can restore it after Blackout was off.
	/// </summary>
	float _recBlackoutAlpha = -1;

	public float AnimateInScale = 0.75f;
	public float AnimateInTime = 0.2f;
	public iTween.EaseType AnimateInEase = iTween.EaseType.easeOutBounce;
	
	void OnEnable()
	{
		if (ProgressGrpRef.gameObject.activeSelf)
		{
			_randomColor = GetRandomColor();
			ProgressBackRef.color = Color.white;
			ProgressRef.color = _randomColor;
		}
		
		ButtonsAlignRef.Align();

		if (_recBlackoutAlpha == -1) _recBlackoutAlpha = BlackoutRef.color.a;
		Color color = BlackoutRef.color;
		// With Blackout off the overlay stays in place but becomes fully transparent.
		color.a = Blackout ? _recBlackoutAlpha : 0;
		BlackoutRef.color = color;
		
		SoundController.controller.PlaySound(SoundController.controller.PopupSound);
		AnimateIn();
	}
	
	void Update()
	{
		if (ProgressGrpRef.gameObject.activeSelf)
		{
			ProgressRef.fillAmount = _progress;
			
			// The fill advances a fixed amount per frame, not per second: at 0.01 one cycle takes
			// 100 frames.
			_progress = Mathf.Clamp(_progress + ProgressSpeed, 0, 1);
			if (_progress == 1)
			{
				_progress = 0;
				// The finished colour moves to the background bar and a fresh colour starts
				// filling over it, so the bar appears to cycle without ever emptying visibly.
				ProgressBackRef.color = _randomColor;
				_randomColor = GetRandomColor();
				ProgressRef.fillAmount = 0;
				ProgressRef.color = _randomColor;
			}
		}
	}

	public void Ok()
	{
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
		// The popup is hidden before the callback, so a callback that opens another popup is not
		// immediately closed by this one.
		Hide();
		
		if (okCallback != null)
		{
			okCallback();
		}
	}

	public void Cancel()
	{
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
		Hide();
		
		if (cancelCallback != null)
		{
			cancelCallback();
		}
	}

	public void Hide()
	{
		// MenuManager takes priority; LevelManager is used only when no MenuManager instance
		// exists.
		if (MenuManager.instance)
		{
			MenuManager.instance.HidePopup();	
		}
		else if (LevelManager.instance)
		{
			LevelManager.instance.HidePopup();
		}
	}
	
	Color GetRandomColor()
	{
		Color color = _randomColor;
		// Draws from OrbColors until the result differs from the current colour, so consecutive
		// cycles never repeat a colour.
		while (color == _randomColor)
		{
			color = GameManager.instance.OrbColors[Random.Range(0, GameManager.instance.OrbColors.Length)].SetColor;
		}
		
		return color;
	}
	
	void AnimateIn()
	{
		// The panel starts at AnimateInScale, for example 0.75, and tweens to full size.
		PanelRef.transform.localScale = new Vector3(AnimateInScale, AnimateInScale, AnimateInScale);
		iTween.ScaleTo(PanelRef, iTween.Hash("scale", Vector3.one, "time", AnimateInTime, "easetype", AnimateInEase));
	}
}

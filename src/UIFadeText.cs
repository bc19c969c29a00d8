/*
 * Fades the alpha of a UI Text between FromAlpha and ToAlpha over FadeTime with iTween, which
 * calls OnFadeUpdate by name on each step and OnFadeComplete at the end. With Loop on, each
 * completion flips IsForward and starts the next fade, so the text pulses until Stop.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UIFadeText : MonoBehaviour
{
	public Text TextRef;
	public float FromAlpha = 1f;
	public float ToAlpha;
	public float FadeTime = 2f;
	public bool Loop = true;
	public bool FadeOnStart = true;

	private bool _fading = false;
	private bool IsForward = true;

	public bool IsFading
	{
		get { return _fading; }
	}

	private void Start()
	{
		if(FadeOnStart)
		{
			Fade();
		}
	}

	public void Fade()
	{
		if(TextRef && !_fading)
		{
			_fading = true;
			iTween.ValueTo(gameObject, iTween.Hash("to", IsForward ? ToAlpha : FromAlpha, "from", IsForward ? FromAlpha : ToAlpha,
				"time", FadeTime, "onupdate", "OnFadeUpdate", "oncomplete", "OnFadeComplete"));
		}
	}

	public void Stop()
	{
		if(_fading)
		{
			_fading = false;
			iTween.Stop(gameObject);
			// This puts the alpha back to FromAlpha whatever the direction, and leaves IsForward
			// as it was for the next Fade.
			OnFadeUpdate(FromAlpha);
		}
	}

	private void OnFadeUpdate(float value)
	{
		Color c = TextRef.color;
		c.a = value;
		TextRef.color = c;
	}

	private void OnFadeComplete()
	{
		_fading = false;
		if(Loop)
		{
			IsForward = !IsForward;
			Fade();
		}
	}
}

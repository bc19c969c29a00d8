/*
 * Fades an image's alpha between FromAlpha and ToAlpha with an iTween value tween, and when Loop
 * is set it reverses direction and restarts on each completion. _fading blocks overlapping tweens.
 * Fade(oneTime) schedules Stop after that many seconds, and Stop cancels the tween and restores
 * FromAlpha.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIFadeImage : MonoBehaviour {

	public Image ImageRef;
	public float FromAlpha = 1f;
	public float ToAlpha;
	public float FadeTime = 2f;
	public bool Loop = true;
	public bool FadeOnStart = true;

	private bool _fading = false;
	private bool IsForward = true;

	// Use this for initialization
	private void Start () 
	{
		if(FadeOnStart)
		{
			Fade();
		}
	}

	public void Fade(float oneTime = 0)
	{
		if(ImageRef && !_fading)
		{
			_fading = true;
			iTween.ValueTo(gameObject, 
				iTween.Hash("to", (IsForward ? ToAlpha : FromAlpha), 
                            "from", (IsForward ? FromAlpha : ToAlpha), 
				            "time", FadeTime, 
				            "onupdate", "OnFadeUpdate", 
				            "oncomplete", "OnFadeComplete")
			);
			if(oneTime > 0)
			{
				Invoke("Stop", oneTime);
			}
		}
	}

	public void Stop()
	{
		if(_fading)
		{
			_fading = false;
			iTween.Stop(gameObject);
			// Alpha is reset to FromAlpha even if the last run was heading back there.
			OnFadeUpdate(FromAlpha);
		}
	}

	private void OnFadeUpdate(float value)
	{
		Color c = ImageRef.color;
		c.a = value;
		ImageRef.color = c;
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

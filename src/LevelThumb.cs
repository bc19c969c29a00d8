/*
 * Fills in one level-selection thumbnail with its name, picture, lock state and per-difficulty
 * completion markers. Selection is routed through MenuManager, so only one thumb stays selected at
 * a time. Selecting a thumb records it as the current level in GameManager. A scale-and-fade
 * flash, which can play once or loop, marks the selected thumb.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelThumb : MonoBehaviour
{
	public RectTransform TransformRef;
	public Image ThumbRef;
	public Image HighlightRef;
	public Image FlashRef;
	public Text NameTextRef;
	public Image LockedIconRef;
	public Color[] DifficultyColors;
	public Image[] DifficultyCompletedRef;

	[HideInInspector]
	public bool IsSelected;
	[HideInInspector]
	public LevelSetting Level;
	
	/// <summary>
	/// Rest scale of the flash image, captured in Awake so StopFlash can restore it after a scale
	/// tween.
	/// </summary>
	float _recScale;
	public float FlashScaleUp = 1.2f;
	public float FlashTime = 0.5f;
	public iTween.EaseType FlashEase = iTween.EaseType.easeInOutQuad;
	public Color LockedColor = Color.white;
	public Color DifficultyIncompleteColor = Color.white;
	
	void Awake() 
	{
		_recScale = FlashRef.transform.localScale.x;
	}
	
	public void Setup(LevelSetting level) 
	{
		Level = level;
		
		// Name
		NameTextRef.text = Level.Index == 0 ? DataController.controller.GetTextField("training") : DataController.controller.GetTextField("level") + " " + Level.Index;
		
		// Image
		Sprite thumb = Resources.Load("Level_" + Level.Index.ToString(), typeof(Sprite)) as Sprite;
		// Sprites come from Resources by the name "Level_" plus the index. When no sprite is
		// found, the image is hidden instead of showing a blank.
		if (thumb)
		{
			ThumbRef.enabled = true;
			ThumbRef.sprite = thumb;
		}
		else
		{
			ThumbRef.enabled = false;
		}
		
		LockedIconRef.enabled = Level.Locked;
		ThumbRef.color = Level.Locked ? LockedColor : Color.white;
		
		// The loop is bounded by the level's completion array, so DifficultyCompletedRef and
		// DifficultyColors need at least that many entries. The training level hides all its
		// markers.
		for (int i = 0 ; i < level.DifficultyCompleted.Length; i++)
		{
			Image image = DifficultyCompletedRef[i];
			image.color = level.DifficultyCompleted[i] ? DifficultyColors[i] : DifficultyIncompleteColor;
			if (Level.Index == 0) image.enabled = false;
		}
	}

	public void Select(bool isSelected)
	{
		// A locked thumb can never become selected; any call only clears its highlight and flash.
		if (!Level.Locked)
		{
			IsSelected = isSelected;
			
			if (IsSelected)
			{
				// Passes its own index so MenuManager can clear every other thumb and leave this
				// one selected.
				MenuManager.instance.DeselectAllLevelThumbs(Level.Index);
				SoundController.controller.PlaySound(SoundController.controller.ClickSound);
				// A selected thumb pulses once; without the flag the flash would loop.
				Flash(true);
				
				if (Level.Index == 0)
				{
					PlayerController.controller.NewPlayerTraining = true;
				}
				else
				{
					PlayerController.controller.NewPlayerTraining = false;
				}
				
				GameManager.instance.CurrentLevel = Level.Index;
			}
			else
			{
				StopFlash();
			}
			
			HighlightRef.enabled = isSelected;
		}
		else
		{
			HighlightRef.enabled = false;
			StopFlash();
		}
	}
	
	void StopFlash()
	{
		iTween.Stop(gameObject);
		iTween.Stop(FlashRef.gameObject);
		// Restores the uniform rest scale and zero alpha, so the next Flash starts from a clean
		// state.
		FlashRef.gameObject.transform.localScale = Vector3.one * _recScale;
		OnFlashUpdate(0);
		FlashRef.enabled = false;
	}
	
	public void Flash(bool single = false)
	{
		StopFlash();
		FlashRef.enabled = true;
		
		// For example, a rest scale of 1 and FlashScaleUp of 1.2 tween to 1.2.
		float scale = _recScale * FlashScaleUp;
		iTween.ScaleTo(FlashRef.gameObject, iTween.Hash("scale", new Vector3(scale, scale, scale), "time", FlashTime, "easetype", FlashEase, 
			"looptype", single ? iTween.LoopType.none : iTween.LoopType.loop));

		// In single mode the tween does not loop and StopFlash is named as the completion
		// callback, which hides the flash image again.
		iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", FlashTime, "easetype", FlashEase, 
			"looptype", single ? iTween.LoopType.none : iTween.LoopType.loop, "onupdate", "OnFlashUpdate", "oncomplete", "StopFlash"));
	}
	
	void OnFlashUpdate(float value)
	{
		Color color = FlashRef.color;
		color.a = value;
		FlashRef.color = color;
	}
}

/*
 * Shows one ability as a UI card. Setup fills the icon and texts and tints the outline, flash and
 * front images with the rareness color. Flips go through the Animator "Up" bool. FlipUp and
 * FlipDown set IsAnimating, and nothing else flips the card until OnFlipUpComplete or
 * OnFlipDownComplete is called to set IsUp and clear the flag. A finished flip down always chains
 * a new flip up. FlashCardType pulses the flash image by scaling it up while fading its alpha from
 * 1 to 0.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AbilityCard : MonoBehaviour {

	[Header("Settings:")]
	public Ability.AbilityType Type = Ability.AbilityType.None;
	
	// Card references:
	[Header("Card References:")]
	public RectTransform TransformRef;
	public Animator AnimatorRef;
	public float FlashScaleUp = 1.2f;
	public float FlashTime = 0.5f;
	public iTween.EaseType FlashEase = iTween.EaseType.easeInOutQuad;
	public Image OrbIconRef;
	public Image IconRef;
	public Text NameTextRef;
	public Text DescriptTextRef;
	public Image BackCardRef;
	public Image FrontCardRef;
    public Image OutlineRef;
    public Image FlashRef;
    public RectTransform FrontGroupRef;

	[HideInInspector]
	public bool IsUp = false;
	[HideInInspector]
	public bool IsFirstFlip = true;
	[HideInInspector]
	public bool IsAnimating = false;
	[HideInInspector]
	public int AbilityIndex = -1; 
	[HideInInspector]
	public Ability CardAbility;
	[HideInInspector]
	public Ability.AbilityRareness Rareness = Ability.AbilityRareness.Normal;

	Color _rarenessColor = new Color(1,1,1,1);
	bool _disabled = false;
	/// <summary>
	/// Rest scale of the flash image, read in Awake. Every flash starts from this value and returns
	/// to it.
	/// </summary>
	float _recScale = 1f;

	public virtual void Awake() {

		// Reference the current scale for flash ref.
		_recScale = FlashRef.transform.localScale.x;
	}

	public virtual void OnEnable() {
		
		_disabled = false;
	}
	
	/// <summary>
	/// Marks the card so that a later FlipDown snaps it to the up state instead of animating.
	/// OnEnable clears the mark again.
	/// </summary>
	public virtual void OnDisable() {

		_disabled = true;
		IsAnimating = false;
	}

	/// <summary>
	/// Reads the orb type and rareness from Values at ValueIndex, so ValueIndex must be in range
	/// for Values.
	/// </summary>
	public virtual void Setup(Ability newAbility) {

		CardAbility = newAbility;
		AbilityIndex = newAbility.AbilityIndex;

        Orb.OrbType ability = newAbility.Values[newAbility.ValueIndex].OrbType;
        if (ability != Orb.OrbType.None) {
            OrbIconRef.color = GameManager.instance.GetOrbColor(ability).SetColor;
        }
        else {
            OrbIconRef.color = new Color(1,1,1,1);  // White! default.
        }

		Rareness = newAbility.Values[newAbility.ValueIndex].Rareness;
		_rarenessColor = GameManager.instance.GetAbilityRarenessColor(Rareness).SetColor;

		OutlineRef.color = _rarenessColor;
		FlashRef.color = _rarenessColor;
		FrontCardRef.color = _rarenessColor;

		// Without an icon, the sprite already on IconRef stays in place.
		if(newAbility.Icon != null) {

			IconRef.sprite = newAbility.Icon;
		}

		NameTextRef.text = newAbility.Name;
		DescriptTextRef.text = newAbility.Description;

	}

    // Delay is normally used for when the whole group of cards flip up.
	public virtual void FlipUp(float delay = 0, bool newCard = true, bool cost = true) {

		// Ignored while the card is inactive or mid-flip. On a card that is already up it flips
		// down instead, and the finished down-flip then flips it up again.
		if(gameObject.activeSelf && !IsAnimating) {

			if(!IsUp) {

				// Flip up card, don't allow it to toggle down until done.
				IsFirstFlip = false;
				IsAnimating = true;

                StartCoroutine(FlipUpNow(delay, newCard, cost));
			
			}
            else {
				
				FlipDown();
			}
		}
	}

    IEnumerator FlipUpNow(float delay = 0, bool newCard = true, bool cost = true) {

        IsAnimating = true;
        yield return new WaitForSeconds(delay);
        SoundController.controller.PlaySound(SoundController.controller.FlipCardSound);
        AnimatorRef.SetBool("Up", true);
        // The hook runs when the up animation starts, after the delay, not when it completes.
        OnFlipUp(newCard, cost);
    }

	public virtual void OnFlipUp(bool newCard = true, bool cost = true) {}

	public virtual void OnFlipUpComplete() {

		// Accepts only the completion of a pending up-flip, so a stray call changes nothing.
		if(IsAnimating && !IsUp) {

			IsUp = true;
			IsAnimating = false;
			FlashCardType();
		}
	}
	
	public virtual void FlipDown() {

		if(!_disabled) {
			if(gameObject.activeSelf && !IsAnimating) {

				if(IsUp) {

					// Reset abilityCard and content.
					IsAnimating = true;
					SoundController.controller.PlaySound(SoundController.controller.FlipCardSound);
					AnimatorRef.SetBool("Up", false);

					OnFlipDown();
				}
				else {

					// Should never trigger:
					FlipUp();
				}
			}
		}
		else {

            // The disabled path sets the up state directly, with no sound and no wait for the
            // animation, and clears the flag.
            _disabled = false;
			IsAnimating = false;
			IsUp = true;
			AnimatorRef.SetBool("Up", true);
		}
	}

	public virtual void OnFlipDown() {}

	public virtual void OnFlipDownComplete() {
		
		if(IsAnimating && IsUp) {
			IsUp = false;
			IsAnimating = false;
			// Starts a fresh flip-up with the default arguments, so newCard and cost are both
			// true.
			FlipUp();
		}
	}

	public virtual void OnClick() {

		FlashCardType();

		// Looks the ability up again by Type and AbilityIndex rather than using CardAbility.
		Ability ability = GameManager.instance.GetAbility(Type, AbilityIndex);

		MenuManager.instance.ShowFullScreenCard(Type, ability);

        SoundController.controller.PlaySound(SoundController.controller.ClickSound);
    }

	public virtual void FlashCardType() {

		// Resets first, so a repeated flash restarts from its rest scale and zero alpha.
		OnFlashCardTypeComplete();
		iTween.Stop(FlashRef.gameObject);
		iTween.Stop(gameObject);
		float newScale = _recScale * FlashScaleUp;
		// Scales the flash image to its rest scale times FlashScaleUp over FlashTime, e.g. 1 × 1.2
		// = 1.2 over 0.5 s. On completion the scale resets and alpha drops to zero.
		iTween.ScaleTo(FlashRef.gameObject, iTween.Hash(
			"scale", new Vector3(newScale,newScale,newScale),
			"time", FlashTime,
			"easetype", FlashEase,
			"oncompletetarget",gameObject,
			"oncomplete","OnFlashCardTypeComplete"
		));

		// Runs alpha from 1 to 0 over the same time, passing each value to OnFlashCardTypeUpdate.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1,
			"to", 0,
			"time", FlashTime,
			"easetype", FlashEase,
			"onupdate", "OnFlashCardTypeUpdate"
		));

	}

	/// <summary>
	/// Keeps the rareness RGB and replaces only the alpha.
	/// </summary>
	void OnFlashCardTypeUpdate(float value) {

		Color currentColor = _rarenessColor;
		currentColor.a = value;
		FlashRef.color = currentColor;
	}

	public virtual void OnFlashCardTypeComplete() {
        FlashRef.gameObject.transform.localScale = Vector3.one * _recScale;
        OnFlashCardTypeUpdate(0);
	}

}

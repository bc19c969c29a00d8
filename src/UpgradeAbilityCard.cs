/*
 * Extends the ability card used in the upgrade menu, where a locked ability can be bought with
 * credits. The card is shown face up with no animation. An unlock panel replaces the description
 * when opened and hides itself after HideUnlockTime. A successful Unlock spends credits, then
 * updates the visuals, GameManager, saved settings, menu, sound and tracking in turn.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UpgradeAbilityCard : AbilityCard 
{
	public Image LockedOverlayRef;
	public Image LockedIconRef;
	public CreditCost CreditCostRef;
	public RectTransform UnlockGroupRef;
	public float HideUnlockTime = 5f;

	[HideInInspector]
	public bool IsLocked = true;

	public override void OnEnable()
	{
		base.OnEnable();
		
		HideUnlock();
	}

	public override void Setup(Ability newAbility)
	{
		base.Setup(newAbility);
		
		IsUp = true;
		// Turning the animator off keeps the card fixed face up instead of playing a flip.
		AnimatorRef.enabled = false;
		
		IsLocked = newAbility.Values[newAbility.ValueIndex].IsLocked;
		// The unlock cost depends on the rareness of the ability's current value level, picked by
		// ValueIndex.
		CreditCostRef.SetAmount(GameManager.instance.GetAbilityUnlockCost(newAbility.Values[newAbility.ValueIndex].Rareness));
		UnlockGroupRef.gameObject.SetActive(false);
		
		LockedIconRef.enabled = LockedOverlayRef.enabled = IsLocked;
	}

	public void ShowUnlock()
	{
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);

		// Tapping toggles the panel: the first tap opens it and starts the hide timer, and a
		// second tap closes it.
		if (!UnlockGroupRef.gameObject.activeSelf)
		{
			DescriptTextRef.enabled = false;
			UnlockGroupRef.gameObject.SetActive(true);

			// Stopping by name first means reopening the panel restarts the full timer instead of
			// running two.
			StopCoroutine("StartHideUnlock");
			StartCoroutine("StartHideUnlock");
		}
		else
		{
			HideUnlock();
		}
	}

	public IEnumerator StartHideUnlock()
	{
		yield return new WaitForSeconds(HideUnlockTime);
		
		HideUnlock();
	}
	
	public void HideUnlock()
	{
		// Stopping here lets a manual close cancel the pending auto-hide.
		StopCoroutine("StartHideUnlock");
		
		DescriptTextRef.enabled = true;
		UnlockGroupRef.gameObject.SetActive(false);
	}

	public override void OnClick()
	{
		FlashCardType();
		
		MenuManager.instance.ShowFullScreenCard(this);
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
	}

	public void Unlock()
	{
		// Everything below runs only when the credits were actually spent; otherwise the card
		// stays locked with no change.
		if (MenuManager.instance.SpendCredits(CreditCostRef.Amount))
		{
			IsLocked = false;
			LockedIconRef.enabled = LockedOverlayRef.enabled = IsLocked;
			
			StopCoroutine("StartHideUnlock");
			HideUnlock();
			FlashCardType();
			
			GameManager.instance.UnlockAbility(Type, AbilityIndex);
			// IsLocked is already false here, so the saved settings record the ability as
			// unlocked.
			PlayerController.controller.SaveAbilitySettings(Type, AbilityIndex, IsLocked);
			
			MenuManager.instance.OnUnlockedAbility();

			SoundController.controller.PlaySound(SoundController.controller.UpgradeSound);
			
			TrackingController.controller.TrackPurchase(CardAbility.ToString(), CreditCostRef.Amount);
		}
	}
}

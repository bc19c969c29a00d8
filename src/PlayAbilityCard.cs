/*
 * Extends the ability card used in play. Its purchase button may only become clickable after the
 * card has finished flipping face up and the player can afford the cost. Each flip step also
 * switches between the shuffle controls and a locked marker depending on ShufflesLeft.
 */
using UnityEngine;

public class PlayAbilityCard : AbilityCard 
{
	[HeaderAttribute("References:")]
	public CreditCost CreditCostRef;
	public RectTransform ShuffleGroupRef;
	public UnityEngine.UI.Image LockedRef;
	
	[HideInInspector]
	public bool ShufflesLeft = true;
	
	public override void Awake()
	{
		base.Awake();
		// The shuffle controls start hidden and appear only once a flip step runs.
		ShuffleGroupRef.gameObject.SetActive(false);
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		if (!IsFirstFlip)
		{
			// IsUp is cleared first so a re-enabled card is treated as face down and plays its
			// flip up again.
			IsUp = false;
			FlipUp();
		}
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
	}

	public override void FlipUp(float delay = 0f, bool newCard = false, bool cost = false)
	{
		base.FlipUp(delay, newCard, cost);
		
		// Disabled for the whole flip; OnFlipUpComplete turns it back on only when credits
		// suffice.
		CreditCostRef.CreditCostButtonRef.ButtonRef.interactable = false;
	}

	public override void OnFlipUp(bool newCard, bool cost) 
	{
		// The base class always receives true for cost, while the caller's cost value is used only
		// for the shuffle request below.
		base.OnFlipUp(newCard, true);

		if (newCard)
		{
			MenuManager.instance.RandomShuffleCard(this, cost);
		}
		
		// Shuffle controls and locked marker are mutually exclusive, chosen by ShufflesLeft.
		ShuffleGroupRef.gameObject.SetActive(ShufflesLeft);
		LockedRef.gameObject.SetActive(!ShufflesLeft);
	}
	
	public override void OnFlipUpComplete() 
	{
		base.OnFlipUpComplete();
		
		// When we are up, check we have enough credits to buy
		if (PlayerController.controller.HaveEnoughResources(CreditCostRef.Amount))
		{
			CreditCostRef.CreditCostButtonRef.ButtonRef.interactable = true;	
		}
	}

	public override void FlipDown()
	{
		base.FlipDown();
		
		CreditCostRef.CreditCostButtonRef.ButtonRef.interactable = false;
	}
	
	public override void OnFlipDown() 
	{
		base.OnFlipDown();
		
		ShuffleGroupRef.gameObject.SetActive(ShufflesLeft);
		LockedRef.gameObject.SetActive(!ShufflesLeft);
	}
	
	public override void OnFlipDownComplete() 
	{
		base.OnFlipDownComplete();
	}
}

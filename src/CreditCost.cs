/*
 * Displays a credit amount as a counting number and pulses a flash image whenever the amount
 * changes. It also enables a buy button and tints its icons according to whether the player can
 * afford the amount. PlayerController's resource-change event re-runs the affordability check.
 * SetAmount flashes, stores the new amount, then runs the same check.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditCost : MonoBehaviour 
{
	public CreditCostButton CreditCostButtonRef;
	public Text CostTextRef;
	public Image IconRef;
	public Image CreditFlashRef;

	[HideInInspector]
	public int Amount;
	public float TextIncreaseEase = 3f;
	
	/// <summary>
	/// Number currently shown on screen; while AnimateAmount is on it eases toward Amount and never
	/// jumps.
	/// </summary>
	float _displayAmount;

	public float FlashScaleTo = 1.2f;
	public float FlashTime = 0.4f;
	public iTween.EaseType FlashEaseType = iTween.EaseType.easeInOutQuad;
	public Color DecreaseColor = Color.red;
	public Color IncreaseColor = Color.white;

	public bool AnimateAmount = true;
	public bool AnimateFlash = true;
	public bool PlayerCreditUpdate = true;
	
	void OnEnable()
	{
		// Subscribes and syncs at once so the button reflects current credits on show. OnDisable
		// re-reads the flag, so it must not change while enabled or the handler stays attached.
		if (PlayerCreditUpdate)
		{
			PlayerController.controller.onResourceChange += OnResourceChange;
			OnResourceChange();
		}
	}
	
	void OnDisable()
	{
		if (PlayerCreditUpdate)
		{
			PlayerController.controller.onResourceChange -= OnResourceChange;
		}
	}
	
	void OnResourceChange()
	{
		if (PlayerCreditUpdate && CreditCostButtonRef != null)
		{
			bool enought = PlayerController.controller.HaveEnoughResources(Amount);
			CreditCostButtonRef.ButtonRef.interactable = enought;
			IconRef.color = enought ? IncreaseColor : DecreaseColor;
			CreditFlashRef.color = enought ? IncreaseColor : DecreaseColor;
			// The colour assignments above give the flash full alpha, so alpha is reset to 0 to
			// keep the flash hidden until the next Flash call.
			OnFlashUpdate(0);
		}
	}

	public void SetAmount(int setAmount)
	{
		// Runs before Amount is overwritten, so the comparison is new against old: going from 50
		// to 40 passes false and flashes DecreaseColor. Equal amounts count as an increase.
		Flash(setAmount >= Amount);
		Amount = setAmount;

		if (!AnimateAmount)
		{
			CostTextRef.text = Amount.ToString();
		}

		OnResourceChange();			
	}

	void Update()
	{
		if (AnimateAmount)
		{
			// Each frame closes a fraction of the gap, for example deltaTime 0.016 times 3 is
			// about 4.8 percent, so the text slows as it nears Amount.
			_displayAmount = Mathf.Lerp(_displayAmount, Amount, Time.deltaTime * TextIncreaseEase);
			CostTextRef.text = Mathf.RoundToInt(_displayAmount).ToString();
		}
	}
	
	public void Flash(bool increase = true)
	{
		if (AnimateFlash)
		{
			if (!increase)
			{
				CreditFlashRef.color = DecreaseColor;
			}
			else
			{
				CreditFlashRef.color = IncreaseColor;
			}
		
			CreditFlashRef.gameObject.transform.localScale = Vector3.one;
			OnFlashUpdate(0);
			
			// Stops any running flash on both objects so a rapid second call restarts from scale
			// one and alpha one instead of stacking tweens.
			iTween.Stop(CreditFlashRef.gameObject);
			iTween.Stop(gameObject);
			iTween.ScaleTo(CreditFlashRef.gameObject, iTween.Hash("scale", new Vector3(FlashScaleTo, FlashScaleTo, FlashScaleTo), "islocal", true, "time", FlashTime, "easetype", FlashEaseType));
			// Fades alpha from 1 to 0 over FlashTime by calling OnFlashUpdate each tween step.
			iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", FlashTime, "easetype", FlashEaseType, "onupdate", "OnFlashUpdate"));
		}
	}
	
	void OnFlashUpdate(float value)
	{
		Color color = CreditFlashRef.color;
		color.a = value;
		CreditFlashRef.color = color;
	}
}

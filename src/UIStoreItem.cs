/*
 * Sets up one purchase row in the store with its credit amount and icon, a price, an optional
 * no-ads label and alternating row highlighting. Buy converts the row index into a store ID for
 * StoreController.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStoreItem : MonoBehaviour 
{
	public RectTransform RectTransformRef;
	public CreditCost CreditCostRef;
	public Text CurrencyCostTextRef;
	public RawImage HighlightRef;
	public Text NoAdsTextRef;

	[HideInInspector]
	public int StoreIndex;

	/// <summary>
	/// Packs two vertical positions: x is used when the item removes ads, y when it does not.
	/// </summary>
	public Vector2 AdsCreditTextShowHidePos = new Vector2(0, 0);
	
	public void Setup(int index, StoreItem item) 
	{
		StoreIndex = index;
		
		// SetAmount also runs CreditCost's flash and affordability check for this amount.
		CreditCostRef.SetAmount(item.ResourceAmount);

		if (item.Icon)
		{
			CreditCostRef.IconRef.sprite = item.Icon;
			CreditCostRef.IconRef.SetNativeSize();
			
			CreditCostRef.CreditFlashRef.sprite = item.Icon;
			CreditCostRef.CreditFlashRef.SetNativeSize();
		}
		
		// Always shows two decimals, so 1.5 becomes "1.50" in the current culture's number format.
		CurrencyCostTextRef.text = item.Currency.ToString("0.00");
		
		// NoAds
		if (!item.NoAds)
		{
			NoAdsTextRef.enabled = false;
			
			Vector3 pos = CreditCostRef.transform.localPosition;
			pos.y = AdsCreditTextShowHidePos.y;
			CreditCostRef.transform.localPosition = pos;
		}
		else
		{
			NoAdsTextRef.enabled = true;
			
			Vector3 pos = CreditCostRef.transform.localPosition;
			pos.y = AdsCreditTextShowHidePos.x;
			CreditCostRef.transform.localPosition = pos;
		}
		
		// Even indices are highlighted and odd ones are not, so rows 0, 2 and 4 are shaded to
		// alternate the list.
		if (StoreIndex % 2 != 0)
		{
			HighlightRef.enabled = false;
		}
		else
		{
			HighlightRef.enabled = true;
		}
	}
	
	public void Buy()
	{
		// StoreIndex must match the ordering StoreController uses to map indices to IDs.
		string storeID = StoreController.controller.GetStoreIDBasedOnIndex(StoreIndex);
		StoreController.controller.Buy(storeID);
	}
}

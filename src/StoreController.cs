/*
 * Wraps store purchases with localized popups and applies bought items to the player. Buy shows a
 * purchase popup and hands off to the base purchase flow, or in the editor completes at once as a
 * success. OnBuyComplete hides that popup and then either grants the item's resources and ad
 * removal, saves the player and plays a sound, or shows a failure popup.
 */
using UnityEngine;
public class StoreController : StoreManager {

    public static StoreController controller;

    // Awake override
    public override void Awake() {
        if (!StoreManager.createdInstance) {
            controller = this;
        }
        base.Awake();
    }



    // Buy override
    public override void Buy(string inAppID) {
        // Calls are ignored while a purchase is already waiting.
        if (!this.Waiting) {
            if (Application.isEditor) {
                // The editor skips the real store and reports success with an empty receipt.
                OnBuyComplete(inAppID, string.Empty, true);
            } else {
                StoreItem storeItem = GetStoreItemByID(inAppID);
                if (storeItem != null) {
                    string popupString = DataController.controller.GetTextField("storepurchase_body");
					// Fills the body template: {0} with the resource amount, {1} with the no-ads
					// text or nothing, and {2} with the currency symbol followed by the item's
					// Currency value.
					popupString = popupString.Replace("{0}", storeItem.ResourceAmount.ToString());
                    popupString = popupString.Replace("{1}", storeItem.NoAds ? DataController.controller.GetTextField("storepurchase_withnoads") : string.Empty);
                    popupString = popupString.Replace("{2}", CurrencySymbol + storeItem.Currency.ToString());
                    MenuManager.instance.ShowPopup(DataController.controller.GetTextField("storepurchase_title"), popupString);
                    base.Buy(inAppID);
                } else {
                    Debug.Log(inAppID + " store item not found!");
                }
            }
        }
    }

    
    // On buy complete
    public override void OnBuyComplete(string inAppID, string receipt, bool succeeded) {
        base.OnBuyComplete(inAppID, receipt, succeeded);
        MenuManager.instance.HidePopup();
        if (succeeded) {
            // Get store item
            StoreItem storeItem = GetStoreItemByID(inAppID);
            // An unknown item ID after a success grants nothing and shows no thank-you popup,
            // though the purchase popup has already been hidden.
            if (storeItem != null) {
                // Show thankyou popup
                MenuManager.instance.ShowPopup(DataController.controller.GetTextField("storepurchase_thankyou_title"), DataController.controller.GetTextField("storepurchase_thankyou_Body"), true);

                if (storeItem.NoAds) {
                    PlayerController.controller.ShowAds = false;
                }
                // Add resources
                PlayerController.controller.UnspentResources += storeItem.ResourceAmount;
                // Save player controller
                PlayerController.controller.Save();
                // Play sound
                SoundController.controller.PlaySound(SoundController.controller.GainCreditsSound);
            }
        } else {
            MenuManager.instance.ShowPopup(DataController.controller.GetTextField("storepurchase_failed_title"), DataController.controller.GetTextField("storepurchase_failed_body"), true);
        }
    }



    // Retore purchases
    public override bool RestorePurchases() {
        return base.RestorePurchases();
    }
}

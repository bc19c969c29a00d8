using UnityEngine;

/// <summary>
/// Persistent singleton: the first instance survives scene loads and later copies destroy
/// themselves, so only one set of store callbacks is ever registered.
/// </summary>
public class StoreManager : MonoBehaviour {

	[HideInInspector] public static bool createdInstance = false;
	public static StoreManager instance = null;

	public StoreItem[] StoreItems;
	public DeviceLink[] MoreGamesLinks;
	/// <summary>
	/// Shared by restore, product info and buy; a request made while it is set is dropped, and it
	/// is cleared only in the matching callback, so a callback that never arrives blocks all later
	/// requests.
	/// </summary>
	[HideInInspector] public bool Waiting; // Prevent additional queries
	public bool Testing = true; // Only test InAppIDs will be used

	[Header("Apple Store:")]
	public bool AppleStoreSupported = true;
	public string AppleStoreSharedSecretKey = string.Empty;

	[Header("Android Google Play:")]
	public bool AndroidGooglePlaySupported = true;
	public string AndroidGooglePlayBase64Key = string.Empty;

	[Header("Rate Game:")]
	public int RateGameEventCount = 30;
	public bool RateGameCountOnOpenApp = true;

	[HideInInspector] public string CurrencySymbol = "$";

	public virtual void Awake()
	{
		if(!createdInstance)
		{
			DontDestroyOnLoad(this);
			instance = this;
			createdInstance = true;
		}
		else
		{
			// Destroys the duplicate's whole GameObject, while the first instance is kept alive
			// through DontDestroyOnLoad(this).
			Destroy(gameObject);
		}
	}
	// Use this for initialization
	public virtual void Start () 
	{
		EventManager.instance.addEventListener(GameEvent.APP_LOADED, gameObject, "OnAppLoaded");
		EventManager.instance.addEventListener(GameEvent.RATE_GAME_COUNT_EVENT, gameObject, "OnRateGameCountEvent");
		EventManager.instance.addEventListener(GameEvent.RATE_GAME_EVENT, gameObject, "OnRateGameEvent");
	}

	public virtual void OnDestroy()
	{
		EventManager.instance.removeAllEventListeners(gameObject);
	}

	public virtual void OnAppLoaded(GameEvent evt)
	{
		Setup();
	}
	/// <summary>
	/// Setups the store and in app API's. See the doc at http://docs.reignstudios.com/rsa#raindrop for the InAppPurchaseManager info :)
	/// </summary>
	public virtual void Setup()
	{
		// Counts this app open toward the rate prompt before store setup runs; the counter is
		// bumped once per Setup call.
		if(RateGameCountOnOpenApp) EventManager.instance.dispatchEvent(new GameEvent(GameEvent.RATE_GAME_COUNT_EVENT));
		string symbol = DataController.controller.GetTextField("currency");
		// An empty "currency" text keeps the default "$" symbol.
		if(symbol.Length > 0) CurrencySymbol = symbol;
		Reign.InAppPurchaseDesc d = new Reign.InAppPurchaseDesc();

		// Make use of InAppPurchase testing API which uses special InAppIDs (See http://docs.reignstudios.com/rsa#InAPIDTesting)
		d.Testing = this.Testing;

		// General List of all IDs for all devices
		// Used for generic consumables but can still be used to initialize each devices properly
		System.Collections.Generic.List<Reign.InAppPurchaseID> genericIDs = new System.Collections.Generic.List<Reign.InAppPurchaseID>();

		// Used as a place holder for the current ID in the genericIDs list
		string inAppID = string.Empty; 
		// Items are added in StoreItems order, so a Reign app index found later for an ID maps
		// back to the same StoreItems index.
		for(int i = 0; i < StoreItems.Length; ++i)
		{
			// Every platform other than Android uses the iOS ID.
			inAppID = DeviceManager.instance.CurrentDevicePlatform == DeviceManager.DevicePlatform.Mobile_Android ? StoreItems[i].Android_ID : StoreItems[i].iOS_ID;
			genericIDs.Add(new Reign.InAppPurchaseID(inAppID, (decimal)StoreItems[i].Currency, CurrencySymbol, StoreItems[i].Type));
		}	
		var t = genericIDs.ToArray();
		d.Editor_InAppIDs = t;

		// Android Google Play
		if(AndroidGooglePlaySupported)
		{
			// With no key the Google Play API stays unset and only the editor IDs are configured,
			// yet Init still runs.
			if(AndroidGooglePlayBase64Key.Length == 0)
			{
				Debug.LogError("AndroidGooglePlayBase64Key not set!");
			}
			else
			{
				d.Android_InAppPurchaseAPI = Reign.InAppPurchaseAPIs.Android_GooglePlay;
				d.Android_GooglePlay_InAppIDs = t;
				d.Android_GooglePlay_Base64Key = AndroidGooglePlayBase64Key;
			}			
		}
		
		// Run the created description and callback with it
		Reign.InAppPurchaseManager.Init(d, OnInit);
	}

	public virtual void OnInit(bool succeeded)
	{
		Debug.Log("InAppPurchaseManager : " + succeeded);
		// Purchases interrupted before they finished are reported through the restore callback,
		// which also clears Waiting.
		Reign.InAppPurchaseManager.MainInAppAPI.AwardInterruptedPurchases(OnRestorePurchases);
	}

	/// <summary>
	/// Restores previously purchased iAP
	/// </summary>
	/// <returns></returns>
	public virtual bool RestorePurchases()
	{
		// Returns false when another store request is still pending, so the caller can tell the
		// restore was not sent.
		if(!Waiting) // Only make a request if not waiting from another request
		{
			Waiting = true;
			Reign.InAppPurchaseManager.MainInAppAPI.Restore(OnRestorePurchases);
			return true;
		}
		else
		{
			return false;
		}
	}

	public virtual void OnRestorePurchases(string inAppID, bool succeeded)
	{
		Waiting = false; // No longer waiting on a restore request
		// -1 means the ID is not among the registered IDs; then nothing is logged.
		int index = Reign.InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
		if(index != -1) Debug.Log("Restore Status : " + inAppID + " - Succeeded : " + succeeded + " - Index : " + index);
	}

	/// <summary>
	/// gets the in app products.
	/// </summary>
	public virtual void GetProducts()
	{
		if(!Waiting) // Only make a request if not waiting from another request
		{
			Waiting = true;
			// Optionally request product price info
			Reign.InAppPurchaseManager.MainInAppAPI.GetProductInfo(OnGetProducts);
		}
	}

	public virtual void OnGetProducts(Reign.InAppPurchaseInfo[] priceInfos, bool succeeded)
	{
		Waiting = false; // No longer waiting on a product info request
		if(succeeded)
		{
			foreach(Reign.InAppPurchaseInfo priceInfo in priceInfos)
			{
				Debug.Log(string.Format("ID : {0} Price : {1}", priceInfo.ID, priceInfo.FormattedPrice));
			}
		}
	}
	
	/// <summary>
	/// Buy in App package!  example use: StoreManager.instance.Buy("android.test.purchased");
	/// </summary>
	/// <param name="inAppID">In app I.
	/// This must correlated with what is the plist/in app setup page</param>
	public virtual void Buy(string inAppID)
	{
		if(!Waiting) // Only make a request if not waiting from another request
		{
			Waiting = true;
			Reign.InAppPurchaseManager.MainInAppAPI.Buy(inAppID, OnBuyComplete);
		}
	}
	
	public virtual void OnBuyComplete(string inAppID, string receipt, bool succeeded)
	{
		Waiting = false; // No longer waiting on a buy request
	    // Purchases in the editor are not sent to tracking.
	    if (!Application.isEditor)
        {
            int index = Reign.InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
            if (index != -1)
            {
                Debug.Log("Buy Status : " + inAppID + " - Succeeded : " + succeeded + " - Receipt : " + receipt + " - Index : " + index);
				// Price is reported as StoreItems[index].Currency labelled "USD", whatever
				// CurrencySymbol shows; index relies on the StoreItems order used in Setup.
				TrackingController.controller.TrackInAppPurchase(inAppID, StoreItems[index].Currency, "USD", receipt, null);
            }
        }
	}

	/// <summary>
	/// Gets the store ID based on index.
	/// </summary>
	/// <returns>The store ID based on index.</returns>
	public virtual string GetStoreIDBasedOnIndex(int index)
	{
		// No bounds check: index must lie within StoreItems.
		return DeviceManager.instance.CurrentDevicePlatform == DeviceManager.DevicePlatform.Mobile_Android ? StoreItems[index].Android_ID : StoreItems[index].iOS_ID;
	}

	/// <summary>
	/// Gets the store item based on the InAppID
	/// </summary>
	/// <returns>The store I.</returns>
	/// <param name="inAppID">In app ID.</param>
	public virtual StoreItem GetStoreItemByID(string inAppID)
	{
		// Returns null when no item on the current platform has this ID; the first match wins.
		int myIndex = -1;
		for(int i = 0; i < StoreItems.Length; ++i)
		{
			if(DeviceManager.instance.CurrentDevicePlatform == DeviceManager.DevicePlatform.Mobile_Android)
			{
				if(StoreItems[i].Android_ID == inAppID)
				{
					myIndex = i;
					break;
				}
			}
			else
			{
				if(StoreItems[i].iOS_ID == inAppID)
				{
					myIndex = i;
					break;
				}
			}			
		}
		return myIndex != -1 ? StoreItems[myIndex] : null;
	}

	public void LaunchMoreGames()
	{
		DeviceLink mylink = null;
		foreach(DeviceLink link in MoreGamesLinks)
		{
			if(link.Platform == DeviceManager.instance.CurrentDevicePlatform)
			{
				mylink = link;
				break;
			}
		}
		// Only the first link for the current platform is used; an empty ID opens nothing.
		if(mylink != null && mylink.ID.Length > 0)
		{
			Debug.Log("Opening more games link...");
			TrackingController.controller.TrackBasicEvent("Menu_More_Games_Link");
			Application.OpenURL(mylink.ID);			
		}
	}

	private void OnRateGameCountEvent(GameEvent evt)
	{
		// Once RatedGame is 1 the counter stops; the popup opens on every RateGameEventCount-th
		// event, e.g. with 30 on the 30th, then counting restarts at 0.
		if(CryptoPlayerPrefs.GetInt("RatedGame", 0) == 0)
		{
			int counter = CryptoPlayerPrefs.GetInt("RateGameCounter", 0);
			counter ++;
			// A RateGameEventCount of 1 or less opens the popup on every event.
			if(counter >= RateGameEventCount)
			{
				counter = 0;
				RateGameOpenPopup();
			}
			CryptoPlayerPrefs.SetInt("RateGameCounter", counter);
		}
	}

	private void OnRateGameEvent(GameEvent evt)
	{
		if(CryptoPlayerPrefs.GetInt("RatedGame", 0) == 0)
		{
			// Opens the popup at once and restarts the periodic count.
			CryptoPlayerPrefs.SetInt("RateGameCounter", 0);
			RateGameOpenPopup();
		}
	}

	public void RateGameOpenPopup()
	{
		EventManager.instance.dispatchEvent(new GameEvent(GameEvent.RATE_GAME_OPEN_EVENT));
	}

	public void RateGameClosePopup()
	{
		EventManager.instance.dispatchEvent(new GameEvent(GameEvent.RATE_GAME_CLOSE_EVENT));
	}

	/// <summary>
	/// Determines if apple store is supported or android google play is supported to call this function.
	/// If neither is supported this function goes unused.
	/// </summary>
	public void RateGameNow()
	{
		RateGameClosePopup();
		// Marks the game as rated and grants the reward before the store opens, so the reward is
		// given even if no review is written.
		if(AppleStoreSupported || AndroidGooglePlaySupported)
		{
			Debug.Log("Opening rate game link...");
			CryptoPlayerPrefs.SetInt("RatedGame", 1);
			CryptoPlayerPrefs.SetInt("RateGameCounter", 0);
			PlayerController.controller.UnspentResources += PlayerController.controller.RateGameResourceReward;
			TrackingController.controller.TrackBasicEvent("Rate_Game_Link");

			var desc = new Reign.MarketingDesc();
			// Apple takes priority; its branch sets no store fields on desc.
			if(AppleStoreSupported)
			{
			}
			else if(AndroidGooglePlaySupported)
			{
				desc.Android_MarketingStore = Reign.MarketingStores.GooglePlay;
				desc.Android_GooglePlay_BundleID = AndroidGooglePlayBase64Key;
			}

			Reign.MarketingManager.OpenStoreForReview(desc);

			// Persists the added reward right after granting it.
			PlayerController.controller.Save();
		}
	}

	public void RateGameRemindLater()
	{
		RateGameClosePopup();
		// Restarts the count so the popup returns after another RateGameEventCount events.
		CryptoPlayerPrefs.SetInt("RateGameCounter", 0);
		TrackingController.controller.TrackBasicEvent("Rate_Game_Remind_Later");
	}

	public void RateGameNoThanks()
	{
		RateGameClosePopup();
		// Marks the game rated so count and rate events never open the popup again.
		CryptoPlayerPrefs.SetInt("RatedGame", 1);
		TrackingController.controller.TrackBasicEvent("Rate_Game_No_Thanks");
	}
}

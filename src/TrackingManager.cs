/*
 * Sends Unity Analytics events for installs, sessions, purchases, resource flow, player stats,
 * achievements and screen changes. The first instance created becomes the static instance and
 * survives scene loads, and any later copy destroys its own object. Start subscribes to the
 * app-loaded, resource-gained and screen-change events by method name. The SDK starts only when
 * the app-loaded event arrives and UnityAnalyticsID is non-empty. Most Track methods fill a
 * dictionary with string values and pass it to TrackEventWithParams, which forwards it to
 * UnityAnalytics.CustomEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Cloud.Analytics;

public class TrackingManager : MonoBehaviour 
{
	/// <summary>
	/// TrackResource puts each value's name into an event name, for example Inflow gives
	/// Economy_Inflow_Resource.
	/// </summary>
	public enum UserProgressState
	{
		Started,
		Completed,
		Selected,
		On,
		Off,
		Inflow,
		Balance,
		Spent
	}

	[HideInInspector] public static bool createdInstance = false;
	public static TrackingManager instance = null;
	public string UnityAnalyticsID = string.Empty;
	public bool SendSessionReportsOnClose = true;
	public bool SendSessionReportsOnPause = true;
	public string RemoveCharactersFromEvents = "`~!@#$%^&*()_-+={[}]|\\;:'\",<.>/? ";
	public bool TrackResources = true;

	private bool _isLoaded = false;
	/// <summary>
	/// Setup fills this once from RemoveCharactersFromEvents, and FormatEventString strips every
	/// character in it, so "Level 1-A" becomes "Level1A".
	/// </summary>
	private char[] _removeChars;
	
	
	public virtual void Awake()
	{
		if(!createdInstance)
		{
			DontDestroyOnLoad(this);
			instance = this;
			createdInstance = true;
			Setup();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	private void Setup()
	{
		_removeChars = RemoveCharactersFromEvents.ToCharArray();
	}
	
	// Use this for initialization
	public virtual void Start () 
	{
		_isLoaded = true;
		EventManager.instance.addEventListener(GameEvent.APP_LOADED, gameObject, "OnAppLoaded");
		EventManager.instance.addEventListener(GameEvent.RESOURCE_GAINED_EVENT, gameObject, "OnResourceGained");
		EventManager.instance.addEventListener(GameEvent.SCREEN_STATE_CHANGE, gameObject, "OnScreenStateChange");
    }

	private void OnDestroy()
	{
		EventManager.instance.removeAllEventListeners(gameObject);
	}
	
	public virtual void OnAppLoaded(GameEvent evt)
	{
		if(UnityAnalyticsID.Length > 0)
		{
			Debug.Log("Initalizing UnityAnalytics");
            // The user ID is set before StartSDK, and the install and session events follow in
            // that order.
            UnityAnalytics.SetUserId(PlayerController.controller.PlayerID);
			UnityAnalytics.StartSDK(UnityAnalyticsID);
            TrackFirstInstall();
			TrackSessionStart();
		}
		else
		{
			Debug.Log("UnityAnalyticsID not defined!");
		}
	}

	private string FormatEventString(string format)
	{
		foreach(char char_ in _removeChars)
		{
			format = format.Replace(char_.ToString(), string.Empty);
		}
		return format;
	}
	
	public virtual void TrackBasicEvent(string eventName)
	{
        UnityAnalytics.CustomEvent(eventName, null);
	}
	
	public virtual void TrackEventWithParams(string eventName, Dictionary<string, object> eventParms)
	{
        UnityAnalytics.CustomEvent(eventName, eventParms);
	}
	
	public virtual void TrackFirstInstall()
	{
		// A missing key reads as 1, so Install is sent on the first load and the stored 0
		// suppresses it afterwards.
		bool firstInstall = CryptoPlayerPrefs.GetInt("FirstInstall", 1) == 1 ? true : false;
		if(firstInstall)
		{
            var parms = new Dictionary<string, object>();
			parms.Add("client_version", AppManager.instance.versionNumber.ToString());
			parms.Add("os_version", SystemInfo.operatingSystem);
			TrackEventWithParams("Install", parms);
            CryptoPlayerPrefs.SetInt("FirstInstall", 0);
		}
	}

	public virtual void TrackSessionStart()
	{
        var parms = new Dictionary<string, object>();
        parms.Add("client_version", AppManager.instance.versionNumber.ToString());
		parms.Add("os_version", SystemInfo.operatingSystem);
        TrackEventWithParams("Session", parms);
		// Besides the Session event, each session start also reports the current unspent balance
		// and sends a User_Status event.
		TrackResource(PlayerController.controller.UnspentResources, UserProgressState.Balance);
		TrackPlayerStats();
	}

    /// <summary>
    /// The body is empty here, so OnApplicationQuit sends nothing unless a subclass overrides this
    /// method.
    /// </summary>
    public virtual void TrackSessionEnd()
	{

	}

    public virtual void OnApplicationQuit()
    {
        TrackSessionEnd();
    }

    public virtual void TrackInAppPurchase(string productIdentifier, float price, string currency, string receipt, string signature)
    {
        UnityAnalytics.Transaction(productIdentifier, (decimal)price, currency, receipt, signature);
    }
	
	public virtual void TrackPurchase(string name, int resourceCost)
	{
        var parms = new Dictionary<string, object>();
        parms.Add("resourcecost", resourceCost.ToString());
        TrackEventWithParams("Purchase_" + name, parms);
	}

	public virtual void TrackResource(int amount, UserProgressState state)
	{
		if(TrackResources)
		{
            var parms = new Dictionary<string, object>();
            parms.Add("amount", amount.ToString());
            TrackEventWithParams("Economy_" + state.ToString() + "_Resource", parms);
		}
	}

	public virtual void OnResourceGained(GameEvent evt)
	{
		if(TrackResources)
		{
			// The argument must be a boxed int, because unboxing any other numeric type throws
			// InvalidCastException.
			int amount = (int)evt.arguments["amount"];
			TrackResource(amount, UserProgressState.Inflow);
		}
	}
	
	public virtual void TrackPlayerStats(Dictionary<string, string> addedParms = null)
	{
        var parms = new Dictionary<string, object>();
        parms.Add("resourceearned", PlayerController.controller.EarnedResources.ToString());
		if(addedParms != null)
		{
			// These keys are added after resourceearned, so an extra parameter with that name
			// makes Dictionary.Add throw ArgumentException.
			foreach(string key in addedParms.Keys)
			{
				parms.Add(key, addedParms[key].ToString());
			}
		}
        TrackEventWithParams("User_Status", parms);
	}
	
	public virtual void TrackAchievementProgress(string achievementId, int progress)
	{
        var parms = new Dictionary<string, object>();
        parms.Add("achievementid", achievementId);
        parms.Add("progress", progress.ToString());
        TrackEventWithParams("User_Milestone_Achievement", parms);
	}
	
	public virtual void OnScreenStateChange(GameEvent evt)
	{
        var parms = new Dictionary<string, object>();
        // The screen state is read from AppManager, not from the event's arguments.
        parms.Add("screen", AppManager.instance.currentScreenState.ToString());
        TrackEventWithParams("Screen_Change", parms);
	}
}

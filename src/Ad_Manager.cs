/*
 * Initializes Unity Ads once the app reports it has loaded, using the UnityAdsID entry for the
 * current device platform, and shows default or reward ads from that entry's zones. Start waits
 * for the APP_LOADED event unless AppManager has already set appLoaded, and OnAppLoaded then picks
 * the platform entry and calls Advertisement.Initialize. ShowAd and ShowRewardAd return whether
 * their zone is ready, and their result callbacks turn outcomes into game events. In the editor,
 * time and the soundtrack are paused while an ad plays and restored afterwards.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;

/// <summary>
/// Unity Ads game ID for one platform, with the zone IDs used for default and reward ads.
/// </summary>
[Serializable]
public class UnityAdsID
{
    public DeviceManager.DevicePlatform Platform;
    public string ID = string.Empty;
    public string DefaultAdZoneID = string.Empty;
    public string RewardAdZoneID = string.Empty;
}

public class AdsManager : MonoBehaviour
{
	[HideInInspector]
	public static bool createdInstance = false;
    
    public Advertisement.DebugLevel DebugLevel;
	
	public UnityAdsID[] UnityAdsIDs;
    
    public bool TestMode = true;
    
    public bool AllowPrecache = true;

    /// <summary>
    /// Entry chosen in OnAppLoaded; it is null until then, which makes both Show methods report not
    /// ready.
    /// </summary>
    private UnityAdsID _currentAdsIds;
    
    /// <summary>
    /// Time.timeScale saved by EditorPauseApp so that EditorUnPauseApp can restore it.
    /// </summary>
    private float _timeScale = 1;

	// Singleton Setup Start--------------------------------------------------------------------
	public static AdsManager instance = null;

	void Awake()
	{
		if(!createdInstance)
		{
			DontDestroyOnLoad(this);
			instance = this;
			createdInstance = true;
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
    
    void Start()
    {
        // If AppManager has already finished loading, APP_LOADED has already been sent, so
        // initialization runs at once.
        if(AppManager.instance == null || !AppManager.instance.appLoaded)
        {
            EventManager.instance.addEventListener(GameEvent.APP_LOADED, gameObject, "OnAppLoaded");
        }
        else
        {
            OnAppLoaded(null);
        }
    }

    void OnDestroy()
    {
        EventManager.instance.removeAllEventListeners(gameObject);
    }

    void OnAppLoaded(GameEvent evt)
    {
        if(Advertisement.isSupported)
        {
            // A Release build turns TestMode off regardless of the Inspector setting.
            if(AppManager.instance.versionType == AppManager.AppVersionType.Release)
            {
                TestMode = false;
            }

            _currentAdsIds = GetCurrentPlatformID();

            // An entry with an empty game ID skips initialization.
            if(_currentAdsIds != null && _currentAdsIds.ID.Length > 0)
            {
                Advertisement.allowPrecache = AllowPrecache;
                Advertisement.debugLevel = DebugLevel;
                Advertisement.Initialize (_currentAdsIds.ID, TestMode);
                Debug.Log("Initialize UnityAds");
            }
            else
            {
                Debug.Log("No UnityAdsID set for "+DeviceManager.instance.CurrentDevicePlatform);
            }
        }
        else
        {
            Debug.Log("UnityAds not supported on "+DeviceManager.instance.CurrentDevicePlatform);
        }
    }
    
    /// <summary>
    /// Starts from the first entry as a fallback and keeps the last entry whose platform matches,
    /// so the first entry is used when none match. An empty UnityAdsIDs array throws.
    /// </summary>
    private UnityAdsID GetCurrentPlatformID()
    {
        UnityAdsID platformID = UnityAdsIDs[0];
        for(int i = 0; i < UnityAdsIDs.Length; i++)
        {
            if(UnityAdsIDs[i].Platform == DeviceManager.instance.CurrentDevicePlatform)
            {
                platformID = UnityAdsIDs[i];
            }
        }
        return platformID;
    }

    /// <summary>
    /// Only in the editor: stores the current time scale, freezes time and pauses the soundtrack
    /// while the ad plays.
    /// </summary>
    private void EditorPauseApp()
    {
        if(Application.isEditor)
        {
            _timeScale = Time.timeScale;
            Time.timeScale = 0;
            SoundManager.instance.soundTrackAudioSource.Pause();
        }
    }

    private void EditorUnPauseApp()
    {
        if(Application.isEditor)
        {
            Time.timeScale = _timeScale;
            SoundManager.instance.soundTrackAudioSource.Play();
        }
    }
	
	/// <summary>
	/// Returns whether the zone is ready even if no ad is shown because one is already playing.
	/// Before OnAppLoaded has set _currentAdsIds, or where ads are unsupported, no zone is ready.
	/// </summary>
	public bool ShowAd()
	{
        bool showLoaded = _currentAdsIds != null && Advertisement.isReady(_currentAdsIds.DefaultAdZoneID);
        if(showLoaded)
        {
            if(!Advertisement.isShowing)
            {
                EditorPauseApp();
                
                Debug.Log("Showing Ad...");
                
                ShowOptions showOptions = new ShowOptions();
                showOptions.resultCallback = OnShowAddDone;
                Advertisement.Show(_currentAdsIds.DefaultAdZoneID, showOptions);
            }
        }
		
		return showLoaded;
	}	
	
	/// <summary>
	/// Skipped and Finished both raise SHOW_AD_DONE_EVENT; Failed only logs, so no listener hears
	/// of it.
	/// </summary>
	void OnShowAddDone(ShowResult results)
	{
        EditorUnPauseApp();
        
		switch(results)
        {                
            case ShowResult.Skipped:
            
                Debug.Log("Skipped Ad!");
            
                EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SHOW_AD_DONE_EVENT));
            
            break;
            
            case ShowResult.Finished:
            
                Debug.Log("Finished Ad!");
            
                EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SHOW_AD_DONE_EVENT));
            
            break;
            
            case ShowResult.Failed:
            
                Debug.Log("Ad failed to load!");
            
            break;
        }
	}	
	
	public bool ShowRewardAd()
	{		
        bool showLoaded = _currentAdsIds != null && Advertisement.isReady(_currentAdsIds.RewardAdZoneID);
        if(showLoaded)
        {            
            if(!Advertisement.isShowing)
            {
                EditorPauseApp();
                
                Debug.Log("Showing Reward Ad...");
                
                ShowOptions showOptions = new ShowOptions();
                showOptions.resultCallback = OnShowRewardAddDone;
                Advertisement.Show(_currentAdsIds.RewardAdZoneID, showOptions);
            }
        }
        
		return showLoaded;
	}	
	
	/// <summary>
	/// Only a finished reward ad raises SHOW_REWARD_AD_DONE_EVENT and is tracked; a skipped one
	/// grants nothing.
	/// </summary>
	void OnShowRewardAddDone(ShowResult results)
	{
        EditorUnPauseApp();
        
		switch(results)
        {                
            case ShowResult.Skipped:
            
                Debug.Log("Skipped Reward Ad!");
            
            break;
            
            case ShowResult.Finished:
            
                Debug.Log("Finished Reward Ad!");
            
                EventManager.instance.dispatchEvent(new GameEvent(GameEvent.SHOW_REWARD_AD_DONE_EVENT));

                TrackingController.controller.TrackBasicEvent("Reward_Ad_Watched");
            
            break;
            
            case ShowResult.Failed:
            
                Debug.Log("Reward Ad failed to load!");
            
            break;
        }
	}
}

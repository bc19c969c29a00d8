/*
 * Keeps one instance alive across scenes and stores each progress value in CryptoPlayerPrefs under
 * a key made of the PlayerID and a suffix. Nothing is read until Load runs. Load fills the fields
 * and hands on to OnLoadDone, which grants any daily bonus, saves and announces the load. Save
 * writes only while IsLoaded is set, so a pause or quit before Load, or during Wipe, stores
 * nothing.
 */
using System;
using UnityEngine;

// Saved progress (credits, ads, daily bonus) under a PlayerID made once and kept.
public class PlayerManager : MonoBehaviour
{
	[HideInInspector] public static bool createdInstance = false;
	public static PlayerManager instance = null;

	[Header("Rewards:")]
	public int RateGameResourceReward = 10;
	public int BonusResourceForPlayingDaily = 5;
	public int AdWatchResourceReward = 5;
	public int StartingResources = 25;

	[Header("Ads:")]
	public bool ShowRewardAds = true;
	public int PlaysBetweenAds = 3;

	[HideInInspector] public string PlayerID = string.Empty;
	[HideInInspector] public bool IsLoaded = false;
	[HideInInspector] public bool IsNewPlayer = false;
	[HideInInspector] public int EarnedResources;
	[HideInInspector] public bool ShowAds = true;
	[HideInInspector] public int PlaysSinceAd;

	public Action onResourceChange;

	private int _unspentResources;
	private bool _firstLoadDone = false;

	// A rise adds to EarnedResources and sends RESOURCE_GAINED_EVENT with it under "amount".
	public int UnspentResources
	{
		get { return _unspentResources; }
		set
		{
			// This runs synchronously. With a balance of 25, setting 30 adds 5 and dispatches the
			// event before onResourceChange runs, while setting 20 adds nothing but still calls
			// onResourceChange.
			int gained = value - _unspentResources;
			_unspentResources = value;
			if(gained > 0)
			{
				EarnedResources += gained;
				GameEvent evt = new GameEvent(GameEvent.RESOURCE_GAINED_EVENT);
				evt.arguments["amount"] = gained;
				EventManager.instance.dispatchEvent(evt);
			}
			if(onResourceChange != null)
			{
				onResourceChange();
			}
		}
	}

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
			Destroy(gameObject);
		}
	}

	public virtual void Start()
	{
		EventManager.instance.addEventListener(GameEvent.SHOW_REWARD_AD_DONE_EVENT, gameObject, "OnShowRewardAdDone");
	}

	public virtual void OnDestroy()
	{
		EventManager.instance.removeAllEventListeners(gameObject);
	}

	private void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			Save();
		}
	}

	private void OnApplicationQuit()
	{
		Save();
	}

	public virtual void Load()
	{
		PlayerID = CryptoPlayerPrefs.GetString("PlayerID", string.Empty);
		if(PlayerID.Length == 0)
		{
			PlayerID = Guid.NewGuid().ToString("N");
			CryptoPlayerPrefs.SetString("PlayerID", PlayerID);
		}
		IsNewPlayer = !CryptoPlayerPrefs.HasKey(PlayerID + "_UnspentResources");
		// This sets the field, not the property, so a loaded balance is not counted as earned and
		// sends no event.
		_unspentResources = CryptoPlayerPrefs.GetInt(PlayerID + "_UnspentResources", StartingResources);
		EarnedResources = CryptoPlayerPrefs.GetInt(PlayerID + "_EarnedResources", 0);
		ShowAds = BoolFromInt(CryptoPlayerPrefs.GetInt(PlayerID + "_ShowAds", 1));
		PlaysSinceAd = CryptoPlayerPrefs.GetInt(PlayerID + "_PlaysSinceAd", 0);
		OnLoadDone();
	}

	// Daily bonus when the saved last day played is an earlier day; PLAYER_PROGRESS_FIRST_LOAD once.
	public virtual void OnLoadDone()
	{
		IsLoaded = true;
		if(onResourceChange != null)
		{
			onResourceChange();
		}
		// Today() counts whole local days since year 1. With no saved day the default is today, so
		// a first run gets no bonus. A saved day of 100 against today's 101 grants it, and the
		// Save below stores 101, so a second load that day grants nothing.
		if(CryptoPlayerPrefs.GetInt(PlayerID + "_LastDayPlayed", Today()) < Today())
		{
			UnspentResources += BonusResourceForPlayingDaily;
			EventManager.instance.dispatchEvent(new GameEvent(GameEvent.DAILY_BONUS_EVENT));
		}
		Save();
		// The flag is not saved, so each run sends this event at most once, and the Load inside
		// Wipe does not send it again.
		if(!_firstLoadDone)
		{
			_firstLoadDone = true;
			EventManager.instance.dispatchEvent(new GameEvent(GameEvent.PLAYER_PROGRESS_FIRST_LOAD));
		}
	}

	public virtual void Save()
	{
		if(IsLoaded)
		{
			CryptoPlayerPrefs.SetInt(PlayerID + "_UnspentResources", UnspentResources);
			CryptoPlayerPrefs.SetInt(PlayerID + "_EarnedResources", EarnedResources);
			CryptoPlayerPrefs.SetInt(PlayerID + "_ShowAds", BoolToInt(ShowAds));
			CryptoPlayerPrefs.SetInt(PlayerID + "_PlaysSinceAd", PlaysSinceAd);
			CryptoPlayerPrefs.SetInt(PlayerID + "_LastDayPlayed", Today());
			CryptoPlayerPrefs.Save();
		}
	}

	// Deletes all saved data, keeping the PlayerID, and loads the progress again.
	public void Wipe()
	{
		// PlayerID is still in the field when DeleteAll runs, so OnPostWipe can write it back.
		// Load then finds no balance, sets IsNewPlayer and starts from StartingResources.
		// DeleteAll clears every key, including the mute and notification settings that other
		// managers keep.
		OnPreWipe();
		CryptoPlayerPrefs.DeleteAll();
		OnPostWipe();
		Load();
	}

	public virtual void OnPreWipe()
	{
		IsLoaded = false;
	}

	public virtual void OnPostWipe()
	{
		CryptoPlayerPrefs.SetString("PlayerID", PlayerID);
	}

	public bool HaveEnoughResources(int amount)
	{
		return UnspentResources >= amount;
	}

	// True once ads are on and PlaysBetweenAds plays have passed; the count then starts again.
	public bool ShouldPlayAd()
	{
		// Nothing here raises PlaysSinceAd, and the reset to 0 is stored only by the next Save.
		if(ShowAds && PlaysSinceAd >= PlaysBetweenAds)
		{
			PlaysSinceAd = 0;
			return true;
		}
		return false;
	}

	private void OnShowRewardAdDone(GameEvent evt)
	{
		UnspentResources += AdWatchResourceReward;
		Save();
		EventManager.instance.dispatchEvent(new GameEvent(GameEvent.REWARD_AD_REWARDED_EVENT));
	}

	public int BoolToInt(bool value)
	{
		return value ? 1 : 0;
	}

	public bool BoolFromInt(int value)
	{
		return value != 0;
	}

	private int Today()
	{
		return (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
	}
}

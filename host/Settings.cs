/*
 * Supplies the data a scene file would hold for the game's long-lived managers, abilities,
 * difficulties and per-device screen sizing. Managers creates each manager with Build.Make, which
 * fills its unset fields. It then overwrites the fields that need real values: audio clips, store
 * items, achievements, leaderboards, and the game's colours and ability tables. The level and game
 * scene builders call Layouts, Difficulties, CameraSizes, BackgroundSizes and BackgroundColors on
 * their own when they build.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Build;

// The game's settings, scene data for the managers and the levels.
public static class Settings
{
	/// <summary>
	/// Layer index for orbs. GameManager's mask below is 1 &lt;&lt; 8 = 256, which selects only
	/// this layer.
	/// </summary>
	public const int OrbLayer = 8;

	// Per level: the vortexes' x positions, then the spawners' x positions.
	public static readonly float[][][] Layouts =
	{
		new[] { new[] { -3.5f, 0f, 3.5f }, new[] { -2f, 2f } },
		new[] { new[] { -3.5f, 0f, 3.5f }, new[] { -3.5f, 0f, 3.5f } },
		new[] { new[] { -4.2f, -1.4f, 1.4f, 4.2f }, new[] { -3f, 0f, 3f } },
		new[] { new[] { -4.5f, -2.25f, 0f, 2.25f, 4.5f }, new[] { -4f, -1.3f, 1.3f, 4f } },
	};

	public static void Managers()
	{
		DeviceManager device = Make<DeviceManager>("DeviceManager");
		device.deviceSettings = new[]
		{
			new DeviceSetting { platform = DeviceManager.DevicePlatform.Mobile_Android, sizes = AllSizes(), qualityLevel = 3 },
			new DeviceSetting { platform = DeviceManager.DevicePlatform.Mobile_iOS, sizes = AllSizes(), qualityLevel = 3 },
		};
		AppManager app = Make<AppManager>("AppManager");
		app.AppName = "Orb Sorter";
		app.versionType = AppManager.AppVersionType.Release;
		app.testForInternetAddress = "127.0.0.1";

		DataController data = Make<DataController>("DataController");
		// The language file is read from a Resources folder beside the host's binary; if it is
		// missing, the read throws and the remaining managers are not made.
		string xml = File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "English.xml"));
		data.LanguageDataFiles = new[] { new LanguageDataFile { Name = "English", InterfaceXMLFile = new TextAsset(xml), DefaultLanguage = true } };

		Make<PlayerController>("PlayerController");
		Game(Make<GameManager>("GameManager"));

		SoundController sound = Make<SoundController>("SoundController");
		sound.SoundTracks = new[] { Clip("Soundtrack_1", 150), Clip("Soundtrack_2", 180) };
		// The soundtrack source, made as a child by Fill, is set to loop.
		sound.soundTrackAudioSource.loop = true;
		foreach (FieldInfo f in typeof(SoundController).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
		{
			// Every AudioClip field gets a silent clip named after the field without "Sound".
			// Fields ending in GameSound, and TryAgainSound, get 2 seconds and the rest 0.4, so
			// TryAgainSound becomes a 2-second clip named TryAgain.
			f.SetValue(sound, Clip(f.Name.Replace("Sound", string.Empty), f.Name.EndsWith("GameSound") || f.Name == "TryAgainSound" ? 2f : 0.4f));
		}

		StoreController store = Make<StoreController>("StoreController");
		store.AppleStoreSupported = false;
		// Only the largest pack removes ads, and Item makes it non-consumable; the other two are
		// consumable.
		store.StoreItems = new[]
		{
			Item("credits_500", 0.99f, 500, false),
			Item("credits_1500", 2.99f, 1500, false),
			Item("credits_5000_noads", 4.99f, 5000, true),
		};
		store.MoreGamesLinks = new[]
		{
			new DeviceLink { Platform = DeviceManager.DevicePlatform.Mobile_Android, ID = "https://play.google.com/store/apps/developer?id=Orb+Sorter" },
			new DeviceLink { Platform = DeviceManager.DevicePlatform.Mobile_iOS, ID = "https://apps.apple.com/developer/orb-sorter" },
		};

		AdsManager ads = Make<AdsManager>("AdsManager");
		ads.UnityAdsIDs = new[]
		{
			new UnityAdsID { Platform = DeviceManager.DevicePlatform.Mobile_Android, ID = "1000001", DefaultAdZoneID = "defaultZone", RewardAdZoneID = "rewardedVideoZone" },
			new UnityAdsID { Platform = DeviceManager.DevicePlatform.Mobile_iOS, ID = "1000002", DefaultAdZoneID = "defaultZone", RewardAdZoneID = "rewardedVideoZone" },
		};

		AchievementController achievements = Make<AchievementController>("AchievementController");
		// One achievement per enum name; a goal above 1 marks it incremental. CashOut needs 1000
		// and is incremental, while Training needs 1 and is not.
		achievements.Achievements = Enum.GetNames(typeof(AchievementController.AchievementId)).Select(id => new LocalAchievement
		{
			Id = id, iOS_ID = "ios_" + id.ToLower(), Android_ID = "android_" + id.ToLower(), IsIncremental = AchievementGoal(id) > 1, CompletedCount = AchievementGoal(id),
		}).ToArray();
		// Two groups, timed and survival, each holding one board per level from 0 to 3; both sort
		// descending.
		achievements.Leaderboards = new[] { Board("timed", Reign.LeaderboardSortOrders.Descending, Reign.LeaderboardScoreFormats.Numerical), Board("survival", Reign.LeaderboardSortOrders.Descending, Reign.LeaderboardScoreFormats.Time) };

		Make<TrackingController>("TrackingController").UnityAnalyticsID = "orb-sorter-analytics";
		Make<NotificationController>("NotificationController");
	}

	static DeviceManager.DeviceSize[] AllSizes()
	{
		return (DeviceManager.DeviceSize[])Enum.GetValues(typeof(DeviceManager.DeviceSize));
	}

	static AudioClip Clip(string name, float seconds)
	{
		// A silent mono clip at 44100 Hz with seconds × 44100 samples, so 0.4 s gives 17640
		// samples and 150 s gives 6615000.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	static StoreItem Item(string id, float price, int credits, bool noAds)
	{
		return new StoreItem { iOS_ID = "ios." + id, Android_ID = "android." + id, Currency = price, ResourceAmount = credits, NoAds = noAds, Type = noAds ? Reign.InAppPurchaseTypes.NonConsumable : Reign.InAppPurchaseTypes.Consumable };
	}

	static int AchievementGoal(string id)
	{
		switch (id)
		{
			case "Training": return 1;
			case "Beginner": case "Expert": case "Insane": return 10;
			case "SpareChange": return 100;
			case "CashOut": return 1000;
			case "Payday": return 10000;
			case "Completionist": return 72;
			case "Jackpot": return 15000;
			case "Boosted": return 12;
			case "Survivor": return 300;
			case "Darkknight": return 10;
			// Names not listed fall back to a goal of 50.
			default: return 50;
		}
	}

	static LocalLeaderboardGroup Board(string mode, Reign.LeaderboardSortOrders order, Reign.LeaderboardScoreFormats format)
	{
		return new LocalLeaderboardGroup
		{
			LeaderboardOrder = order, LeaderboardFormat = format,
			Leaderboards = Enumerable.Range(0, 4).Select(i => new LocalLeaderboard { Id = mode + "_level_" + i, iOS_ID = "ios_" + mode + "_" + i, Android_ID = "android_" + mode + "_" + i }).ToArray(),
		};
	}

	static void Game(GameManager gm)
	{
		gm.OrbsLayerMask = 1 << OrbLayer;
		Color[] orbColors = { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.3f), new Color(0.2f, 0.4f, 0.95f), new Color(0.95f, 0.85f, 0.2f), new Color(0.6f, 0.3f, 0.85f) };
		// Orb types are numbered from 1, so the five colours go to types 1 to 5 and value 0 gets
		// none.
		gm.OrbColors = orbColors.Select((c, i) => new OrbColor { Type = (Orb.OrbType)(i + 1), SetColor = c }).ToArray();
		Color[] rareness = { Color.white, new Color(0.3f, 0.6f, 1f), new Color(0.7f, 0.3f, 0.9f), new Color(1f, 0.6f, 0.1f) };
		// Rareness values 0 to 3 take these colours in array order.
		gm.AbilityRarenessColors = rareness.Select((c, i) => new AbilityRarenessColor { Rareness = (Ability.AbilityRareness)i, SetColor = c }).ToArray();
		// Levels 0 and 1 start unlocked and levels 2 and 3 locked; each tracks completion for
		// three difficulties.
		gm.Levels = Enumerable.Range(0, 4).Select(i => new LevelSetting { Locked = i >= 2, DifficultyCompleted = new bool[3] }).ToArray();
		// Unlock cost doubles with each rareness: 25, 50, 100, 200.
		gm.AbilityUnlockCostSettings = new[] { 25, 50, 100, 200 }.Select((c, i) => new AbilityUnlockCost { Rareness = (Ability.AbilityRareness)i, UnlockCost = c }).ToArray();
		gm.ActiveAbilities = new[]
		{
			Active(Ability.AbilityActiveKind.Bonus, true, 2, 3, 4, 5),
			Active(Ability.AbilityActiveKind.Increase, false, 1, 2, 3, 4),
			Active(Ability.AbilityActiveKind.Attract, false, 1, 2, 3, 4),
			Active(Ability.AbilityActiveKind.ReduceCooldown, false, 1, 2, 3, 4),
			Active(Ability.AbilityActiveKind.Multiplier, false, 2, 3, 4, 5),
			Active(Ability.AbilityActiveKind.Shield, false, 10, 20, 30, 40),
		};
		gm.PlayerAbilities = new[]
		{
			Player(Ability.AbilityPlayerKind.Electric, 2, 3, 4, 5),
			Player(Ability.AbilityPlayerKind.Replicator, 3, 4, 5, 6),
			Player(Ability.AbilityPlayerKind.Magnet, 3, 4, 5, 6),
			Player(Ability.AbilityPlayerKind.Wipe, 3, 4, 5, 6),
			Player(Ability.AbilityPlayerKind.Vortex, 3, 4, 5, 6),
			Player(Ability.AbilityPlayerKind.Bomb, 2, 3, 4, 5),
		};
		gm.RareAbilities = new[]
		{
			Rare(Ability.AbilityRareKind.Slow, 5, 6, 7, 8),
			Rare(Ability.AbilityRareKind.GroupBonus, 2, 3, 4, 5),
			Rare(Ability.AbilityRareKind.Jackpot, 1000, 2500, 5000, 10000),
			Rare(Ability.AbilityRareKind.NoCooldown, 5, 6, 7, 8),
			Rare(Ability.AbilityRareKind.Life, 20, 30, 40, 50),
			Rare(Ability.AbilityRareKind.Invincible, 5, 6, 7, 8),
		};
		// Dark orb types 1 to 5, each with its lower-cased name as id. DarkBomb is worth 3 and the
		// others 5, and only DarkGroup follows a dragged group.
		gm.DarkOrbs = Enumerable.Range(1, 5).Select(i => (DarkOrb.DarkOrbType)i).Select(t => new DarkOrb
		{
			StringID = t.ToString().ToLower(), Type = t, Icon = Icon(t.ToString().ToLower()), Value = t == DarkOrb.DarkOrbType.DarkBomb ? 3 : 5, FollowGroupOnDrag = t == DarkOrb.DarkOrbType.DarkGroup,
		}).ToArray();
		gm.RareSpawnColor = Color.white;
		gm.DarkOrbColor = new Color(0.1f, 0.1f, 0.1f);
	}

	static Ability NewAbility(string id, bool colour, int[] values)
	{
		// Value i belongs to rareness i and only the first is unlocked. A colour ability also ties
		// value i to orb type i+1, so Bonus's value 4 at index 2 goes with rareness 2 and orb type
		// 3.
		return new Ability
		{
			StringID = id, OrbColorAbility = colour, Icon = Icon(id),
			Values = values.Select((v, i) => new AbilityValue { Rareness = (Ability.AbilityRareness)i, OrbType = colour ? (Orb.OrbType)(i + 1) : Orb.OrbType.None, Value = v, IsLocked = i > 0 }).ToArray(),
		};
	}

	static Sprite Icon(string id)
	{
		// Every icon is a 128 by 128 sprite with no texture and a centred pivot; only its name
		// differs.
		Sprite s = Sprite.Create(null, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
		s.name = "icon_" + id;
		return s;
	}

	static Ability Active(Ability.AbilityActiveKind kind, bool colour, params int[] values)
	{
		Ability a = NewAbility(kind.ToString().ToLower(), colour, values);
		a.ActiveKind = kind;
		return a;
	}

	static Ability Player(Ability.AbilityPlayerKind kind, params int[] values)
	{
		// Among player abilities, only Vortex is a colour ability.
		Ability a = NewAbility(kind.ToString().ToLower(), kind == Ability.AbilityPlayerKind.Vortex, values);
		a.PlayerKind = kind;
		return a;
	}

	static Ability Rare(Ability.AbilityRareKind kind, params int[] values)
	{
		Ability a = NewAbility(kind.ToString().ToLower(), false, values);
		a.RareKind = kind;
		return a;
	}

	public static LevelSettings[] Difficulties(int level)
	{
		// The base speed rises by 0.1 per level. Level 3 starts at 1.3, so Expert starts at 1.69
		// and Insane at 2.08.
		float s = 1 + level * 0.1f;
		// Difficulties 0 to 2 in order; each harder one spawns closer together, speeds up faster
		// and gives a longer timed game.
		return new[]
		{
			new LevelSettings { Difficulty = (GameManager.LevelDifficulty)0, StartSpeed = s, SpeedIncrease = 0.01f, SpawnRateSpacing = 3f, UpdateRate = 2f, RareSpawnRate = new Vector2(15, 30), DarkOrbSpawnRate = new Vector2(20, 40), TimedTime = 120 },
			new LevelSettings { Difficulty = (GameManager.LevelDifficulty)1, StartSpeed = s * 1.3f, SpeedIncrease = 0.02f, SpawnRateSpacing = 2.5f, UpdateRate = 1.5f, RareSpawnRate = new Vector2(15, 30), DarkOrbSpawnRate = new Vector2(15, 30), TimedTime = 150 },
			new LevelSettings { Difficulty = (GameManager.LevelDifficulty)2, StartSpeed = s * 1.6f, SpeedIncrease = 0.03f, SpawnRateSpacing = 2f, UpdateRate = 1f, RareSpawnRate = new Vector2(10, 20), DarkOrbSpawnRate = new Vector2(10, 20), TimedTime = 180 },
		};
	}

	/// <summary>
	/// Wide covers the 3:4 and 2:3 sizes and Narrow the 10:16 and 9:16 ones; camera and background
	/// sizing both select by these groups.
	/// </summary>
	static readonly DeviceManager.DeviceSize[] Wide = { DeviceManager.DeviceSize.Ratio_3x4, DeviceManager.DeviceSize.Ratio_2x3 };
	static readonly DeviceManager.DeviceSize[] Narrow = { DeviceManager.DeviceSize.Ratio_10x16, DeviceManager.DeviceSize.Ratio_9x16 };

	public static CameraOrientationSettings[] CameraSizes()
	{
		// The portrait orthographic size is 8 on wide screens and 10 on narrow ones; landscape is
		// 6 for both.
		return new[]
		{
			new CameraOrientationSettings { deviceSizes = Wide, portraitSettings = new CameraSettings { changeOrthographicSize = true, orthographicSize = 8 }, landscapeSettings = new CameraSettings { changeOrthographicSize = true, orthographicSize = 6 } },
			new CameraOrientationSettings { deviceSizes = Narrow, portraitSettings = new CameraSettings { changeOrthographicSize = true, orthographicSize = 10 }, landscapeSettings = new CameraSettings { changeOrthographicSize = true, orthographicSize = 6 } },
		};
	}

	public static TransformSettings[] BackgroundSizes()
	{
		// The background scales to 14 by 16 on wide screens and to 12 by 20 on narrow ones.
		return new[]
		{
			new TransformSettings { deviceSizes = Wide, changeScale = true, scale = new Vector3(14, 16, 1) },
			new TransformSettings { deviceSizes = Narrow, changeScale = true, scale = new Vector3(12, 20, 1) },
		};
	}

	public static Color[] BackgroundColors()
	{
		return new[] { new Color(0.2f, 0.1f, 0.3f), new Color(0.1f, 0.2f, 0.3f), new Color(0.1f, 0.3f, 0.2f) };
	}
}

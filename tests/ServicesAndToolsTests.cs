/*
 * Drives the game through HostRun scripts of wait, call, set, show, touch and key commands, then
 * checks the printed log with literal counts and regular expressions. Several tests reuse one save
 * directory from HostRun.NewSave across runs, so a later run checks what an earlier one stored.
 * The nested Rules class instead starts the engine in-process and calls the achievement and
 * UIAlign code directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 13-15 and 17-20 (achievements and leaderboards, tracking, notifications, the internet check, the crash e-mail,
// the editor tools and the touch samples) and the rules they rest on.
public class ServicesAndToolsTests
{
	/// <summary>
	/// Shared prefix that dismisses the first popup, marks training as done, picks level 1 and
	/// enters the game. Its waits add up to 10 seconds before the caller's own commands run.
	/// </summary>
	const string ToLevel1 = "wait 3; call Popup Cancel; set PlayerController NewPlayerTraining false; call MenuManager SelectLevelThumb 1; call MenuManager ShowSelectAbilitySection false; wait 2; call MenuManager GoToGame; wait 5; ";

	/// <summary>
	/// Counts literal, non-overlapping occurrences. Regex.Escape keeps characters such as '.' or
	/// '(' in the part from acting as pattern syntax.
	/// </summary>
	static int Count(string text, string part)
	{
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	[Fact]
	public void Job13_AchievementProgressCompletionLevelScorePagesAndReset()
	{
		// Huge starting health and an accuracy target of -1 carry the player through the
		// 305-second wait, which the expected Survivor line reads as 300/300. Health of 10 out of
		// 30 then plays on for 200 seconds before the leaderboard and achievement pages are
		// printed.
		string o = HostRun.Run(ToLevel1 + "call UIButtonGroup SelectButton 1; set LevelManager StartingHealth 1000000; call LevelManager ReadyToPlay; set LevelManager PercentAccuracyToComplete -1; wait 305; "
			+ "set LevelManager StartingHealth 30; set LevelManager CurrentHealth 10; wait 200; call LevelManager ShowLevelsLeaderboard; call AchievementController ShowNativeAchievmentPopup; "
			+ "call AchievementController ResetAllAchievements; wait 1; call AchievementController ShowNativeAchievmentPopup; wait 1");
		foreach (string e in new[] { "Survivor achievement completed = True : 300/300", "event User_Milestone_Achievement achievementid=Survivor progress=300", "Level completed : True", "Reporting Achievement progress : Beginner : 0.1%" })
		{
			Assert.Contains(e, o);
		}
		// The text after 'for' is left open; only the leaderboard id and a numeric score are
		// pinned.
		Assert.Matches(@"Scores page survival_level_1 for \S+: \d+", o);
		Assert.Matches(@"Achievements page for \S+: .*Beginner=0\.1 .*Survivor=1 ", o);
		// Searching only after the reset message makes this match the page from the second popup
		// call, not the first one, where Survivor is 1.
		Assert.Matches(@"Achievements page for \S+: Training=0 Beginner=0 .*Survivor=0 ", o.Substring(o.IndexOf("All achievements reset!")));
	}

	[Fact]
	public void Job14_InstallSessionResourcesPurchaseAndScreensSentToAnalytics()
	{
		string save = HostRun.NewSave();
		// Expected balance trace: 25 at start, +100 from the reward ad, -50 for the unlock, so the
		// next session on this save reports 75.
		string a = HostRun.Run("wait 3; call Popup Cancel; set PlayerController AdWatchResourceReward 100; call MenuManager SelectStoreSection; call MenuManager ShowRewardAd; wait 2; call MenuManager SelectUpgradesSection; wait 1; call UpgradeAbilityCard#1 Unlock; wait 1", save);
		foreach (string e in new[] { "Install client_version=1", "Session client_version=1", "Economy_Balance_Resource amount=25", "Screen_Change screen=Store", "Economy_Inflow_Resource amount=100",
			"Reward_Ad_Watched", "Screen_Change screen=Upgrades", "Purchase_Rare Green bonus : 3 resourcecost=50" })
		{
			Assert.Contains("Analytics: event " + e, a);
		}
		// Same save, so the install event must not repeat, and the balance and earned totals come
		// from what the first run stored.
		string b = HostRun.Run("wait 3", save);
		Assert.DoesNotContain("event Install", b);
		Assert.Contains("Analytics: event Economy_Balance_Resource amount=75", b);
		Assert.Contains("Analytics: event User_Status resourceearned=100", b);
	}

	[Fact]
	public void Job15_ThreeRemindersWhenAllowedNoneWhenNot()
	{
		string save = HostRun.NewSave();
		// {0} receives the value for Toggle#2. OnChangeOptions runs before the panel is hidden.
		string off = "call MenuManager ShowOptions; set Toggle#2 isOn {0}; call MenuManager OnChangeOptions; call MenuManager HideOptions; wait 1";
		string a = HostRun.Run("wait 2; call Popup Cancel; " + string.Format(off, "false"), save);
		Assert.Equal(3, Count(a, "Notification scheduled for "));
		Assert.Matches(@"scheduled for [\d-]+ [\d:]+: Orb Sorter - Your orbs are waiting", a);
		Assert.Contains("Notifications cancelled: 3", a);
		// With the toggle stored as off, a fresh launch on the same save schedules nothing.
		string b = HostRun.Run("wait 2", save);
		Assert.Equal(0, Count(b, "Notification scheduled for "));
		string c = HostRun.Run("wait 2; " + string.Format(off, "true"), save);
		Assert.Equal(3, Count(c, "Notification scheduled for "));
		// Only the first printed time is parsed. It must fall 23 to 24 hours after the test's
		// clock, so a reminder at launch time or more than a day ahead fails.
		DateTime first = DateTime.ParseExact(Regex.Match(c, @"scheduled for (\d{4}-\d\d-\d\d \d\d:\d\d:\d\d)").Groups[1].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		Assert.InRange((first - DateTime.Now).TotalHours, 23, 24);
	}

	[Fact]
	public void Job17_PingThatAnswersAndOneThatNeverDoesWithItsRetries()
	{
		// The unreachable address makes the check retry on its 3-second delay and give up within
		// the 30 seconds. After that, a loopback address and a fresh Load must end connected.
		string o = HostRun.Run("set AppManager testForInternetAddress nonsense; wait 30; show AppManager#0 internetConnection; set AppManager testForInternetAddress 127.0.0.1; call AppManager Load; wait 3; show AppManager#0 internetConnection");
		Assert.Equal(4, Count(o, "No internet connection found. Testing for connection again in 3 seconds..."));
		Assert.Equal(1, Count(o, "Giving up on testing for internet connection"));
		// From the give-up message on, the first shown value must be False and the last True. This
		// proves the flag changed only after the second Load.
		string after = o.Substring(o.IndexOf("Giving up"));
		Assert.Equal("internetConnection = False", Regex.Match(after, "internetConnection = \\w+").Value);
		Assert.Contains("Internet connected", after);
		Assert.EndsWith("internetConnection = True", after.Trim());
	}

	[Fact]
	public void Job18_AnExceptionSendsACrashReportEmail()
	{
		// Level index 99 is out of range for SelectLevelThumb. The resulting
		// ArgumentOutOfRangeException must produce a crash mail whose body names the exception and
		// the throwing method.
		string o = HostRun.Run("wait 2; call MenuManager SelectLevelThumb 99; wait 1");
		Assert.Matches(@"Email to support@studio\.example: Orb Sorter Crashed!\s+Orb Sorter Release 1\.00 .*ArgumentOutOfRangeException.*MenuManager\.SelectLevelThumb", o);
	}

	[Fact]
	public void Job19_EditorToolsThumbnailOrbColoursAlignAndDeviceSizes()
	{
		string save = HostRun.NewSave();
		// Edit-mode launch of the level scene. Setting CaptureImageNow writes the thumbnail under
		// the save folder's Assets/Scenes/Resources path, and afterwards show LineRenderer must
		// list none.
		string cap = HostRun.Run("set Level CaptureImageNow true; wait 0.1; show LineRenderer", save, "Level_1 --edit");
		string png = Path.Combine(save, "Assets", "Scenes", "Resources", "Level_1.png");
		Assert.Contains("Saved level thumb to : " + png, cap);
		Assert.DoesNotContain("LineRenderer#", cap);
		// The first four bytes are compared with a fixed header, so an empty or truncated write
		// fails here.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png).Take(4));
		// A normal launch on the same save must show exactly one level card with its ThumbRef
		// image enabled, at x = 120.
		string menu = HostRun.Run("wait 2; show LevelThumb#1 ThumbRef; show Image", save);
		Assert.Single(Regex.Matches(menu, @"LevelThumb\(Clone\)/ThumbRef .*enabled=True"));
		Assert.Matches(@"LevelThumb\(Clone\)/ThumbRef position=\(120, .*enabled=True", menu);

		// In the menu scene in edit mode, Options sits at -170 before and at -200 after Spacing is
		// raised to 50 and AlignNow is set. About lands at 100, and the row's TotalSize becomes
		// 400.
		string edit = HostRun.Run("wait 0.1; show Button; set UIAlign#0 Spacing 50; set UIAlign#0 AlignNow true; wait 0.1; show Button; show UIAlign#0 TotalSize; "
			+ "set GameManager EditorAutoSetOrbColors true; wait 0.1; show GameManager ActiveAbilities", null, "_Menu --edit");
		Assert.Contains("BottomBarUIAlignRef/Options position=(-170, 0, 0)", edit);
		Assert.Contains("BottomBarUIAlignRef/Options position=(-200, 0, 0)", edit);
		Assert.Contains("BottomBarUIAlignRef/About position=(100, 0, 0)", edit);
		Assert.Contains("TotalSize = 400", edit);
		// EditorAutoSetOrbColors gives ability 0's fifth value Purple, while ability 1 must have
		// no fifth value at all.
		Assert.Contains("ActiveAbilities[0].Values[4].OrbType = Purple", edit);
		Assert.DoesNotContain("ActiveAbilities[1].Values[4]", edit);

		// A 3:4 screen's settings apply when the game scene wakes (the scene's camera is 10, its background scale 1); turned to landscape, the camera follows.
		string game = HostRun.Run("screen 1536 2048; wait 3; call Popup Cancel; call MenuManager ShowSelectAbilitySection; wait 3; call MenuManager GoToGame; wait 5; "
			+ "show Camera#0 orthographicSize; show Transform#15 localScale; screen 1920 1080; wait 0.1; show Camera#0 orthographicSize");
		// The pattern collects the three shown values in order: portrait camera 8, background
		// scale (14, 16, 1), then camera 6 after turning to landscape.
		Assert.Equal(new[] { "8", "(14, 16, 1)", "6" }, Regex.Matches(game, @"(?:orthographicSize|localScale) = (.+)").Select(m => m.Groups[1].Value.Trim()));
	}

	[Fact]
	public void Job20_TouchSamplesAndTheInputMapper()
	{
		// In the samples scene, a touch at 540,672 puts Transform#5 at y -2.4, and one second
		// after release it is at -1.5 with Transform#4 turned about 89 degrees on y. Taps at x 156
		// and 924 follow, then waits, a key press and an axis value that the InputMapper text must
		// echo.
		string o = HostRun.Run("wait 0.1; touch 540 672; wait 0.1; show Transform#5 position; release; wait 1; show Transform#5 position; show Transform#4 eulerAngles; "
			+ "touch 156 1344; wait 0.05; release; wait 0.5; show MeshRenderer; touch 924 1344; wait 0.05; release; wait 0.1; show SpriteRenderer; show InputExample_Ball; "
			+ "wait 100; show InputExample_Ball; key Space; wait 0.1; show; axis Axis2 -0.8; wait 0.1; show", null, "Samples");
		// Captures each listed cube's colour. Eight cubes with one distinct value means every cube
		// ended up the same colour, and no cube may remain at (-2, 2, 0).
		List<string> pieces = Regex.Matches(o, @"MeshRenderer#\d+ Cube .*material\.color=(\S+ \S+ \S+ \S+)").Select(m => m.Groups[1].Value).ToList();
		Assert.Equal(8, pieces.Count);
		Assert.Single(pieces.Distinct());
		Assert.DoesNotContain("Cube position=(-2, 2, 0)", o);
		Assert.DoesNotMatch(@"SpriteRenderer#0 Sprite .*material\.color=RGBA\(1, 1, 1, 1\)", o);
		Assert.Equal(new[] { "(0, -2.4, 0)", "(0, -1.5, 0)" }, Regex.Matches(o, @"position = (.+)").Select(m => m.Groups[1].Value.Trim()));
		Assert.Matches(@"eulerAngles = \(0, 89\.\d+, 0\)", o);
		// Reads the z of each listed ball. There must be exactly three listings over the whole
		// run, each with z between 0.05 and 3.
		List<float> z = Regex.Matches(o, @"InputExample_Ball#\d+ Ball\(Clone\) position=\(\S+, \S+, (\S+)\)").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToList();
		Assert.Equal(3, z.Count);
		Assert.All(z, d => Assert.InRange(d, 0.05f, 3f));
		Assert.Equal(3, Count(o, "InputExample_Ball#"));
		Assert.Contains("InputMapper/InputText: Key/Button pressed Space", o);
		Assert.Contains("InputMapper/InputText: Axis 2 of value -0.8", o);
	}

	[Fact]
	public void PingRetriesStopAtTheCountAndALaterLoadGetsThemAllAgain()
	{
		// The count is set to 2 and the delay to 1 second, with 8 seconds per round. Seeing the
		// give-up line twice shows that Load starts a new round after the first gave up, and a
		// nonsense address never connects.
		string o = HostRun.Run("set AppManager testForInternetAddress nonsense; set AppManager testForInternetCount 2; set AppManager testForInternetDelay 1; wait 8; call AppManager Load; wait 8");
		Assert.Equal(2, Count(o, "Testing for connection again in 1 seconds..."));
		Assert.Equal(2, Count(o, "Giving up on testing for internet connection"));
		Assert.DoesNotContain("Internet connected", o);
	}

	[Fact]
	public void CrashMailGoesOnlyForExceptionsWhileSwitchedOn()
	{
		// The first bad call mails. After SendEmailOnCrash is turned off, the second bad call (98)
		// still logs its exception but sends nothing. The logged key error is not an exception and
		// must not mail either.
		string o = HostRun.Run("wait 2; call MenuManager SelectLevelThumb 99; set AppManager SendEmailOnCrash false; call MenuManager SelectLevelThumb 98; wait 1");
		Assert.Contains("Error: AndroidGooglePlayBase64Key not set!", o);
		// Multiline lets ^ match at every line start, so only lines that begin with the exception
		// report are counted.
		Assert.Equal(2, Regex.Matches(o, "^Exception: ArgumentOutOfRangeException", RegexOptions.Multiline).Count);
		Assert.Single(Regex.Matches(o, "Email to "));
	}

	/// <summary>
	/// Tests here run in-process against static engine state. The Engine collection keeps xUnit
	/// from running them in parallel with StoreAndOptionsTests, which is in the same collection.
	/// </summary>
	[Collection("Engine")]
	public class Rules
	{
		/// <summary>
		/// Starts the in-process engine without naming a scene, so each test builds only the
		/// objects it needs.
		/// </summary>
		static void Empty()
		{
			InProcess.Start();
		}

		[Fact]
		public void AchievementProgressCompletionCacheResetAndLeaderboardIds()
		{
			Empty();
			GameManager.instance = null;
			new GameObject("GameManager").AddComponent<GameManager>();
			new GameObject("Tracking").AddComponent<TrackingController>();
			// The object stays inactive while its lists are assigned. Unity defers Awake and
			// OnEnable of a component added to an inactive object until SetActive(true), so
			// startup sees the configured achievements and leaderboards.
			GameObject g = new GameObject("Achievements");
			g.SetActive(false);
			AchievementController ac = g.AddComponent<AchievementController>();
			ac.Leaderboards = new[] { new LocalLeaderboardGroup { Leaderboards = new[] { new LocalLeaderboard { Id = "timed_0" } } }, new LocalLeaderboardGroup { Leaderboards = new LocalLeaderboard[0] } };
			ac.Achievements = new[] { new LocalAchievement { Id = "Boosted", CompletedCount = 12 }, new LocalAchievement { Id = "Jackpot", CompletedCount = 15000 } };
			g.SetActive(true);
			// Before Login, nothing reports completion, lookups return null and leaderboard ids
			// come back empty.
			Assert.False(ac.CheckForAchievement(AchievementController.AchievementId.Boosted, 12));
			Assert.Null(ac.GetAchievementBasedOnID("Boosted"));
			Assert.Equal(string.Empty, ac.GetLevelLeaderboardId(0, 0));
			ac.Login();
			Engine.Run(0.1f);
			Assert.True(ac.authenticated);
			ac.ResetAllAchievements();
			Engine.Run(0.1f);
			// Boosted needs 12. A count of 6 is neither complete nor counted as progress, 12
			// completes it, and a later 1 still reports completed. Jackpot at 20000 passes its
			// 15000 target.
			Assert.False(ac.CheckForAchievement(AchievementController.AchievementId.Boosted, 6));
			Assert.False(ac.CheckForAchievementProgress(AchievementController.AchievementId.Boosted));
			Assert.True(ac.CheckForAchievement(AchievementController.AchievementId.Boosted, 12));
			Assert.True(ac.CheckForAchievementProgress(AchievementController.AchievementId.Boosted));
			Assert.True(ac.CheckForAchievement(AchievementController.AchievementId.Boosted, 1));
			Assert.True(ac.CheckForAchievement(AchievementController.AchievementId.Jackpot, 20000));
			// Id lookup ignores case and returns the very object held in Achievements.
			Assert.Same(ac.Achievements[1], ac.GetAchievementBasedOnID("jackpot"));
			ac.ResetAllAchievements();
			Engine.Run(0.1f);
			Assert.False(ac.CheckForAchievementProgress(AchievementController.AchievementId.Boosted));
			Assert.False(ac.Achievements[1].Completed);
			// Loaded platform entries also match ids regardless of case. Boosted at 12 counts as
			// progress, while Jackpot at 7500 of 15000 does not.
			ac.OnLoadAchievements(new[] { new Reign.Achievement { ID = "boosted", PercentComplete = 12 }, new Reign.Achievement { ID = "Jackpot", PercentComplete = 7500 } }, true, null);
			Assert.True(ac.CheckForAchievementProgress(AchievementController.AchievementId.Boosted));
			Assert.False(ac.CheckForAchievementProgress(AchievementController.AchievementId.Jackpot));
			// One short of 15000 leaves Jackpot incomplete.
			ac.UpdateAchievementProgress(ac.Achievements[1], 14999);
			Assert.False(ac.Achievements[1].Completed);
			// Group 0 holds a single id, so index 1 and the empty group 1 both yield an empty
			// string. Survival mode maps to group 1.
			Assert.Equal("timed_0", ac.GetLevelLeaderboardId(0, 0));
			Assert.Equal(string.Empty, ac.GetLevelLeaderboardId(0, 1));
			Assert.Equal(string.Empty, ac.GetLevelLeaderboardId(1, 0));
			Assert.Equal(1, ac.GetGroupIndexBasedOnLevelMode(LevelManager.LevelMode.Survival));
		}

		/// <summary>
		/// Builds a UIAlign with one square child per size (width and height both s) under the
		/// row's own transform, in the given order. Align has not run yet.
		/// </summary>
		static UIAlign Row(UIAlign.UIAlignDirection direction, UIAlign.UIAlignJustified justified, float offset, float spacing, params float[] sizes)
		{
			UIAlign align = new GameObject("Row").AddComponent<UIAlign>();
			align.AlignDirection = direction;
			align.AlignJustified = justified;
			align.StartingOffset = offset;
			align.Spacing = spacing;
			foreach (float s in sizes)
			{
				RectTransform r = new GameObject("Item").AddComponent<RectTransform>();
				r.SetParent(align.transform, false);
				r.sizeDelta = new Vector2(s, s);
				align.UiElements.Add(r);
			}
			return align;
		}

		/// <summary>
		/// Reads each element's local x for horizontal rows and local y for vertical ones, so every
		/// case compares a single axis.
		/// </summary>
		static float[] Xs(UIAlign a)
		{
			return a.UiElements.Select(e => a.AlignDirection == UIAlign.UIAlignDirection.Horizontal ? e.localPosition.x : e.localPosition.y).ToArray();
		}

		[Fact]
		public void UIAlignLaysOutEachDirectionAndJustificationSkippingInactive()
		{
			Empty();
			// Trace: offset 10 places the first item, and 10 + 100 wide + 5 spacing puts the
			// second at 115. The inactive third is skipped and keeps its 7, and TotalSize is 10 +
			// 100 + 5 + 50 = 165.
			UIAlign left = Row(UIAlign.UIAlignDirection.Horizontal, UIAlign.UIAlignJustified.LeftOrBottom, 10, 5, 100, 50, 30);
			left.UiElements[2].gameObject.SetActive(false);
			left.UiElements[2].localPosition = new Vector3(7, 0, 0);
			left.Align();
			Assert.Equal(new float[] { 10, 115, 7 }, Xs(left));
			Assert.Equal(165, left.TotalSize);
			Assert.Equal(Vector2.zero, left.UiElements[0].pivot);

			// Centred: the two items and the gap span 160, so the first starts at -80 and the
			// second at -80 + 100 + 10 = 30.
			UIAlign centre = Row(UIAlign.UIAlignDirection.Horizontal, UIAlign.UIAlignJustified.Center, 0, 10, 100, 50);
			centre.Align();
			Assert.Equal(new float[] { -80, 30 }, Xs(centre));

			// Right-justified mirrors the left case: -10, then -10 - 100 - 5 = -115, with pivot
			// (1, 0).
			UIAlign right = Row(UIAlign.UIAlignDirection.Horizontal, UIAlign.UIAlignJustified.RightOrTop, 10, 5, 100, 50);
			right.Align();
			Assert.Equal(new float[] { -10, -115 }, Xs(right));
			Assert.Equal(new Vector2(1, 0), right.UiElements[1].pivot);

			// Vertical rows use a top pivot (0, 1). With sizes 100 and 50 and spacing 10, the
			// expected y values are 100 and 210 with TotalSize 260, and the top-justified case
			// gives the same positions negated.
			UIAlign up = Row(UIAlign.UIAlignDirection.Vertical, UIAlign.UIAlignJustified.LeftOrBottom, 0, 10, 100, 50);
			up.Align();
			Assert.Equal(new float[] { 100, 210 }, Xs(up));
			Assert.Equal(260, up.TotalSize);
			Assert.Equal(new Vector2(0, 1), up.UiElements[0].pivot);

			UIAlign down = Row(UIAlign.UIAlignDirection.Vertical, UIAlign.UIAlignJustified.RightOrTop, 0, 10, 100, 50);
			down.Align();
			Assert.Equal(new float[] { -100, -210 }, Xs(down));
		}
	}
}

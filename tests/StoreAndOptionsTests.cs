/*
 * Checks the store, upgrades, rate prompt, options, ads and daily bonus in two ways. Scripted
 * HostRun sessions have their log searched, often in two runs on one save to prove what was
 * stored. In-process sessions started through StartMenu read PlayerController, MenuManager and
 * GameManager state directly and end with Quit before any restart on the same save path. The
 * expected credit totals assume a new save starts at 25.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 9-12 and 16 (upgrades, store, rate prompt, options, ads and the daily bonus) and the rules they rest on.
[Collection("Engine")]
public class StoreAndOptionsTests
{
	const string RatePrompt = "RateGameBodyText: Enjoying the game?";
	/// <summary>
	/// Enters the game, plays 125 seconds after ReadyToPlay and ends it with FinishedGame, so one
	/// full play is completed.
	/// </summary>
	const string Play = "call MenuManager ShowSelectAbilitySection; wait 3; call MenuManager GoToGame; wait 8; call LevelManager ReadyToPlay; wait 125; call LevelManager FinishedGame; wait 3";

	static int Count(string text, string part)
	{
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	/// <summary>
	/// Treats PlayerPrefs.txt as tab-separated lines, with the key in column 1 and an integer value
	/// in column 2. The key is matched by suffix, and First throws when no key ends with it.
	/// </summary>
	static int Pref(string save, string suffix)
	{
		string line = File.ReadAllLines(Path.Combine(save, "PlayerPrefs.txt")).First(l => l.Split('\t')[1].EndsWith(suffix));
		return int.Parse(line.Split('\t')[2]);
	}

	[Fact]
	public void Upgrades_ListsFiltersAndUnlockKeptAfterRestart()
	{
		string save = HostRun.NewSave();
		// Starts with 100 credits. With Toggle#1 off, FilterUpgrades lists 18 cards and none of
		// Normal rareness. Unlocking card 0 moves progress from 6 to 7 of 24 and leaves 100 - 50 =
		// 50 credits.
		string a = HostRun.Run("wait 3; call Popup Cancel; call MenuManager SelectUpgradesSection; set PlayerController UnspentResources 100; set Toggle#1 isOn false; call MenuManager FilterUpgrades; show; show UpgradeAbilityCard; call UpgradeAbilityCard#0 OnClick; wait 1; show; call MenuManager FullScreenUnlockAbility; wait 4; show", save);
		Assert.Contains("ProgressTextRef: 6 of 24", a);
		Assert.Equal(18, Count(a, "UpgradeAbilityCard#"));
		Assert.Equal(0, Count(a, "Rareness=Normal"));
		Assert.Contains("FullScreenCardDescriptTextRef: Active abilities work for the whole level.", a);
		Assert.Contains("ProgressTextRef: 7 of 24", a);
		Assert.Contains("BottomPlayerCredits/CostTextRef: 50", a);
		// A second launch on the same save must show 50 credits and 7 of 24 again. After
		// ShowAbilityUpgradeCards, the last ActiveList section still reads 6 of 24.
		string b = HostRun.Run("wait 3; call MenuManager SelectUpgradesSection; wait 3; show; call MenuManager ShowAbilityUpgradeCards; wait 1; show", save);
		Assert.Contains("BottomPlayerCredits/CostTextRef: 50", b);
		Assert.Contains("ProgressTextRef: 7 of 24", b);
		Assert.Contains("PlayerList/UpgradeCard(Clone)/NameTextRef: Electric", b);
		Assert.Contains("ProgressTextRef: 6 of 24", b.Substring(b.LastIndexOf("ActiveList/")));
	}

	[Fact]
	public void Store_ItemsUnpaidPurchaseRestoreRewardAdAndMoreGames()
	{
		// Ads asked for before the app has loaded are not ready.
		string o = HostRun.Run("call MenuManager ShowRewardAd; call AdsManager ShowAd; wait 3; call Popup Cancel; call MenuManager SelectStoreSection; wait 3; show; call UIStoreItem#2 Buy; wait 1; show; call Popup Ok; call StoreController RestorePurchases; wait 1; call MenuManager ShowRewardAd; wait 3; show; call StoreController LaunchMoreGames");
		Assert.Contains("CurrencyCostTextRef: 0.99", o);
		Assert.Contains("CurrencyCostTextRef: 4.99", o);
		// Item 2's purchase is left unpaid, so the failure popup shows and credits never reach 25
		// + 5000 = 5025. The later reward ad takes 25 to 30.
		Assert.Contains("Billing: purchase of android.credits_5000_noads left unpaid", o);
		Assert.Contains("PopupRef/TitleTextRef: Purchase Failed", o);
		Assert.Contains("Restore Status : android.credits_5000_noads - Succeeded : False", o);
		Assert.Contains("Finished Reward Ad!", o);
		Assert.Contains("BottomPlayerCredits/CostTextRef: 30", o);
		Assert.DoesNotContain("CostTextRef: 5025", o);
		Assert.Contains("OpenURL: https://play.google.com/store/apps/developer?id=Orb+Sorter", o);
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void RateGame_PromptAfterSetOpensThenRateNow()
	{
		string save = HostRun.NewSave();
		// With RateGameEventCount 2, the first launch shows no prompt and the second does, so
		// launches on one save add up toward the count.
		string first = HostRun.Run("set StoreController RateGameEventCount 2; wait 3; show", save);
		Assert.DoesNotContain(RatePrompt, first);
		string second = HostRun.Run("set StoreController RateGameEventCount 2; wait 3; show; call StoreController RateGameNow; wait 2; show", save);
		// Splitting at the rate-link message proves the prompt closed once RateGameNow ran. Rating
		// adds 10 credits, giving 35.
		int rated = second.IndexOf("Opening rate game link");
		Assert.Contains(RatePrompt, second.Substring(0, rated));
		Assert.DoesNotContain(RatePrompt, second.Substring(rated));
		Assert.Contains("Marketing: opening the GooglePlay review page", second);
		Assert.Contains("BottomPlayerCredits/CostTextRef: 35", second);
		// After rating, even a count of 1 never brings the prompt back.
		Assert.DoesNotContain(RatePrompt, HostRun.Run("set StoreController RateGameEventCount 1; wait 3; show", save));
	}

	[Fact]
	public void Options_TogglesKeptAfterRestartAndCursorKey()
	{
		string save = HostRun.NewSave();
		// All three toggles go off, then M pressed twice hides and shows the cursor. Turning
		// notifications off cancels three reminders.
		string a = HostRun.Run("wait 3; call Popup Cancel; call MenuManager ShowOptions; set Toggle#0 isOn false; set Toggle#1 isOn false; set Toggle#2 isOn false; call MenuManager HideOptions; wait 2; key M; wait 0.1; key M; wait 0.1", save);
		Assert.Contains("Notifications cancelled: 3", a);
		Assert.Contains("Cursor: hidden", a);
		Assert.Contains("Cursor: shown", a.Substring(a.IndexOf("Cursor: hidden")));
		// The restart reads the stored choices: toggles off, both audio flags muted, nothing
		// scheduled and the soundtrack not playing.
		string b = HostRun.Run("wait 3; call MenuManager ShowOptions; show Toggle; show SoundController; show AudioSource", save);
		Assert.Contains("MusicToggleButton position=(0, 0, 0) isOn=False", b);
		Assert.Contains("SoundFXToggleButton position=(0, 0, 0) isOn=False", b);
		Assert.Contains("NotificationsToggleButton position=(0, 0, 0) isOn=False", b);
		Assert.Contains("musicMuted=True soundEffectsMuted=True", b);
		Assert.DoesNotContain("Notification scheduled", b);
		Assert.Contains("soundTrackAudioSource position=(0, 0, 0) volume=1 pitch=1 loop=True playOnAwake=True isPlaying=False", b);
	}

	[Fact]
	public void Ads_BetweenPlaysAndDailyBonus()
	{
		string save = HostRun.NewSave();
		// With one play between ads, the ad comes only after the play's credit report, and the
		// first day gives no daily bonus.
		string a = HostRun.Run("set PlayerController PlaysBetweenAds 1; wait 3; call Popup Cancel; " + Play, save);
		int end = a.IndexOf("Credits for perc correct");
		Assert.True(end > 0);
		Assert.DoesNotContain("Showing Ad...", a.Substring(0, end));
		Assert.Contains("Finished Ad!", a.Substring(end));
		Assert.DoesNotContain("Daily Bonus", a);
		int credits = Pref(save, "_UnspentResources");
		string prefs = Path.Combine(save, "PlayerPrefs.txt");
		// Moves the stored last day played back by one, so the next launch treats it as a new day.
		// It must grant 5 credits and save the new total.
		File.WriteAllText(prefs, Regex.Replace(File.ReadAllText(prefs), @"(_LastDayPlayed\t)(\d+)", m => m.Groups[1].Value + (int.Parse(m.Groups[2].Value) - 1)));
		string b = HostRun.Run("wait 3; show", save);
		Assert.Contains("PopupRef/TitleTextRef: Daily Bonus", b);
		Assert.Contains("You earned 5 credits.", b);
		Assert.Equal(credits + 5, Pref(save, "_UnspentResources"));
	}

	[Theory]
	[InlineData("RateGameRemindLater", true)]
	[InlineData("RateGameNoThanks", false)]
	public void RateGame_AnswerClosesPromptAndDecidesLaterOpens(string answer, bool promptsAgain)
	{
		string save = HostRun.NewSave();
		// The prompt is split at the Rate_Game_ analytics event: it is gone afterwards and credits
		// stay at 25, so neither answer pays. Only RemindLater lets the next launch show it again.
		string a = HostRun.Run("set StoreController RateGameEventCount 1; wait 3; show; call StoreController " + answer + "; wait 1; show", save);
		int cut = a.IndexOf("Analytics: event Rate_Game_");
		Assert.Contains(RatePrompt, a.Substring(0, cut));
		Assert.DoesNotContain(RatePrompt, a.Substring(cut));
		Assert.Contains("BottomPlayerCredits/CostTextRef: 25", a.Substring(cut));
		Assert.Equal(promptsAgain, HostRun.Run("set StoreController RateGameEventCount 1; wait 3; show", save).Contains(RatePrompt));
	}

	static void Quit()
	{
		Engine.Quit();
	}

	static string StartMenu(string save = null)
	{
		// Starts the menu scene in-process on the given save and runs 3 seconds so it finishes
		// loading. It returns the save path for a later restart.
		save = InProcess.Start("_Menu", save);
		Engine.Run(3);
		return save;
	}

	[Fact]
	public void Store_PaidPurchaseGivesCreditsThanksAndNoAdsKeptAfterRestart()
	{
		string save = StartMenu();
		// The static flag makes purchases answer as paid. The finally block clears it even if Buy
		// throws, so it never carries into later tests.
		Reign.InAppPurchaseManager.TestAnswersPaid = true;
		try
		{
			StoreController.controller.Buy(StoreController.controller.GetStoreIDBasedOnIndex(2));
			Engine.Run(1);
		}
		finally
		{
			Reign.InAppPurchaseManager.TestAnswersPaid = false;
		}
		// Expects 25 + 5000 credits, a Thank You popup and ads switched off, and all of these must
		// survive a restart on the same save.
		Assert.Equal(5025, PlayerController.controller.UnspentResources);
		Assert.Equal("Thank You", MenuManager.instance.PopupRef.TitleTextRef.text);
		Assert.True(MenuManager.instance.PopupRef.gameObject.activeSelf);
		Assert.False(PlayerController.controller.ShowAds);
		Quit();
		StartMenu(save);
		Assert.False(PlayerController.controller.ShowAds);
		Assert.Equal(5025, PlayerController.controller.UnspentResources);
		Assert.False(PlayerController.controller.ShouldPlayAd());
		Quit();
	}

	[Fact]
	public void Rules_ShouldPlayAdCountAndUnlockedAbilityCount()
	{
		StartMenu();
		PlayerController p = PlayerController.controller;
		// ShouldPlayAd is false while PlaysSinceAd is below PlaysBetweenAds, and then leaves the
		// count alone. At 3 it returns true and resets the count to 0. With ShowAds off it is
		// false even at 5.
		p.PlaysBetweenAds = 3;
		p.PlaysSinceAd = 2;
		Assert.False(p.ShouldPlayAd());
		Assert.Equal(2, p.PlaysSinceAd);
		p.PlaysSinceAd = 3;
		Assert.True(p.ShouldPlayAd());
		Assert.Equal(0, p.PlaysSinceAd);
		p.ShowAds = false;
		p.PlaysSinceAd = 5;
		Assert.False(p.ShouldPlayAd());

		// Six active abilities start unlocked. Unlocking the first locked one makes seven, which
		// must not complete the Overactive achievement.
		Assert.Equal(6, GameManager.instance.GetAbilitiesUnlockedCount(Ability.AbilityType.Active));
		int locked = GameManager.instance.AllActiveAbilities.FindIndex(a => a.Values[a.ValueIndex].IsLocked);
		GameManager.instance.UnlockAbility(Ability.AbilityType.Active, locked);
		Assert.Equal(7, GameManager.instance.GetAbilitiesUnlockedCount(Ability.AbilityType.Active));
		Assert.False(AchievementController.controller.Achievements.First(x => x.Id == "Overactive").Completed);
		Quit();
	}

	[Fact]
	public void Rules_SpentCreditsSavedOnQuitAndOutOfCreditsAtZero()
	{
		string save = StartMenu();
		// Starting at 25, a spend of 26 is refused and 10 leaves 15 without a popup. A further 15
		// reaches 0 and shows Out of Credits, and the zero balance and non-new status are kept
		// across the restart.
		Assert.False(MenuManager.instance.SpendCredits(26));
		Assert.True(MenuManager.instance.SpendCredits(10));
		Assert.NotEqual("Out of Credits", MenuManager.instance.PopupRef.TitleTextRef.text);
		Assert.True(MenuManager.instance.SpendCredits(15));
		Assert.Equal("Out of Credits", MenuManager.instance.PopupRef.TitleTextRef.text);
		Quit();
		StartMenu(save);
		Assert.Equal(0, PlayerController.controller.UnspentResources);
		Assert.False(PlayerController.controller.IsNewPlayer);
		Quit();
	}
}

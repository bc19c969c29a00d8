/*
 * Plays level 1 through the host program in timed and survival modes. It checks the end-game
 * screen, credits, level unlocking, saved progress and pause handling by reading the printed UI
 * text with regexes. ToLevel1 brings each script from the menu to a loaded level waiting on Ready;
 * the script then forces health, accuracy or time and calls LevelManager methods directly. One
 * test reruns the host on the same save folder to check that progress persists. The nested Rules
 * tests build a bare LevelManager in-process and check health clamping, the shield, score limits
 * and number and time formatting.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LevelPlayTests
{
	// From the menu to level 1 (index 1) with the Red bonus active card and the Group Bonus rare card, loaded and waiting on Ready.
	const string ToLevel1 = "wait 3; call MenuManager SelectLevelThumb 1; call MenuManager ShowSelectAbilitySection false; wait 3; "
		+ "set PlayerController SelectedActiveAbilityIndex 0; set PlayerController SelectedRareAbilityIndex 4; call MenuManager GoToGame; wait 4; show; ";

	static int Int(string output, string pattern)
	{
		// Returns the first match's first group as an int. A pattern that does not match gives an
		// empty group, and int.Parse then throws FormatException.
		return int.Parse(Regex.Match(output, pattern).Groups[1].Value);
	}

	static float Speed(string output, int n)
	{
		// The pattern has no minus sign, so only non-negative speeds are read.
		return float.Parse(Regex.Matches(output, @"CurrentSpeed = ([\d.]+)")[n].Groups[1].Value, CultureInfo.InvariantCulture);
	}

	static void AssertCredits(string output, int startCredits)
	{
		// The three credit lines must add up to the end screen's earned amount, and the bottom
		// credits must equal the start plus that. The \s+ and PlaySection path pick the
		// bottom-credit print that is followed by the play section line.
		int earned = Int(output, @"Credits for perc correct : (\d+)") + Int(output, @"Credits for time : (\d+)") + Int(output, @"Credits for points : (\d+)");
		Assert.Equal(earned, Int(output, @"EndGameCreditsEarned/CostTextRef: (\d+)"));
		Assert.Equal(startCredits + earned, Int(output, @"BottomPlayerCredits/CostTextRef: (\d+)\s+MenuManager/MenuUI/MenuGroup/PlaySection"));
	}

	[Fact]
	public void TimedLevelCompletedUnlocksTheNextLevelAndKeepsItAfterARestart()
	{
		string save = HostRun.NewSave();
		// Accuracy needed 0 and 1000 health keep the round alive and completable. The drag runs
		// from 540 1440 to 540 336, and two 60 s waits run the timed level out.
		string output = HostRun.Run(ToLevel1 + "set LevelManager PercentAccuracyToComplete 0; set LevelManager StartingHealth 1000; "
			+ "call LevelManager ReadyToPlay; wait 3; touch 540 1440; wait 2; show DragGroup; show LevelManager CurrentSpeed; "
			+ "move 540 336; wait 1; release; wait 1; show Orb; wait 60; show LevelManager CurrentSpeed; wait 60; show; "
			+ "call LevelManager FinishedGame; wait 3; show", save);
		Assert.Matches(@"LoadingUI/TipTitleTextRef: \S", output);
		Assert.Contains("Level Mode : Timed", output);
		Assert.Matches(@"DragGroup#0 .* GroupPoints=[1-9]\d* .*AverageOrbType=(Red|Green|Blue|Yellow|Purple) .*IsDragging=True", output);
		Assert.DoesNotContain("IsInGroup=True", output);
		Assert.True(Speed(output, 1) > Speed(output, 0));
		// At the end the clock reads zero, while the end screen reports the 2 minutes played.
		Assert.Contains("TimeText: 00.00.000", output);
		Assert.Contains("EndGameLevelText: Level 1 Timed", output);
		Assert.Contains("EndGameTimeText: 02.00.000", output);
		Assert.Contains("Credits for time : 12", output);
		Match acc = Regex.Match(output, @"EndGameAccuracyCountText: (\d+)/(\d+)");
		int right = int.Parse(acc.Groups[1].Value), all = int.Parse(acc.Groups[2].Value);
		Assert.True(right > 0 && all > right);
		// The percent uses integer division: for example, 7 of 9 right gives 77%.
		Assert.Contains("EndGamePercentText: " + (right * 100 / all) + "%", output);
		Assert.Contains("EndGameCompletedText: Level Completed", output);
		Assert.Contains("EndGameLevelUnlockedText: Level 2 unlocked!", output);
		// A new save starts with 25 credits.
		AssertCredits(output, 25);

		// This second run uses the same save folder, so the completion and unlocks must have been
		// written there.
		string again = HostRun.Run("wait 3; show GameManager Levels", save);
		Assert.Contains("Levels[1].DifficultyCompleted[0] = True", again);
		Assert.Contains("Levels[2].Locked = False", again);
		Assert.Contains("Levels[3].Locked = True", again);
	}

	[Fact]
	public void SurvivalLevelNotCompletedLeavesTheNextLevelLocked()
	{
		string save = HostRun.NewSave();
		// SelectButton 1 switches the mode to Survival, and after 50 s of play the health is
		// emptied.
		string output = HostRun.Run(ToLevel1 + "call UIButtonGroup SelectButton 1; set LevelManager StartingHealth 1000; call LevelManager ReadyToPlay; "
			+ "wait 50; call LevelManager AddToHealth -1000; wait 3; show; call LevelManager FinishedGame; wait 3; show; show GameManager Levels", save);
		Assert.Contains("Level Mode : Survival", output);
		Assert.Contains("EndGameLevelText: Level 1 Survival", output);
		Assert.Contains("LeaderboardButtonTextRef: Best Times", output);
		Assert.Contains("Credits for time : 5", output);
		Assert.Contains("EndGameCompletedText: Level Not Completed", output);
		Assert.DoesNotContain("unlocked!", output);
		Assert.Contains("Levels[1].DifficultyCompleted[0] = False", output);
		Assert.Contains("Levels[2].Locked = True", output);
		AssertCredits(output, 25);
	}

	[Fact]
	public void TimedLevelLostEarlyEarnsNoTimeCreditsAndIsNotCompletedButKeepsAnEarlierCompletion()
	{
		// Accuracy needed -1 means accuracy can never be what fails the level. The save already
		// marks level 1's first difficulty complete, and losing after 3 s must not clear it.
		string output = HostRun.Run(ToLevel1 + "set LevelManager PercentAccuracyToComplete -1; call LevelManager ReadyToPlay; wait 2; "
			+ "call LevelManager AddToHealth -30; wait 1; show; call LevelManager FinishedGame; wait 3; show GameManager Levels", PlayAndMenuTests.Save("LevelDifficultyCompleted_1_0=1"));
		Assert.Contains("Credits for time : 0", output);
		Assert.Contains("Level completed : False", output);
		Assert.Contains("EndGameCompletedText: Level Not Completed", output);
		Assert.Contains("Levels[1].DifficultyCompleted[0] = True", output);
	}

	[Fact]
	public void PauseFocusCountdownRestartAndQuit()
	{
		// Paused is printed six times: after Pause, after the 3.5 s countdown, after losing focus,
		// after an app pause and resume, after RestartGame and after QuitGame. The app pause
		// leaves it True even after pause false.
		string output = HostRun.Run(ToLevel1 + "call LevelManager ReadyToPlay; wait 5; call LevelManager Pause; show; show GameManager Paused; wait 5; show; "
			+ "call LevelManager UnPauseCountdown; wait 0.5; show; wait 1; show; wait 2; show GameManager Paused; show; "
			+ "focus false; wait 0.5; show GameManager Paused; show; focus true; call LevelManager UnPause; wait 1; "
			+ "pause true; wait 0.5; pause false; show GameManager Paused; call LevelManager RestartGame; wait 1; show GameManager Paused; wait 3; "
			+ "call LevelManager ReadyToPlay; wait 2; call LevelManager Pause; call LevelManager QuitGame; wait 2; show GameManager Paused; show");
		Assert.Equal("True False True True False False", string.Join(" ", Regex.Matches(output, "Paused = (True|False)").Select(m => m.Groups[1].Value)));
		// TimeText comes from the full shows: 0 right after Pause, 1 after 5 s paused, 2 and 3 at
		// half a second and one and a half seconds into the countdown, and 4 after the countdown
		// ends.
		MatchCollection times = Regex.Matches(output, @"GameUI/TimeText: ([\d.]+)");
		// The clock holds while paused and through the countdown, and it runs again afterwards.
		Assert.Equal(times[0].Groups[1].Value, times[1].Groups[1].Value);
		Assert.Equal(times[0].Groups[1].Value, times[3].Groups[1].Value);
		Assert.NotEqual(times[0].Groups[1].Value, times[4].Groups[1].Value);
		Assert.Equal(3, Regex.Matches(output, "PausedPopup/PausedText: PAUSED").Count);
		// Half a second into the countdown it shows 3; one and a half seconds in, it shows 2.
		Assert.Contains("CountdownGrp/CountdownText: 3", output);
		Assert.Contains("CountdownGrp/CountdownText: 2", output);
		// One load at the start and one from RestartGame.
		Assert.Equal(2, Regex.Matches(output, "Loading level : 1").Count);
		// After QuitGame the menu's level list is printed again.
		Assert.Contains("LevelList/LevelThumb(Clone)/NameTextRef: Level 1", output.Substring(output.LastIndexOf("Paused = ")));
	}

	[Collection("Engine")]
	public class Rules
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		static LevelManager Bare()
		{
			// The LevelManager is added to an inactive object with ActiveIconFade filled in. The
			// object is never activated, so the tests call its methods without starting a round.
			InProcess.Start();
			GameObject g = new GameObject("LevelManager");
			g.SetActive(false);
			LevelManager lm = g.AddComponent<LevelManager>();
			lm.ActiveIconFade = g.AddComponent<UIFadeImage>();
			return lm;
		}

		[Fact]
		public void HealthStaysBetweenZeroAndStartAndTheShieldBlocksOnlyLosses()
		{
			// Health clamps to 0..StartingHealth: 25 + 20 gives 30, and 30 - 45 gives 0. With
			// _shieldLifeChance at 100, a loss of 10 is blocked while a gain of 5 still applies.
			// At 0 the loss lands, and IsInvincible blocks losses again.
			LevelManager lm = Bare();
			lm.StartingHealth = 30;
			lm.CurrentHealth = 25;
			lm.AddToHealth(20);
			Assert.Equal(30, lm.CurrentHealth);
			lm.AddToHealth(-45);
			Assert.Equal(0, lm.CurrentHealth);
			lm.CurrentHealth = 20;
			typeof(LevelManager).GetField("_shieldLifeChance", Private).SetValue(lm, 100);
			lm.AddToHealth(-10);
			Assert.Equal(20, lm.CurrentHealth);
			lm.AddToHealth(5);
			Assert.Equal(25, lm.CurrentHealth);
			typeof(LevelManager).GetField("_shieldLifeChance", Private).SetValue(lm, 0);
			lm.AddToHealth(-10);
			Assert.Equal(15, lm.CurrentHealth);
			lm.IsInvincible = true;
			lm.AddToHealth(-10);
			Assert.Equal(15, lm.CurrentHealth);
		}

		[Fact]
		public void PointsScoreAndTimeFormatting()
		{
			LevelManager lm = Bare();
			// With "K" as the thousand symbol, 9999 prints whole, 12345 becomes 12K, and 1234567
			// rounds to 1,235K with a group separator.
			typeof(LevelManager).GetField("_thousandSymbol", Private).SetValue(lm, "K");
			Assert.Equal("9999", lm.PointsToString(9999));
			Assert.Equal("12K", lm.PointsToString(12345));
			Assert.Equal("1,235K", lm.PointsToString(1234567));
			MethodInfo format = typeof(LevelManager).GetMethod("FormatTime", Private);
			// FormatTime gives minutes.seconds.milliseconds: 75.5 s is 1 min 15 s 500 ms.
			Assert.Equal("01.15.500", format.Invoke(lm, new object[] { 75.5f }));
			Assert.Equal("00.00.000", format.Invoke(lm, new object[] { 0f }));
			FieldInfo score = typeof(LevelManager).GetField("_Score", Private);
			// A bonus of 3 turns 100 into 300. The score then floors at 0 and caps at 99999999:
			// 40000000 × 3 = 120000000 is cut to the cap.
			typeof(LevelManager).GetField("_allPointsMultiplierBonus", Private).SetValue(lm, 3);
			lm.AddToScore(100);
			Assert.Equal(300, score.GetValue(lm));
			lm.AddToScore(-1000);
			Assert.Equal(0, score.GetValue(lm));
			lm.AddToScore(40000000);
			Assert.Equal(99999999, score.GetValue(lm));
		}
	}
}

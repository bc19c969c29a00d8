/*
 * Runs the host from start-up through the menu, card dealing and shuffling, training and language
 * loading, checking the printed UI text and the PlayerController and card state. Save writes a
 * PlayerPrefs.txt into a fresh folder, so a run starts as returning player p1 with chosen values.
 * Run wraps the host call so that any missing-text message or exception in the output fails the
 * test. The nested Rules tests build GameManager and DataController in-process to check card draws
 * by rareness, the unlock-cost fallback and language selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class PlayAndMenuTests
{
	// A returning player "p1" with the given saved int values, training off.
	internal static string Save(params string[] ints)
	{
		string save = HostRun.NewSave();
		// Writes tab-separated kind, key and value lines, s for string and i for int, with each
		// int key prefixed by the player id. For example, "UnspentResources=40" becomes i,
		// p1_UnspentResources, 40. An entry without '=' throws IndexOutOfRangeException.
		StringBuilder b = new StringBuilder("s\tPlayerID\tp1\ni\tp1_NewPlayerTraining\t0\n");
		foreach (string kv in ints)
		{
			string[] p = kv.Split('=');
			b.Append("i\tp1_").Append(p[0]).Append('\t').Append(p[1]).Append('\n');
		}
		File.WriteAllText(Path.Combine(save, "PlayerPrefs.txt"), b.ToString());
		return save;
	}

	static string Run(string lines, string save = null)
	{
		string output = HostRun.Run(lines, save);
		// Every host run made through this helper also fails on any missing-text lookup or any
		// printed Exception.
		Assert.DoesNotContain("Could not find text for", output);
		Assert.DoesNotContain("Exception", output);
		return output;
	}

	static string[] Values(string output, string pattern)
	{
		return Regex.Matches(output, pattern).Select(m => m.Groups[1].Value).ToArray();
	}

	static string[] AllActiveUnlocked()
	{
		// Gives 24 entries, ActiveAbility_0 through ActiveAbility_23, each set to 0.
		return Enumerable.Range(0, 24).Select(i => "ActiveAbility_" + i + "=0").ToArray();
	}

	[Fact]
	public void StartLoadsTextSignsInAndOpensTheMenuWithTheSavedProgress()
	{
		// A run with no save is a new player with 25 credits and the Welcome popup; a save holding
		// 40 credits starts a returning player without it.
		string fresh = Run("wait 3; show; show PlayerController");
		Assert.Contains("Using English interface language", fresh);
		Assert.Contains("Login successful", fresh);
		Assert.Contains("Screen State : Play", fresh);
		Assert.Contains("IsNewPlayer=True", fresh);
		Assert.Contains("BottomPlayerCredits/CostTextRef: 25", fresh);
		Assert.Contains("PopupRef/TitleTextRef: Welcome", fresh);
		// Thumbs are listed with Training first, so LevelThumb#n is level n, as the later Select
		// and "Loading level" lines show.
		Assert.Equal(new[] { "Training", "Level 1", "Level 2", "Level 3" }, Values(fresh, @"LevelThumb\(Clone\)/NameTextRef: (.+)"));
		string back = Run("wait 3; show; show PlayerController", Save("UnspentResources=40"));
		Assert.Contains("IsNewPlayer=False", back);
		Assert.Contains("BottomPlayerCredits/CostTextRef: 40", back);
		Assert.DoesNotContain("Welcome", back);
	}

	[Fact]
	public void AnUnknownLanguageFallsBackToTheDefaultAndIsKept()
	{
		string save = HostRun.NewSave();
		string output = Run("wait 1; call DataController LoadNextLanguage; show DataController; call DataController LoadLanguage Klingon; show DataController", save);
		// Across start-up, LoadNextLanguage and LoadLanguage Klingon, the English load line is
		// printed three times.
		Assert.Equal(3, Regex.Matches(output, "Using English interface language").Count);
		// The stored name becomes Klingon even though English text is used, and the second run
		// keeps both.
		Assert.Equal(new[] { "English", "Klingon" }, Values(output, @"DataController#0 .*CurrentLanguage=(\w+)"));
		string again = Run("wait 3; show; show DataController", save);
		Assert.Contains("CurrentLanguage=Klingon", again);
		Assert.Contains("Using English interface language", again);
		Assert.Contains("LevelThumb(Clone)/NameTextRef: Training", again);
	}

	[Fact]
	public void PlaySectionListsLevelsDealsCardsShufflesForCreditsAndGoesToTheGame()
	{
		// The save holds 25 credits, level 2 unlocked, level 1's first difficulty done, difficulty
		// 1 unlocked and all 24 active abilities set to 0.
		string save = Save(new[] { "UnspentResources=25", "LevelLocked_2=0", "LevelDifficultyCompleted_1_0=1", "DifficultyUnlocked=1" }.Concat(AllActiveUnlocked()).ToArray());
		string output = Run("wait 3; show Image; call LevelThumb#2 Select true; call MenuManager ChangeLevelDifficulty 1; call MenuManager ShowSelectAbilitySection; wait 3; "
			+ "show; show PlayAbilityCard; call MenuManager ActiveCardShuffle; wait 3; show; show CreditCost; show PlayerController; call MenuManager GoToGame; wait 2; show", save);
		// Only the fourth thumb, Level 3, shows its lock.
		Assert.Equal(new[] { "False", "False", "False", "True" }, Values(output, @"LevelThumb\(Clone\)/LockedIconRef .*enabled=(\w+)"));
		// Level 1's first difficulty marker is green for the saved completion.
		Assert.Equal("RGBA(0, 1, 0, 1)", Values(output, @"LevelThumb\(Clone\)/DifficultyCompletedRef0 .*color=(RGBA\([^)]*\))")[1]);
		Assert.Equal(6, Values(output, @"PlaySelectAbilityGrp/\w+Card/NameTextRef: (.+)").Length);
		// The first printed active card must not be Normal.
		Assert.DoesNotContain("Rareness=Normal", Regex.Match(output, "PlayAbilityCard#0 .*").Value);
		// The 5-credit active shuffle takes the credits from 25 to 20, and its next cost doubles
		// to 10.
		Assert.Contains("BottomPlayerCredits/CostTextRef: 20", output);
		Assert.Equal(new[] { "10" }, Values(output, @"ActiveCard/CreditCostRef .*Amount=(\d+)"));
		// ChangeLevelDifficulty 1 selects Expert, and GoToGame loads level 2, the selected thumb.
		Assert.Contains("SelectedLevelDifficulty=Expert", output);
		Assert.Contains("Loading level : 2", output);
		Assert.Matches("LoadingUI/TipTitleTextRef: .+", output);
	}

	[Fact]
	public void TrainingRunsFromTheMenuThroughLevelZeroToTheUnlockPopup()
	{
		// After three Popup Ok calls and health set to 100000, forty rounds of show, Ok and a 5 s
		// wait (200 s in all) step through the training popups before FinishedGame.
		StringBuilder lines = new StringBuilder("wait 3; show; call Popup Ok; wait 0.5; show; call Popup Ok; wait 2; show; call Popup Ok; wait 3; set LevelManager StartingHealth 100000; set LevelManager CurrentHealth 100000; ");
		for (int i = 0; i < 40; i++)
		{
			lines.Append("show; call Popup Ok; wait 5; ");
		}
		string output = Run(lines + "call LevelManager FinishedGame; wait 3; show; call Popup Ok; wait 1");
		XElement xml = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "English.xml"));
		// Each training field is cut at its {0} placeholder, so the fixed text before it can be
		// matched in the printed popup body.
		string[] steps = xml.Element("training").Elements("field").Select(f => f.Value.Split("{0}")[0]).ToArray();
		int at = output.IndexOf("PopupRef/TitleTextRef: Welcome");
		Assert.True(at >= 0);
		foreach (string step in steps)
		{
			// Each search starts where the previous step was found, so every step must appear
			// after Welcome and in file order.
			at = output.IndexOf("PopupRef/BodyTextRef: " + step, at);
			Assert.True(at >= 0, step);
		}
		// Step 12 (index 11) appears in the menu's popup.
		Assert.Contains("MenuManager/MenuUI/PopupRef/BodyTextRef: " + steps[11], output);
		// After the last step the screen state is Upgrades.
		Assert.Contains("Screen State : Upgrades", output.Substring(at));
	}

	[Fact]
	public void ShuffleCostDoublesPerPaidShuffleFromAClampedCount()
	{
		string save = Save(new[] { "UnspentResources=200", "ActiveShuffles=1", "PlayerShuffles=9", "RareShuffles=3" }.Concat(AllActiveUnlocked()).ToArray());
		string output = Run("wait 3; call LevelThumb#1 Select true; call MenuManager ShowSelectAbilitySection; wait 3; show CreditCost; show PlayAbilityCard; "
			+ "call MenuManager ActiveCardShuffle; wait 3; call MenuManager RareCardShuffle; wait 3; show CreditCost; show PlayAbilityCard; show PlayerController", save);
		// The costs fit 5 × 2^(5 − shuffles left), with the left count clamped to 5. Active with 1
		// left gives 80, Player's 9 clamps to 5 and gives 5, and Rare with 3 left gives 20. After
		// one active and one rare shuffle they read 160, 5 and 40, and 200 − 80 − 20 leaves 100
		// credits.
		Assert.Equal(new[] { "80", "5", "20", "160", "5", "40" }, Values(output, @"Card/CreditCostRef .*Amount=(\d+)"));
		Assert.Equal(new[] { "Legendary", "Legendary" }, Values(output, @"PlayAbilityCard#0 .*Rareness=(\w+)"));
		// ShufflesLeft on the first card turns False once the active count reaches 0.
		Assert.Equal(new[] { "True", "False" }, Values(output, @"PlayAbilityCard#0 .*ShufflesLeft=(\w+)"));
		Assert.Contains("ActiveShufflesLeft=0 PlayerShufflesLeft=5 RareShufflesLeft=2", output);
		Assert.Contains("UnspentResources=100", output);
	}

	[Fact]
	public void SpendingTheLastCreditShowsOutOfCreditsAndAShuffleWithoutCreditsIsRefused()
	{
		string output = Run("wait 3; call LevelThumb#1 Select true; call MenuManager ShowSelectAbilitySection; wait 3; call MenuManager ActiveCardShuffle; wait 3; show; "
			+ "call MenuManager RareCardShuffle; wait 3; show; call MenuManager PlayerCardShuffle; wait 3; show PlayerController", Save("UnspentResources=10"));
		// With 10 credits, the active and rare shuffles cost 5 each and leave 0. The player
		// shuffle after that is refused, so its count stays 5 while the other two drop to 4.
		Assert.Equal(new[] { "5", "0" }, Values(output, @"BottomPlayerCredits/CostTextRef: (\d+)"));
		Assert.Single(Regex.Matches(output, "PopupRef/TitleTextRef: Out of Credits"));
		// The popup is printed after the bottom credits read 0.
		Assert.True(output.IndexOf("Out of Credits") > output.IndexOf("BottomPlayerCredits/CostTextRef: 0"));
		Assert.Contains("ActiveShufflesLeft=4 PlayerShufflesLeft=5 RareShufflesLeft=4", output);
		Assert.Contains("UnspentResources=0", output);
		// The free deal at zero credits spends nothing, so it shows no popup.
		Assert.DoesNotContain("Out of Credits", Run("wait 3; call LevelThumb#1 Select true; call MenuManager ShowSelectAbilitySection; wait 3; show", Save("UnspentResources=0")));
	}

	[Collection("Engine")]
	public class Rules
	{
		static GameManager Manager()
		{
			// InProcess.Start resets the managers first; the GameManager then sits on an inactive
			// object.
			InProcess.Start();
			GameObject g = new GameObject("GameManager");
			g.SetActive(false);
			return g.AddComponent<GameManager>();
		}

		static Ability Card(Ability.AbilityRareness rareness, bool locked)
		{
			// A card whose only value, at ValueIndex 0, has the given rareness and lock state.
			return new Ability { ValueIndex = 0, Values = new[] { new AbilityValue { Rareness = rareness, IsLocked = locked } } };
		}

		[Fact]
		public void AShuffleCountAllowsAMinimumRarenessSteppingDownToWhatIsUnlocked()
		{
			GameManager gm = Manager();
			gm.AllActiveAbilities = new List<Ability>
			{
				Card(Ability.AbilityRareness.Normal, false), Card(Ability.AbilityRareness.Rare, false), Card(Ability.AbilityRareness.Epic, false),
				Card(Ability.AbilityRareness.Legendary, false), Card(Ability.AbilityRareness.Legendary, true),
			};
			// Draws 300 times with the given shuffle count, ignored index and locked flag, and
			// lists the distinct indexes drawn in sorted order. With at most four candidates, 300
			// draws make missing an allowed one very unlikely.
			Func<int, int, bool, string> drawn = (count, ignore, locked) => string.Join(",", Enumerable.Range(0, 300)
				.Select(i => gm.AllActiveAbilities.IndexOf(gm.GetRandomAbility(Ability.AbilityType.Active, count, ignore, locked))).Distinct().OrderBy(i => i));
			// Counts 5 and 4 allow Rare and up, 3 allows Epic and up, and 0 allows only Legendary.
			// Locked true adds the locked Legendary. With Legendary ignored at count 0 the draw
			// steps down to Epic. Count 6 opens every unlocked card, and ignoring index 1 drops
			// it.
			Assert.Equal("1,2,3", drawn(5, -1, false));
			Assert.Equal("1,2,3", drawn(4, -1, false));
			Assert.Equal("2,3", drawn(3, -1, false));
			Assert.Equal("3", drawn(0, -1, false));
			Assert.Equal("3,4", drawn(1, -1, true));
			Assert.Equal("2", drawn(0, 3, false));
			Assert.Equal("0,1,2,3", drawn(6, -1, false));
			Assert.Equal("0,2,3", drawn(6, 1, false));
			// With only the card's own ability unlocked, it is dealt again.
			gm.AllActiveAbilities = new List<Ability> { Card(Ability.AbilityRareness.Rare, false), Card(Ability.AbilityRareness.Normal, true) };
			Assert.Equal("0", drawn(6, 0, false));
		}

		[Fact]
		public void AnUnlockCostWithNoSettingFallsBackToOneHundred()
		{
			GameManager gm = Manager();
			gm.AbilityUnlockCostSettings = new[]
			{
				new AbilityUnlockCost { Rareness = Ability.AbilityRareness.Normal, UnlockCost = 25 },
				new AbilityUnlockCost { Rareness = Ability.AbilityRareness.Epic, UnlockCost = 400 },
			};
			// A rareness with a setting uses its cost; Rare and Legendary have no setting and get
			// 100.
			Assert.Equal(25, gm.GetAbilityUnlockCost(Ability.AbilityRareness.Normal));
			Assert.Equal(400, gm.GetAbilityUnlockCost(Ability.AbilityRareness.Epic));
			Assert.Equal(100, gm.GetAbilityUnlockCost(Ability.AbilityRareness.Rare));
			Assert.Equal(100, gm.GetAbilityUnlockCost(Ability.AbilityRareness.Legendary));
		}

		static LanguageDataFile Language(string name, string hello, bool isDefault)
		{
			// A language whose interface XML has a single field, hello.
			return new LanguageDataFile { Name = name, DefaultLanguage = isDefault, InterfaceXMLFile = new TextAsset("<ui><fields><field id=\"hello\">" + hello + "</field></fields></ui>") };
		}

		[Fact]
		public void LanguagesLoadByNameCycleInOrderAndFallBackToTheDefault()
		{
			Manager();
			GameObject g = new GameObject("DataController");
			g.SetActive(false);
			DataController data = g.AddComponent<DataController>();
			data.LanguageDataFiles = new[] { Language("Deutsch", "Hallo", false), Language("English", "Hello", true), Language("Francais", "Bonjour", false) };
			// Names match without regard to case: francais loads Francais at index 2.
			data.LoadLanguage("francais");
			Assert.Equal("Bonjour", data.GetTextField("hello"));
			Assert.Equal(2, data.LanguageIndex);
			// LoadNextLanguage wraps from index 2 to 0 (Deutsch) and then moves on to English.
			// Field ids also match without regard to case.
			data.LoadNextLanguage();
			Assert.Equal("Hallo", data.GetTextField("hello"));
			data.LoadNextLanguage();
			Assert.Equal("Hello", data.GetTextField("HELLO"));
			// An unknown name shows the default file's text while the name itself is stored in
			// PlayerPrefs. An empty name afterwards leaves CurrentLanguage as Klingon.
			data.LoadLanguage("Klingon");
			Assert.Equal("Hello", data.GetTextField("hello"));
			Assert.Equal(0, data.LanguageIndex);
			Assert.Equal("Klingon", PlayerPrefs.GetString("Language"));
			data.LoadLanguage(string.Empty);
			Assert.Equal("Klingon", data.CurrentLanguage);
		}
	}
}

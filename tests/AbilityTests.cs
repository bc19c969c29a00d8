/*
 * Runs the built game host on scripted command lines and checks what it prints. Each script
 * restarts level 1 with chosen active, player and rare ability indexes, plants rare or dark kinds
 * on the first-wave orbs, drags or taps them, and shows component state that the asserts read back
 * with regexes. Level, IntoVortex, PickDark and Tap build the script pieces, while F, VortexTypes
 * and Round pick out the nth printed value, vortex set or level round, so the order of show
 * commands in a script fixes the indexes the asserts use. The nested Rules class instead starts
 * the engine in-process and calls PlayerAbility.FilterOrbsBasedOnType on hand-made raycast hits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class AbilityTests
{
	// Orb#0, #1 and #2 (the first wave, from spawners 0, 1 and 2) sit here two seconds after Ready on level 1.
	const string Orb0 = "279 1711", Orb1 = "540 1700", Orb2 = "801 1711";

	/// <summary>
	/// Script for one round: training off, the three ability indexes stored on PlayerController,
	/// level 1 set and loaded, then ReadyToPlay after 4 seconds and 2 more seconds of play, the
	/// moment at which the Orb0..Orb2 coordinates hold. Round counts rounds by the "Loading level :
	/// 1" line that each load prints.
	/// </summary>
	static string Level(int active, int player, int rare)
	{
		return "set PlayerController NewPlayerTraining false; set PlayerController SelectedActiveAbilityIndex " + active
			+ "; set PlayerController SelectedPlayerAbilityIndex " + player + "; set PlayerController SelectedRareAbilityIndex " + rare
			+ "; set GameManager CurrentLevel 1; call GameManager GoToGame; wait 4; call LevelManager ReadyToPlay; wait 2; ";
	}

	// Orb#0 becomes the given rare or dark kind and is carried into the left vortex.
	static string IntoVortex(string field, string kind)
	{
		// The kind field and Type None are set before Setup is called, so Setup runs with the new
		// kind. The drag goes from the orb through 240 1000 to 204 336 and shows GroupMultiplier
		// while the group is still held, which is where F reads it. It then waits 3 seconds after
		// the release for the effect.
		return "set Orb#0 " + field + " " + kind + "; set Orb#0 Type None; call Orb#0 Setup; touch " + Orb0
			+ "; wait 0.1; move 240 1000; wait 0.1; move 204 336; wait 0.1; show DragGroup GroupMultiplier; release; wait 3; ";
	}

	// A plain Orb#1 is picked up, then the group is carried onto Orb#0, made the given dark kind.
	static string PickDark(string kind)
	{
		// Touches at 540 1650 near Orb1, slides to x 279 (Orb0's column) and then to 279 1600. It
		// leaves the group held so the caller can show it before its own release.
		return "set Orb#0 DarkOrbType " + kind + "; set Orb#0 Type None; call Orb#0 Setup; wait 1; touch 540 1650; wait 0.1; move 279 1650; wait 0.2; move 279 1600; wait 0.1; ";
	}

	static float F(string output, string field, int n)
	{
		// Reads the nth (zero-based) "field = number" print as a float. It parses with the
		// invariant culture, so a dot is the decimal point whatever the machine's locale. For
		// example, with prints "CurrentSpeed = 4" then "CurrentSpeed = 1.2", F(output,
		// "CurrentSpeed", 1) is 1.2. Fewer than n + 1 matches throws ArgumentOutOfRangeException.
		return float.Parse(Regex.Matches(output, field + @" = ([-\d.]+)")[n].Groups[1].Value, CultureInfo.InvariantCulture);
	}

	static string[] VortexTypes(string output, int n)
	{
		// Each "show Vortex" prints three Vortex lines, so skipping n * 3 matches and taking 3
		// gives each vortex's Type at the nth show. The lazy .*? stops at the first " Type=" on a
		// line.
		return Regex.Matches(output, @"Vortex#\d Level/\S+ .*? Type=(\w+)").Skip(n * 3).Take(3).Select(m => m.Groups[1].Value).ToArray();
	}

	[Fact]
	public void RareAndDarkOrbsTakeEffect()
	{
		// Each Level segment starts a fresh round, so the prints come in script order.
		// CurrentSpeed 0 and 1 bracket the Slow orb and 2 and 3 bracket the SpeedUp dark orb.
		// GroupMultiplier 1 is the print from the GroupBonus round, and VortexTypes 0 and 1
		// bracket VortexSwap.
		string speed = "show LevelManager CurrentSpeed; ";
		string output = HostRun.Run("wait 3; "
			+ Level(4, 0, 0) + speed + IntoVortex("RareKind", "Slow") + speed
			+ Level(4, 0, 4) + IntoVortex("RareKind", "GroupBonus")
			+ Level(4, 0, 8) + IntoVortex("RareKind", "Jackpot") + "show; "
			+ Level(4, 0, 12) + IntoVortex("RareKind", "NoCooldown") + "show LevelManager NoAbilityCooldown; show LevelManager CurrentAbilityCooldown; "
			+ Level(4, 0, 16) + "set LevelManager CurrentHealth 10; " + IntoVortex("RareKind", "Life") + "show LevelManager CurrentHealth; "
			+ Level(4, 0, 20) + IntoVortex("RareKind", "Invincible") + "show LevelManager IsInvincible; "
			+ Level(4, 16, 0) + "set Vortex#0 Type Green; call Vortex#0 Setup; set Orb#0 Type Green; call Orb#0 Setup; set Orb#1 Type Red; call Orb#1 Setup; "
			+ Tap + "show Vortex; " + IntoVortex("DarkOrbType", "VortexSwap") + "show Vortex; "
			+ Level(4, 0, 0) + speed + IntoVortex("DarkOrbType", "SpeedUp") + speed
			+ Level(4, 0, 0) + PickDark("DarkGroup") + "show DragGroup; show Orb; release; "
			+ Level(4, 0, 0) + PickDark("DarkBomb") + "show AbilityBomb; wait 0.5; show Orb; release; "
			+ Level(4, 0, 0) + PickDark("DarkVortex") + "show AbilityVortex; show Orb");
		// Slow must leave less than 40% of the earlier speed: for example, 2.0 before needs under
		// 0.8 after.
		Assert.True(F(output, "CurrentSpeed", 1) < F(output, "CurrentSpeed", 0) * 0.4f);
		Assert.Equal(2f, F(output, "GroupMultiplier", 1));
		// The Jackpot round's score, printed zero-padded to eight digits.
		Assert.Contains("ScoreText: 00001000", output);
		Assert.Contains("NoAbilityCooldown = True", output);
		Assert.Equal(0f, F(output, "CurrentAbilityCooldown", 0));
		// Health was set to 10 before the Life orb, so this is a gain of 6.
		Assert.Equal(16f, F(output, "CurrentHealth", 0));
		Assert.Contains("IsInvincible = True", output);
		string[] before = VortexTypes(output, 0), after = VortexTypes(output, 1);
		// After VortexSwap, vortex 0 holds vortex 1's old type, vortex 1 holds vortex 2's and
		// vortex 2 holds vortex 0's.
		Assert.Equal(new[] { before[1], before[2], before[0] }, after);
		// SpeedUp must raise the speed by more than 35%.
		Assert.True(F(output, "CurrentSpeed", 3) > F(output, "CurrentSpeed", 2) * 1.35f);
		Assert.Matches(@"DragGroup#0 .*GroupPoints=0 .*GroupIsDark=True", output);
		// An orb in a dark-voided group prints with its dark kind cleared and a point value of
		// -25.
		Assert.Matches(@"Orb#\d DragGroup/Orb\(Clone\) .*DarkOrbType=None CurrentPointValue=-25 .*IsDarkVoided=True", output);
		Assert.Matches(@"AbilityBomb#0 .*IsDarkBomb=True", output);
		// Only text from the first AbilityBomb#0 print onward is searched, so the voided orb must
		// come from a show after the bomb.
		Assert.Matches(@"Orb#\d LevelManager/Orb\(Clone\) .*IsDarkVoided=True", output.Substring(output.IndexOf("AbilityBomb#0")));
		Assert.Matches(@"AbilityVortex#0 .*IsDarkVortex=True", output);
		Assert.Matches(@"Orb#\d Orb\(Clone\) .*CurrentOrbState=SuckedUp", output.Substring(output.IndexOf("AbilityVortex#0")));
	}

	// Picks up Orb#1 alone, releases it and taps the released group.
	const string Tap = "touch " + Orb1 + "; wait 0.1; release; wait 0.1; touch " + Orb1 + "; wait 0.1; release; wait 0.2; ";

	static string Round(string output, int n)
	{
		// Element 0 is the text before the first load, so round n (counting from 0) is element n +
		// 1.
		string[] rounds = output.Split("Loading level : 1");
		return rounds[n + 1];
	}

	[Fact]
	public void PlayerAbilitiesFireOnATapAndActiveAbilitiesAreSetUp()
	{
		// Orb0 and Orb1 become red with their multiplier reset to 1, and Orb2 becomes blue, so the
		// Tap on Orb1 hits a red orb.
		string red = "set Orb#1 Type Red; call Orb#1 Setup; set Orb#1 CurrentMultiplier 1; set Orb#0 Type Red; call Orb#0 Setup; set Orb#0 CurrentMultiplier 1; set Orb#2 Type Blue; call Orb#2 Setup; ";
		string output = HostRun.Run("wait 3; "
			+ Level(0, 0, 0) + "show Orb; " + red + Tap + "show Orb#1 CurrentMultiplier; wait 3.5; show Orb#0 CurrentMultiplier; "
			+ Level(4, 4, 0) + "show DragGroup MaxOrbHoldCount; " + red + Tap + "wait 3; show Orb#2 Type; "
			+ Level(8, 8, 0) + "show DragGroup MaxAttractRange; " + red + Tap + "wait 1.5; show Orb; "
			+ Level(16, 12, 0) + "set Vortex#0 Type Red; call Vortex#0 Setup; " + red + Tap + "show Orb; wait 4; show; "
			+ Level(12, 16, 0) + "show LevelManager AbilityCooldownTime; show LevelManager CurrentAbilityCooldown; " + red + Tap + "show AbilityVortex; show Orb; "
			+ Level(20, 20, 0) + red + "touch " + Orb0 + "; wait 0.1; move " + Orb1 + "; wait 0.1; release; wait 0.1; touch " + Orb1
			+ "; wait 0.1; release; wait 0.2; show AbilityBomb; show Orb");
		Assert.Contains("Active Ability : Normal Red bonus : 2", output);
		// Up to the first CurrentMultiplier print, round 0's text holds the show Orb made before
		// the colours were reset. No red orb in it may print a multiplier of exactly 1; the
		// trailing space rules out values such as 1.5.
		Assert.DoesNotMatch(@"Type=Red .*CurrentMultiplier=1 ", Round(output, 0).Split("CurrentMultiplier =")[0]);
		// Both red orbs that were reset to 1 print 2 again: Orb1 right after the tap, and Orb0 3.5
		// seconds later.
		Assert.Equal(2f, F(output, "CurrentMultiplier", 0));
		Assert.Equal(2f, F(output, "CurrentMultiplier", 1));
		Assert.Contains("MaxOrbHoldCount = 7", output);
		Assert.Contains("Type = Red", output);
		Assert.Contains("MaxAttractRange = 1", output);
		// In round 2, 1.5 s after the tap, Orb#0's printed x must lie between -0.5 and 0.5. The
		// pattern takes 0, -0, 0.3 or -0.49, but not 0.5 or 1.2.
		Assert.Matches(@"Orb#0 LevelManager/Orb\(Clone\) position=\(-?0(\.[0-4]\d*)?,", Round(output, 2));
		// Round 3 has a red vortex: both red orbs end wiped and the score prints 100.
		Assert.Equal(2, Regex.Matches(Round(output, 3), @"Type=Red .*CurrentOrbState=Wiped").Count);
		Assert.Contains("ScoreText: 00000100", Round(output, 3));
		Assert.Contains("AbilityCooldownTime = 9", output);
		Assert.Contains("CurrentAbilityCooldown = 9", output);
		Assert.Matches(@"AbilityVortex#0 .*AbilityOrbType=Red .*Fired=True", output);
		Assert.Matches(@"Orb#\d Orb\(Clone\) .*Type=Red .*CurrentOrbState=SuckedUp", Round(output, 4));
		// Orb2 stays blue, so no blue orb may be sucked up in round 4.
		Assert.DoesNotMatch(@"Type=Blue .*CurrentOrbState=SuckedUp", Round(output, 4));
		Assert.Contains("Active Ability : Normal shield : 10", output);
		Assert.Matches(@"AbilityBomb#0 .*IsDarkBomb=False .*Fired=True", output);
		// Round 5 first drags Orb0 onto Orb1 to make a two-orb group, then taps it. The bomb fires
		// and Orb#0, still red, ends wiped.
		Assert.Matches(@"Orb#0 Orb\(Clone\) .*Type=Red .*CurrentOrbState=Wiped", Round(output, 5));
	}

	[Fact]
	public void GroupPointsGrowWithEachSlotDoubleWithGroupBonusAndAreVoidedByADarkGroupOrb()
	{
		// Orb0 and Orb1 are blue, Orb2 is a GroupBonus rare and Orb4 is a DarkGroup dark orb.
		// GroupPoints is printed after the drag reaches the second orb, after the third, and after
		// the move to 540 1790. Two more moves follow before the final shows.
		string output = HostRun.Run("wait 3; " + Level(4, 0, 4) + "wait 1; set Orb#0 Type Blue; call Orb#0 Setup; set Orb#1 Type Blue; call Orb#1 Setup; "
			+ "set Orb#2 RareKind GroupBonus; set Orb#2 Type None; call Orb#2 Setup; set Orb#4 DarkOrbType DarkGroup; set Orb#4 Type None; call Orb#4 Setup; "
			+ "touch 279 1600; wait 0.1; move 540 1600; wait 0.1; show DragGroup GroupPoints; move 801 1600; wait 0.1; show DragGroup GroupPoints; "
			+ "move 540 1790; wait 0.2; show DragGroup GroupPoints; show DragGroup; show Orb; move 801 1790; wait 0.2; move 279 1790; wait 0.2; show DragGroup; show Orb");
		// The last DragGroup#0 print comes from the final show after the two extra moves; the text
		// before it holds only the earlier show.
		int more = output.LastIndexOf("DragGroup#0");
		// GroupPoints reads 75 with two blue orbs, 150 once the GroupBonus orb joins, and 0 once
		// the group is dark.
		Assert.Equal(new[] { 75f, 150f, 0f }, new[] { F(output, "GroupPoints", 0), F(output, "GroupPoints", 1), F(output, "GroupPoints", 2) });
		Assert.Matches(@"DragGroup#0 .*GroupMultiplier=1 .*GroupIsDark=True", output);
		// Exactly two orb lines of the earlier show print every kind cleared, -25 points and
		// IsDarkVoided.
		Assert.Equal(2, Regex.Matches(output.Substring(0, more), @"DragGroup/Orb\(Clone\) .*Type=None RareKind=None DarkOrbType=None CurrentPointValue=-25 .*IsDarkVoided=True").Count);
		// Two more orbs picked into the voided group: it stays dark and every value stays negative.
		Assert.Matches(@"^DragGroup#0 .*GroupPoints=0 .*GroupIsDark=True", output.Substring(more));
		Assert.Equal(6, Regex.Matches(output.Substring(more), @"DragGroup/Orb\(Clone\) .*CurrentPointValue=-25 ").Count);
	}

	[Fact]
	public void AColourAbilityFiresOnlyOnItsColourNeverOnARareOrbAndStartsTheCooldown()
	{
		// Player ability 16 fires a red AbilityVortex, as in round 4 above. A blue tap and then a
		// Jackpot tap leave it unfired; the red tap after them fires it.
		string output = HostRun.Run("wait 3; " + Level(4, 16, 0) + "set Orb#1 Type Blue; call Orb#1 Setup; " + Tap + "show AbilityVortex; show LevelManager CanUseAbility; "
			+ "set Orb#1 RareKind Jackpot; set Orb#1 Type None; call Orb#1 Setup; " + Tap + "show AbilityVortex; "
			+ "set Orb#1 RareKind None; set Orb#1 Type Red; call Orb#1 Setup; " + Tap + "show AbilityVortex; wait 3.5; show LevelManager CanUseAbility");
		Assert.Single(Regex.Matches(output, @"AbilityVortex#0 .*AbilityOrbType=Red .*Fired=True"));
		// The first CanUseAbility print comes after the blue tap and the second 3.5 s after the
		// red one, so the cooldown is still running then.
		Assert.Equal("True False", string.Join(" ", Regex.Matches(output, "CanUseAbility = (True|False)").Select(m => m.Groups[1].Value)));
	}

	[Collection("Engine")]
	public class Rules
	{
		static Orb MakeOrb(Orb.OrbType type, float x, bool active = true)
		{
			// The object stays inactive while the collider, Orb, sprite, icon and text parts are
			// attached, then takes the given active state. Type is set last. Every orb is tagged
			// Orb and placed on the x axis at the given x.
			GameObject g = new GameObject("Orb");
			g.SetActive(false);
			g.tag = "Orb";
			g.transform.position = new Vector3(x, 0, 0);
			g.AddComponent<CircleCollider2D>();
			Orb orb = g.AddComponent<Orb>();
			orb.OrbSprite = g.AddComponent<SpriteRenderer>();
			orb.IconSprite = new GameObject("Icon").AddComponent<SpriteRenderer>();
			orb.TextGroupRef = new GameObject("Text");
			g.SetActive(active);
			orb.Type = type;
			return orb;
		}

		[Fact]
		public void AbilitiesTakeOnlyPlainVisibleActiveOrbsOfTheirColour()
		{
			InProcess.Start();
			Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
			cam.gameObject.tag = "MainCamera";
			cam.orthographic = true;
			// Orthographic size 5 shows 5 world units above and below the camera, so the orb at x
			// = 50 lies far outside the view.
			cam.orthographicSize = 5;
			cam.transform.position = new Vector3(0, 0, -10);
			Orb red = MakeOrb(Orb.OrbType.Red, 0), blue = MakeOrb(Orb.OrbType.Blue, 1), clicked = MakeOrb(Orb.OrbType.Red, 2);
			Orb rare = MakeOrb(Orb.OrbType.Red, -1), dark = MakeOrb(Orb.OrbType.Red, -2), hidden = MakeOrb(Orb.OrbType.Red, 50), off = MakeOrb(Orb.OrbType.Red, 3, false);
			rare.RareKind = Ability.AbilityRareKind.Jackpot;
			dark.DarkOrbType = DarkOrb.DarkOrbType.DarkBomb;
			GameObject untagged = new GameObject("Wall");
			untagged.AddComponent<BoxCollider2D>();
			PlayerAbility ability = new GameObject("Ability").AddComponent<PlayerAbility>();
			ability.ClickedOrb = clicked;
			// Hits are built directly from the colliders, one per orb plus an untagged wall, so no
			// physics query runs.
			List<Collider2D> all = new List<Orb> { red, blue, clicked, rare, dark, hidden, off }.Select(o => (Collider2D)o.GetComponent<CircleCollider2D>()).ToList();
			all.Add(untagged.GetComponent<BoxCollider2D>());
			RaycastHit2D[] hits = all.Select(c => new RaycastHit2D { collider = c }).ToArray();
			// Red returns only the plain red orb. The clicked orb, the Jackpot rare, the dark orb,
			// the off-screen one, the inactive one and the untagged wall are all left out.
			Assert.Equal(new[] { red }, ability.FilterOrbsBasedOnType(hits, Orb.OrbType.Red));
			// None accepts any colour, so blue joins red. Green has no candidate, and empty hits
			// give an empty result.
			Assert.Equal(new[] { red, blue }, ability.FilterOrbsBasedOnType(hits, Orb.OrbType.None));
			Assert.Empty(ability.FilterOrbsBasedOnType(hits, Orb.OrbType.Green));
			Assert.Empty(ability.FilterOrbsBasedOnType(new RaycastHit2D[0], Orb.OrbType.None));
		}
	}
}

/*
 * Registers a builder for each scene by name. When a builder runs, it creates the scene's objects
 * and wires their fields the way a scene file would. Builders lean on Build.Fill to make the
 * children named in each call, then set the values and links Fill leaves empty, and hide the
 * groups that start closed. Pool prefabs are made on the first P lookup and cached for all later
 * scenes, and the managers are made only on the first menu build.
 */
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using TouchScript;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using static Build;

// The scenes, built in code: objects, references between them, and prefabs for the pools.
public static class Scenes
{
	/// <summary>
	/// Set on the first menu build, so a later return to the menu does not create the managers
	/// again.
	/// </summary>
	static bool _managersMade;
	static Dictionary<string, GameObject> _prefabs;

	public static void Register()
	{
		Engine.RegisterScene("_Menu", Menu);
		Engine.RegisterScene("_Game", Game);
		for (int i = 0; i < 4; i++)
		{
			// Copies the loop variable so each lambda builds its own level; capturing i would give
			// every closure its final value of 4.
			int n = i;
			Engine.RegisterScene("Level_" + n, () => Level(n));
		}
		Engine.RegisterScene("Samples", Samples);
	}

	static Camera MainCamera(float size)
	{
		Camera cam = Add<Camera>("Main Camera", null);
		// Tagged so that lookups of the main camera by tag, such as Camera.main, find it.
		cam.gameObject.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		cam.orthographic = true;
		cam.orthographicSize = size;
		cam.backgroundColor = new Color(0.1f, 0.1f, 0.15f);
		return cam;
	}

	static GameObject P(string name)
	{
		if (_prefabs == null)
		{
			_prefabs = new Dictionary<string, GameObject>();
			MakePrefabs();
		}
		// Builds every prefab on the first call; an unregistered name throws KeyNotFoundException.
		return _prefabs[name];
	}

	static SpawnPool Pool(string name, Transform parent, params string[] prefabs)
	{
		SpawnPool pool = Add<SpawnPool>(name, parent);
		// Each name passes through P, so creating the first pool also builds the whole prefab set.
		pool.prefabs.AddRange(prefabs.Select(P));
		return pool;
	}

	// A scrolling list of pooled items, laid out by its UIAlign.
	static SpawnPool List(string name, Transform parent, string prefab, out RectTransform rect, out ScrollRect scroll, out UIAlign align)
	{
		SpawnPool pool = Pool(name, parent, prefab);
		rect = Get<RectTransform>(pool.gameObject);
		scroll = Get<ScrollRect>(pool.gameObject);
		align = Get<UIAlign>(pool.gameObject);
		return pool;
	}

	static void Menu()
	{
		if (!_managersMade)
		{
			_managersMade = true;
			Settings.Managers();
		}
		MainCamera(10);
		MenuManager mm = Add<MenuManager>("MenuManager");
		mm.MenuUI = Add<CanvasGroup>("MenuUI", mm.transform);
		Transform ui = mm.MenuUI.transform;
		// Fill with field names fills only those fields, under the given parent. A group must
		// therefore exist before the fields inside it are filled beneath it: MenuGroup comes first
		// here, then its sections.
		Fill(mm, ui, "MenuGroup", "LoadingTextRef");
		mm.LoadingTextRef.text = "Loading...";
		Fill(mm, mm.MenuGroup.transform, "TopBarButtonGroup", "BottomPlayerCredits", "BottomBarUIAlignRef", "AchievementsBtnIconButtonRef", "PlaySection", "UpgradesSection", "StoreSection");
		Buttons(mm.TopBarButtonGroup, "Play", "Upgrades", "Store");
		mm.BottomBarUIAlignRef.AlignJustified = UIAlign.UIAlignJustified.Center;
		mm.BottomBarUIAlignRef.Spacing = 20;
		// The bottom bar's three buttons are made by hand, and their RectTransforms become the
		// align's element list.
		mm.BottomBarUIAlignRef.UiElements = new[] { "Options", "Achievements", "About" }.Select(n => Get<RectTransform>(Add<Button>(n, mm.BottomBarUIAlignRef.transform).gameObject)).ToList();

		Fill(mm, mm.PlaySection, "PlaySelectAbilityGrp", "PlaySelectLevelGrp", "PlayLevelAbilitiesBarRef");
		Buttons(mm.PlayLevelAbilitiesBarRef, "Levels", "Abilities");
		Fill(mm, mm.PlaySelectAbilityGrp, "ActiveCard", "PlayerCard", "RareCard", "DifficultyButtonGroup", "GoButton");
		mm.ActiveCard.Type = Ability.AbilityType.Active;
		mm.PlayerCard.Type = Ability.AbilityType.Player;
		mm.RareCard.Type = Ability.AbilityType.Rare;
		mm.GoButtonTextFade = Make<UIFadeText>("GoText", mm.GoButton.transform);
		mm.GoButtonTextFade.TextRef.text = "GO";
		Buttons(mm.DifficultyButtonGroup, "Beginner", "Expert", "Insane");
		foreach (ButtonSelection b in mm.DifficultyButtonGroup.Buttons)
		{
			DifficultyButton d = b.Button.gameObject.AddComponent<DifficultyButton>();
			d.ButttonRef = b.Button;
			Fill(d);
		}
		mm.PlaySelectLevelSpawnPoolRef = List("LevelList", mm.PlaySelectLevelGrp, "LevelThumb", out mm.PlaySelectLevelRectRef, out mm.PlaySelectLevelScrollRectRef, out mm.PlaySelectLevelAlignRef);

		Fill(mm, mm.UpgradesSection, "UpgradesFilterBarRef", "UpgradesTypeBarRef", "ProgressTextRef", "ActiveCardsGroupRef", "PlayerCardsGroupRef", "RareCardsGroupRef");
		Fill(mm, mm.UpgradesFilterBarRef, "UpgradesFilterLockedButton", "UpgradesFilterNormalButton", "UpgradesFilterRareButton", "UpgradesFilterEpicButton", "UpgradesFilterLegendaryButton");
		// Every rarity filter starts switched on.
		foreach (Toggle t in new[] { mm.UpgradesFilterLockedButton, mm.UpgradesFilterNormalButton, mm.UpgradesFilterRareButton, mm.UpgradesFilterEpicButton, mm.UpgradesFilterLegendaryButton })
		{
			t.isOn = true;
		}
		Buttons(mm.UpgradesTypeBarRef, "Active", "Player", "Rare");
		mm.ActiveUpgradesSpawnPoolRef = List("ActiveList", mm.ActiveCardsGroupRef, "UpgradeCard", out mm.ActiveRectRef, out mm.ActiveScrollRectRef, out mm.ActiveAlignRef);
		mm.PlayerUpgradesSpawnPoolRef = List("PlayerList", mm.PlayerCardsGroupRef, "UpgradeCard", out mm.PlayerRectRef, out mm.PlayerScrollRectRef, out mm.PlayerAlignRef);
		mm.RareUpgradesSpawnPoolRef = List("RareList", mm.RareCardsGroupRef, "UpgradeCard", out mm.RareRectRef, out mm.RareScrollRectRef, out mm.RareAlignRef);

		SpawnPool store = Pool("StoreList", mm.StoreSection, "StoreItem");
		mm.StoreItemsSpawnPoolRef = store;
		mm.StoreItemsAlignRef = Get<UIAlign>(store.gameObject);
		mm.StoreItemsAlignRef.AlignDirection = UIAlign.UIAlignDirection.Vertical;
		Fill(mm, mm.StoreSection, "RewardAdsGroupRef");
		Fill(mm, mm.RewardAdsGroupRef.transform, "RewardAdsText");

		Fill(mm, ui, "PopupRef", "FullScreenGrp", "OptionsGroupRef", "RateGamePopupRef", "AboutGroupRef");
		Fill(mm, mm.FullScreenGrp, "FullScreenCard", "FullScreenCardDescriptTextRef", "FullScreenCreditCostRef", "FullScreenUnlockGroup");
		Fill(mm, mm.OptionsGroupRef, "MusicToggleButton", "SoundFXToggleButton", "NotificationsToggleButton");
		Fill(mm, mm.RateGamePopupRef.transform, "RateGameBodyText");
		Fill(mm, mm.AboutGroupRef.transform, "VersionTextRef");
		// A final unrestricted Fill supplies every field still empty, under the manager itself;
		// fields set above now hold objects and are skipped.
		Fill(mm);
		// Fill leaves popups and side groups active; they are switched off here so they start
		// hidden.
		mm.PopupRef.gameObject.SetActive(false);
		mm.FullScreenGrp.gameObject.SetActive(false);
		mm.OptionsGroupRef.gameObject.SetActive(false);
		mm.RateGamePopupRef.SetActive(false);
		mm.AboutGroupRef.SetActive(false);
	}

	static void Game()
	{
		Camera cam = MainCamera(10);
		ScreenSizeCameraSettings size = cam.gameObject.AddComponent<ScreenSizeCameraSettings>();
		size.adjustCamera = cam;
		// The camera's orthographic size is picked per device size from the two groups in
		// Settings.CameraSizes.
		size.cameraSettings = Settings.CameraSizes();
		cam.gameObject.AddComponent<GameCamera>().CameraRef = cam;

		Background bg = Add<Background>("Background", null);
		bg.Colors = Settings.BackgroundColors();
		Fill(bg);
		bg.SpriteRef.gameObject.AddComponent<ScreenSizeTransformSettings>().transformSettings = Settings.BackgroundSizes();

		LevelManager lm = Add<LevelManager>("LevelManager");
		lm.LoadingUI = Add<Canvas>("LoadingUI", lm.transform);
		lm.GameUI = Add<Canvas>("GameUI", lm.transform);
		Transform load = lm.LoadingUI.transform, game = lm.GameUI.transform;
		// Four tip objects are made under the loading canvas.
		lm.TipGroups = Enumerable.Range(0, 4).Select(i => Go("Tip" + i, load)).ToArray();
		Fill(lm, load, "LoadingBG", "ReadyToPlayGroup", "ProgressBarGroup", "TipTitleTextRef", "TipBodyTextRef");
		Fill(lm, lm.ReadyToPlayGroup.transform, "LevelTypeBtnGroup");
		Buttons(lm.LevelTypeBtnGroup, "Timed", "Survival");
		Fill(lm, lm.ProgressBarGroup.transform, "ProgressBar");

		Fill(lm, game, "TimeText", "ScoreText", "PausedPopup", "HealthBar", "AbilityCooldown", "AbilityIcon", "ActiveIcon", "RareIcon", "DifficultyText", "TrainingOverlayRef", "CountdownGrp", "PopupRef", "EndGameGrp", "LoadingText");
		// Fade returns a fade component with FadeOnStart off; the time fade is then pointed at the
		// text it fades.
		lm.TimeTextFade = Fade<UIFadeText>(lm.TimeText);
		lm.TimeTextFade.TextRef = lm.TimeText;
		lm.PauseFadeText = Make<UIFadeText>("PausedText", lm.PausedPopup);
		lm.PauseFadeText.TextRef.text = "PAUSED";
		lm.AbilityIconFade = Fade<UIFadeImage>(lm.AbilityIcon);
		lm.ActiveIconFade = Fade<UIFadeImage>(lm.ActiveIcon);
		lm.RareIconFade = Fade<UIFadeImage>(lm.RareIcon);
		lm.HealthFade = Fade<UIFadeImage>(lm.HealthBar);
		Fill(lm, lm.CountdownGrp.transform, "CountdownText", "CountdownSpin");
		Fill(lm, lm.EndGameGrp.transform, "EndGameLevelText", "EndGameAccuracyCountText", "EndGamePercentText", "EndGameTimeText", "EndGameScoreText", "EndGameDifficultyText", "EndGameCreditsEarned", "LeaderboardButtonTextRef", "EndGameButtonUIAlign", "EndGameLevelUnlockedGroup", "EndGameCompletedGroup");
		lm.EndGameCreditsEarned.PlayerCreditUpdate = false;
		Fill(lm, lm.EndGameLevelUnlockedGroup.transform, "EndGameLevelUnlockedText");
		Fill(lm, lm.EndGameCompletedGroup.transform, "EndGameCompletedPanel", "EndGameCompletedText");
		// The end-game results that animate in, listed in order.
		lm.EndGameAnimateIn = new[] { lm.EndGameLevelText.gameObject, lm.EndGameAccuracyCountText.gameObject, lm.EndGamePercentText.gameObject, lm.EndGameTimeText.gameObject, lm.EndGameScoreText.gameObject, lm.EndGameCreditsEarned.gameObject };
		// Five colours for the percent collected, running from red to green.
		lm.PercentCollectedColors = new[] { Color.red, new Color(1, 0.5f, 0), Color.yellow, new Color(0.5f, 1, 0), Color.green };
		// One pool holds the orb, every effect prefab and every ability prefab.
		lm.SpawnPoolRef = Pool("Pool", lm.transform, "Orb", "EffectFlashAbility", "EffectPointsPopup", "EffectCircleWave", "AbilityElectric", "AbilityReplicator", "AbilityMagnet", "AbilityWipe", "AbilityVortex", "AbilityBomb");
		Fill(lm);
		lm.LoadingText.text = "Loading...";
		// The loading text is filled with its message but starts disabled.
		lm.LoadingText.enabled = false;
		lm.CountdownGrp.SetActive(false);
		lm.PopupRef.gameObject.SetActive(false);
		lm.EndGameGrp.SetActive(false);
		lm.EndGameCompletedGroup.SetActive(false);
		lm.EndGameLevelUnlockedGroup.SetActive(false);

		GameObject dg = Go("DragGroup");
		CircleCollider2D circle = dg.AddComponent<CircleCollider2D>();
		circle.isTrigger = true;
		// The drag group's trigger circle has a radius of 0.75 units.
		circle.radius = 0.75f;
		DragGroup drag = dg.AddComponent<DragGroup>();
		drag.GroupPointsRef = Add<TextMesh>("GroupPoints", dg.transform);
		drag.GroupPointsRenderRef = Get<MeshRenderer>(drag.GroupPointsRef.gameObject);
		drag.GroupCountRef = Add<TextMesh>("GroupCount", dg.transform);
		drag.GroupCountRenderRef = Get<MeshRenderer>(drag.GroupCountRef.gameObject);
		Fill(drag);

		GameObject dead = Go("DeadZone", null, 0, -13);
		BoxCollider2D box = dead.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		// A 30 by 4 trigger box centred at y -13, below the vortex row at -6.5.
		box.size = new Vector2(30, 4);
		dead.AddComponent<DeadZone>();
		Add<TouchManager>("TouchManager");
	}

	static T Fade<T>(Graphic g) where T : MonoBehaviour
	{
		T fade = g.gameObject.AddComponent<T>();
		Fill(fade);
		// FadeOnStart is set by reflection because T is only constrained to MonoBehaviour; every
		// fade type passed here needs that public field, or the call throws.
		typeof(T).GetField("FadeOnStart").SetValue(fade, false);
		return fade;
	}

	public static Vortex MakeVortex(string name, Transform parent, float x, float y, float radius, bool on)
	{
		GameObject g = Go(name, parent, x, y);
		CircleCollider2D col = g.AddComponent<CircleCollider2D>();
		col.isTrigger = true;
		col.radius = radius;
		// Level switches off the last vortex of level 0 this way, and the ability vortex prefab
		// starts with its trigger off.
		col.enabled = on;
		Vortex v = g.AddComponent<Vortex>();
		v.InnerSprite = Add<SpriteRenderer>("Inner", g.transform);
		v.InnerSpinRef = v.InnerSprite.gameObject.AddComponent<Spin>();
		v.OuterSprite = Add<SpriteRenderer>("Outer", g.transform);
		v.OuterSpinRef = v.OuterSprite.gameObject.AddComponent<Spin>();
		// Only the outer ring gets a speed, -45 on z; the inner spin keeps its default.
		v.OuterSpinRef.speed = new Vector3(0, 0, -45);
		return v;
	}

	static void Level(int n)
	{
		if (!Application.isPlaying)
		{
			// Opened on its own in the editor: a camera for the thumbnail and the project's folder it is saved in.
			MainCamera(10);
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.dataPath, "Scenes", "Resources"));
		}
		Level level = Add<Level>("Level");
		level.DifficultyLevelSettings = Settings.Difficulties(n);
		level.CaptureImageLineMat = new Material(Shader.Find("Sprites/Default"));
		// layout[0] holds the vortex x positions and layout[1] the spawner x positions; Layouts
		// has entries only for levels 0 to 3.
		float[][] layout = Settings.Layouts[n];
		for (int i = 0; i < layout[0].Length; i++)
		{
			// Vortexes sit on y -6.5 with radius 1.2; in level 0 the last one, at x 3.5, starts
			// disabled.
			MakeVortex("Vortex_" + i, level.transform, layout[0][i], -6.5f, 1.2f, !(n == 0 && i == layout[0].Length - 1));
		}
		for (int i = 0; i < layout[1].Length; i++)
		{
			// Spawner i aims at vortex i+1, wrapping round. In level 0, spawner 0 at x -2 ends
			// over the vortex at x 0, and spawner 1 at x 2 ends over the one at x 3.5.
			float x = layout[1][i], end = layout[0][(i + 1) % layout[0].Length];
			Spawner s = Add<Spawner>("Spawner_" + i, level.transform, x, 9.5f);
			s.PathRef = Add<iTweenPath>("Spawner_" + i + "_Path", s.transform);
			s.PathRef.pathName = s.name + "_Path";
			// The path runs from the spawner at y 9.5 through two bends to y -4 above the target
			// vortex. For x -2 and a target at 0, the nodes are (-2, 9.5), (-0.8, 5), (1, 0) and
			// (0, -4).
			s.PathRef.nodes = new List<Vector3> { new Vector3(x, 9.5f, 0), new Vector3(x * 0.4f, 5, 0), new Vector3(-x * 0.5f, 0, 0), new Vector3(end, -4, 0) };
			GameObject track = Go("Track", s.transform);
			track.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Sprites/Default"));
			s.AnimatedUVRef = track.AddComponent<AnimatedUVs>();
		}
		Add<Spin>("Spinner", level.transform, 0, 8).gameObject.AddComponent<SpriteRenderer>();
	}

	static void MakePrefabs()
	{
		GameObject orbObj = Go("Orb");
		orbObj.tag = "Orb";
		// Orbs go on Settings.OrbLayer, the one layer that GameManager's OrbsLayerMask selects.
		orbObj.layer = Settings.OrbLayer;
		orbObj.AddComponent<CircleCollider2D>().radius = 0.4f;
		Orb orb = orbObj.AddComponent<Orb>();
		orb.TextGroupRef = Go("TextGroup", orbObj.transform);
		orb.MultiplierTextRef = Add<TextMesh>("Multiplier", orb.TextGroupRef.transform);
		orb.MultiplierTextMeshRef = Get<MeshRenderer>(orb.MultiplierTextRef.gameObject);
		orb.MultiplierXTextRef = Add<TextMesh>("X", orb.TextGroupRef.transform);
		orb.MultiplierXTextRef.text = "x";
		orb.MultiplierXTextMeshRef = Get<MeshRenderer>(orb.MultiplierXTextRef.gameObject);
		Fill(orb);
		// Each prefab is stored under the name that Pool and P look it up by.
		_prefabs["Orb"] = Prefab(orb);
		_prefabs["EffectFlashAbility"] = Prefab(Make<FlashAbilityEffect>("EffectFlashAbility"));
		PointsPopupEffect points = Make<PointsPopupEffect>("EffectPointsPopup");
		// Makes sure the popup's text object carries a MeshRenderer beside its TextMesh.
		Get<MeshRenderer>(points.TextRef.gameObject);
		_prefabs["EffectPointsPopup"] = Prefab(points);
		_prefabs["EffectCircleWave"] = Prefab(Make<CircleWaveEffect>("EffectCircleWave"));
		AbilityElectric electric = Make<AbilityElectric>("AbilityElectric");
		// Each line renderer Fill gave the electric ability gets its own additive material, tinted
		// white at half alpha.
		foreach (LineRenderer line in electric.LineRenderers)
		{
			line.material = new Material(Shader.Find("Particles/Additive"));
			line.material.SetColor("_TintColor", new Color(1, 1, 1, 0.5f));
		}
		_prefabs["AbilityElectric"] = Prefab(electric);
		_prefabs["AbilityReplicator"] = Prefab(Make<AbilityReplicator>("AbilityReplicator"));
		_prefabs["AbilityMagnet"] = Prefab(Make<AbilityMagnet>("AbilityMagnet"));
		_prefabs["AbilityWipe"] = Prefab(Make<AbilityWipe>("AbilityWipe"));
		// Add rather than Make, so no Fill runs; VortexRef is built by MakeVortex instead.
		AbilityVortex vortex = Add<AbilityVortex>("AbilityVortex");
		vortex.VortexRef = MakeVortex("Vortex", vortex.transform, 0, 0, 1, false);
		_prefabs["AbilityVortex"] = Prefab(vortex);
		_prefabs["AbilityBomb"] = Prefab(Make<AbilityBomb>("AbilityBomb"));

		LevelThumb thumb = Make<LevelThumb>("LevelThumb");
		thumb.DifficultyColors = new[] { Color.green, Color.yellow, Color.red };
		thumb.LockedColor = new Color(0.5f, 0.5f, 0.5f);
		_prefabs["LevelThumb"] = Prefab(thumb);
		_prefabs["UpgradeCard"] = Prefab(Make<UpgradeAbilityCard>("UpgradeCard"));
		_prefabs["StoreItem"] = Prefab(Make<UIStoreItem>("StoreItem"));
		// The Ball prefab, requested only by the Samples scene, also carries a MeshRenderer.
		_prefabs["Ball"] = Prefab(Get<MeshRenderer>(Make<InputExample_Ball>("Ball").gameObject));
	}

	static void Samples()
	{
		MainCamera(5);
		Add<TouchManager>("TouchManager");
		GameObject cube = Go("Cube", null, -2, 2);
		cube.AddComponent<BoxCollider>();
		cube.AddComponent<Rigidbody>().useGravity = false;
		cube.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
		cube.AddComponent<TapGesture>();
		cube.AddComponent<Tap_Breaker>();
		GameObject sprite = Go("Sprite", null, 2, 2);
		sprite.AddComponent<BoxCollider2D>();
		sprite.AddComponent<SpriteRenderer>().material = new Material(Shader.Find("Sprites/Default"));
		sprite.AddComponent<TapGesture>();
		sprite.AddComponent<Layers_Sprite>();
		GameObject pan = Go("Pan_Object", null, 0, -2);
		GameObject button = Go("Button", pan.transform, 0, 0.5f);
		button.AddComponent<BoxCollider>();
		button.AddComponent<TapGesture>();
		button.AddComponent<PressGesture>();
		button.AddComponent<ReleaseGesture>();
		button.AddComponent<Pan_Button>();
		pan.AddComponent<Pan_Object>();
		// Asking for Ball here builds all prefabs if no earlier scene has.
		Add<InputExample>("InputExample").Prefab = P("Ball");
		Make<Reign.Tools.InputMapper>("InputMapper");
	}
}

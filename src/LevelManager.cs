using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.UI;
using PathologicalGames;

/// <summary>
/// Level manager
/// </summary>
public class LevelManager : MonoBehaviour {
	/// <summary>
	/// Our LevelManager instance.
	/// </summary>
	public static LevelManager instance;

	/// <summary>
	/// The Level modes.
	/// </summary>
	public enum LevelMode {
		Timed,
		Survival
	}
	
	[Header("TESTING:")]
	/// <summary>
	/// Use test settings? debug only
	/// </summary>
	public bool UseTestSettings = false;
	/// <summary>
	/// Testing win?
	/// </summary>
	public bool TestWin = false;
	/// <summary>
	/// Testing lose?
	/// </summary>
	public bool TestLoss = false;
	/// <summary>
	/// Test Skip loading?
	/// </summary>
	public bool TestSkipLoading = false;
	/// <summary>
	/// The test tip index.
	/// </summary>
	public int TestLoadingTipIndex = -1;
	/// <summary>
	/// The TestMode of level.
	/// </summary>
	public LevelMode TestLevelMode = LevelMode.Timed;
	/// <summary>
	/// The time for a timed level to use.
	/// </summary>
	public float TestTimedTime = 0.0f;
	/// <summary>
	/// Determines if TestDifficulty setting should be used.
	/// </summary>
	public bool TestDifficulty = false;
	/// <summary>
	/// The Difficulty kind to use.
	/// </summary>
	public GameManager.LevelDifficulty TestDifficultySetting = GameManager.LevelDifficulty.Beginner;
	/// <summary>
	/// The test level index.
	/// </summary>
	public int TestLevelIndex = 0; // choose from the Levels array in GameManager
	/// <summary>
	/// The kind of active ability to use.
	/// </summary>
	public Ability.AbilityActiveKind TestActiveKind = Ability.AbilityActiveKind.None;
	/// <summary>
	/// The active ability value index to use.
	/// </summary>
	public int TestActiveValueIndex = 0;
	/// <summary>
	/// The player ability kind to use.
	/// </summary>
	public Ability.AbilityPlayerKind TestAbilityKind = Ability.AbilityPlayerKind.None;
	/// <summary>
	/// The player ability value index to use.
	/// </summary>
	public int TestAbilityValueIndex = 0;
	/// <summary>
	/// The rare ability kind to use.
	/// </summary>
	public Ability.AbilityRareKind TestRareKind = Ability.AbilityRareKind.None;
	/// <summary>
	/// The rare ability value index to use.
	/// </summary>
	public int TestRareValueIndex = 0;
	/// <summary>
	/// The test health perc.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float TestHealthPerc = 1.0f;
	/// <summary>
	/// Determines whether spawn a rare orb first
	/// </summary>
	public bool TestSpawnRareOrbFirst = false;
	/// <summary>
	/// Determines whether spawn a dark orb first
	/// </summary>
	public bool TestSpawnDarkOrbFirst = false;
	/// <summary>
	/// Adds to the starting level speed.
	/// </summary>
	public float TestSpeedIncrease = 0.0f;
	/// <summary>
	/// Is the player Invincible?
	/// </summary>
	public bool IsInvincible = false;
	/// <summary>
	/// Can the player use abilities without cooling down?
	/// </summary>
	public bool NoAbilityCooldown = false;


	[Header("Settings:")]
	/// <summary>
	/// The percent correct to complete level.
	/// </summary>
	public float PercentAccuracyToComplete = 0.80f;
	/// <summary>
	/// The Training spawn rare orb time.
	/// </summary>
	public float TrainingRareSpawnTime = 25f;
	/// <summary>
	/// The Training spawn dark orb time.
	/// </summary>
	public float TrainingDarkOrbSpawnTime = 55f;
	/// <summary>
	/// The Training spawn second vortex time.
	/// </summary>
	public float TrainingAnotherVortex = 85f;
	/// <summary>
	/// The Training done time.
	/// </summary>
	public float TrainingDoneTime = 120f;
	/// <summary>
	/// The incorrect orb multiplier points.
	/// </summary>
	public int IncorrectOrbMultiplier = -5; // positvely the incorrect orb multiplier points
	/// <summary>
	/// The ability cooldown time.
	/// </summary>
	public float AbilityCooldownTime = 10.0f;
	/// <summary>
	/// The percent to speed up total speed.
	/// </summary>
	public float SpeedUpPercent = 1.4f; // is a percentage, so positive is faster, less then 1 means negative percentage
	/// <summary>
	/// The percent to slow down total speed.
	/// </summary>
	public float SlowDownPercent = 0.35f; // is a percentage, so positive is faster, less then 1 means negative percentage
	/// <summary>
	/// The total starting health.
	/// </summary>
	public int StartingHealth = 30; // 30 = 3 mistakes (each mistake is -10)
	/// <summary>
	/// The minimum health to cause the health to blink
	/// </summary>
	public int BlinkMinHealth = 2;
	/// <summary>
	/// The credits bonus for precent correct.
	/// </summary>
	public int CreditsBonusPercCorrect = 25; // perc * CreditsBonusPercCorrect = credits awared at end game
	/// <summary>
	/// The credits per second at the end of the game.
	/// </summary>
	public float CreditsPerSecond = 0.1f; // seconds spent playinng * .10 = credits, example: a 10 point multplier @ .1 per sec = 1 credit * multplier => 10 credits
	/// <summary>
	/// The conversion amount of points to credits.
	/// </summary>
	public float CreditsPerPoint = 0.001f; // points / 1,000 = credits
	/// <summary>
	/// The most the credits will be when you see the credits button.
	/// </summary>
	public int CreditsMaxSaying = 200;
	/// <summary>
	/// The pitch of the SoundTrack between Min and Max
	/// </summary>
	public Vector2 SoundTrackPitchSpeed = new Vector2(0.85f, 1.15f);
	
	/// <summary>
	/// The camera shake scale.
	/// </summary>
	public Vector3 CameraShakeAmount = new Vector3(0.5f, 0.5f, 0f);
	/// <summary>
	/// The camera shake duration.
	/// </summary>
	public float CameraShakeTime = 0.5f;
	/// <summary>
	/// The ability icon fade time.
	/// </summary>
	public float AbilityIconFadeTime = 3f;
	/// <summary>
	/// The leader button color when logged in.
	/// </summary>
	public Color LBBtnActiveColor = Color.white;
	/// <summary>
	/// The leader button color when logged out.
	/// </summary>
	public Color LBBtnInActiveColor = Color.white;
	/// <summary>
	/// The color of the completed bar.
	/// </summary>
	public Color CompletedColor = Color.white;
	/// <summary>
	/// The color of the not completed bar.
	/// </summary>
	public Color NotCompletedColor = Color.white;

	/// <summary>
	/// The colors of the endgame percent collected.
	/// </summary>
	public Color[] PercentCollectedColors;
	
	// If we are falling behind on the screen sizes, use the same speed as the tallest screen aspect ratios, square Mothership.
	// 1 is the standard, smaller then that will increase
	[HideInInspector]
	public float ScreenSizeSpeedPerc = 1.0f;
	
	/// <summary>
	/// The current speed defined by level speed + modifiers.
	/// </summary>
	[HideInInspector]
	public float CurrentSpeed;
	/// <summary>
	/// The current health.
	/// </summary>
	[HideInInspector]
	public int CurrentHealth;
	/// <summary>
	/// The current spawn rate defined by spae spacing / speed.
	/// </summary>
	[HideInInspector]
	public float CurrentSpawnRate;
	/// <summary>
	/// The current active ability of the level.
	/// </summary>
	[HideInInspector]
	public Ability CurrentActiveAbility;
	/// <summary>
	/// The current player ability of the level.
	/// </summary>
	[HideInInspector]
	public Ability CurrentPlayerAbility;
	/// <summary>
	/// The current rare ability of the level.
	/// </summary>
	[HideInInspector]
	public Ability CurrentRareAbility;
	/// <summary>
	/// The current ability cooldown.
	/// </summary>
	[HideInInspector]
	public float CurrentAbilityCooldown;
	
	/// <summary>
	/// The get ready flag.
	/// </summary>
	[HideInInspector]
	public bool CanUseAbility = true;
	/// <summary>
	/// The last spawn time.
	/// </summary>
	float _lastSpawnTime = -100f;
	/// <summary>
	/// The display health percent.
	/// </summary>
	float _DisplayHealth = 1f;
	/// <summary>
	/// The time since the last used ability.
	/// </summary>
	float _lastUsedAbilityTime = -100f;
	/// <summary>
	/// The time for next dark orb spawn.
	/// </summary>
	float _darkOrbSpawnTime = -1f;
	/// <summary>
	/// The time since the last dark orb spawn.
	/// </summary>
	float _lastDarkOrbSpawn = -1f;
	/// <summary>
	/// The time last played the vortex spawn change sound.
	/// </summary>
	float _lastPlayedVortexSound = -100f;
	/// <summary>
	/// The Level's soundtrack speed value.
	/// </summary>
	float _soundTrackPitch = 0.75f;
	/// <summary>
	/// The Level's saved soundtrack speed value.
	/// </summary>
	float _recSoundTrackPitch = 0.75f;

	[Header("GUI Loading:")]
	/// <summary>
	/// The Loading UI canvas component.
	/// </summary>
	public Canvas LoadingUI;
	/// <summary>
	/// The Loading UI background.
	/// </summary>
	public GameObject LoadingBG;
	/// <summary>
	/// The ready to play UI group.
	/// </summary>
	public GameObject ReadyToPlayGroup;
	/// <summary>
	/// The UI Button Group to determine the level Mode kind.
	/// </summary>
	public UIButtonGroup LevelTypeBtnGroup;
	/// <summary>
	/// The progress bar group.
	/// </summary>
	public GameObject ProgressBarGroup;
	/// <summary>
	/// The asynchronous level load
	/// </summary>
	private AsyncOperation _levelLoad;
	/// <summary>
	/// Determines if the level is loaded
	/// </summary>
	private bool _isLoaded = false;
	/// <summary>
	/// The Loading progress bar image.
	/// </summary>
	public Image ProgressBar;
	/// <summary>
	/// The tip title text.
	/// </summary>
	public Text TipTitleTextRef;
	/// <summary>
	/// The tip body text.
	/// </summary>
	public Text TipBodyTextRef;
	public GameObject[] TipGroups;

	[Header("GUI Start Game:")]
	/// <summary>
	/// The countdown text UI
	/// </summary>
	public Text CountdownText;
	/// <summary>
	/// The countdown spinner
	/// </summary>
	public Spin CountdownSpin;
	/// <summary>
	/// The countdown group
	/// </summary>
	public GameObject CountdownGrp;

	[Header("GUI Game:")]
	/// <summary>
	/// The Gameplay UI canvas component.
	/// </summary>
	public Canvas GameUI;
	/// <summary>
	/// The popup UI.
	/// </summary>
	public Popup PopupRef;
	/// <summary>
	/// The time ui text.
	/// </summary>
	public Text TimeText;
	public UIFadeText TimeTextFade;
	/// <summary>
	/// The total score ui text.
	/// </summary>
	public Text ScoreText;
	/// <summary>
	/// The paused ui popup container.
	/// </summary>
	public RectTransform PausedPopup;
	/// <summary>
	/// The pause text that fades
	/// </summary>
	public UIFadeText PauseFadeText;
	/// <summary>
	/// The ui health progress bar.
	/// </summary>
	public Image HealthBar;
	/// <summary>
	/// The ui ability cooldown progress bar.
	/// </summary>
	public Image AbilityCooldown;
	/// <summary>
	/// The ui ability current player ability icon.
	/// </summary>
	public Image AbilityIcon;
	/// <summary>
	/// The player ability icon fade.
	/// </summary>
	public UIFadeImage AbilityIconFade;
	/// <summary>
	/// The ui current active ability icon.
	/// </summary>
	public Image ActiveIcon;
	/// <summary>
	/// The active ability icon fade.
	/// </summary>
	public UIFadeImage ActiveIconFade;
	/// <summary>
	/// The ui current rare ability icon.
	/// </summary>
	public Image RareIcon;
	/// <summary>
	/// The Rare icon fade.
	/// </summary>
	public UIFadeImage RareIconFade;
	/// <summary>
	/// The Health icon fade.
	/// </summary>
	public UIFadeImage HealthFade;
	/// <summary>
	/// The difficulty text.
	/// </summary>
	public Text DifficultyText;
	/// <summary>
	/// The training overlay, so we can see the abilities as we click OK.
	/// </summary>
	public RectTransform TrainingOverlayRef;

	[Header("GUI End Game:")]
	/// <summary>
	/// The endgame group.
	/// </summary>
	public GameObject EndGameGrp;
	/// <summary>
	/// The endgame level text to show level/mode.
	/// </summary>
	public Text EndGameLevelText;
	/// <summary>
	/// The endgame text for collected count.
	/// </summary>
	public Text EndGameAccuracyCountText;
	/// <summary>
	/// The endgame text for precent correct.
	/// </summary>
	public Text EndGamePercentText;
	/// <summary>
	/// The end game text for time elapsed.
	/// </summary>
	public Text EndGameTimeText;
	/// <summary>
	/// The end game text for total score.
	/// </summary>
	public Text EndGameScoreText;
	/// <summary>
	/// The end game text for difficulty.
	/// </summary>
	public Text EndGameDifficultyText;
	/// <summary>
	/// The credits earned endgame component.
	/// </summary>
	public CreditCost EndGameCreditsEarned;
	/// <summary>
	/// The leaderboard button text that changes based on time/survival.
	/// </summary>
	public Text LeaderboardButtonTextRef;
	/// <summary>
	/// The end game UI align component.
	/// </summary>
	public UIAlign EndGameButtonUIAlign;
	/// <summary>
	/// The group to unlock a level or not.
	/// </summary>
	public GameObject EndGameLevelUnlockedGroup;
	/// <summary>
	/// The unlocked level text.
	/// </summary>
	public Text EndGameLevelUnlockedText;
	/// <summary>
	/// The group to show completed bar and text.
	/// </summary>
	public GameObject EndGameCompletedGroup;
	/// <summary>
	/// The completed colored bar.
	/// </summary>
	public Image EndGameCompletedPanel;
	/// <summary>
	/// The end game completed text.
	/// </summary>
	public Text EndGameCompletedText;
	/// <summary>
	/// The done loading text.
	/// </summary>
	public Text LoadingText;
	/// Which endgame ui items to fade in at the end of the level
	public GameObject[] EndGameAnimateIn;

	[Header("References:")]
	/// <summary>
	/// The Spawn pool reference for despawning.
	/// </summary>
	public SpawnPool SpawnPoolRef;

	/// <summary>
	/// The is ready flag.
	/// </summary>
	private bool _isReady;
	/// <summary>
	/// The level settings defined by difficulty.
	/// </summary>
	private LevelSettings _levelSettings;
	/// <summary>
	/// The did spawn flag.
	/// </summary>
	private bool _spawning = false;
	/// <summary>
	/// The time at pause called.
	/// </summary>
	private float _pausedTime;
	/// <summary>
	/// The last speed update.
	/// </summary>
	private float _lastSpeedUpdate;

	/// <summary>
	/// The time.
	/// </summary>
	private float _Time;
	/// <summary>
	/// The score.
	/// </summary>
	private int _Score;
	/// <summary>
	/// The display score for counting up/down.
	/// </summary>
	private float _DisplayScore;

	/// <summary>
	/// The type of the orb multiplier bonus.
	/// </summary>
	private Orb.OrbType _orbMultiplierBonusType;
	/// <summary>
	/// The orb multiplier power.
	/// </summary>
	private int _orbMultiplierBonus;
	/// <summary>
	/// The all points multiplier power.
	/// </summary>
	private int _allPointsMultiplierBonus;
	/// <summary>
	/// The shield life chance.
	/// </summary>
	private int _shieldLifeChance;
	/// <summary>
	/// The forced colors.
	/// </summary>
	private List<Orb.OrbType> _abilityForcedColors;
	/// <summary>
	/// The time since last rare orb spawn.
	/// </summary>
	private float _lastRareSpawn;
	/// <summary>
	/// The time for next rare orb spawn.
	/// </summary>
	private float _spawnRareTime;
	/// <summary>
	/// The change speed start value.
	/// </summary>
	private float _changeSpeedStart;
	/// <summary>
	/// Determines if the speed is changed.
	/// </summary>
	private bool _speedIsChanged;
	/// <summary>
	/// The count of all collected correct orbs this level.
	/// </summary>
	private int _collectedCorrectOrbCount;
	/// <summary>
	/// The count of all collected orbs this level.
	/// </summary>
	private int _collectedOrbCount;
	/// <summary>
	/// The count current active orbs.
	/// </summary>
	private int _currentOrbCount;
	/// <summary>
	/// The audio source of the vortex loop sound.
	/// </summary>
	private AudioSource _vortexLoopSound;
	/// <summary>
	/// Determines if training rare orb was spawned.
	/// </summary>
	private bool _trainingSpawnedRare = false;
	/// <summary>
	/// Determines if training dark orb was spawned.
	/// </summary>
	private bool _trainingSpawnedDark = false;
	/// <summary>
	/// The training vortex index.
	/// </summary>
	private int _trainingVortexIndex;
	/// <summary>
	/// The dark orb triggered count.
	/// </summary>
	private int _darkOrbTriggeredCount = 0;
	/// <summary>
	/// The index of the this level.
	/// </summary>
	private int _thisLevelIndex;
	/// <summary>
	/// The chance to show a random message at end game.
	/// </summary>
	private int _endgameSayingIndex;
	/// <summary>
	/// Determines if the level was completed.
	/// </summary>
	private bool _levelCompleted;
	/// <summary>
	/// Determines if we should unlock the next level.
	/// </summary>
	private bool _levelUnlocked;
	/// <summary>
	/// The current level mode.
	/// </summary>
	private LevelMode _currentLevelMode;

	void Awake () {
		instance = this;
		ReadyToPlayGroup.SetActive(false);
		ProgressBarGroup.SetActive(true);
		LoadingBG.SetActive(true);
		LoadingUI.enabled = true;
		TrainingOverlayRef.gameObject.SetActive(false);
		GameUI.enabled = false;
	}

	/// <summary>
	/// Add event listeners to the eventmanager for app loaded
	/// </summary>
	void Start () {
		EventManager.instance.addEventListener(GameEvent.SOCIAL_AUTHENTICATED_EVENT, this.gameObject, "OnSocialAuthenticated");
		EventManager.instance.addEventListener(GameEvent.SOCIAL_FAILED_AUTHENTICATION_EVENT, this.gameObject, "OnSocialAuthenticated");
		
		if (!AppManager.instance.appLoaded) {
			EventManager.instance.addEventListener(GameEvent.APP_LOADED, this.gameObject, "OnAppLoaded");
		} else {
			OnAppLoaded(null);
		}
	}

	/// <summary>
	/// Cleanup
	/// </summary>
	void OnDestroy () {
		EventManager.instance.removeAllEventListeners(this.gameObject);
	}

	/// <summary>
	/// On the event the app is loaded, begin loading the level async so we can show the loading screen and keep app responsive
	/// </summary>
	/// <param name="evt">Evt.</param>
	void OnAppLoaded (GameEvent evt) {
		if (!Application.isEditor) {
			// Test settings are honored only in the editor. Builds always play with the real
			// selections.
			UseTestSettings = false;
		}

		bool returnToMenu = false;
		// force selected abilities
		if (PlayerController.controller.SelectedActiveAbilityIndex == -1 || 
			PlayerController.controller.SelectedPlayerAbilityIndex == -1 ||
			PlayerController.controller.SelectedRareAbilityIndex == -1) {
			// Any unselected ability sends the player back to the menu. Test settings only
			// override this when all three test kinds are set.
			returnToMenu = true;
		}
		// if testing
		if (UseTestSettings && TestActiveKind != Ability.AbilityActiveKind.None && 
			TestAbilityKind != Ability.AbilityPlayerKind.None &&
			TestRareKind != Ability.AbilityRareKind.None ) {
			returnToMenu = false;
		}
		
		if (returnToMenu) { // abilities have not been selected
			Debug.Log("No abilities selected, returning to menu!");
			GoToMenu();
			return;
		}
		
		if (UseTestSettings) {
			if (TestLevelIndex >= 0) {
				GameManager.instance.CurrentLevel = TestLevelIndex;
			}
		}
		// start async level loading
		StartCoroutine(LoadLevel());
	}

	/// <summary>
	/// Loads the level async.
	/// </summary>
	/// <returns>The level.</returns>
	IEnumerator LoadLevel() {
		RandomTip();

		_isLoaded = false;
		int levelToLoad = GameManager.instance.CurrentLevel;
		if (Application.isEditor) {
			// The editor override is used once and then reset to -1.
			int editorLevelToLoad = CryptoPlayerPrefs.GetInt("EditorLoadLevel", -1);
			Debug.Log("Editor level load: " + editorLevelToLoad);
			if (editorLevelToLoad >= 0) {
				levelToLoad = editorLevelToLoad;
				CryptoPlayerPrefs.SetInt("EditorLoadLevel", -1);
			}
		}
		GameManager.instance.CurrentLevel = levelToLoad;
		Debug.Log("Loading level : " + levelToLoad);
		_levelLoad = Application.LoadLevelAdditiveAsync("Level_" + levelToLoad);
		while (!_levelLoad.isDone) {
			yield return _levelLoad.isDone;
			// Unity reports load progress that stops short of 1, so the bar is scaled to progress
			// minus 0.5, and stays empty below that. A progress of 0.9 draws at 0.4, and the timed
			// fill below then takes over from 0.5.
			ProgressBar.transform.localScale = new Vector3(Mathf.Max(_levelLoad.progress - 0.5f, 0f), 1f, 1f);
		}
		// fake extra loading time
		if ((UseTestSettings && !TestSkipLoading) || !UseTestSettings) {
			float loadTime = 1.5f;
			float progress = 0.5f;
			float incrementTime = 0.05f;
			// The fill goes from 0.5 to 1.0 in 0.05 s ticks over 1.5 s. That is 30 ticks of 0.5 /
			// 30 ≈ 0.0167 each, and the clamp stops the last tick from overshooting 1.
			float increment = progress / (loadTime / incrementTime);
			while (progress < 1.0f) {
				progress += increment;
				progress = Mathf.Clamp(progress, 0f, 1f);
				ProgressBar.transform.localScale = new Vector3(progress, 1f, 1f);
				yield return new WaitForSeconds(incrementTime);
			}
		}
		_levelLoad = null;
		_isLoaded = true;
		ReadyCheck();
		if (UseTestSettings && TestSkipLoading) {
			ReadyToPlay();
		}
	}

	/// <summary>
	/// Pick a random loading tip/body based on what you can set next to each other in the tip groups
	/// </summary>
	void RandomTip() {
		DataController.XMLTip[] tips = DataController.controller.gameData.tips.tip;
		int tipIndex = UnityEngine.Random.Range(0, tips.Length);
		if (UseTestSettings && TestLoadingTipIndex >= 0) {
			tipIndex = TestLoadingTipIndex;
		} else if (PlayerController.controller.NewPlayerTraining) { // if new player, show first tip which explains the training
			tipIndex = 0;
		}
		// The index is clamped to the number of tip groups, not the number of tips, so both arrays
		// must line up.
		tipIndex = Mathf.Clamp(tipIndex, 0, TipGroups.Length - 1);
		Debug.Log("Random loading tip " + tipIndex);
		TipTitleTextRef.text = tips[tipIndex].title;
		TipBodyTextRef.text = DataController.controller.ConvertLineBreaks(tips[tipIndex].body);
		for (int i = 0; i < TipGroups.Length; i++) {
			TipGroups[i].SetActive(i == tipIndex ? true : false);
		}
	}

	/// <summary>
	/// Callback for Buildcomplete event, flag game to be ready and if ready we can start the game
	/// </summary>
	public void OnLevelIsLoaded () {
		Debug.Log("OnLevelIsLoaded");
		ReadyCheck();
	}

	/// <summary>
	/// Check if buildcomplete?  then call ReadyToPlay
	/// </summary>
	void ReadyCheck () {
		if (_isLoaded) {
			ProgressBarGroup.SetActive(false);
			// Training (level 0) starts as soon as it is loaded. Other levels wait for the player
			// to press ready.
			if (GameManager.instance.CurrentLevel == 0) {
				ReadyToPlay();
			} else {
				ReadyToPlayGroup.SetActive(true);
				System.GC.Collect();
			}
		}
	}

	/// <summary>
	/// The level is ready to play, so start level and set settings up.
	/// </summary>
	public void ReadyToPlay () {
		_thisLevelIndex = GameManager.instance.CurrentLevel;

		LoadingBG.SetActive(false);
		// hide loading and show game up
		LoadingUI.enabled = false;
		GameUI.enabled = true;

		SoundController.controller.PlayRandomSoundTrack();

		// Button index 0 selects Timed, and any other index selects Survival.
		_currentLevelMode = LevelTypeBtnGroup.SelectedIndex == 0 ? LevelMode.Timed : LevelMode.Survival;
		if (UseTestSettings) {
			_currentLevelMode = TestLevelMode;
		}
		if (GameManager.instance.CurrentLevel == 0) {
			PlayerController.controller.NewPlayerTraining = true;
			// forced settings for training
			_currentLevelMode = LevelMode.Survival;
		} else {
			PlayerController.controller.NewPlayerTraining = false;
		}

		Debug.Log("Level Mode : " + _currentLevelMode.ToString());

		float ratio = 1f;
		// Because ratio is fixed at 1, this always gives 0.055 × (1 + 0) = 0.055. A ratio below 1
		// would raise the value, for example 0.8 gives 0.055 × 1.2 = 0.066.
		ScreenSizeSpeedPerc = 0.055f * ( 1 + ( 1 - ratio ) );

		_thousandSymbol = DataController.controller.GetTextField("thousand");

		DragGroup.instance.Setup();

		GameManager.LevelDifficulty currentDifficulty = (UseTestSettings && TestDifficulty) ? TestDifficultySetting : PlayerController.controller.SelectedLevelDifficulty;
		// Training always uses Beginner.
		currentDifficulty = PlayerController.controller.NewPlayerTraining ? GameManager.LevelDifficulty.Beginner : currentDifficulty;
		// The first settings entry is the fallback when no entry matches the difficulty.
		_levelSettings = Level.instance.DifficultyLevelSettings[ 0 ];
		// get correct level difficulty based on selected difficulty level in settings
		for (int i = 0; i < Level.instance.DifficultyLevelSettings.Length; i++) {
			if (Level.instance.DifficultyLevelSettings[i].Difficulty == currentDifficulty) {
				_levelSettings = Level.instance.DifficultyLevelSettings[i];
				break;
			}
		}
		string difficulty = string.Empty;
		if (PlayerController.controller.NewPlayerTraining) {
			difficulty = DataController.controller.GetTextField("training");
		} else {
			difficulty = DataController.controller.GetTextField(_levelSettings.Difficulty.ToString());
		}
		DifficultyText.text = difficulty;

		Debug.Log(_levelSettings.Difficulty.ToString() + " Difficulty");
		// set time if time mode
		if (_currentLevelMode == LevelMode.Timed) {
			_Time = _levelSettings.TimedTime;
			if (UseTestSettings && TestTimedTime > 0) {
				_Time = TestTimedTime;
			}
		}
		// set starting fields
		CurrentHealth = StartingHealth;
		CurrentSpeed = _levelSettings.StartSpeed + (UseTestSettings ? TestSpeedIncrease : 0.0f);
		// The spawn interval is the spacing divided by speed. A spacing of 2 at speed 1 spawns
		// every 2 s.
		CurrentSpawnRate = _levelSettings.SpawnRateSpacing / CurrentSpeed;
		CurrentAbilityCooldown = AbilityCooldownTime; // ability cooldown
		// for testing
		if (UseTestSettings) {
			// For example, a test percentage of 0.5 gives round(30 × 0.5) = 15 health.
			CurrentHealth = Mathf.RoundToInt(StartingHealth * TestHealthPerc);
		}

		_soundTrackPitch = GetSoundPitchBasedOnSpeed();
		SoundController.controller.soundTrackAudioSource.pitch = _soundTrackPitch;
		
		_spawnRareTime = UnityEngine.Random.Range(_levelSettings.RareSpawnRate.x, _levelSettings.RareSpawnRate.y);
		if (UseTestSettings && TestSpawnRareOrbFirst) {
			_lastRareSpawn = -100f;
			_spawnRareTime = 5f;
		} else {
			// The rare timer is set half an interval into the future, so the first rare orb comes
			// after 1.5 intervals. With a drawn interval of 20 s, the first rare orb spawns about
			// 30 s in.
			_lastRareSpawn = Time.time + (_spawnRareTime * 0.5f);
		}

		_darkOrbSpawnTime = UnityEngine.Random.Range(_levelSettings.DarkOrbSpawnRate.x, _levelSettings.DarkOrbSpawnRate.y);
		if (UseTestSettings && TestSpawnDarkOrbFirst) {
			_lastDarkOrbSpawn = -100f;
			_darkOrbSpawnTime = 5f;
		} else {
			_lastDarkOrbSpawn = Time.time - (_darkOrbSpawnTime * 0.5f);
		}

		_darkOrbTriggeredCount = 0;

		if (!UseTestSettings) {
			// Debug flags left on in the inspector are cleared outside test runs.
			IsInvincible = false;
			NoAbilityCooldown = false;
		}

		// read selections and setup abilities
		SetupAbilities();

		// setup vortexes and colors
		SetupVortexes();

		// last but not least, flag ready
		_isReady = true;
		// start game
		GameManager.instance.StartGame();
		// make sure pause is setup and start fade
		PauseFadeText.Stop();
		PausedPopup.gameObject.SetActive(false);

		if (UseTestSettings) {
			// Test runs never enter training.
			PlayerController.controller.NewPlayerTraining = false;
		}
		if (PlayerController.controller.NewPlayerTraining) {
			PlayerController.controller.NewPlayerTrainingStep = PlayerController.TrainingStep.ShowAbilities;
			// Vortex 2 is the default. The first disabled vortex is used instead, and it gets
			// enabled at the AnotherVortex step.
			_trainingVortexIndex = 2;
			for (int i = 0; i < Level.instance.Vortexes.Count; i++) {
				if (!Level.instance.Vortexes[i].IsEnabled) {
					_trainingVortexIndex = i;
					break;
				}
			}
			NextTrainingStep();
		} else {
			PlayerController.controller.NewPlayerTraining = false;
		}
		// spawn first orbs
		Spawn();

		// if testing why not just end the game now
		if (UseTestSettings) {
			// won it
			if (TestWin) {
				_collectedCorrectOrbCount = 100;
				_collectedOrbCount = 100;
				if (_currentLevelMode == LevelMode.Survival) {
					// These are large values chosen to exercise the end screen formatting.
					_Time = 200.0f; // too big
				} else {
					_Time = 0.0f; // counting down
				}
				DisplayTime();
				_Score = 150000; // too big
				DisplayScore();
				EndGame ();
			} else if (TestLoss) {
				EndGame ();
			}
		}
	}

	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name="paused">If set to <c>true</c> paused.</param>
	void OnApplicationPause (bool paused) {
		// The game pauses when the app is backgrounded.
		if (GameManager.instance.Playing && paused && !GameManager.instance.Paused) {
			GameManager.instance.Paused = true;
			OnPauseChange();
		}
	}

	/// <summary>
	/// Raises the application focus event.
	/// </summary>
	/// <param name="hasFocus">If set to <c>true</c> has focus.</param>
	void OnApplicationFocus(bool hasFocus) {
		// Losing focus pauses the game only if it is not already paused, so the paused timestamp
		// is not overwritten.
		if (GameManager.instance.Playing && !hasFocus && !GameManager.instance.Paused) {
			GameManager.instance.Paused = true;
			OnPauseChange();
		}
	}

	public void Pause(bool showPausePopup = true) {
		GameManager.instance.Paused = true;
		OnPauseChange(showPausePopup);
	}

	/// <summary>
	/// On the pause state changed, adjust timing, pause music, show/hide pause popup
	/// </summary>
	public void OnPauseChange (bool showPausePopup = true) {
		if (GameManager.instance.Paused) {
			_pausedTime = Time.time;
			_spawning = false;
			_recSoundTrackPitch = _soundTrackPitch;
			// During training the music keeps its pitch while the tutorial popups pause the game.
			if (!PlayerController.controller.NewPlayerTraining) {
				_soundTrackPitch = 0f;
			}
			if (showPausePopup) {
				PauseFadeText.Fade();
				PausedPopup.gameObject.SetActive(true);
			}
			// Collecting garbage here keeps the cost away from active play.
			System.GC.Collect();
		} else {
			// add extra time we were paused so we don't see a major spawn
			float diffInTime = Time.time - _pausedTime;
			// Every "last time" stamp is shifted forward by the paused duration. Otherwise the
			// timers would see the pause as elapsed time, and spawns, rare and dark orbs,
			// cooldowns and speed steps would all fire at once on resume.
			_lastSpawnTime += diffInTime;
			_lastRareSpawn += diffInTime;
			_lastDarkOrbSpawn += diffInTime;
			_lastUsedAbilityTime += diffInTime;
			_lastSpeedUpdate += diffInTime;
			_lastPlayedVortexSound += diffInTime;
			
			_spawning = true;
			PauseFadeText.Stop();
			PausedPopup.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Toggle Pause
	/// </summary>
	public void TogglePause() {
		GameManager.instance.Paused = !GameManager.instance.Paused;
		OnPauseChange();
	}

	/// <summary>
	/// UnPause
	/// </summary>
	public void UnPause() {
		GameManager.instance.Paused = false;
		OnPauseChange();
	}

	/// <summary>
	/// UnPause with animation
	/// </summary>
	public void UnPauseCountdown () {
		// This restores the pitch saved at pause before the countdown begins, so the music ramps
		// back up during the three seconds.
		_soundTrackPitch = _recSoundTrackPitch;
		PauseFadeText.Stop();
		PausedPopup.gameObject.SetActive(false);
		StartCoroutine(StartUnPauseCountdown());
	}

	/// <summary>
	/// Animate to countdown from 3 and then allow play
	/// </summary>
	IEnumerator StartUnPauseCountdown () {
		int count = 3;
		float startScale = 0.5f;
		float scaleTo = 1.25f;
		CountdownGrp.gameObject.SetActive(true);
		for (int i = 0; i < count; i++) {
			// The spinner speeds up with each count.
			CountdownSpin.multiplier = i + 1;
			CountdownText.transform.localScale = new Vector3(startScale, startScale, startScale);
			CountdownText.text = (count - i).ToString();
			// Any running scale tween is stopped so the new one starts from the reset scale.
			iTween.Stop(CountdownText.gameObject);
			iTween.ScaleTo(CountdownText.gameObject, iTween.Hash("scale", new Vector3(scaleTo, scaleTo, scaleTo), "time", 0.5f, "easetype", iTween.EaseType.easeOutCirc));
			yield return new WaitForSeconds(1f);
		}
		CountdownGrp.gameObject.SetActive(false);
		GameManager.instance.Paused = false;
		OnPauseChange();
	}

	/// <summary>
	/// Debug/Oops.  Shake the camera
	/// </summary>
	public void ShakeCamera () {
		iTween.ShakePosition(Camera.main.gameObject, iTween.Hash("amount", CameraShakeAmount, "time", CameraShakeTime));
	}

	string _thousandSymbol = string.Empty;
	/// <summary>
	/// Converts to format with , between 1000's
	/// </summary>
	/// <returns>The string in pretty format</returns>
	public string PointsToString (int points) {
		string pointStr = points.ToString();
		if (points >= 10000) {
			// The trailing comma in "#,##0," divides the value by 1000 and rounds it, and then the
			// localized thousand symbol is appended. For example, 12345 shows as "12" plus the
			// symbol. Values under 10000 are shown in full.
			pointStr = ((double)Mathf.RoundToInt(points)).ToString("#,##0," + _thousandSymbol, CultureInfo.InvariantCulture);
		}
		return pointStr;
	}

	/// <summary>
	/// Show a popup
	/// </summary>
	/// <param name="title">The title text</param>
	/// <param name="body">The body text</param>
	/// <param name="okButton">Should we show OK Button</param>
	/// <param name="cancelButton">Should we display cancel button</param>
	/// <param name="okCallback">Ok button callback Action</param>
	/// <param name="cancelCallback">Cancel button callback Action</param>
	public void ShowPopup(string title, string body, bool okButton, bool cancelButton, bool progress = false, bool blackout = true, Action okCallback = null, Action cancelCallback = null, Vector2 position = default(Vector2)) {
		PopupRef.TitleTextRef.text = title;
		PopupRef.BodyTextRef.text = body;
		PopupRef.OkButtonRef.gameObject.SetActive(okButton);
		PopupRef.CancelButtonRef.gameObject.SetActive(cancelButton);
		PopupRef.ProgressGrpRef.gameObject.SetActive(progress);
		PopupRef.okCallback = okCallback;
		PopupRef.cancelCallback = cancelCallback;
		PopupRef.Blackout = blackout;
		// A zero position means the popup keeps its current placement.
		if (position != Vector2.zero) {
			PopupRef.RectTransformRef.position = new Vector3(position.x, position.y, 0);
		}
		PopupRef.gameObject.SetActive(true);
	}

	/// <summary>
	/// Hide the popup
	/// </summary>
	public void HidePopup () {
		PopupRef.gameObject.SetActive(false);
	}

	/// <summary>
	/// Endgame: Return to menu
	/// </summary>
	public void GoToMenu () {
		// The game is unpaused before leaving so the next scene does not start paused.
		if (GameManager.instance.Paused) {
			GameManager.instance.TogglePause();
		}
		GameManager.instance.GoToMenu();
	}

	/// <summary>
	/// Endgame: Restart the level
	/// </summary>
	public void RestartGame () {
		if (GameManager.instance.Paused) {
			GameManager.instance.TogglePause();
		}
		GameManager.instance.RestartGame();
	}

	/// <summary>
	/// Endgame: Quit the game, no save!
	/// </summary>
	public void QuitGame () {
		if (GameManager.instance.Paused) {
			GameManager.instance.TogglePause();
		}
		GameManager.instance.QuitGame();
	}
	
	/// <summary>
	/// Update
	/// </summary>
	void Update () {
		if (GameManager.instance.Playing && _isReady) {
			if (!GameManager.instance.Paused) {
				// check for spawn
				if (Time.time - _lastSpawnTime > CurrentSpawnRate && _spawning) {
					Spawn();
				}

				if (_spawning) {
					// Survival counts up and timed counts down. The time only advances while
					// spawning, which is off during pauses and after the game ends.
					if (_currentLevelMode == LevelMode.Survival) {
						_Time += Time.deltaTime;
					} else {
						_Time -= Time.deltaTime;
						_Time = (_Time < 0) ? 0 : _Time;
						// The timer starts flashing in the last 15 s.
						if (_Time <= 15 && !TimeTextFade.IsFading) {
							TimeTextFade.Fade();
						}
					}

					DisplayTime();
					DisplayScore();
				}

				DisplayHealth();

				// check for endgame
				if ((_currentLevelMode == LevelMode.Timed && _Time == 0f) || CurrentHealth <= 0) {
					EndGame ();
				}

				// The periodic speed ramp is suspended while a slow or speed-up effect is active,
				// so that ResetSpeed restores the saved speed without ramp steps mixed in.
				if (Time.time - _lastSpeedUpdate > _levelSettings.UpdateRate && !_speedIsChanged) {
					_lastSpeedUpdate = Time.time;
					CurrentSpeed += _levelSettings.SpeedIncrease;
					CurrentSpawnRate = _levelSettings.SpawnRateSpacing / CurrentSpeed;
					_soundTrackPitch = GetSoundPitchBasedOnSpeed();
				}

				float timeSinceCooldown = Time.time - _lastUsedAbilityTime;
				if (timeSinceCooldown < CurrentAbilityCooldown && !NoAbilityCooldown) {
					CanUseAbility = false;
					// The cooldown bar drains as time passes. With a 10 s cooldown and 4 s
					// elapsed, the fill is 1 − 0.4 = 0.6.
					AbilityCooldown.fillAmount = 1f - (timeSinceCooldown / CurrentAbilityCooldown);
				} else {
					CanUseAbility = true;
					AbilityCooldown.fillAmount = 0f;
				}
			}
			// always update soundtrack pitch
			SoundController.controller.soundTrackAudioSource.pitch = Mathf.Lerp(SoundController.controller.soundTrackAudioSource.pitch, _soundTrackPitch, Time.deltaTime * 2f);
		}
	}

	float GetSoundPitchBasedOnSpeed () {
		float pitchRange = SoundTrackPitchSpeed.y - SoundTrackPitchSpeed.x;
		// Speed is mapped linearly onto the pitch range, reaching the top at speed 2.5. With
		// StartSpeed 1 and CurrentSpeed 1.75, perc is 0.5 and the pitch is 0.85 + 0.30 × 0.5 =
		// 1.0. Speeds outside this span are clamped to the range ends.
		float perc = (CurrentSpeed - _levelSettings.StartSpeed) / (2.5f - _levelSettings.StartSpeed);
		float pitch = SoundTrackPitchSpeed.x + (pitchRange * perc);
		pitch = Mathf.Clamp(pitch, SoundTrackPitchSpeed.x, SoundTrackPitchSpeed.y);
		return pitch;
	}

	/// <summary>
	/// Next training step.
	/// </summary>
	/// <param name="replaceText">Replace text in xml with this string.</param>
	public void NextTrainingStep (string replaceText = "") {
		if (PlayerController.controller.NewPlayerTraining) {
			// Each training popup pauses the game without showing the pause popup.
			Pause(false);
			DataController.XMLField[] trainingFields = DataController.controller.gameData.training.field;
			// The training step enum value is used directly as an index into the training XML
			// fields, so the field order must match the TrainingStep order.
			string fieldText = trainingFields[(int)PlayerController.controller.NewPlayerTrainingStep].Name;

			replaceText = GetTrainingText(replaceText);

			if (replaceText.Length > 0) {
				// Only the "{0}" placeholder is replaced.
				fieldText = fieldText.Replace("{0}", replaceText);
			}
			string titleText = DataController.controller.GetTextField("training");
			ShowPopup(titleText, fieldText, true, true, false, false, HideTrainingPopup, StopTraining);

			// special cases
			if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.ShowAbilities) {
				TrainingOverlayRef.gameObject.SetActive(true);
			} else if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.ActiveAbility) {
				ActiveIconFade.Fade(0f);
			} else if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.PlayerAbility) {
				AbilityIconFade.Fade(0f);
			} else if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.RareAbility) {
				RareIconFade.Fade(0f);
			} else if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.GroupUp) {
				HealthFade.Fade(0f);
			} else if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.AnotherVortex) {
				Level.instance.Vortexes[_trainingVortexIndex].Enable();
			}
			// The step is advanced after the popup is shown, so the special cases above act on the
			// step whose text is being displayed.
			PlayerController.controller.IncrementTrainingStep();
		}
	}

	void StopTraining () {
		PlayerController.controller.NewPlayerTraining = false;
		GameManager.instance.GoToMenu();
	}

	string GetTrainingText(string replaceText) {
		switch (PlayerController.controller.NewPlayerTrainingStep) {
		case PlayerController.TrainingStep.ActiveAbility:
			TrainingOverlayRef.gameObject.SetActive(true);
			// The ability text starts with ": " and a line break so it follows the field text.
			replaceText = ": \n" + CurrentActiveAbility.Name + " - " + CurrentActiveAbility.Description;
			break;
		case PlayerController.TrainingStep.PlayerAbility:
			TrainingOverlayRef.gameObject.SetActive(true);
			replaceText = ": \n" + CurrentPlayerAbility.Name + " - " + CurrentPlayerAbility.Description;
			break;
		case PlayerController.TrainingStep.RareAbility:
			TrainingOverlayRef.gameObject.SetActive(true);
			replaceText = ": \n" + CurrentRareAbility.Name + " - " + CurrentRareAbility.Description;
			break;
		}

		return replaceText;
	}

	void HideTrainingPopup () {
		UnPause();
		HidePopup();
		TrainingOverlayRef.gameObject.SetActive(false);
		ActiveIconFade.Stop();
		AbilityIconFade.Stop();
		RareIconFade.Stop();
		HealthFade.Stop();

		// Steps up to GroupUp chain straight into the next popup when OK is pressed. Later steps
		// wait for in-game triggers such as a time threshold or a collected orb.
 		if (PlayerController.controller.NewPlayerTrainingStep <= PlayerController.TrainingStep.GroupUp) {
			NextTrainingStep();
		}

		// special cases
		if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.UnlockAbilities) {
			EndGameAnimateInNow();
		}
			
	}

	void OnSocialAuthenticated (GameEvent evt) {
		if (EndGameGrp.activeSelf) {
			if (AchievementController.controller.authenticated) {
				LeaderboardButtonTextRef.color = LBBtnActiveColor;
			} else {
				LeaderboardButtonTextRef.color = LBBtnInActiveColor;
			}
		}
	}
	
	public void ShowLevelsLeaderboard() {
		int groupIndex = AchievementController.controller.GetGroupIndexBasedOnLevelMode(_currentLevelMode);
		string id = AchievementController.controller.GetLevelLeaderboardId(groupIndex, _thisLevelIndex);
		AchievementController.controller.ShowNativeLeaderBoardPopup(groupIndex, id);
	}

	/// <summary>
	/// End the game, dispaly endgame UI
	/// </summary>
	void EndGame (bool animateInNow = true) {
		// The Playing check makes this run only once. It is reached from Update, from the training
		// end, and from the test settings.
		if (GameManager.instance.Playing) {
			GameManager.instance.EndGame();
			if (!GameManager.instance.Paused) {
				GameManager.instance.TogglePause();
			}

			SoundController.controller.FadeOutSoundTrack();
			SoundController.controller.StopAllSpawnedSounds();
			DragGroup.instance.ClearBlinking();

			_spawning = false;
			// Health is forced to zero at the end of the game so the bar empties, even on a timed
			// win.
			_DisplayHealth = CurrentHealth = 0;
			DisplayHealth();

			TimeTextFade.Stop();
			LoadingText.enabled = false;

			// hide endgame animated in ui items
			for (int i = 0; i < EndGameAnimateIn.Length; i++) {
				EndGameAnimateIn[i].SetActive(false);
			}

			// credits earned
			float percCorrect = (_collectedOrbCount > 0) ? ((float)_collectedCorrectOrbCount / (float)_collectedOrbCount) : 0f;
			// For example, 80% accuracy earns round(25 × 0.8) = 20 credits.
			int creditsEarned = Mathf.RoundToInt(CreditsBonusPercCorrect * percCorrect);
			Debug.Log("Credits for perc correct : " + creditsEarned);
			// In timed mode the credit time is the time used, not the time left. A 120 s level
			// finished at 0 gives 120 s.
			float timeToAddToCredits = (_currentLevelMode == LevelMode.Timed) ? _levelSettings.TimedTime - _Time : _Time;
			// Runs shorter than 45 s earn no time credits. 120 s × 0.1 gives 12 credits.
			int creditsForTime = (timeToAddToCredits < 45.0f) ? 0 : Mathf.RoundToInt(timeToAddToCredits * CreditsPerSecond) ;
			creditsEarned += creditsForTime;
			Debug.Log("Credits for time : " + creditsForTime);

			// For example, 15000 points × 0.001 gives 15 credits.
			int creditsForPoints = Mathf.RoundToInt(_Score * CreditsPerPoint);
			creditsEarned += creditsForPoints;
			Debug.Log("Credits for points : " + creditsForPoints);
			string modeName = DataController.controller.GetTextField((_currentLevelMode == LevelMode.Timed) ? "timed" : "survival");
			EndGameLevelText.text = DataController.controller.GetTextField("level") + " " + _thisLevelIndex + " " + modeName;
			// Accuracy must be strictly above the threshold, so exactly 80% does not complete the
			// level.
			_levelCompleted = (percCorrect > PercentAccuracyToComplete) ? true : false;
			// A timed level only counts as completed if the timer actually reached zero. Losing
			// all health earlier fails it.
			_levelCompleted = (_currentLevelMode == LevelMode.Timed && _Time > 0.0f) ? false : _levelCompleted;
			if (PlayerController.controller.NewPlayerTraining) {
				_levelCompleted = true;
			}
			Debug.Log("Level completed : " + _levelCompleted);
			EndGamePercentText.text = Mathf.FloorToInt(percCorrect * 100f).ToString() + "%";
			// The accuracy picks a color by rounding across the array. With 5 colors and 80%
			// accuracy, the index is round(4 × 0.8) = 3. The array must not be empty.
			int index = Mathf.RoundToInt((PercentCollectedColors.Length - 1) * percCorrect);
			EndGamePercentText.color = PercentCollectedColors[index];
			EndGameAccuracyCountText.text = _collectedCorrectOrbCount + "/" + _collectedOrbCount;
			EndGameTimeText.text = (_currentLevelMode == LevelMode.Timed) ? FormatTime(timeToAddToCredits) : TimeText.text; // format time for timer overrides
			ScoreText.text = string.Format("{0:D8}", _Score);
			EndGameScoreText.text = string.Format("{0:N0}", _Score); // number with , based format
			EndGameDifficultyText.text = DataController.controller.GetTextField(_levelSettings.Difficulty.ToString());

			if (animateInNow) {
				EndGameGrp.SetActive(true);
			}

			EndGameCreditsEarned.SetAmount(creditsEarned);

			// increase number of times played based on difficulty level, used for calculating bonuses
			if (GameManager.instance.CurrentLevel != 0) {
				// Training (level 0) is not counted in the per-difficulty play totals.
				PlayerController.controller.PlayedDifficultyLevels[(int)_levelSettings.Difficulty]++;
			}
			PlayerController.controller.UnspentResources += creditsEarned;
			if (_levelCompleted) {
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Training, 0);
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Beginner, 0);
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Expert, 0);
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Insane, 0);
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.SpareChange, 0);
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.CashOut, 0);
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Payday, 0);
			} 

			// This sets the leaderboard button color now that the end game group may be active.
			OnSocialAuthenticated(null);

			// SUBMIT SCORES TO CURRENT LEVEL ON LEADERBOARD
			if (_levelCompleted) {
				int groupIndex = AchievementController.controller.GetGroupIndexBasedOnLevelMode(_currentLevelMode);
				AchievementController.controller.UpdateLevelLeaderboardScore(groupIndex, _thisLevelIndex, _Score );
			}

			LeaderboardButtonTextRef.text = DataController.controller.GetTextField((_currentLevelMode == LevelMode.Survival) ? "besttimes" : "topscores");
			
			// This sets the completed flag for this difficulty; a failed replay keeps an earlier
			// completion.
			GameManager.instance.Levels[GameManager.instance.CurrentLevel].DifficultyCompleted[(int)_levelSettings.Difficulty] |= _levelCompleted;
			// if level completed and next level is locked, unlock it
			if (_levelCompleted && GameManager.instance.CurrentLevel != GameManager.instance.Levels.Length - 1) {
				if (!PlayerController.controller.NewPlayerTraining) {
					_levelUnlocked = true;
					string textUnlockedLevel = DataController.controller.GetTextField("unlockedlevel");
					textUnlockedLevel = textUnlockedLevel.Replace("{0}", (GameManager.instance.CurrentLevel + 1).ToString());
					EndGameLevelUnlockedText.text = textUnlockedLevel;
					Debug.Log("Unlocked level " + (GameManager.instance.CurrentLevel + 1));
					GameManager.instance.Levels[GameManager.instance.CurrentLevel + 1].Locked = false;
					PlayerController.controller.UnlockedLevelAlert = GameManager.instance.CurrentLevel + 1;
				}
				GameManager.instance.CurrentLevel++;
			} else {
				// Zero means no unlock alert is pending.
				PlayerController.controller.UnlockedLevelAlert = 0;
			}

			PlayerController.controller.PlaysSinceAd++;

			// show ui elements indiv
			if (animateInNow) {
				EndGameAnimateInNow();
			}
		}
	}

	/// <summary>
	/// Animate in starting now!
	/// </summary>
	void EndGameAnimateInNow () {
		EndGameGrp.SetActive(true);
		StartCoroutine(EndGameAnimateInStart());
	}

	/// <summary>
	/// Animates the endgame ui to come into the view.
	/// </summary>
	/// <returns>The game animate in start.</returns>
	IEnumerator EndGameAnimateInStart () {
		OnSocialAuthenticated(null);
		for (int i = 0; i < EndGameAnimateIn.Length; i++) {
			// Items appear 0.1 s apart.
			yield return new WaitForSeconds(0.1f);
			EndGameAnimateIn[i].SetActive(true);
		}
		Vector3 prevPos = EndGameCompletedGroup.transform.localPosition;
		// The completed group lands 30 units above its current position, and the unlocked group 30
		// units below.
		prevPos.y += 30f;

		EndGameCompletedText.text = _levelCompleted ? DataController.controller.GetTextField("levelcompleted") : DataController.controller.GetTextField("levelnotcompleted");
		EndGameCompletedPanel.color = _levelCompleted ? CompletedColor : NotCompletedColor;
		EndGameCompletedGroup.SetActive(true);
		iTween.MoveTo(EndGameCompletedGroup, iTween.Hash("position", prevPos, "islocal", true, "time", 0.4f, "easetype", iTween.EaseType.easeOutElastic)); // fall from top

		if (_levelUnlocked) {
			prevPos = EndGameLevelUnlockedGroup.transform.localPosition;
			prevPos.y -= 30f;
			EndGameLevelUnlockedGroup.SetActive(true);
			iTween.MoveTo(EndGameLevelUnlockedGroup, iTween.Hash("position", prevPos, "islocal", true, "time", 0.4f, "easetype", iTween.EaseType.easeOutElastic)); // fall from top
		}
		// A saying index of 2 or lower plays the try-again sound, and anything higher plays the
		// great-game sound.
		AudioClip endGameSound = (_endgameSayingIndex <= 2 ) ? SoundController.controller.TryAgainSound : SoundController.controller.GreatGameSound;
		SoundController.controller.PlaySound(endGameSound);
		yield return new WaitForSeconds(1f);
		// Collecting garbage after the animations avoids stalls during them.
		System.GC.Collect();
	}

	/// <summary>
	/// Called from the end game screen via button.  Save scores and return to menu.
	/// </summary>
	public void FinishedGame () {
		StartCoroutine(StartFinishedGame());
	}
	IEnumerator StartFinishedGame () {
		LoadingText.enabled = true;
		// Waiting one frame lets the loading text appear before the blocking saves run.
		yield return new WaitForEndOfFrame();
		// reset selected abilites
		PlayerController.controller.SelectedActiveAbilityIndex = -1;
		PlayerController.controller.ActiveShufflesLeft = GameManager.instance.MaxShuffleCount;
		PlayerController.controller.SelectedPlayerAbilityIndex = -1;
		PlayerController.controller.PlayerShufflesLeft =  GameManager.instance.MaxShuffleCount;
		PlayerController.controller.SelectedRareAbilityIndex = -1;
		PlayerController.controller.RareShufflesLeft = GameManager.instance.MaxShuffleCount;
		PlayerController.controller.SaveAllLevelSettings();
		PlayerController.controller.Save();
		GoToMenu();
	}

	#region Setup methods

	/// <summary>
	/// Determines what color orbs should change to
	/// </summary>
	void SetupVortexes () {
		AbilityValue activeValue = CurrentActiveAbility.Values[CurrentActiveAbility.ValueIndex];
		_abilityForcedColors = new List<Orb.OrbType>();
		// Duplicate colors are skipped, so two abilities of one color claim only one vortex.
		if (activeValue.OrbType != Orb.OrbType.None && !_abilityForcedColors.Contains(activeValue.OrbType)) {
			_abilityForcedColors.Add(activeValue.OrbType);
		}

		AbilityValue playerValue = CurrentPlayerAbility.Values[CurrentPlayerAbility.ValueIndex];
		if (playerValue.OrbType != Orb.OrbType.None && !_abilityForcedColors.Contains(playerValue.OrbType)) {
			_abilityForcedColors.Add(playerValue.OrbType);
		}

		AbilityValue rareValue = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex];
		if (rareValue.OrbType != Orb.OrbType.None && !_abilityForcedColors.Contains(rareValue.OrbType)) {
			_abilityForcedColors.Add(rareValue.OrbType);
		}

		if (_abilityForcedColors.Count < Level.instance.Vortexes.Count) {
			int range = GameManager.instance.OrbColors.Length;
			Orb.OrbType type = Orb.OrbType.None;
			for (int i = _abilityForcedColors.Count; i < Level.instance.Vortexes.Count; i++) {
				// type starts as None, so at least one color is drawn for each slot. The loop only
				// ends once it finds a non-None color not already in the list, so OrbColors must
				// hold at least as many distinct non-None types as there are vortexes.
				while (_abilityForcedColors.Contains(type) || (type == Orb.OrbType.None)) {
					type = GameManager.instance.OrbColors[ UnityEngine.Random.Range( 0, range) ].Type;
				}
				_abilityForcedColors.Add(type);
			}
		}
		// The list is shuffled so that ability-forced colors do not always land on the first
		// vortexes.
		_abilityForcedColors = UtilityHelpers.ShuffleList<Orb.OrbType>(_abilityForcedColors);
		
		// animate vortex color and scale in
		Vortex vortex;
		float objDelay = 0.1f;
		for (int i = 0; i < Level.instance.Vortexes.Count; i++) {
			vortex = Level.instance.Vortexes[i];
			// This requires _abilityForcedColors.Count to be at least Vortexes.Count, which the
			// fill step above guarantees. The list is never shortened when it already holds more
			// entries than there are vortexes.
			vortex.Type = _abilityForcedColors[i];
			vortex.Setup();
			// Disabled vortexes get a color but are not animated. Enabled ones are staggered by
			// 0.1 s each.
			if (vortex.IsEnabled) {
				vortex.AnimateIn(objDelay);
				objDelay += 0.1f;
			}
		}
	}
	#endregion

	/// <summary>
	/// Shuffles which vortex is which color
	/// </summary>
	public void ShuffleVortexes () {
		// just change color of vortex to next vortex color
		for (int i = 0; i < Level.instance.Vortexes.Count; i++) {
			if (i < Level.instance.Vortexes.Count - 1) {
				Level.instance.Vortexes[i].ChangeTo(Level.instance.Vortexes[i + 1].Type);
			} else {
				Level.instance.Vortexes[i].ChangeTo(Level.instance.Vortexes[0].Type);
			}
		}
		// The looping sound is kept so OnShuffleVortexesDone can stop it.
		_vortexLoopSound = SoundController.controller.PlaySound(SoundController.controller.VortexChangeSound, 0f, 1f, true);
	}

	public void OnShuffleVortexesDone () {
		if (_vortexLoopSound) {
			SoundController.controller.DeSpawnLoopSound(_vortexLoopSound, true);
		}
	}

	/// <summary>
	/// Gets the vortex of type.
	/// </summary>
	/// <param name="type">Type.</param>
	public Vortex GetVortexOfType(Orb.OrbType type) {
		// If no vortex has the type, the first vortex is returned.
		Vortex vortexOfType = Level.instance.Vortexes[0];
		for (int i = 0; i < Level.instance.Vortexes.Count; i++) {
			if (Level.instance.Vortexes[i].Type == type) {
				vortexOfType = Level.instance.Vortexes[i];
				break;
			}
		}
		return vortexOfType;
	}

	/// <summary>
	/// Gets the random orb type.
	/// </summary>
	/// <returns>The random orb type.</returns>
	Orb.OrbType GetRandomOrbType () {
		List<int> indexPool = new List<int>();
		for (int i = 0; i < Level.instance.Vortexes.Count; i++) {
			if (Level.instance.Vortexes[i].IsEnabled) {
				indexPool.Add(i);
			}
		}
		// At least one vortex must be enabled, or the index pool is empty. The integer
		// Random.Range excludes its upper bound.
		int randomIndex = indexPool[UnityEngine.Random.Range(0, indexPool.Count)];
		return Level.instance.Vortexes[randomIndex].Type;
	}

	/// <summary>
	/// Gets the type of the random dark orb.
	/// </summary>
	/// <returns>The random dark orb type.</returns>
	DarkOrb.DarkOrbType GetRandomDarkOrbType() {
		int index = UnityEngine.Random.Range(0, GameManager.instance.DarkOrbs.Length);
		if (PlayerController.controller.NewPlayerTraining) {
			// Training always uses the dark orb at index 1.
			index = 1;
		}
		return GameManager.instance.DarkOrbs[index].Type;
	}

	/// <summary>
	/// Spawn orbs on the spawners and determine the ability type
	/// </summary>
	void Spawn () {
		_spawning = true;
		List<Spawner> spawnerRef = Level.instance.Spawners;
		Orb orb;
		// Each timer fires once its interval has passed since its last spawn. The pause handling
		// shifts those stamps forward.
		bool spawnRare = (Time.time - _lastRareSpawn) >= _spawnRareTime ? true : false;
		int rareSpawnIndex = UnityEngine.Random.Range(0, spawnerRef.Count);
		bool spawnDark = (Time.time - _lastDarkOrbSpawn) >= _darkOrbSpawnTime ? true : false;
		int darkSpawnIndex = UnityEngine.Random.Range(0, spawnerRef.Count);
		// correct the same position
		if (spawnRare && rareSpawnIndex == darkSpawnIndex) {
			spawnDark = false;
			_lastDarkOrbSpawn += 3f;
		}

		// training forced
		if (PlayerController.controller.NewPlayerTraining) {
			spawnDark = false;
			spawnRare = false;
			if (!_trainingSpawnedRare && _Time > this.TrainingRareSpawnTime) {
				spawnRare = true;
				_trainingSpawnedRare = true;
			}
			if (!_trainingSpawnedDark && _Time > this.TrainingDarkOrbSpawnTime) {
				spawnDark = true;
				_trainingSpawnedDark = true;
			}
			// Training triggers are checked once per spawn wave, so they fire on the first wave
			// after each threshold rather than exactly at it.
			if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.AnotherVortex &&
				_Time > this.TrainingAnotherVortex) {
				NextTrainingStep();
			}
			if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.DoneTraining &&
				_Time > this.TrainingDoneTime) {
				NextTrainingStep();
				// Passing false keeps the end screen hidden until the final training popup is
				// dismissed, which then animates it in.
				EndGame(false);
			}
		}
		
		for (int i = 0; i < spawnerRef.Count; i++) {
			// Orbs come from the pool. A missing Orb component skips that spawner for the wave.
			orb = SpawnPoolRef.Spawn("Orb", spawnerRef[i].transform.position, Quaternion.identity).gameObject.GetComponent<Orb>();
			if (orb) {
				orb.Type = GetRandomOrbType();
				orb.SpawnerIndex = i;
				// Later orbs get lower sort values. With 10 active orbs, the next one gets 100 −
				// 30 = 70.
				orb.SortIndex = (100 - (_currentOrbCount * 3)); // in case orbs get into each other 
				if (spawnRare && i == rareSpawnIndex) {
					orb.Type = Orb.OrbType.None;
					orb.RareKind = CurrentRareAbility.RareKind;
					_lastRareSpawn = Time.time;
					if (UseTestSettings && TestSpawnRareOrbFirst) {
						// The test setting keeps rare orbs coming every 5 s.
						_spawnRareTime = 5f;
					} else {
						_spawnRareTime = UnityEngine.Random.Range(_levelSettings.RareSpawnRate.x, _levelSettings.RareSpawnRate.y);
					}
					// This is cleared so that only one orb per wave becomes rare.
					spawnRare = false;
				}
				if (spawnDark && i == darkSpawnIndex) {
					orb.Type = Orb.OrbType.None;
					orb.DarkOrbType = GetRandomDarkOrbType();
					orb.FollowGroupOnDrag = GameManager.instance.GetDarkOrb(orb.DarkOrbType).FollowGroupOnDrag;
					_lastDarkOrbSpawn = Time.time;
					if (UseTestSettings && TestSpawnDarkOrbFirst) {
						_darkOrbSpawnTime = 5f;
					} else {
						_darkOrbSpawnTime = UnityEngine.Random.Range(_levelSettings.DarkOrbSpawnRate.x, _levelSettings.DarkOrbSpawnRate.y);
					}
					spawnDark = false;
				}

				// This runs after the rare and dark assignment, so those orbs are skipped by the
				// type and rare check.
				SetActiveMultiplierBonus(orb);

				orb.Setup();

				_currentOrbCount++;
			}
		}
		// The spawn timer restarts from the whole wave.
		_lastSpawnTime = Time.time; // reset timer
	}

	/// <summary>
	/// Despawn the specified spawn.
	/// </summary>
	/// <param name="spawn">Spawn.</param>
	public void Despawn (Transform spawn, bool isOrb = false) {
		if (isOrb) {
			// Only orbs are counted. Effects despawned through here leave the count alone.
			_currentOrbCount--;
		}
		SpawnPoolRef.Despawn(spawn);
	}

	/// <summary>
	/// Displays the time.
	/// </summary>
	void DisplayTime () {
		TimeText.text = FormatTime(_Time);
		// if 5 minutes unlock survival achievement
		if (_currentLevelMode == LevelMode.Survival && _Time >= 300f) {
			// The achievement is only sent while it has not yet made progress, so it is not
			// re-sent every frame past 300 s.
			if(!AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Survivor) ) {
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Survivor, Mathf.RoundToInt(_Time));
			}
		}
	}

	/// <summary>
	/// Formats the time in seconds as Min.Sec.Millis.
	/// </summary>
	/// <returns>The time.</returns>
	/// <param name="time">Time in secs.</param>
	string FormatTime(float time) {
		TimeSpan t = TimeSpan.FromSeconds( time );
		// For example, 75.5 s formats as "01.15.500". Only the minutes component is used, so whole
		// hours are not shown.
		return string.Format("{0:D2}.{1:D2}.{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
	}

	/// <summary>
	/// Display score, display count up/down animated
	/// </summary>
	void DisplayScore () {
		_DisplayScore = Mathf.Lerp(_DisplayScore, _Score, Time.deltaTime * 3f);
		// Values below 1 snap to 0 so the lerp does not leave a stray 1 on screen.
		_DisplayScore = (_DisplayScore < 1) ? 0 : _DisplayScore;
		ScoreText.text = string.Format("{0:D8}", Mathf.CeilToInt(_DisplayScore));
	}

	/// <summary>
	/// Adds to score.
	/// </summary>
	/// <param name="points">Points.</param>
	public void AddToScore (int points) {
		if (_allPointsMultiplierBonus > 0) {
			points *= _allPointsMultiplierBonus;
		}
		// The score is capped at 99999999, the largest value that fits the eight-digit D8 display,
		// and it never goes below 0.
		_Score = Mathf.Clamp(_Score + points, 0, 99999999);
	}

	/// <summary>
	/// Adds to health.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void AddToHealth (int amount) {
		if (IsInvincible) {
			return;
		}
		// Only losses can be blocked. The shield value is the chance that a loss is ignored, and
		// the active icon flashes when that happens.
		if (amount < 0 && UtilityHelpers.RandomChance(_shieldLifeChance)) {
			ActiveIconFade.Fade(AbilityIconFadeTime);
			return;
		}
		CurrentHealth += amount;
		// Health stays between 0 and StartingHealth, so healing cannot exceed the start value.
		CurrentHealth = Mathf.Clamp(CurrentHealth, 0, StartingHealth);
	}

	/// <summary>
	/// Set the display health from DisplayHealth, we use a var in Update that slowly catches up to health to animate
	/// </summary>
	void DisplayHealth () {
		// The bar eases about 3× per second toward the health fraction. For example, 20 of 30
		// health gives a target of 0.667.
		_DisplayHealth = Mathf.Lerp(_DisplayHealth, (float)CurrentHealth / (float)StartingHealth, Time.deltaTime * 3f);
		HealthBar.fillAmount = _DisplayHealth;
		if (CurrentHealth <= BlinkMinHealth && GameManager.instance.Playing) {
			HealthFade.Fade(0f);
		} else {
			HealthFade.Stop();
		}
	}

	/// <summary>
	/// Counts a collected orb and plays the vortex collect sound.
	/// </summary>
	/// <param name="correct">If set to <c>true</c> the orb went into the correct vortex.</param>
	public void OnCollectOrb (bool correct) {
		if (correct) {
			_collectedCorrectOrbCount++;
		}
		// stop spamming duplicate sounds for collecting multiple close together
		if (Time.time - _lastPlayedVortexSound >= 0.25f) {
			_lastPlayedVortexSound = Time.time;
			if (correct) {
				SoundController.controller.PlaySound(SoundController.controller.VortexCorrectSound);
			} else {
				SoundController.controller.PlaySound(SoundController.controller.VortexWrongSound);
			}
		}
		_collectedOrbCount++;
	}

	/// <summary>
	/// Setups the abilities.
	/// </summary>
	void SetupAbilities () {
		// SETUP ACTIVE:
		if (UseTestSettings && TestActiveKind != Ability.AbilityActiveKind.None) {
			CurrentActiveAbility = GameManager.instance.GetActiveAbilityOfKind(TestActiveKind, TestActiveValueIndex);
		} else if (PlayerController.controller.NewPlayerTraining) {
			CurrentActiveAbility = GameManager.instance.GetActiveAbilityOfKind(Ability.AbilityActiveKind.Bonus, 0);
		} else {
			CurrentActiveAbility = GameManager.instance.AllActiveAbilities[PlayerController.controller.SelectedActiveAbilityIndex];
		}
		AbilityValue activeValue = CurrentActiveAbility.Values[CurrentActiveAbility.ValueIndex];
		ActiveIcon.sprite = CurrentActiveAbility.Icon;
		if (CurrentActiveAbility.OrbColorAbility) {
			ActiveIcon.color = GameManager.instance.GetOrbColor(activeValue.OrbType).SetColor;
		}
		if (CurrentActiveAbility.ActiveKind == Ability.AbilityActiveKind.Bonus) {
			_orbMultiplierBonusType = activeValue.OrbType;
			_orbMultiplierBonus = activeValue.Value;
		} else if (CurrentActiveAbility.ActiveKind == Ability.AbilityActiveKind.Increase) {
			DragGroup.instance.MaxOrbHoldCount += activeValue.Value;
		} else if (CurrentActiveAbility.ActiveKind == Ability.AbilityActiveKind.Attract) {
			DragGroup.instance.MaxAttractRange = activeValue.Value;
		} else if (CurrentActiveAbility.ActiveKind == Ability.AbilityActiveKind.ReduceCooldown) {
			// This lowers the base cooldown for this level, and the current cooldown that was
			// copied from it before SetupAbilities ran.
			AbilityCooldownTime -= activeValue.Value;
			CurrentAbilityCooldown = AbilityCooldownTime;
		} else if (CurrentActiveAbility.ActiveKind == Ability.AbilityActiveKind.Multiplier) {
			_allPointsMultiplierBonus += activeValue.Value;
		} else if (CurrentActiveAbility.ActiveKind == Ability.AbilityActiveKind.Shield) {
			_shieldLifeChance = activeValue.Value;
		}

		// SETUP PLAYER: 
		if (UseTestSettings && TestAbilityKind != Ability.AbilityPlayerKind.None) {
			CurrentPlayerAbility = GameManager.instance.GetPlayerAbilityOfKind(TestAbilityKind, TestAbilityValueIndex);
		} else if (PlayerController.controller.NewPlayerTraining) {
			CurrentPlayerAbility = GameManager.instance.GetPlayerAbilityOfKind(Ability.AbilityPlayerKind.Electric, 0);
		} else {
			CurrentPlayerAbility = GameManager.instance.AllPlayerAbilities[PlayerController.controller.SelectedPlayerAbilityIndex];
		}
		AbilityValue playerValue = CurrentPlayerAbility.Values[CurrentPlayerAbility.ValueIndex];
		AbilityIcon.sprite = CurrentPlayerAbility.Icon;
		if (CurrentPlayerAbility.OrbColorAbility) {
			AbilityIcon.color = GameManager.instance.GetOrbColor(playerValue.OrbType).SetColor;
		}

		// SETUP RARE:
		if (UseTestSettings && TestRareKind != Ability.AbilityRareKind.None) {
			CurrentRareAbility = GameManager.instance.GetRareAbilityOfKind(TestRareKind, TestRareValueIndex);
		} else if (PlayerController.controller.NewPlayerTraining) {
			CurrentRareAbility = GameManager.instance.GetRareAbilityOfKind(Ability.AbilityRareKind.Slow, 0);
		} else {
			CurrentRareAbility = GameManager.instance.AllRareAbilities[PlayerController.controller.SelectedRareAbilityIndex];
		}
		AbilityValue rareValue = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex];
		RareIcon.sprite = CurrentRareAbility.Icon;
		if (CurrentRareAbility.OrbColorAbility) {
			RareIcon.color = GameManager.instance.GetOrbColor(rareValue.OrbType).SetColor;
		}

		// DEBUG
		Debug.Log("Active Ability : " + CurrentActiveAbility.ToString());
		Debug.Log("Player Ability : " + CurrentPlayerAbility.ToString());
		Debug.Log("Rare Ability : " + CurrentRareAbility.ToString());
	}

	/// <summary>
	/// Sets the active multiplier bonus.
	/// </summary>
	/// <param name="orb">Start Orb.</param>
	public void SetActiveMultiplierBonus (Orb orb) {
		if (orb.Type == _orbMultiplierBonusType && orb.RareKind == Ability.AbilityRareKind.None) {
			// The bonus value is treated as a total multiplier. A value of 3 adds 2 to the orb's
			// multiplier.
			orb.AddToMultiplier(_orbMultiplierBonus - 1);
		}
	}

	/// <summary>
	/// On the collect rare, trigger that ability and flash fx
	/// </summary>
	/// <param name="orb">Orb.</param>
	/// <param name="orbPosition">Orb position.</param>
	public void OnCollectRare (Orb orb, Vector3 orbPosition) {
		Ability.AbilityRareKind rareKind = orb.RareKind;
		float delay = AbilityIconFadeTime;
		if (rareKind == Ability.AbilityRareKind.Slow) {
			// The pre-effect speed is saved only on the first effect. Stacked slow and speed-up
			// effects therefore all reset to the original speed.
			if (!_speedIsChanged) {
				_speedIsChanged = true;
				_changeSpeedStart = CurrentSpeed;
			}
			// For example, a speed of 2.0 × 0.35 gives 0.7, and the spawn interval grows by the
			// same factor.
			CurrentSpeed *= SlowDownPercent;
			CurrentSpawnRate = _levelSettings.SpawnRateSpacing / CurrentSpeed;
			float slowTime = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex].Value;
			// Each pickup schedules its own reset, and the earliest one to fire restores the
			// speed.
			Invoke("ResetSpeed", slowTime);
			delay = slowTime;
			ChangeSpinnerSpeed(SlowDownPercent);
			SoundController.controller.PlaySound(SoundController.controller.SlowDownSound);

			// training, show slow and pause game
			if (PlayerController.controller.NewPlayerTraining &&
				PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.PickUpRareOrb) {
				NextTrainingStep(DataController.controller.GetAbilityText(Ability.AbilityType.Rare, rareKind.ToString()).name);
			}
		} else if (rareKind == Ability.AbilityRareKind.GroupBonus) {
			DragGroup.instance.GroupMultiplier = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex].Value;
		} else if (rareKind == Ability.AbilityRareKind.Jackpot) {
			AddToScore(CurrentRareAbility.Values[CurrentRareAbility.ValueIndex].Value);
		} else if (rareKind == Ability.AbilityRareKind.NoCooldown) {
			CurrentAbilityCooldown = 0f;
			NoAbilityCooldown = true;
			float cooldownTime = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex].Value;
			Invoke("OnNoCooldownDone", cooldownTime);
			delay = cooldownTime;
		} else if (rareKind == Ability.AbilityRareKind.Life) {
			// The value is a percent of the starting health. A value of 20 restores round(30 ×
			// 0.2) = 6 health.
			float perc = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex].Value * 0.01f; // make a percentage
			AddToHealth(Mathf.RoundToInt(StartingHealth * perc));
		} else if (rareKind == Ability.AbilityRareKind.Invincible) {
			IsInvincible = true;
			float invinTime = CurrentRareAbility.Values[CurrentRareAbility.ValueIndex].Value;
			Invoke("OnInvincibleDone", invinTime);
			delay = invinTime;
		}
		FlashAbilityEffect(orb.IconSprite.color, orb.IconSprite.sprite, orbPosition);
		RareIconFade.Fade(delay);
		SoundController.controller.PlaySound(SoundController.controller.RareSound);
	}

	void ChangeSpinnerSpeed (float multiplier) {
		Spin[] spinners = Level.instance.Spinners;
		for (int i = 0; i < spinners.Length; i++) {
			spinners[i].multiplier = multiplier;
		}
	}

	/// <summary>
	/// Resets the speed after slow down
	/// </summary>
	void ResetSpeed () {
		_speedIsChanged = false;
		CurrentSpeed = _changeSpeedStart;
		CurrentSpawnRate = _levelSettings.SpawnRateSpacing / CurrentSpeed;
		// The spawn and speed timers restart here, so the sudden return to normal speed does not
		// spawn a wave or ramp the speed at once.
		_lastSpawnTime = Time.time;
		_lastSpeedUpdate = Time.time;
		ChangeSpinnerSpeed(1f);
	}

	void OnNoCooldownDone () {
		CurrentAbilityCooldown = AbilityCooldownTime;
		// The cooldown restarts when the free period ends, so the next ability still waits a full
		// cooldown.
		_lastUsedAbilityTime = Time.time;
		CanUseAbility = false;
		NoAbilityCooldown = false;
	}

	void OnInvincibleDone () {
		IsInvincible = false;
	}

	/// <summary>
	/// Flashs the ability effect.
	/// </summary>
	/// <param name="iconColor">Color of through icon.</param>
	/// <param name="spriteIcon">Sprite icon.</param>
	/// <param name="orbPosition">Orb position.</param>
	public void FlashAbilityEffect (Color iconColor, Sprite spriteIcon, Vector3 orbPosition) {
		FlashAbilityEffect flashEffect = instance.SpawnPoolRef.Spawn("EffectFlashAbility", orbPosition, Quaternion.identity).gameObject.GetComponent<FlashAbilityEffect>();
		if (flashEffect) {
			flashEffect.Fire(0.5f, orbPosition, iconColor, spriteIcon);
		}
	}

	/// <summary>
	/// Fires the player ability on the specified orb
	/// </summary>
	/// <param name="clickedOrb">Clicked orb.</param>
	public void FireAbility (Orb clickedOrb) {
		if (CurrentPlayerAbility.PlayerKind != Ability.AbilityPlayerKind.None) {
			if (CanUseAbility) {
				Orb.OrbType abilityOrbType = CurrentPlayerAbility.Values[CurrentPlayerAbility.ValueIndex].OrbType;
				// Orb-color abilities only work on orbs of their color, and no ability can target
				// a rare or dark orb.
				if ( ( CurrentPlayerAbility.OrbColorAbility && clickedOrb.Type != abilityOrbType ) || 
					(clickedOrb.RareKind != Ability.AbilityRareKind.None || clickedOrb.DarkOrbType != DarkOrb.DarkOrbType.None ) ) {
					return;
				}
				PlayerAbility ability = SpawnPoolRef.Spawn("Ability" + CurrentPlayerAbility.PlayerKind.ToString(), 
				                                         DragGroup.instance.transform.position, Quaternion.identity).gameObject.GetComponent<PlayerAbility> ();
				if (ability != null) {
					ability.transform.position = DragGroup.instance.transform.position;
					ability.ClickedOrb = clickedOrb;
					ability.AbilityOrbType = abilityOrbType;
					ability.Value = CurrentPlayerAbility.Values[CurrentPlayerAbility.ValueIndex].Value;
					ability.Fire();

					_lastUsedAbilityTime = Time.time;
					CanUseAbility = false;
					// The icon fade lasts the current cooldown, so it matches the bar.
					AbilityIconFade.Fade(CurrentAbilityCooldown);

					Color iconColor = (abilityOrbType != Orb.OrbType.None) ? GameManager.instance.GetOrbColor(abilityOrbType).SetColor : Color.white;
					FlashAbilityEffect(iconColor, CurrentPlayerAbility.Icon, clickedOrb.transform.position);
				}
			}
		} else {
			Debug.LogWarning("No player ability selected!");
		}
	}


	public void OnCollectDarkOrb (Orb orb, Vector3 orbPosition, bool fromVortex = true) {
		// determine which dark orb and fire
		DarkOrb.DarkOrbType type = orb.DarkOrbType;
		if (type == DarkOrb.DarkOrbType.VortexSwap) {
			ShuffleVortexes();
			_darkOrbTriggeredCount++;
		} else if (type == DarkOrb.DarkOrbType.SpeedUp) {
			if (!_speedIsChanged) {
				_speedIsChanged = true;
				_changeSpeedStart = CurrentSpeed;
			}
			CurrentSpeed *= SpeedUpPercent;
			CurrentSpawnRate = _levelSettings.SpawnRateSpacing / CurrentSpeed;
			DarkOrb darkOrb = GameManager.instance.GetDarkOrb(DarkOrb.DarkOrbType.SpeedUp);
			Invoke("ResetSpeed", darkOrb.Value);
			ChangeSpinnerSpeed(SpeedUpPercent);
			SoundController.controller.PlaySound(SoundController.controller.SlowDownSound, 0f, 2f);
			_darkOrbTriggeredCount++;

			// training, show slow and pause game
			if (PlayerController.controller.NewPlayerTraining &&
				PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.AvoidDarkOrb) {
				NextTrainingStep(DataController.controller.GetDarkAbilityText(type).name);
			}
		} else if (type == DarkOrb.DarkOrbType.DarkGroup) {
			_darkOrbTriggeredCount++;
		} else if (type == DarkOrb.DarkOrbType.DarkBomb && !fromVortex) {
			AbilityBomb ability = SpawnPoolRef.Spawn("AbilityBomb", 
		                                         DragGroup.instance.transform.position, Quaternion.identity).gameObject.GetComponent<AbilityBomb> ();
			if (ability != null) {
				ability.IsDarkBomb = true;
				ability.transform.position = DragGroup.instance.transform.position;
				ability.ClickedOrb = orb;
				ability.AbilityOrbType = Orb.OrbType.None;
				ability.Value = GameManager.instance.GetDarkOrb(DarkOrb.DarkOrbType.DarkBomb).Value;
				ability.Fire();
			}
			_darkOrbTriggeredCount++;
		} else if (type == DarkOrb.DarkOrbType.DarkVortex && !fromVortex) {
			AbilityVortex ability = SpawnPoolRef.Spawn("AbilityVortex", 
			                                         DragGroup.instance.transform.position, Quaternion.identity).gameObject.GetComponent<AbilityVortex> ();
			if (ability != null) {
				ability.IsDarkVortex = true;
				ability.transform.position = DragGroup.instance.transform.position;
				ability.ClickedOrb = orb;
				ability.AbilityOrbType = Orb.OrbType.None;
				ability.Value = GameManager.instance.GetDarkOrb(DarkOrb.DarkOrbType.DarkVortex).Value;
				ability.Fire();
			}
			_darkOrbTriggeredCount++;
		}
		
		FlashAbilityEffect(orb.IconSprite.color, orb.IconSprite.sprite, orbPosition);
		SoundController.controller.PlaySound(SoundController.controller.DarkOrbSound);
		// unlock dark knight achievement
		if (_darkOrbTriggeredCount >= 10 ) {
			if (!AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Darkknight)) {
				AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Darkknight, _darkOrbTriggeredCount);
			}
		}
	}
}

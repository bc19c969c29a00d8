/*
 * Runs the main menu: it waits for the app to finish loading, then builds and switches between the
 * Play, Upgrades and Store sections, shows popups, options, the about panel and a full-screen card
 * view. The Play section lets the player pick a level and difficulty, then draw three ability
 * cards (Active, Player, Rare) whose paid reshuffles double in cost each time. The Upgrades
 * section lists every ability of one type as filterable, sorted cards, and the Store section lists
 * purchasable items. Card, thumb and store lists are spawned lazily on first view and reused.
 * Picks, shuffle counts, training progress and unlocks are read from and written back to
 * PlayerController.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour {

	/// <summary>
	/// None is only the starting value of _selectedSection, so the first SelectSection call with
	/// any real section always switches; StartingSection set to None would leave every section in
	/// its scene state.
	/// </summary>
	public enum MenuSection {
		None,
		Play,
		Upgrades,
		Store		
	}
	
	// --------------------------------------------------------------------------
	#region Inspector

	public static MenuManager instance;
	
	[Header("Settings:")]
	public MenuSection StartingSection = MenuSection.Play;
	/// <summary>
	/// The achievement button icon takes the active colour when AchievementController reports
	/// authentication, otherwise the inactive one.
	/// </summary>
	public Color AchievementBtnActiveColor = Color.white;
	public Color AchievementBtnInActiveColor = Color.white;
	/// <summary>
	/// UpdateScrollList adds width plus spacing per visible element to size the scroll content,
	/// e.g. ten level thumbs give 10 × (230 + 20) = 2500.
	/// </summary>
	public float LevelThumbSpacing = 20;
	public float LevelThumbWidth = 230;
	public float UpgradeCardSpacing = 20;
	public float UpgradeCardWidth = 255;
	
	[Header("GUI")]
	public CanvasGroup MenuUI = null;
	public GameObject MenuGroup = null;
	public Text LoadingTextRef = null;
	/// <summary>
	/// Button indices 0, 1 and 2 of this group stand for Play, Upgrades and Store in SelectSection.
	/// </summary>
	public UIButtonGroup TopBarButtonGroup = null;
	public CreditCost BottomPlayerCredits = null;

	/// <summary>
	/// A single shared popup; each ShowPopup call overwrites the text, buttons and callbacks of
	/// whatever popup was showing before.
	/// </summary>
	public Popup PopupRef = null;
	
	public RectTransform FullScreenGrp = null;
	public AbilityCard FullScreenCard = null;
	public Text FullScreenCardDescriptTextRef = null;
	public CreditCost FullScreenCreditCostRef = null;
	public GameObject FullScreenUnlockGroup = null;

	public RectTransform OptionsGroupRef = null;
	/// <summary>
	/// The music and sound toggles show "on" for not muted; ShowOptions reads them from
	/// SoundController and OnChangeOptions writes them back inverted.
	/// </summary>
	public Toggle MusicToggleButton = null;
	public Toggle SoundFXToggleButton = null;
	public Toggle NotificationsToggleButton = null;

	public UIAlign BottomBarUIAlignRef = null;
	public Image AchievementsBtnIconButtonRef = null;
	public GameObject RateGamePopupRef = null;
	public Text RateGameBodyText = null;

	public GameObject AboutGroupRef = null;
	public Text VersionTextRef = null;

	#endregion

	// --------------------------------------------------------------------------
	#region Play Section

	[Header("Play Section:")]
	public RectTransform PlaySection = null;
	/// <summary>
	/// Only one of these two Play subgroups is shown at a time; the show methods check activeSelf
	/// so repeated taps do nothing.
	/// </summary>
	public RectTransform PlaySelectAbilityGrp = null;
	public RectTransform PlaySelectLevelGrp = null;

	public PlayAbilityCard ActiveCard = null;
	public PlayAbilityCard PlayerCard = null;
	public PlayAbilityCard RareCard = null;
	/// <summary>
	/// The button index in this group is cast straight to GameManager.LevelDifficulty, so the
	/// button order must match the enum order.
	/// </summary>
	public UIButtonGroup DifficultyButtonGroup = null;
	public Button GoButton = null;	
	public UIFadeText GoButtonTextFade = null;

	/// <summary>
	/// Tab 0 of this bar is level selection and tab 1 is ability selection.
	/// </summary>
	public UIButtonGroup PlayLevelAbilitiesBarRef = null;
	public UIAlign PlaySelectLevelAlignRef = null;

	public RectTransform PlaySelectLevelRectRef = null;
	public ScrollRect PlaySelectLevelScrollRectRef = null;
	/// <summary>
	/// Level thumbs are spawned from this pool once, on the first visit to level selection.
	/// </summary>
	public PathologicalGames.SpawnPool PlaySelectLevelSpawnPoolRef = null;

	#endregion

	// --------------------------------------------------------------------------
	#region Upgrades Section
	
	[Header("Upgrades Section:")]
	public RectTransform UpgradesSection = null;
	public Toggle UpgradesFilterLockedButton = null;
	public Toggle UpgradesFilterNormalButton = null;
	public Toggle UpgradesFilterRareButton = null;
	public Toggle UpgradesFilterEpicButton = null;
	public Toggle UpgradesFilterLegendaryButton = null;
	public RectTransform UpgradesFilterBarRef = null;
	public UIButtonGroup UpgradesTypeBarRef = null;
	public Text ProgressTextRef = null;

	/// <summary>
	/// Each ability type has its own group, align helper, content rect, scroll rect and spawn pool;
	/// ShowUpgradesCards and FilterUpgrades pick the set that matches the type.
	/// </summary>
	public RectTransform ActiveCardsGroupRef = null;
	public UIAlign ActiveAlignRef = null;
	public RectTransform ActiveRectRef = null;
	public ScrollRect ActiveScrollRectRef = null;
	public PathologicalGames.SpawnPool ActiveUpgradesSpawnPoolRef = null;
	public RectTransform PlayerCardsGroupRef = null;
	public UIAlign PlayerAlignRef = null;
	public RectTransform PlayerRectRef = null;
	public ScrollRect PlayerScrollRectRef = null;
	public PathologicalGames.SpawnPool PlayerUpgradesSpawnPoolRef = null;
	public RectTransform RareCardsGroupRef = null;
	public UIAlign RareAlignRef = null;
	public RectTransform RareRectRef = null;
	public ScrollRect RareScrollRectRef = null;
	public PathologicalGames.SpawnPool RareUpgradesSpawnPoolRef = null;
	#endregion

	// --------------------------------------------------------------------------
	#region Store Section

	[Header("Store Section:")]
	public RectTransform StoreSection = null;
	public PathologicalGames.SpawnPool StoreItemsSpawnPoolRef = null;
	public UIAlign StoreItemsAlignRef = null;
	public GameObject RewardAdsGroupRef = null;
	public Text RewardAdsText = null;

	#endregion

	// --------------------------------------------------------------------------
	#region Private Variables		
	private MenuSection _selectedSection = MenuSection.None;
	/// <summary>
	/// SetupUpgradesSection starts this at Rare so the first ShowActiveUpgradeCards call is not
	/// skipped by its guard.
	/// </summary>
	private Ability.AbilityType _selectedUpgradesSection;

	/// <summary>
	/// Each list stays null until its type is first shown, then holds the spawned cards in sorted
	/// order for reuse.
	/// </summary>
	private List<UpgradeAbilityCard> _activeCardSpawns;
	private List<UpgradeAbilityCard> _playerCardSpawns;
	private List<UpgradeAbilityCard> _rareCardSpawns;
	
	private List<UIStoreItem> _storeItemSpawns;

	private List<LevelThumb> _levelThumbSpawns;

	/// <summary>
	/// Set only by the UpgradeAbilityCard overload of ShowFullScreenCard and cleared on hide; while
	/// null the unlock button does nothing.
	/// </summary>
	private UpgradeAbilityCard _fullscreenCard;

	#endregion
	// --------------------------------------------------------------------------

	#region Unity Methods
	private void Awake() {
		// Static accessor for other scripts; it holds the most recently awakened menu.
		instance = this;
	}

	private void OnEnable() {
		// Subscribed in OnEnable and removed in OnDisable as a pair, so a disabled menu stops
		// updating the credit display; PlayerController.controller must already exist when this
		// runs.
		PlayerController.controller.onResourceChange += OnResourceChange;
	}

	private void OnDisable() {
		PlayerController.controller.onResourceChange -= OnResourceChange;
	}
	
	#endregion
	
	// --------------------------------------------------------------------------
	#region Event Listeners
	
	private void OnResourceChange() {
		BottomPlayerCredits.SetAmount(PlayerController.controller.UnspentResources);
	}

	/// <summary>
	/// Listeners are registered by method name on this game object, so each string must match a
	/// method name in this class.
	/// </summary>
	private void Start() {

		// Listen for Events
		EventManager.instance.addEventListener(GameEvent.RATE_GAME_OPEN_EVENT, gameObject, "OnOpenRateGame");
		EventManager.instance.addEventListener(GameEvent.RATE_GAME_CLOSE_EVENT, gameObject, "OnCloseRateGame");

		// Listen for Game Center Authentication Event
		EventManager.instance.addEventListener(GameEvent.SOCIAL_AUTHENTICATED_EVENT, gameObject, "OnSocialAuthenticated");
		// Failed authentication goes to the same handler, which reads the authenticated flag and
		// so recolours the button for either outcome.
		EventManager.instance.addEventListener(GameEvent.SOCIAL_FAILED_AUTHENTICATION_EVENT, gameObject, "OnSocialAuthenticated");

		// Listen for Daily Bonus Event
		EventManager.instance.addEventListener(GameEvent.DAILY_BONUS_EVENT, gameObject, "OnDailyBonus");

		// Listen for Reward Ad Event
		EventManager.instance.addEventListener(GameEvent.REWARD_AD_REWARDED_EVENT, gameObject, "OnRewardAdRewarded");

		// Until APP_LOADED arrives the menu group is hidden and only the loading text shows; if
		// loading already finished, setup runs straight away with a null event.
		if (!AppManager.instance.appLoaded) {
			EventManager.instance.addEventListener(GameEvent.APP_LOADED, gameObject, "OnAppLoaded");
			
			MenuGroup.SetActive(false);
			LoadingTextRef.enabled = true;
		} else {		
			// Setup sections 
			OnAppLoaded(null);
		}
	}

	private void OnDestroy() {
		// Stop listening for all events
		EventManager.instance.removeAllEventListeners(gameObject);		
	}

	/// <summary>
	/// Builds the visible menu. Section setup has to run before SelectSection, because
	/// SetupUpgradesSection primes the upgrade type guard and SetupPlaySection hides both Play
	/// subgroups so the level list opens on the first Play selection.
	/// </summary>
	private void OnAppLoaded(GameEvent evt) {
		// Enable menu
		MenuGroup.SetActive(true);
		LoadingTextRef.enabled = false;

		// Non-release builds show the version type name followed by the number, release builds
		// only the number; both use two decimals, so 1.5 becomes "1.50".
		VersionTextRef.text = (AppManager.instance.versionType != AppManager.AppVersionType.Release)
							? AppManager.instance.versionType.ToString() + " " + AppManager.instance.versionNumber.ToString("0.00")
							: AppManager.instance.versionNumber.ToString("0.00");

		// Credits and the achievement button colour are refreshed once here because their events
		// may have fired before the menu existed.
		OnResourceChange();
		OnSocialAuthenticated(null);
		SetupPlaySection();
		SetupUpgradesSection();
		SetupStoreSection();
		// Before the level list is built: selecting a level thumb sets the training flag.
		CheckForEndTraining();

		// The starting section is selected first, so the first-time training popup opens on top of
		// it.
		SelectSection(StartingSection);
		CheckForStartTraining();

		// Setup RateGame Popup body text
		string bodyText = DataController.controller.GetTextField("rategame_body");
		// The reward amount fills the {0} placeholder of the localized body text.
		bodyText = bodyText.Replace("{0}", PlayerController.controller.RateGameResourceReward.ToString());
		RateGameBodyText.text = bodyText;

		// Maybe play an ad
		if (PlayerController.controller.ShouldPlayAd()) {
			AdsManager.instance.ShowAd();
		}

		// Play a random soundtrack
		SoundController.controller.PlayRandomSoundTrack();
	}
	
	/// <summary>
	/// The event argument is not read, so OnAppLoaded can call this with null.
	/// </summary>
	private void OnSocialAuthenticated(GameEvent evt) {
		if (AchievementController.controller.authenticated) {
			AchievementsBtnIconButtonRef.color = AchievementBtnActiveColor;
		} else {
			AchievementsBtnIconButtonRef.color = AchievementBtnInActiveColor;
		}
	}

	private void OnDailyBonus(GameEvent evt) {
		// The daily bonus amount fills {0}; the popup has only an OK button.
		string body = DataController.controller.GetTextField("dailybonus_body").Replace("{0}", PlayerController.controller.BonusResourceForPlayingDaily.ToString());
		ShowPopup(DataController.controller.GetTextField("dailybonus_title"), body, true, false);
	}
	
	#endregion

	// --------------------------------------------------------------------------

	public void GoToGame() {
		SoundController.controller.FadeOutSoundTrack();
		// Fades the menu canvas alpha from 1 to 0 over half a second; iTween then calls
		// OnDoneFadingOut by name, so that method name must stay unchanged.
		iTween.ValueTo(
			gameObject,
			iTween.Hash(
				"from", 1,
				"to", 0,
				"time", 0.5f,
				"onupdate", (Action<object>)((value) => { MenuUI.alpha =(float)value; }),
				"oncomplete", "OnDoneFadingOut"
			)
		);
	}

	private void OnDoneFadingOut() {
		GameManager.instance.GoToGame();
	}


	/// <summary>
	/// Returns false and leaves the balance untouched when PlayerController says the player cannot
	/// afford the cost. Example: a balance of 10 and a cost of 10 leaves 0 and shows the
	/// out-of-credits popup.
	/// </summary>
	public bool SpendCredits(int cost) {
		bool canSpend = false;
		if (PlayerController.controller.HaveEnoughResources(cost)) {
			PlayerController.controller.UnspentResources -= cost;
			canSpend = true;

			// Reaching exactly zero credits shows the out of credits popup once, right after the
			// paid spend that emptied the balance; a free shuffle shows nothing.
			if (cost > 0 && PlayerController.controller.UnspentResources == 0) {
				ShowPopup(	DataController.controller.GetTextField("outofcredits_title"),
							DataController.controller.GetTextField("outofcredits_body"), true, false);
			}
		}
		return canSpend;
	}

	// --------------------------------------------------------------------------
	#region Rate Game
	
	private void OnOpenRateGame(GameEvent evt) {
		RateGamePopupRef.SetActive(true);
	}
	
	private void OnCloseRateGame(GameEvent evt) {
		RateGamePopupRef.SetActive(false);
	}

	#endregion
	// --------------------------------------------------------------------------
	#region Settings
	public void ShowOptions() {
		// Loads the toggles from current settings; if music is unmuted but nothing is playing, a
		// soundtrack is started.
		OptionsGroupRef.gameObject.SetActive(true);
		MusicToggleButton.isOn = SoundController.controller.musicMuted ? false : true;
		if (!SoundController.controller.musicMuted && !SoundController.controller.soundTrackAudioSource.isPlaying) {
			SoundController.controller.PlayRandomSoundTrack();
		}
		SoundFXToggleButton.isOn = SoundController.controller.soundEffectsMuted ? false : true;
		NotificationsToggleButton.isOn = NotificationController.controller.allowNotifications;
	}

	/// <summary>
	/// Closing the panel applies the toggle values, so changes take effect even if the toggles were
	/// not wired to OnChangeOptions.
	/// </summary>
	public void HideOptions() {
		OptionsGroupRef.gameObject.SetActive(false);
		OnChangeOptions();
	}

	public void OnChangeOptions() {
		// A toggle that is on means not muted, so the mute flags are the inverse of the toggle
		// state.
		SoundController.controller.musicMuted = !MusicToggleButton.isOn;
		SoundController.controller.soundEffectsMuted = !SoundFXToggleButton.isOn;

		// Start playing music if we enable it
		if (!SoundController.controller.musicMuted && !SoundController.controller.soundTrackAudioSource.isPlaying) {
			SoundController.controller.PlayRandomSoundTrack();
		}

		// Settings are saved before CheckForMuted applies them to audio.
		SoundController.controller.SaveSettings();

		SoundController.controller.CheckForMuted(true);

		// The notification preference is assigned to NotificationController but not saved by this
		// method.
		NotificationController.controller.allowNotifications = NotificationsToggleButton.isOn;
	}

	public void ShowAbout() {
		AboutGroupRef.SetActive(true);
	}

	public void HideAbout() {
		AboutGroupRef.SetActive(false);
	}
	#endregion

	// --------------------------------------------------------------------------
	#region Section Methods
	
	private void SelectSection(MenuSection section) {		
		// Selecting the section already shown does nothing, so tapping the current tab neither
		// plays the click nor rebuilds the section. Each branch shows exactly one section, hides
		// the other two and highlights the matching top bar button.
		if (_selectedSection != section) {
			_selectedSection = section;
			// The section name is stored as the app's current screen state.
			AppManager.instance.currentScreenState = section.ToString();
			SoundController.controller.PlaySound(SoundController.controller.ClickSound);
			
			if (_selectedSection == MenuSection.Play) {
				PlaySection.gameObject.SetActive(true);
				UpgradesSection.gameObject.SetActive(false);
				StoreSection.gameObject.SetActive(false);

				TopBarButtonGroup.SelectButton(0, false);
				OnPlaySectionSelected();

			} else if (_selectedSection == MenuSection.Upgrades) {				
				PlaySection.gameObject.SetActive(false);
				UpgradesSection.gameObject.SetActive(true);
				StoreSection.gameObject.SetActive(false);

				TopBarButtonGroup.SelectButton(1, false);
				OnUpgradesSectionSelected();

			} else if (_selectedSection == MenuSection.Store) {
				PlaySection.gameObject.SetActive(false);
				UpgradesSection.gameObject.SetActive(false);
				StoreSection.gameObject.SetActive(true);

				TopBarButtonGroup.SelectButton(2, false);
				OnStoreSectionSelected();
			}
		}
	}

	#region Button Handlers
	public void SelectPlaySection() {
		SelectSection(MenuSection.Play);
	}
	
	public void SelectUpgradesSection() {
		SelectSection(MenuSection.Upgrades);
	}
	
	public void SelectStoreSection() {
		SelectSection(MenuSection.Store);
	}
	#endregion
	#endregion
	
	// --------------------------------------------------------------------------
	#region Training
	
	private void CheckForStartTraining() {
		// Shown only when the player is new and the training flag is still set; OK starts
		// training, Cancel turns it off and moves to level 1.
		if (PlayerController.controller.IsNewPlayer && PlayerController.controller.NewPlayerTraining) {
			ShowPopup(	DataController.controller.GetTextField("firsttimeplayer_title"),
						DataController.controller.GetTextField("firsttimeplayer_body"),
						true, true, false, true, OnStartTraining, OnCancelTraining);
		}
	}

	/// <summary>
	/// Runs on every app load; once training has reached the UnlockAbilities step, the flag is
	/// cleared and the final training text is shown, and its OK opens the Upgrades section.
	/// </summary>
	private void CheckForEndTraining() {
		if (PlayerController.controller.NewPlayerTraining && 
			PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.UnlockAbilities) {

			Debug.Log("Training complete");
			PlayerController.controller.NewPlayerTraining = false;

			ShowPopup(	DataController.controller.GetTextField("training"), 
						GetTrainingText(PlayerController.controller.NewPlayerTrainingStep), 
						true, false, false, true, SelectUpgradesSection);
		}
	}

	/// <summary>
	/// Restarts training at ShuffleAbilities, shows the first step popup, forces level 0 and opens
	/// ability selection.
	/// </summary>
	private void OnStartTraining() {
		Debug.Log("OnStartTraining");
		PlayerController.controller.NewPlayerTraining = true;
		PlayerController.controller.NewPlayerTrainingStep = PlayerController.TrainingStep.ShuffleAbilities;
		OnNextTrainingStep();
		

		GameManager.instance.CurrentLevel = 0;
		// False skips the training check in ShowSelectAbilitySection, which would otherwise call
		// back into this method.
		if (!PlaySelectAbilityGrp.gameObject.activeSelf) {
			ShowSelectAbilitySection(false);
		}
	}

	private void OnNextTrainingStep() {
		// Steps before ShowAbilities each show a popup whose OK leads to the next step; once the step
		// reaches ShowAbilities the game starts. The step is incremented after the popup is set up, so
		// the popup shows the text for the current step.
		if (PlayerController.controller.NewPlayerTrainingStep < PlayerController.TrainingStep.ShowAbilities) {
			ShowPopup(	DataController.controller.GetTextField("training"), 
						GetTrainingText(PlayerController.controller.NewPlayerTrainingStep), 
						true, true, false, true, OnNextTrainingStep, StopTraining);

			// Each OK calls this method again, so one step is shown and advanced per press until
			// the step reaches ShowAbilities.
			PlayerController.controller.IncrementTrainingStep();
		} else {		
			GoToGame();
		}
	}

	/// <summary>
	/// Cancelling at any step only clears the flag; the stored step is left as it is.
	/// </summary>
	private void StopTraining() {
		PlayerController.controller.NewPlayerTraining = false;
	}

	/// <summary>
	/// The training text list is indexed by the step's integer value, so its order must follow
	/// TrainingStep.
	/// </summary>
	private string GetTrainingText(PlayerController.TrainingStep step) {
		return DataController.controller.gameData.training.field[(int)step].Name;
	}

	/// <summary>
	/// Selecting thumb 1 has no effect if the level thumbs have not been spawned yet; the current
	/// level is still set to 1.
	/// </summary>
	private void OnCancelTraining() {
		PlayerController.controller.NewPlayerTraining = false;
		SelectLevelThumb(1);
		GameManager.instance.CurrentLevel = 1;
	}
	
	#endregion
	// --------------------------------------------------------------------------
	#region Popup
	
	public void ShowPopup(string title, string body, bool okButton=false, bool cancelButton=false, bool progress=false,
							bool blackout=true, Action okCallback=null, Action cancelCallback=null) {
		// Buttons not requested are hidden; a null callback leaves that button without an action.
		PopupRef.TitleTextRef.text = title;
		PopupRef.BodyTextRef.text = body;
		PopupRef.OkButtonRef.gameObject.SetActive(okButton);
		PopupRef.CancelButtonRef.gameObject.SetActive(cancelButton);
		PopupRef.ProgressGrpRef.gameObject.SetActive(progress);
		PopupRef.okCallback = okCallback;
		PopupRef.cancelCallback = cancelCallback;
		PopupRef.Blackout = blackout;
		PopupRef.gameObject.SetActive(true);
	}

	public void HidePopup() {
		PopupRef.gameObject.SetActive(false);
	}

	#endregion
	// --------------------------------------------------------------------------
	#region Fullscreen
	
	public void ShowFullScreenCard(UpgradeAbilityCard card) {
		// Stores the card so FullScreenUnlockAbility can unlock it, then looks up its ability by
		// type and index.
		_fullscreenCard = card;
		Ability ability = GameManager.instance.GetAbility(card.Type, card.AbilityIndex);
		ShowFullScreenCard(card.Type, ability);
	}

	public void ShowFullScreenCard(Ability.AbilityType type, Ability ability) {
		FullScreenCard.Type = type;
		FullScreenCard.Setup(ability);

		FullScreenCardDescriptTextRef.text = DataController.controller.GetTextField(type.ToString().ToLower()+"ability_descript");
		// Cost and lock state come from the ability's current value entry, and the unlock group
		// shows only while that entry is locked.
		FullScreenCreditCostRef.SetAmount(GameManager.instance.GetAbilityUnlockCost(ability.Values[ability.ValueIndex].Rareness));
		FullScreenUnlockGroup.SetActive(ability.Values[ability.ValueIndex].IsLocked);
		FullScreenGrp.gameObject.SetActive(true);

		FullScreenCard.FlashCardType();
	}

	public void FullScreenUnlockAbility() {
		// Nothing happens when the full-screen view was opened through the Ability overload, which
		// never sets a card.
		if (_fullscreenCard) {
			_fullscreenCard.Unlock();
			HideFullScreenCard();
		}
	}

	public void HideFullScreenCard() {
		FullScreenGrp.gameObject.SetActive(false);
		_fullscreenCard = null;
	}

	#endregion
	// --------------------------------------------------------------------------
	#region Play Section
	
	private void SetupPlaySection() {
		// Hiding both subgroups makes the activeSelf guards in ShowSelectLevelSection and
		// ShowSelectAbilitySection pass on first use.
		PlaySelectAbilityGrp.gameObject.SetActive(false);
		PlaySelectLevelGrp.gameObject.SetActive(false);
	}

	private void OnPlaySectionSelected() {
		ShowSelectLevelSection();
	}

	/// <summary>
	/// Opens ability selection and fills the three cards in order. A card with a saved ability
	/// index is restored without spending a shuffle; otherwise it is shuffled for free.
	/// </summary>
	public void ShowSelectAbilitySection(bool checkForTraining=true) {
		if (!PlaySelectAbilityGrp.gameObject.activeSelf) {
			SoundController.controller.PlaySound(SoundController.controller.ClickSound);

			// On the first level while training is on? Start training!
			if (checkForTraining && (GameManager.instance.CurrentLevel == 0) && (PlayerController.controller.NewPlayerTraining)) {
				// OnStartTraining shows this section itself, so it is not set up twice.
				OnStartTraining();
				return;
			}

			PlaySelectAbilityGrp.gameObject.SetActive(true);
			PlaySelectLevelGrp.gameObject.SetActive(false);

			PlayLevelAbilitiesBarRef.SelectButton(1, false);
			
			// Staggers the card flips: Active at 0, Player at 0.5 and Rare at 1.0 seconds.
			float flipDelay = 0;
			Ability savedAbility = null;

			// If we have some shuffles left show the shuffle button
			ActiveCard.ShufflesLeft = (PlayerController.controller.ActiveShufflesLeft > 0) ? true : false;
						
			// If we've saved shuffles don't shuffle
			if (PlayerController.controller.SelectedActiveAbilityIndex >= 0) {
				// A non-negative saved index means this card was picked earlier, so that ability
				// is restored; cost false keeps the shuffle count unchanged.
				savedAbility = GameManager.instance.GetAbility(Ability.AbilityType.Active, PlayerController.controller.SelectedActiveAbilityIndex);
				Debug.Log("Saved ACTIVE : "+savedAbility.ToString());

				SetupCard(ActiveCard, savedAbility, false);
				ActiveCard.FlipUp(flipDelay, false, true);
				// Each call restarts the two-second lock, so the Go button unlocks two seconds
				// after the last card is set up.
				DisableGoButton(2);
			} else {
				// Auto shuffle
				Shuffle(Ability.AbilityType.Active, 0, flipDelay);
			}
			
			flipDelay += 0.5f;
			
			// If we have some shuffles left show the shuffle button
			PlayerCard.ShufflesLeft = (PlayerController.controller.PlayerShufflesLeft > 0) ? true : false;
			
			// If we've saved shuffles don't shuffle
			if (PlayerController.controller.SelectedPlayerAbilityIndex >= 0) {
				savedAbility = GameManager.instance.GetAbility(Ability.AbilityType.Player, PlayerController.controller.SelectedPlayerAbilityIndex);
				Debug.Log("Saved ABILITY : "+savedAbility.ToString());

				SetupCard(PlayerCard, savedAbility, false);
				PlayerCard.FlipUp(flipDelay, false, true);
				DisableGoButton(2);
			} else {
				// Auto shuffle
				Shuffle(Ability.AbilityType.Player, 0, flipDelay);
			}
			
			flipDelay += 0.5f;
			
			// If we have some shuffles left show the shuffle button
			RareCard.ShufflesLeft = (PlayerController.controller.RareShufflesLeft > 0) ? true : false;
			
			// If we've saved shuffles don't shuffle
			if (PlayerController.controller.SelectedRareAbilityIndex >= 0) {
				savedAbility = GameManager.instance.GetAbility(Ability.AbilityType.Rare, PlayerController.controller.SelectedRareAbilityIndex);
				Debug.Log("Saved RARE : "+savedAbility.ToString());

				SetupCard(RareCard, savedAbility, false);
				RareCard.FlipUp(flipDelay, false, true);
				DisableGoButton(2);
			} else {
				// Auto shuffle
				Shuffle(Ability.AbilityType.Rare, 0, flipDelay);
			}
		}
	}

	/// <summary>
	/// The coroutine is stopped and started by its string name; a string-started coroutine is
	/// needed for the named stop to work, and that stop keeps repeated calls from stacking.
	/// </summary>
	private void DisableGoButton(float time) {
		StopCoroutine("StartDisableGoButton");
		StartCoroutine("StartDisableGoButton", time);
	}

	private IEnumerator StartDisableGoButton(float time) {
		GoButtonTextFade.Stop();
		GoButton.interactable = false;
		yield return new WaitForSeconds(time);
		GoButtonTextFade.Fade();
		GoButton.interactable = true;
	}


	public void ActiveCardShuffle() {
		// The price is whatever SetupCard last wrote to the card's credit display.
		Shuffle(Ability.AbilityType.Active, ActiveCard.CreditCostRef.Amount);
	}

	public void PlayerCardShuffle() {
		Shuffle(Ability.AbilityType.Player, PlayerCard.CreditCostRef.Amount);
	}
	
	public void RareCardShuffle() {
		Shuffle(Ability.AbilityType.Rare, RareCard.CreditCostRef.Amount);
	}

	/// <summary>
	/// The Go button is locked for two seconds even when the spend fails, and the card flips only
	/// after a successful spend.
	/// </summary>
	public void Shuffle(Ability.AbilityType getType, int cost, float delay=0) {
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
		
		DisableGoButton(2);
		if (SpendCredits(cost)) {
			PlayAbilityCard card = null;
			switch (getType) {
				case Ability.AbilityType.Active:
					card = ActiveCard;
					break;
				
				case Ability.AbilityType.Player:
					card = PlayerCard;
					break;
					
				case Ability.AbilityType.Rare:
					card = RareCard;
					break;
			}
			
			card.FlipUp(delay, true, (cost > 0));
		}
	}

	/// <summary>
	/// Draws a random ability of the card's type from GameManager, passing the remaining shuffle
	/// count and the current ability index, then applies it with SetupCard.
	/// </summary>
	public void RandomShuffleCard(PlayAbilityCard card, bool cost=true) {
		int shuffleCount = GetShuffleCount(card.Type);

		Ability ability = GameManager.instance.GetRandomAbility(card.Type, shuffleCount, card.AbilityIndex, false);

		SetupCard(card, ability, cost);
	}

	/// <summary>
	/// Consumes a shuffle when cost is true and prices the next one as StartingShuffleCost shifted
	/// left by the shuffles already used. Example with a start cost of 10 and a maximum of 3: 3
	/// left costs 10, 2 left costs 20, 1 left costs 40. The chosen index and remaining count are
	/// saved to PlayerController, which is how ShowSelectAbilitySection restores them later.
	/// </summary>
	private void SetupCard(PlayAbilityCard card, Ability ability, bool cost=true) {
		int shuffleCount = GetShuffleCount(card.Type);
		// Clamping keeps a stored count above the maximum from making the shift amount negative.
		shuffleCount = Mathf.Clamp(shuffleCount, 0, GameManager.instance.MaxShuffleCount);

		if (card.ShufflesLeft && shuffleCount > 0) {

			card.ShufflesLeft = true;
			if (cost) {
				shuffleCount--;
			}

			// Using the last shuffle hides the shuffle button; the price is still written below,
			// but the button is hidden.
			if (shuffleCount <= 0) {
				shuffleCount = 0;
				card.ShufflesLeft = false;
			}

			// Set cost of the next shuffle			
			int shuffleCost = (GameManager.instance.StartingShuffleCost << (GameManager.instance.MaxShuffleCount - shuffleCount));
			card.CreditCostRef.SetAmount(shuffleCost);
		} else {
			card.ShufflesLeft = false;
		}
		
		card.Setup(ability);

		if (card.Type == Ability.AbilityType.Active) {
			PlayerController.controller.SelectedActiveAbilityIndex = ability.AbilityIndex;
			PlayerController.controller.ActiveShufflesLeft = shuffleCount;
		} else if (card.Type == Ability.AbilityType.Player) {
			PlayerController.controller.SelectedPlayerAbilityIndex = ability.AbilityIndex;
			PlayerController.controller.PlayerShufflesLeft = shuffleCount;
		} else if (card.Type == Ability.AbilityType.Rare) {
			PlayerController.controller.SelectedRareAbilityIndex = ability.AbilityIndex;
			PlayerController.controller.RareShufflesLeft = shuffleCount;
		}
	}

	/// <summary>
	/// Returns 0 for any type other than Active, Player or Rare.
	/// </summary>
	private int GetShuffleCount(Ability.AbilityType type) {
		int shuffleCount = 0;
		if (type == Ability.AbilityType.Active) {
			shuffleCount = PlayerController.controller.ActiveShufflesLeft;
		} else if (type == Ability.AbilityType.Player) {
			shuffleCount = PlayerController.controller.PlayerShufflesLeft;
		} else if (type == Ability.AbilityType.Rare) {
			shuffleCount = PlayerController.controller.RareShufflesLeft;
		}

		return shuffleCount;
	}

	/// <summary>
	/// Opens level selection. On the first visit SelectLevelThumb does nothing because the list is
	/// still null, and SpawnLevelThumbs selects the current level itself. Alerts and difficulty
	/// unlocks are checked before the difficulty buttons refresh.
	/// </summary>
	public void ShowSelectLevelSection() {
		if (!PlaySelectLevelGrp.gameObject.activeSelf) {
			SoundController.controller.PlaySound(SoundController.controller.ClickSound);
			
			PlaySelectAbilityGrp.gameObject.SetActive(false);
			PlaySelectLevelGrp.gameObject.SetActive(true);
			PlayLevelAbilitiesBarRef.SelectButton(0, false);

			SelectLevelThumb(GameManager.instance.CurrentLevel);

			if (_levelThumbSpawns == null) {
				_levelThumbSpawns = SpawnLevelThumbs(PlaySelectLevelSpawnPoolRef, PlaySelectLevelAlignRef, PlaySelectLevelRectRef);
			}			
			CheckForUnlockedLevelAlert();
			CheckForDifficultyUnlock();
			OnDifficultyUnlocked();
			
			int offset = 2;
			// Scroll position example with 20 levels: level 10 gives 10/20 = 0.5, minus half of
			// 0.05 gives 0.475. Levels 0 to 2 start from 0 and clamp to 0, and level 19 (above 20
			// − 2) jumps to 1.0.
			float x = (GameManager.instance.CurrentLevel > offset) ? (GameManager.instance.CurrentLevel / (float)GameManager.instance.Levels.Length) : 0.0f;
			float percent = 1.0f / GameManager.instance.Levels.Length;
			
			// Adjust position a bit
			x = (GameManager.instance.CurrentLevel <= GameManager.instance.Levels.Length-offset) ? x - percent * 0.5f : 1.0f;

			PlaySelectLevelScrollRectRef.horizontalNormalizedPosition = Mathf.Clamp(x, 0.0f, 1.0f);
		}
	}

	/// <summary>
	/// Locked levels and negative indices are ignored; selection is delegated to the thumb.
	/// </summary>
	public void SelectLevelThumb(int selectedIndex) {
		if (_levelThumbSpawns != null && selectedIndex >= 0) {
			if (!_levelThumbSpawns[selectedIndex].Level.Locked) {
				_levelThumbSpawns[selectedIndex].Select(true);
			}
		}
	}

	/// <summary>
	/// Deselects every thumb except the given index; a negative index or an unspawned list does
	/// nothing.
	/// </summary>
	public void DeselectAllLevelThumbs(int selectedIndex) {
		if (_levelThumbSpawns != null && selectedIndex >= 0) {
			for (int i = 0; i < _levelThumbSpawns.Count; i++) {
				if (i != selectedIndex) {
					_levelThumbSpawns[i].Select(false);
				}
			}
		}
	}

	
	/// <summary>
	/// Spawns one thumb per level in level order and adds each to the align list, so a thumb's list
	/// index matches its level index. The current level is selected, then the content width is
	/// sized from the visible thumbs.
	/// </summary>
	private List<LevelThumb> SpawnLevelThumbs(PathologicalGames.SpawnPool spawnPool, UIAlign alignRef, RectTransform rectTransRef) {
		List<LevelThumb> levelThumbs = new List<LevelThumb>();
		foreach (LevelSetting level in GameManager.instance.Levels) {
			LevelThumb levelThumb = spawnPool.Spawn("LevelThumb", Vector3.zero, Quaternion.identity).gameObject.GetComponent<LevelThumb>();
			if (levelThumb != null) {
				levelThumb.Setup(level);
				levelThumbs.Add(levelThumb);

				alignRef.UiElements.Add(levelThumb.TransformRef);
			}
		}

		// Select the current level
		levelThumbs[GameManager.instance.CurrentLevel].Select(true);

		UpdateScrollList(alignRef, rectTransRef, true, LevelThumbSpacing, LevelThumbWidth);

		return levelThumbs;
	}

	/// <summary>
	/// A positive UnlockedLevelAlert names a newly unlocked level; it is selected, flashed and made
	/// current. The alert value is not cleared here.
	/// </summary>
	private void CheckForUnlockedLevelAlert() {
		if (_levelThumbSpawns != null && PlayerController.controller.UnlockedLevelAlert > 0) {
			SelectLevelThumb(PlayerController.controller.UnlockedLevelAlert);
			_levelThumbSpawns[PlayerController.controller.UnlockedLevelAlert].Flash(false);
			GameManager.instance.CurrentLevel = PlayerController.controller.UnlockedLevelAlert;
		}
	}

	public void ChangeLevelDifficulty(int index) {
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
		// The button index is cast straight to a difficulty value.
		PlayerController.controller.SelectedLevelDifficulty = (GameManager.LevelDifficulty)index;
	}

	private void CheckForDifficultyUnlock() {
		// Difficulties unlock in order: Beginner plays unlock Expert, then Expert plays unlock
		// Insane. Only one step can happen per call.
		if (PlayerController.controller.LevelDifficultyUnlocked == 0) {
			// Example: if UnlockExpertPlayCount is 5, the fifth Beginner play raises the unlocked
			// level from 0 to 1, shows the Expert popup and selects Expert.
			if (PlayerController.controller.PlayedDifficultyLevels[(int)GameManager.LevelDifficulty.Beginner] >= GameManager.instance.UnlockExpertPlayCount) {
				PlayerController.controller.LevelDifficultyUnlocked++;
				
				ShowUnlockedDifficultyPopup(GameManager.LevelDifficulty.Expert);
				
				PlayerController.controller.SelectedLevelDifficulty = GameManager.LevelDifficulty.Expert;
			}
		} else if (PlayerController.controller.LevelDifficultyUnlocked == 1) {
			if (PlayerController.controller.PlayedDifficultyLevels[(int)GameManager.LevelDifficulty.Expert] >= GameManager.instance.UnlockInsanePlayCount) {
				PlayerController.controller.LevelDifficultyUnlocked++;
				
				ShowUnlockedDifficultyPopup(GameManager.LevelDifficulty.Insane);
				
				PlayerController.controller.SelectedLevelDifficulty = GameManager.LevelDifficulty.Insane;
			}
		}
	}
	
	/// <summary>
	/// The popup shows only when both texts are non-empty, so any difficulty other than Expert or
	/// Insane shows nothing.
	/// </summary>
	private void ShowUnlockedDifficultyPopup(GameManager.LevelDifficulty difficulty) {
		string title = string.Empty;
		string body = string.Empty;
		
		if (difficulty == GameManager.LevelDifficulty.Expert) {
			title = DataController.controller.GetTextField("diff_expert_unlocked_title");
			body = DataController.controller.GetTextField("diff_expert_unlocked_body");
		} else if (difficulty == GameManager.LevelDifficulty.Insane) {
			title = DataController.controller.GetTextField("diff_insane_unlocked_title");
			body = DataController.controller.GetTextField("diff_insane_unlocked_body");
		}
		
		if (title.Length > 0 && body.Length > 0) {
			ShowPopup(title, body, true, false);
		}
	}

	public void OnDifficultyUnlocked() {
		// Example: with LevelDifficultyUnlocked at 1, buttons 0 and 1 are usable and button 2 is
		// disabled.
		for (int i = 0; i < DifficultyButtonGroup.Buttons.Length; i++) {
			Button diffButton = DifficultyButtonGroup.Buttons[i].Button;
			// Buttons are enabled up to and including the unlocked difficulty index, so index 0
			// (Beginner) is always enabled.
			if (i <= PlayerController.controller.LevelDifficultyUnlocked) {
				diffButton.interactable = true;
			} else {
				diffButton.interactable = false;
			}
		}
		
		// The saved difficulty is highlighted again so the bar matches any selection made by
		// CheckForDifficultyUnlock.
		DifficultyButtonGroup.SelectButton((int)PlayerController.controller.SelectedLevelDifficulty, false);
	}

	#endregion
	// --------------------------------------------------------------------------
	#region Upgrades Section
	
	private void SetupUpgradesSection() {
		// A value other than Active, so the first visit to Upgrades passes the
		// ShowActiveUpgradeCards guard.
		_selectedUpgradesSection = Ability.AbilityType.Rare;
	}
	
	/// <summary>
	/// Each visit highlights the first tab and shows Active cards, unless Active is already the
	/// type on display.
	/// </summary>
	private void OnUpgradesSectionSelected() {		
		UpgradesTypeBarRef.SelectButton(0, false);
		ShowActiveUpgradeCards();
	}

	/// <summary>
	/// Refreshes the current type without the tab guard and without resetting the scroll, so
	/// filters and progress text reflect the new unlock.
	/// </summary>
	public void OnUnlockedAbility() {
		ShowUpgradesCards(_selectedUpgradesSection, false);
	}
	
	/// <summary>
	/// The guard keeps a tap on the tab already shown from rebuilding the list or resetting its
	/// scroll.
	/// </summary>
	public void ShowActiveUpgradeCards() {
		if (_selectedUpgradesSection != Ability.AbilityType.Active)
			ShowUpgradesCards(Ability.AbilityType.Active);
	}
	
	public void ShowAbilityUpgradeCards() {
		if (_selectedUpgradesSection != Ability.AbilityType.Player)
			ShowUpgradesCards(Ability.AbilityType.Player);
	}
	
	public void ShowRareUpgradeCards() {
		if (_selectedUpgradesSection != Ability.AbilityType.Rare)
			ShowUpgradesCards(Ability.AbilityType.Rare);
	}
	
	/// <summary>
	/// The target group is activated before filtering because FilterUpgrades only processes a list
	/// whose group is active. The first view spawns the cards, and later views only re-apply the
	/// filters.
	/// </summary>
	private void ShowUpgradesCards(Ability.AbilityType showType, bool resetScroll=true) {
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
		
		_selectedUpgradesSection = showType;
		
		switch (_selectedUpgradesSection) {
			case Ability.AbilityType.Active:
				ActiveCardsGroupRef.gameObject.SetActive(true);
				PlayerCardsGroupRef.gameObject.SetActive(false);
				RareCardsGroupRef.gameObject.SetActive(false);

				if (_activeCardSpawns == null) {
					_activeCardSpawns = SpawnUpgradeCards(	Ability.AbilityType.Active, 
															GameManager.instance.AllActiveAbilities, 
															ActiveUpgradesSpawnPoolRef,
															ActiveAlignRef,
															ActiveRectRef);
				} else {
					// FilterUpgrades also plays the click sound, so a later view plays the click
					// twice.
					FilterUpgrades(resetScroll);
				}

				if (resetScroll) {
					ActiveScrollRectRef.horizontalNormalizedPosition = 0.0f;
				}
				
				ProgressTextRef.text = GetProgressText(_activeCardSpawns);
				break;
				
			case Ability.AbilityType.Player:
				ActiveCardsGroupRef.gameObject.SetActive(false);
				PlayerCardsGroupRef.gameObject.SetActive(true);
				RareCardsGroupRef.gameObject.SetActive(false);

				if (_playerCardSpawns == null) {
					_playerCardSpawns = SpawnUpgradeCards(	Ability.AbilityType.Player,
															GameManager.instance.AllPlayerAbilities,
															PlayerUpgradesSpawnPoolRef,
															PlayerAlignRef,
															PlayerRectRef);
				} else {
					FilterUpgrades(resetScroll);
				}

				if (resetScroll) {
					PlayerScrollRectRef.horizontalNormalizedPosition = 0.0f;
				}

				ProgressTextRef.text = GetProgressText(_playerCardSpawns);
				break;
				
			case Ability.AbilityType.Rare:
				ActiveCardsGroupRef.gameObject.SetActive(false);
				PlayerCardsGroupRef.gameObject.SetActive(false);
				RareCardsGroupRef.gameObject.SetActive(true);

				if (_rareCardSpawns == null) {
					_rareCardSpawns = SpawnUpgradeCards(	Ability.AbilityType.Rare,
															GameManager.instance.AllRareAbilities,
															RareUpgradesSpawnPoolRef,
															RareAlignRef,
															RareRectRef);
				} else {
					FilterUpgrades(resetScroll);
				}

				if (resetScroll) {
					RareScrollRectRef.horizontalNormalizedPosition = 0.0f;
				}
				
				ProgressTextRef.text = GetProgressText(_rareCardSpawns);
				break;
		}
	}

	/// <summary>
	/// Counts unlocked cards against the total, including cards hidden by filters, e.g. 4 unlocked
	/// of 12 gives "4" + the localized "outof" text + "12".
	/// </summary>
	private string GetProgressText(List<UpgradeAbilityCard> cards) {
		string ofTextField = DataController.controller.GetTextField("outof");

		int unlocked = 0;
		for (int i = 0; i < cards.Count; i++) {
			if (!cards[i].IsLocked) {
				unlocked++;
			}
		}

		return unlocked.ToString() + ofTextField + cards.Count.ToString();
	}

	/// <summary>
	/// Re-applies the five filter toggles to the card list whose group is visible, then resizes
	/// that list. Hidden lists keep their old visibility until they are shown again.
	/// </summary>
	public void FilterUpgrades(bool resetScroll=true) {
		SoundController.controller.PlaySound(SoundController.controller.ClickSound);
		
		bool showLocked = UpgradesFilterLockedButton.isOn;
		bool showNormal = UpgradesFilterNormalButton.isOn;
		bool showRare = UpgradesFilterRareButton.isOn;
		bool showEpic = UpgradesFilterEpicButton.isOn;
		bool showLegendary = UpgradesFilterLegendaryButton.isOn;
		
		if (_activeCardSpawns != null && ActiveCardsGroupRef.gameObject.activeSelf) {
			// Toggle showing/hiding upgrade cards using filter
			for (int i = 0; i < _activeCardSpawns.Count; i++) {				
				_activeCardSpawns[i].gameObject.SetActive(FilterShowCheck(_activeCardSpawns[i], showLocked, showNormal, showRare, showEpic, showLegendary));
			}

			UpdateScrollList(ActiveAlignRef, ActiveRectRef, true, UpgradeCardSpacing, UpgradeCardWidth);
			if (resetScroll) {
				ActiveScrollRectRef.horizontalNormalizedPosition = 0.0f;
			}
		}
		
		if (_playerCardSpawns != null && PlayerCardsGroupRef.gameObject.activeSelf) {
			// Toggle showing/hiding upgrade cards using filter			
			for (int i = 0; i < _playerCardSpawns.Count; i++) {				
				_playerCardSpawns[i].gameObject.SetActive(FilterShowCheck(_playerCardSpawns[i], showLocked, showNormal, showRare, showEpic, showLegendary));
			}
			
			UpdateScrollList(PlayerAlignRef, PlayerRectRef, true, UpgradeCardSpacing, UpgradeCardWidth);
			if (resetScroll) {
				PlayerScrollRectRef.horizontalNormalizedPosition = 0.0f;
			}
		}
		
		if (_rareCardSpawns != null && RareCardsGroupRef.gameObject.activeSelf) {
			// Toggle showing/hiding upgrade cards using filter			
			for (int i = 0; i < _rareCardSpawns.Count; i++) {				
				_rareCardSpawns[i].gameObject.SetActive(FilterShowCheck(_rareCardSpawns[i], showLocked, showNormal, showRare, showEpic, showLegendary));
			}
			
			UpdateScrollList(RareAlignRef, RareRectRef, true, UpgradeCardSpacing, UpgradeCardWidth);
			if (resetScroll) {
				RareScrollRectRef.horizontalNormalizedPosition = 0.0f;
			}
		}
	}
	
	/// <summary>
	/// A card stays visible only if no filter excludes it: a locked Epic card is hidden when either
	/// the Locked or the Epic toggle is off. Rareness comes from the ability's current value entry,
	/// found by the card's index in the list for its type.
	/// </summary>
	private bool FilterShowCheck(UpgradeAbilityCard card, 
								bool showLocked, 
								bool showNormal, bool showRare, bool showEpic, bool showLegendary) {
		bool showCard = true;
		
		List<Ability> abilities = GameManager.instance.GetAbilitiesOfType(card.Type);
		Ability ability = abilities[card.AbilityIndex];
		
		Ability.AbilityRareness rareness = ability.Values[ability.ValueIndex].Rareness;
				
		if (!showLocked && card.IsLocked) {
			showCard = false;
		}
		
		if (!showNormal && rareness == Ability.AbilityRareness.Normal) {
			showCard = false;
		}

		if (!showRare && rareness == Ability.AbilityRareness.Rare) {
			showCard = false;
		}

		if (!showEpic && rareness == Ability.AbilityRareness.Epic) {
			showCard = false;
		}

		if (!showLegendary && rareness == Ability.AbilityRareness.Legendary) {
			showCard = false;
		}

		return showCard;
	}
	
	/// <summary>
	/// Cards are spawned inactive, set up, sorted and only then added to the align list, so the
	/// layout follows the sort order. Only cards that pass the filters are activated before the
	/// content is sized.
	/// </summary>
	private List<UpgradeAbilityCard> SpawnUpgradeCards(Ability.AbilityType type,  
														List<Ability> abilities,
														PathologicalGames.SpawnPool spawnPool,
														UIAlign alignRef,
														RectTransform rectTransRef) {
		List<UpgradeAbilityCard> cards = new List<UpgradeAbilityCard>();
		for (int i = 0; i < abilities.Count; i++) {
			UpgradeAbilityCard card = spawnPool.Spawn("UpgradeCard", Vector3.zero, Quaternion.identity).gameObject.GetComponent<UpgradeAbilityCard>();
			if (card != null) {
				card.gameObject.SetActive(false);
				card.Type = type;
				card.Setup(abilities[i]);
				cards.Add(card);
			}
		}

		// Sort cards
		cards.Sort(delegate(UpgradeAbilityCard first, UpgradeAbilityCard second) {
			// The sort puts unlocked cards first, then orders by displayed name, then by rareness
			// ascending. Example: unlocked "Blast" against locked "Armor" gives −1, so the
			// unlocked card comes first despite the name order.
			int sortIndex = 0;
			if (first != null && second != null) {		
				sortIndex = (first.IsLocked) ? 1 : -1;
				sortIndex = (first.IsLocked == second.IsLocked) ? 0 : sortIndex;
				sortIndex = (sortIndex == 0) ? first.NameTextRef.text.CompareTo(second.NameTextRef.text) : sortIndex;
				sortIndex = (sortIndex == 0) ? (first.Rareness < second.Rareness) ? -1 : sortIndex : sortIndex;
				sortIndex = (sortIndex == 0) ? (first.Rareness > second.Rareness) ? 1 : sortIndex : sortIndex;
			}

			return sortIndex;
		});

		bool showLocked = UpgradesFilterLockedButton.isOn;
		bool showNormal = UpgradesFilterNormalButton.isOn;
		bool showRare = UpgradesFilterRareButton.isOn;
		bool showEpic = UpgradesFilterEpicButton.isOn;
		bool showLegendary = UpgradesFilterLegendaryButton.isOn;

		bool showCard = true;
		for (int i = 0; i < cards.Count; i++) {
			// Every card is added to the align list, even when filtered out; UpdateScrollList
			// skips the inactive ones when measuring.
			alignRef.UiElements.Add(cards[i].TransformRef);
			
			showCard = FilterShowCheck(cards[i], showLocked, showNormal, showRare, showEpic, showLegendary);			
			if (showCard) {
				cards[i].gameObject.SetActive(true);
			}
		}

		UpdateScrollList(alignRef, rectTransRef, true, UpgradeCardSpacing, UpgradeCardWidth);

		return cards;
	}

	/// <summary>
	/// Waits the given number of seconds, then activates the card.
	/// </summary>
	private IEnumerator DelayShowUpgradeCard(UpgradeAbilityCard card, float delay) {
		yield return new WaitForSeconds(delay);
		card.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sizes the scroll content from the elements counted, e.g. 6 visible upgrade cards at 255 + 20
	/// give 1650. It then passes the spacing and the inactive rule to the align helper and
	/// re-aligns.
	/// </summary>
	private void UpdateScrollList(UIAlign alignRef, RectTransform rectTransRef, bool ignoreInActive, float spacing, float width) {
		float x = 0.0f;
		foreach (Transform trans in alignRef.UiElements) {
			GameObject go = trans.gameObject;
			if (go.activeSelf || !ignoreInActive) {
				x += width+spacing;
			}
		}
		
		Vector2 listSize = rectTransRef.sizeDelta;
		listSize.x = x;
		rectTransRef.sizeDelta = listSize;
		
		alignRef.Spacing = spacing;
		alignRef.IgnoreInActive = ignoreInActive;
		alignRef.Align();
	}

	#endregion	
	// --------------------------------------------------------------------------
	#region Store Section
	
	private void SetupStoreSection() {

	}

	/// <summary>
	/// The reward ad offer and its text are refreshed on every visit, but store item widgets are
	/// spawned and aligned only on the first visit.
	/// </summary>
	private void OnStoreSectionSelected() {
		RewardAdsGroupRef.SetActive(PlayerController.controller.ShowRewardAds);

		string adTextField = DataController.controller.GetTextField("earncredits");
		RewardAdsText.text = adTextField.Replace("{0}", PlayerController.controller.AdWatchResourceReward.ToString());

		if (_storeItemSpawns == null) {
			_storeItemSpawns = new List<UIStoreItem>();

			for (int i = 0; i < StoreController.controller.StoreItems.Length; i++) {
				StoreItem item = StoreController.controller.StoreItems[i];
				UIStoreItem uiItem = StoreItemsSpawnPoolRef.Spawn("StoreItem", Vector3.zero, Quaternion.identity).gameObject.GetComponent<UIStoreItem>();
				if (uiItem) {
					// The store array index is passed with the item, so each widget knows its
					// item's position in StoreController.StoreItems.
					uiItem.Setup(i, item);
					_storeItemSpawns.Add(uiItem);
					StoreItemsAlignRef.UiElements.Add(uiItem.RectTransformRef);
				}
			}

			StoreItemsAlignRef.Align();
		}
	}
	
	public void ShowRewardAd() {
		// The offer group is hidden when AdsManager.ShowRewardAd returns true and stays visible
		// when it returns false.
		RewardAdsGroupRef.SetActive(!AdsManager.instance.ShowRewardAd());
	}
	
	private void OnRewardAdRewarded(GameEvent evt) {
		// After a reward, visibility follows PlayerController.ShowRewardAds again.
		RewardAdsGroupRef.SetActive(PlayerController.controller.ShowRewardAds);
	}

	#endregion
	// --------------------------------------------------------------------------
}

/*
 * Persists player progress through CryptoPlayerPrefs under keys prefixed with PlayerID, extending
 * PlayerManager and exposing the first instance as a static controller. OnLoadDone reads the
 * single values, then level settings from GameManager's Levels, then played difficulty counts, and
 * only then runs the base callback. Save writes the singles and played counts only once loaded,
 * while levels and abilities are written by their own methods, which flush storage. Ability keys
 * combine a per-type infix with AbilityIndex, so loads and saves must use the same type. A wipe
 * keeps EditorLoadLevel by reading it before and writing it back after.
 */
using UnityEngine;
public class PlayerController : PlayerManager {

    public static PlayerController controller;

    // Awake override
    public override void Awake() {
        // The static controller is only set when no instance has been created yet, so later copies
        // do not replace it.
        if (!PlayerManager.createdInstance) {
            controller = this;
        }
        base.Awake();
    }



    // Pre and post wipe overrides
    int _editorLevelToLoad = 0;
    /// <summary>
    /// Holds EditorLoadLevel between this read and the write in OnPostWipe, each done after the
    /// matching base step.
    /// </summary>
    public override void OnPreWipe() {
        base.OnPreWipe();
        _editorLevelToLoad = CryptoPlayerPrefs.GetInt("EditorLoadLevel", 0);
    }
    public override void OnPostWipe() {
        base.OnPostWipe();
        CryptoPlayerPrefs.SetInt("EditorLoadLevel", _editorLevelToLoad);
    }



    // On load complete override
    public override void OnLoadDone() {
        // Singles
        ActiveShufflesLeft = CryptoPlayerPrefs.GetInt(PlayerID + "_ActiveShuffles", GameManager.instance.MaxShuffleCount);
        // Each shuffle count falls back to GameManager's MaxShuffleCount when no key is stored.
        PlayerShufflesLeft = CryptoPlayerPrefs.GetInt(PlayerID + "_PlayerShuffles", GameManager.instance.MaxShuffleCount);
        RareShufflesLeft = CryptoPlayerPrefs.GetInt(PlayerID + "_RareShuffles", GameManager.instance.MaxShuffleCount);
        SelectedLevelDifficulty = (GameManager.LevelDifficulty)CryptoPlayerPrefs.GetInt(PlayerID + "_SelectedDifficulty", 0);
        // With UnlockAllAbilities set, the stored value is ignored and 2 is used.
        LevelDifficultyUnlocked = UnlockAllAbilities ? 2 : CryptoPlayerPrefs.GetInt(PlayerID + "_DifficultyUnlocked", 0);
        // Selections default to -1 when unsaved, matching the field initializers.
        SelectedActiveAbilityIndex = CryptoPlayerPrefs.GetInt(PlayerID + "_SelectedActiveAbility", -1);
        SelectedPlayerAbilityIndex = CryptoPlayerPrefs.GetInt(PlayerID + "_SelectedPlayerAbility", -1);
        SelectedRareAbilityIndex = CryptoPlayerPrefs.GetInt(PlayerID + "_SelectedRareAbility", -1);
        // Training defaults to on (stored 1) for a player with no saved value.
        NewPlayerTraining = BoolFromInt(CryptoPlayerPrefs.GetInt(PlayerID + "_NewPlayerTraining", 1));
        UnlockedLevelAlert = CryptoPlayerPrefs.GetInt(PlayerID + "_UnlockedLevelAlert", 0);
        // Level settings
        LoadAllLevelSettings();
        // Played levels
        LoadPlayedDifficultyLevels();
        // Callback
        base.OnLoadDone();
    }

    // Load all level settings
    public void LoadAllLevelSettings() {
        // Rebuilds each level's Index, Locked and DifficultyCompleted from storage, falling back
        // to the level's current Locked value and to not completed.
        LevelSetting setting = null;
        // One completion flag per LevelDifficulty value; e.g. three values give an array of length
        // 3 and keys ending _0, _1 and _2.
        int difCount = System.Enum.GetValues(typeof(GameManager.LevelDifficulty)).Length;
        for (int i = 0; i < GameManager.instance.Levels.Length; i++) {
            setting = GameManager.instance.Levels[i];
            setting.Index = i;
            // The level's own Locked value is the default, so an unsaved level keeps its
            // configured state.
            setting.Locked = UnlockAllAbilities ? false : BoolFromInt(CryptoPlayerPrefs.GetInt(PlayerID + "_LevelLocked_" + i, BoolToInt(setting.Locked)));
            setting.DifficultyCompleted = new bool[difCount];
            for (int d = 0; d < difCount; d++) {
                setting.DifficultyCompleted[d] = UnlockAllAbilities ? true : BoolFromInt(CryptoPlayerPrefs.GetInt(PlayerID + "_LevelDifficultyCompleted_" + i + "_" + d, 0));
            }
            GameManager.instance.Levels[i] = setting;
        }
    }


    
    // Load all ability settings
    public void LoadAllAbilitySettings(){
        // Loads the Active, Player and Rare lists from GameManager in turn, each with its own key
        // infix.
        LoadAbilitySetting(GameManager.instance.AllActiveAbilities, Ability.AbilityType.Active);
        LoadAbilitySetting(GameManager.instance.AllPlayerAbilities, Ability.AbilityType.Player);
        LoadAbilitySetting(GameManager.instance.AllRareAbilities, Ability.AbilityType.Rare);
    }

    // Load ability setting
    public void LoadAbilitySetting(System.Collections.Generic.List<Ability> abilities, Ability.AbilityType type){
        // An unmatched type yields an empty infix, giving keys of PlayerID plus the index alone.
        string saveType = GetAbilitySaveID(type);
        Ability ability = null;
        bool locked = true;
        int abilityCount = 0;
        for (int i = 0; i < abilities.Count; i++) {
            ability = abilities[i];
            // Only the value entry at the ability's current ValueIndex is read and updated; its
            // present lock state is the default when nothing is stored.
            locked = abilities[i].Values[abilities[i].ValueIndex].IsLocked;
            locked = BoolFromInt(CryptoPlayerPrefs.GetInt(PlayerID + saveType + ability.AbilityIndex, BoolToInt(locked)));
            // With UnlockAllAbilities the stored flag is overridden only in memory, and the
            // ability is counted as unlocked.
            abilities[i].Values[abilities[i].ValueIndex].IsLocked = UnlockAllAbilities ? false : locked;
            if(!locked || UnlockAllAbilities){
                abilityCount++;
            }
        }
        Debug.Log(abilityCount + " unlocked " + type.ToString() + " abilities");
    }

    // Get ability save ID
    string GetAbilitySaveID(Ability.AbilityType getType){
        // Maps each type to its key infix; e.g. Rare with AbilityIndex 3 gives the key PlayerID +
        // "_RareAbility_3".
        string prefsSaveType = string.Empty;
        if (getType == Ability.AbilityType.Active) {
            prefsSaveType = "_ActiveAbility_";
        } else if (getType == Ability.AbilityType.Player) {
            prefsSaveType = "_PlayerAbility_";
        } else if (getType == Ability.AbilityType.Rare) {
            prefsSaveType = "_RareAbility_";
        }
        return prefsSaveType;
    }

    // Load played difficulty levels
    public void LoadPlayedDifficultyLevels() {
        int difCount = System.Enum.GetValues(typeof(GameManager.LevelDifficulty)).Length;
        // Reallocated on every load and sized by the enum; missing keys read as 0.
        PlayedDifficultyLevels = new int[difCount];
        for (int d = 0; d < difCount; d++) {
            PlayedDifficultyLevels[d] = CryptoPlayerPrefs.GetInt(PlayerID + "_PlayedDifficultyLevel_" + d, 0);
        }
    }



    // Save override
    public override void Save() {
        // Writes nothing until the data is loaded, so unloaded defaults are not written over
        // stored values; base.Save runs either way.
        if (IsLoaded) {
            // Singles
            CryptoPlayerPrefs.SetInt(PlayerID + "_ActiveShuffles", ActiveShufflesLeft);
            CryptoPlayerPrefs.SetInt(PlayerID + "_PlayerShuffles", PlayerShufflesLeft);
            CryptoPlayerPrefs.SetInt(PlayerID + "_RareShuffles", RareShufflesLeft);
            CryptoPlayerPrefs.SetInt(PlayerID + "_SelectedDifficulty", ((int)SelectedLevelDifficulty));
            CryptoPlayerPrefs.SetInt(PlayerID + "_DifficultyUnlocked", LevelDifficultyUnlocked);
            CryptoPlayerPrefs.SetInt(PlayerID + "_SelectedActiveAbility", SelectedActiveAbilityIndex);
            CryptoPlayerPrefs.SetInt(PlayerID + "_SelectedPlayerAbility", SelectedPlayerAbilityIndex);
            CryptoPlayerPrefs.SetInt(PlayerID + "_SelectedRareAbility", SelectedRareAbilityIndex);
            CryptoPlayerPrefs.SetInt(PlayerID + "_NewPlayerTraining", BoolToInt(NewPlayerTraining));
            CryptoPlayerPrefs.SetInt(PlayerID + "_UnlockedLevelAlert", UnlockedLevelAlert);
            // Played levels
            SavePlayedDifficultyLevels();
        }
        base.Save();
    }

    
    // Save all level settings
    public void SaveAllLevelSettings() {
        LevelSetting setting = null;
        // Writes the same keys LoadAllLevelSettings reads: one lock flag per level and one
        // completion flag per entry in its DifficultyCompleted array.
        for (int i = 0; i < GameManager.instance.Levels.Length; i++) {
            setting = GameManager.instance.Levels[i];
            CryptoPlayerPrefs.SetInt(PlayerID + "_LevelLocked_" + i, BoolToInt(setting.Locked));
            for (int d = 0; d < setting.DifficultyCompleted.Length; d++) {
                CryptoPlayerPrefs.SetInt(PlayerID + "_LevelDifficultyCompleted_" + i + "_" + d, BoolToInt(setting.DifficultyCompleted[d]));
            }
        }
        CryptoPlayerPrefs.Save();
    }



    // Save ability settings
    public void SaveAbilitySettings(Ability.AbilityType getType, int abilityIndex, bool locked){
        string saveType = GetAbilitySaveID(getType);
        // Key matches LoadAbilitySetting's key for the same type and index, and each call flushes
        // storage.
        CryptoPlayerPrefs.SetInt(PlayerID + saveType + abilityIndex, BoolToInt(locked));
        CryptoPlayerPrefs.Save();
    }

    /// <summary>
    /// Stores the lock state at each ability's current ValueIndex, under its AbilityIndex as
    /// LoadAbilitySetting reads it.
    /// </summary>
    public void SaveAllAbilitySettings(System.Collections.Generic.List<Ability> abilities, Ability.AbilityType type){
        Ability ability = null;
        bool locked = true;
        for(int i = 0; i < abilities.Count; i++){
            ability = abilities[i];
            locked = ability.Values[ability.ValueIndex].IsLocked;
            SaveAbilitySettings(type, ability.AbilityIndex, locked);
        }
        CryptoPlayerPrefs.Save();
    }



    // Save played difficulty levels
    public void SavePlayedDifficultyLevels() {
        // Key suffix is the difficulty index read back by LoadPlayedDifficultyLevels; nothing is
        // flushed here, and Save calls this before base.Save.
        for (int i = 0; i < PlayedDifficultyLevels.Length; i++) {
            CryptoPlayerPrefs.SetInt(PlayerID + "_PlayedDifficultyLevel_" + i, PlayedDifficultyLevels[i]);
        }
    }



	/// <summary>
	/// IncrementTrainingStep advances these in declaration order and stops at the last member,
	/// UnlockAbilities.
	/// </summary>
	public enum TrainingStep{
		ShuffleAbilities,
		BasicAbilities,
		ShowAbilities,
		ActiveAbility,
		PlayerAbility,
		RareAbility,
		GroupUp,
		PickUpRareOrb,
		AvoidDarkOrb,
		AnotherVortex,
		DoneTraining,
        UnlockAbilities
	}
	
	[HideInInspector]
	public int SelectedActiveAbilityIndex = -1;
	[HideInInspector]
	public int SelectedPlayerAbilityIndex = -1;
	[HideInInspector]
	public int SelectedRareAbilityIndex = -1;
	[HideInInspector]
	public GameManager.LevelDifficulty SelectedLevelDifficulty;
	[HideInInspector]
	public int LevelDifficultyUnlocked;
	[HideInInspector]
	public int ActiveShufflesLeft;
	[HideInInspector]
	public int PlayerShufflesLeft;
	[HideInInspector]
	public int RareShufflesLeft;
	[HideInInspector]
	public TrainingStep NewPlayerTrainingStep = TrainingStep.ShuffleAbilities;
	[HideInInspector]
	public bool NewPlayerTraining = true;
	/// <summary>
	/// Allocated by LoadPlayedDifficultyLevels with one slot per difficulty.
	/// </summary>
	[HideInInspector]
	public int[] PlayedDifficultyLevels;
    [HideInInspector]
    public int UnlockedLevelAlert;

	/// <summary>
	/// When set, loading marks every level unlocked with all difficulties completed, every loaded
	/// ability entry unlocked, and unlocked difficulty as 2.
	/// </summary>
	[Header("TESTING:")]
	public bool UnlockAllAbilities;
	
	// Increment training step
			public void IncrementTrainingStep(){
				// Clamps at the last of the twelve steps: UnlockAbilities (11) stays 11, while
				// DoneTraining (10) becomes 11.
				int step = (int)NewPlayerTrainingStep;
						step = step >= (System.Enum.GetNames(typeof(TrainingStep)).Length - 1) ? step : step + 1;
						NewPlayerTrainingStep = (TrainingStep)step;
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class OrbColor
{
	public Orb.OrbType Type = Orb.OrbType.None;
	public Color SetColor = Color.white;
}

[Serializable]
public class AbilityRarenessColor
{
	public Ability.AbilityRareness Rareness = Ability.AbilityRareness.Normal;
	public Color SetColor = Color.white;
}

[Serializable]
public class Ability
{
	public enum AbilityType
	{
		None, Active, Player, Rare
	}

	public enum AbilityActiveKind
	{
		None, Bonus, Increase, Attract, ReduceCooldown, Multiplier, Shield
	}

	public enum AbilityPlayerKind
	{
		None, Electric, Replicator, Magnet, Wipe, Vortex, Bomb
	}

	public enum AbilityRareKind
	{
		None, Slow, GroupBonus, Jackpot, NoCooldown, Life, Invincible
	}

	public enum AbilityRareness
	{
		Normal, Rare, Epic, Legendary
	}
	
	public string StringID = string.Empty;
	public Sprite Icon;
	public bool OrbColorAbility = false;
	
	public AbilityActiveKind ActiveKind = AbilityActiveKind.None;
	public AbilityPlayerKind PlayerKind = AbilityPlayerKind.None;
	public AbilityRareKind RareKind = AbilityRareKind.None;
	
	// Values to be used
	public AbilityValue[] Values;

	[HideInInspector]
	public int AbilityIndex = 0;

	[HideInInspector]
	public int ValueIndex = -1;
	
	// Name & description based on language file
	[HideInInspector]
	public string Name = string.Empty;
	[HideInInspector]
	public string Description = string.Empty;

	public override string ToString ()
	{
		string text = string.Empty;
		if(ValueIndex >= 0)
		{
			text += Values[ValueIndex].Rareness.ToString() + " ";
			text += (OrbColorAbility) ? Values[ValueIndex].OrbType.ToString() + " " : string.Empty;
		}

		text += StringID;
		if(ValueIndex >= 0)
			text += " : " + Values[ValueIndex].Value;

		return text;
	}
}

[Serializable]
public class AbilityValue
{
	public Ability.AbilityRareness Rareness = Ability.AbilityRareness.Normal;
	public Orb.OrbType OrbType = Orb.OrbType.None;
	public int Value = 0;
	
	public bool IsLocked = false;
}

[Serializable]
public class DarkOrb
{
	public enum DarkOrbType
	{
		None, VortexSwap, SpeedUp, DarkGroup, DarkBomb, DarkVortex
	}
	
	public string StringID = string.Empty;
	public DarkOrbType Type = DarkOrbType.None;
	public Sprite Icon;
	public int Value = 0;
	public bool FollowGroupOnDrag = false;
}

[Serializable]
public class AbilityUnlockCost
{
	public Ability.AbilityRareness Rareness = Ability.AbilityRareness.Normal;
	public int UnlockCost = 0;
}

[Serializable]
public class LevelSetting
{
	[HideInInspector]
	public int Index = 0;	
	public bool Locked = true;
	public bool[] DifficultyCompleted;	// 0 = beginner, 1 = expert, 2 = insane
}

[ExecuteInEditMode]
public class GameManager : MonoBehaviour 
{
	public enum GameState
	{
		None, Menu, Game
	}

	public enum LevelDifficulty
	{
		Beginner, Expert, Insane
	}

	public static GameManager instance;

	// Settings
	[Header("Settings:")]
	public LayerMask OrbsLayerMask;

	// Colors
	[Header("Colors:")]
	public OrbColor[] OrbColors;
	public AbilityRarenessColor[] AbilityRarenessColors;

	// Level Settings
	[Header("Levels:")]
	public LevelSetting[] Levels;

	// Settings
	[Header("Abilities:")]
	public bool EditorAutoSetOrbColors = false;
	public AbilityUnlockCost[] AbilityUnlockCostSettings;

	public Ability[] ActiveAbilities;
	public Ability[] PlayerAbilities;
	public Ability[] RareAbilities;

	public DarkOrb[] DarkOrbs; 

	[HideInInspector]
	public GameState CurrentGameState = GameState.Menu;
	[HideInInspector]
	public bool Playing = false;
	[HideInInspector]
	public bool Paused = false;
	[HideInInspector]
	public int CurrentLevel = 0;
	[HideInInspector]
	public bool IsLoaded = false;

	[HideInInspector]
	public List<Ability> AllActiveAbilities = null;
	[HideInInspector]
	public List<Ability> AllPlayerAbilities = null;
	[HideInInspector]
	public List<Ability> AllRareAbilities = null;

	public int StartingShuffleCost = 5;
	public int MaxShuffleCount = 5;

	public int UnlockExpertPlayCount = 3;
	public int UnlockInsanePlayCount = 10;

	public Color RareSpawnColor = Color.white;
	public Color DarkOrbColor = Color.black;

	void Awake()
	{
		// The first instance persists across scene loads; later ones are destroyed only in play
		// mode, because ExecuteInEditMode also runs Awake in the editor.
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this);
		}
		else if(Application.isPlaying)
		{
			Destroy(this.gameObject);
		}
	}
	
	public virtual void Start()
	{
		if(Application.isPlaying)
			EventManager.instance.addEventListener(GameEvent.APP_LOADED, gameObject, "OnAppLoaded");
	}

	// Destory
	void OnDestroy()
	{
		if(Application.isPlaying)
			EventManager.instance.removeAllEventListeners(gameObject);
	}

	// App loaded
	private void OnAppLoaded(GameEvent evt)
	{
		GetAllAbilities();
	}

	void Update()
	{
		if(!Application.isPlaying)
			EditorUpdate();
	}

	void EditorUpdate()
	{
		if(EditorAutoSetOrbColors)
		{
			EditorAutoSetOrbColors = false;
			EditorAutoSetOrbColorsNow();
		}
	}

	// Go to game
	public void GoToGame()
	{
		Application.LoadLevel("_Game");
	}

	// Go to menu
	public void GoToMenu()
	{
		Application.LoadLevel("_Menu");
	}

	// Start game
	public void StartGame()
	{
		CurrentGameState = GameState.Game;

		Playing = true;
		Paused = false;
	}

	// End game
	public void EndGame()
	{			
		Playing = false;
	}

	// Restart game
	public void RestartGame()
	{
		GoToGame();
	}

	// Quit game
	public void QuitGame()
	{		
		// Go to menu
		GoToMenu();
	}

	// Toggle pause
	public void TogglePause()
	{
		Paused = !Paused;
	}

	// Editor auto set orb colors
	void EditorAutoSetOrbColorsNow()
	{
		// Set color values
		ActiveAbilities = EditorSetOrbColors(ActiveAbilities);
		PlayerAbilities = EditorSetOrbColors(PlayerAbilities);
		RareAbilities 	= EditorSetOrbColors(RareAbilities);
	}
	
	// Editor set orb colors for each ability that has orb colors as a value
	Ability[] EditorSetOrbColors(Ability[] abilities)
	{
		AbilityValue previousAbility = null;	// safety
		AbilityValue[] tempValues = null;

		// Subtracts one for OrbType.None, which sits first and takes no value slot; orb types are
		// then j + 1.
		int orbTypeCount = Enum.GetNames(typeof(Orb.OrbType)).Length - 1;
		
		// For each ability
		for(int i = 0; i < abilities.Length; ++i)
		{
			// If ability is dependant on an orb color
			if(abilities[i].OrbColorAbility)
			{
				// Set temp values
				tempValues = abilities[i].Values;
				
				// Check if we have all the proper values
				if(tempValues.Length >= orbTypeCount)
				{
					for(int j = 0; j < orbTypeCount; ++j)
					{
						tempValues[j].OrbType = (Orb.OrbType)j + 1;
					}
				}
				else
				{
					int existingTempValuesLength = tempValues.Length;
					
					// -1 move orb values up one position to match the orb position
					for(int j = 0; j < orbTypeCount; ++j)
					{
						// Orb values does not exist at this position
						if(j >= existingTempValuesLength)
						{
							AbilityValue blankAbilityValue = new AbilityValue();
							
							// Set new orb values
							blankAbilityValue.Rareness	= previousAbility.Rareness;
							blankAbilityValue.OrbType 	= (Orb.OrbType)j + 1;
							blankAbilityValue.Value 	= previousAbility.Value;
							blankAbilityValue.IsLocked 	= previousAbility.IsLocked;
							
							// Insert new blank orb slot & orb value
							tempValues = UtilityHelpers.ArrayAddAt(tempValues, j, blankAbilityValue);
						}
						// Overwrite orb type at the correct position
						else
						{
							// Set previous orb to compare
							previousAbility = tempValues[j];
							
							// Set orb type
							tempValues[j].OrbType = (Orb.OrbType)j + 1;
						}
					}
				}
				
				// Overwrite corect orb colors
				abilities[i].Values = tempValues;
			}
		}
		
		// Return correct input abilites
		return abilities;
	}
	
	
	// Get all abilities
	void GetAllAbilities()
	{
		AllActiveAbilities = GetAllAbilitiesOfType(Ability.AbilityType.Active);
		Debug.Log(AllActiveAbilities.Count + " total Active abilities");
		
		AllPlayerAbilities = GetAllAbilitiesOfType(Ability.AbilityType.Player);
		Debug.Log(AllPlayerAbilities.Count + " total Player abilities");
		
		AllRareAbilities = GetAllAbilitiesOfType(Ability.AbilityType.Rare);
		Debug.Log(AllRareAbilities.Count + " total Rare abilities");

		// Set game loaded
		IsLoaded = true;
		// Dispatch event for achievement controller
		EventManager.instance.dispatchEvent(new GameEvent(GameEvent.GAME_LOADED));

		// Runs after GAME_LOADED has been dispatched, so listeners see the ability lists before
		// player settings are applied.
		PlayerController.controller.LoadAllAbilitySettings();
	}
	
	// Get all abilities of type
	List<Ability> GetAllAbilitiesOfType(Ability.AbilityType getType)
	{
		Ability[] abilities = null;

		// Array cloning
		if(getType == Ability.AbilityType.Active)
		{
			abilities = ActiveAbilities.Clone() as Ability[];
		}
		else if(getType == Ability.AbilityType.Player)
		{
			abilities = PlayerAbilities.Clone() as Ability[];
		}
		else if(getType == Ability.AbilityType.Rare)
		{
			abilities = RareAbilities.Clone() as Ability[];
		}
		
		Ability tempAbility = null;
		int totalUnlockCost = 0;
		
		List<Ability> AllAbilities = new List<Ability>();
		
		// For each ability
		for(int i = 0; i < abilities.Length; ++i)
		{			
			// Once for each ability value
			tempAbility = abilities[i];
			for(int j = 0; j < tempAbility.Values.Length; ++j)
			{
				// Each value of an ability becomes its own catalogue entry, so an ability with 4
				// values yields 4 entries sharing one StringID.
				tempAbility = CopyAbility(abilities, getType, i, j);
				
				// Set ability index
				tempAbility.AbilityIndex = AllAbilities.Count;
				AllAbilities.Add(tempAbility);
				
				// Add to total unlock cost
				totalUnlockCost += GetAbilityUnlockCost(tempAbility.Values[j].Rareness);
			}
		}
		
		Debug.Log(getType.ToString() + " abilities total unlock cost : " + totalUnlockCost);
		return AllAbilities;
	}
	
	// Copy a ability
	Ability CopyAbility(Ability[] abilities, Ability.AbilityType getType, int abilityIndex, int valueIndex)
	{
		Ability newAbility = new Ability();
		newAbility.StringID = abilities[abilityIndex].StringID;
		newAbility.Icon 	= abilities[abilityIndex].Icon;
		// Clone is shallow: the array is new, but its AbilityValue elements are the same objects
		// as the inspector data and sibling copies, so unlocking one entry changes them all.
		newAbility.Values 	= abilities[abilityIndex].Values.Clone() as AbilityValue[];
		
		newAbility.ValueIndex = valueIndex;
		
		// Set ability kind
		newAbility.ActiveKind 	= abilities[abilityIndex].ActiveKind;
		newAbility.PlayerKind 	= abilities[abilityIndex].PlayerKind;
		newAbility.RareKind 	= abilities[abilityIndex].RareKind;
		
		newAbility.OrbColorAbility = abilities[abilityIndex].OrbColorAbility;
		
		// is unlocked
		newAbility.Values[valueIndex].IsLocked = abilities[abilityIndex].Values[valueIndex].IsLocked;
		
		// Name & description
		DataController.XMLAbility abilityText = DataController.controller.GetAbilityText(getType, newAbility.StringID);
		newAbility.Name 		= abilityText.name;
		newAbility.Description 	= abilityText.description;
		newAbility.Description	= ReplaceAbilityDescription(newAbility);

		return newAbility;
	}
	
	// Replace ability description
	public string ReplaceAbilityDescription(Ability ability)
	{
		string description = ability.Description;
		
		// Orb type color
		Orb.OrbType orbType = ability.Values[ability.ValueIndex].OrbType;
		if(orbType != Orb.OrbType.None)
		{
			// Assumes OrbColors is ordered by OrbType with None left out, so type 1 sits at slot
			// 0.
			OrbColor orbColor = OrbColors[(int)orbType - 1]; 
			string getColorTextField = DataController.controller.GetTextField(orbColor.Type.ToString()).ToUpper();
			description = ability.Description.Replace("{0}", SetColorText(getColorTextField, getColorTextField, orbColor.SetColor));
		}
		else	// normal value
		{
			AbilityValue abilityValue = ability.Values[ability.ValueIndex];
			description = ability.Description.Replace("{0}", abilityValue.Value.ToString("N0"));
		}
		
		return description;
	}
	
	// Get ability
	public Ability GetAbility(Ability.AbilityType getType, int abilityIndex)
	{
		List<Ability> abilities = GetAbilitiesOfType(getType);
		return abilities[abilityIndex];
	}

	// Get random ability
	public Ability GetRandomAbility(Ability.AbilityType getType, int currentShuffleCount, int ignoreIndex = -1, bool includeLocked = false)
	{	
		int minRarenessIndex = 0;

		// Maps the shuffle count to a minimum rareness index: 4 or 5 gives Rare (1), 2 or 3 Epic
		// (2), 0 or 1 Legendary (3); any other count stays at Normal (0).
		if(currentShuffleCount == 4 || currentShuffleCount == 5)
		{
			minRarenessIndex = (int)Ability.AbilityRareness.Rare;
		}
		else if(currentShuffleCount == 2 || currentShuffleCount == 3)
		{
			minRarenessIndex = (int)Ability.AbilityRareness.Epic;
		}
		else if(currentShuffleCount == 0 || currentShuffleCount == 1)
		{		
			minRarenessIndex = (int)Ability.AbilityRareness.Legendary;
		}

		Ability randomAbility = null;
		
		List<Ability> abilities = GetAbilitiesOfType(getType);
		
		int rarenessCount = Enum.GetNames(typeof(Ability.AbilityRareness)).Length;
		List<bool> CheckForRareness = new List<bool>();

		// Build rareness list to match rareness count
		for(int i = 0; i < rarenessCount; i++)
		{
			// Normal is always marked available, which gives the step-down loop below a floor even
			// when no Normal ability is unlocked.
			CheckForRareness.Add((i == 0) ? true : false);	// auto-add normal rareness ability
		}

		// Go through each abilities and add by rareness in array
		for(int i = 0; i < abilities.Count; ++i)
		{
			randomAbility = abilities[i];
			
			// Ignore locked abilities
			if(includeLocked || !randomAbility.Values[randomAbility.ValueIndex].IsLocked)
			{
				// Make sure to not add an ability that is the same as the ignored ability
				if(i != ignoreIndex)
				{
					// Get ability rareness
					int rarenessIndex = (int)randomAbility.Values[randomAbility.ValueIndex].Rareness;
					CheckForRareness[rarenessIndex] = true;
				}
			}
		}

		// Make sure we have the rareness to get the ability
		for(; !CheckForRareness[minRarenessIndex]; minRarenessIndex--)
		{
			// Keep subtracting until we find the rareness count available
		}

		// Build valid ability list
		List<int> getValidAbilityIndexes = new List<int>();
		for(int i = 0; i < abilities.Count; ++i)
		{
			randomAbility = abilities[i];

			// Check if not locked or is included
			if(includeLocked || !randomAbility.Values[randomAbility.ValueIndex].IsLocked)
			{
				// Check if not the ignore index and rareness count matches
				if(i != ignoreIndex && (int)randomAbility.Values[randomAbility.ValueIndex].Rareness >= minRarenessIndex)
				{
					getValidAbilityIndexes.Add(i);
				}
			}
		}

		// With only the ignored ability to choose from, it is dealt again
		if(getValidAbilityIndexes.Count == 0 && ignoreIndex >= 0)
		{
			getValidAbilityIndexes.Add(ignoreIndex);
		}

		// Return fully random ability from the valid list
		return abilities[getValidAbilityIndexes[UnityEngine.Random.Range(0, getValidAbilityIndexes.Count)]];
	}
		
	// Get total unlocked abilities
	public int GetAbilitiesUnlockedCount(Ability.AbilityType getType)
	{
		int progress = 0;

		Ability ability = null;		
		List<Ability> getAbilities = GetAbilitiesOfType(getType);

		// For each ability
		if(getAbilities != null)
		{
			for(int i = 0; i < getAbilities.Count; ++i)
			{
				ability = getAbilities[i];

				if(ability.ValueIndex >= 0)
				{
					if(!ability.Values[ability.ValueIndex].IsLocked)
					{
						progress++;
					}
				}
			}
		}

		return progress;
	}

	// Get ability unlock cost
	public int GetAbilityUnlockCost(Ability.AbilityRareness rareness)
	{
		// Falls back to 100 when no setting matches the rareness.
		int returnCost = 100;	// safety
		
		// For each unlock cost setting
		for(int i = 0; i < AbilityUnlockCostSettings.Length; ++i)
		{
			// Match rareness
			if(AbilityUnlockCostSettings[i].Rareness == rareness)
			{
				returnCost = AbilityUnlockCostSettings[i].UnlockCost;
				break;
			}
		}
		
		// Return the unlock cost
		return returnCost;
	}	
	
	// Unlock ability
	public void UnlockAbility(Ability.AbilityType getType, int index)
	{
		List<Ability> abilities = GetAbilitiesOfType(getType);
		abilities[index].Values[abilities[index].ValueIndex].IsLocked = false;

		// Check for ability achievement
		switch(getType)
		{
			case Ability.AbilityType.Active:
			AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Overactive, 0);
				break;

			case Ability.AbilityType.Player:
			AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Bossman, 0);
				break;
			
			case Ability.AbilityType.Rare:
			AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Rarity, 0);
				break;
		}
	}
	
	// Get active ability of kind
	public Ability GetActiveAbilityOfKind(Ability.AbilityActiveKind kind, int valueIndex)
	{				
		List<Ability> abilities = GetAbilitiesOfType(Ability.AbilityType.Active);
		
		Ability returnAbility = null;
		for(int i = 0; i < abilities.Count; ++i)
		{
			if(abilities[i].ActiveKind == kind && 
			   abilities[i].ValueIndex == valueIndex)
			{
				returnAbility = abilities[i];
				break;
			}
		}
		
		return returnAbility;
	}
	
	// Get player ability of kind
	public Ability GetPlayerAbilityOfKind(Ability.AbilityPlayerKind kind, int valueIndex)
	{
		List<Ability> abilities = GetAbilitiesOfType(Ability.AbilityType.Player);
		
		Ability returnAbility = null;
		for(int i = 0; i < abilities.Count; ++i)
		{
			if(abilities[i].PlayerKind == kind && 
			   abilities[i].ValueIndex == valueIndex)
			{
				returnAbility = abilities[i];
				break;
			}
		}
		
		return returnAbility;
	}

	// Get rare ability of kind
	public Ability GetRareAbilityOfKind(Ability.AbilityRareKind kind, int valueIndex)
	{
		List<Ability> abilities = GetAbilitiesOfType(Ability.AbilityType.Rare);

		Ability returnAbility = null;
		for(int i = 0; i < abilities.Count; ++i)
		{
			if(abilities[i].RareKind == kind && 
			   abilities[i].ValueIndex == valueIndex)
			{
				returnAbility = abilities[i];
				break;
			}
		}

		return returnAbility;
	}

	// Get dark orb
	public DarkOrb GetDarkOrb(DarkOrb.DarkOrbType type)
	{
		DarkOrb returnOrb = null;

		for(int i = 0; i < DarkOrbs.Length; ++i)
		{
			if(DarkOrbs[i].Type == type)
			{
				returnOrb = DarkOrbs[i];
				break;
			}
		}

		return returnOrb;
	}

	// Get abilities of type
	public List<Ability> GetAbilitiesOfType(Ability.AbilityType getType)
	{
		List<Ability> abilities = null;
		
		if(getType == Ability.AbilityType.Active)
		{
			abilities = AllActiveAbilities;
		}
		else if(getType == Ability.AbilityType.Player)
		{
			abilities = AllPlayerAbilities;
		}
		else if(getType == Ability.AbilityType.Rare)
		{
			abilities = AllRareAbilities;
		}
		
		return abilities;
	}
	
	// Set color text
	string SetColorText(string text, string match, Color color)    
	{        
		// When text equals match the whole string becomes the coloured tag; otherwise only
		// occurrences of match inside text are wrapped.
		string returnText = "<color=#" + UtilityHelpers.ColorToHex(color) + ">" + match + "</color>";
		
		if(text != match)
		{            
			text = text.Replace(match, returnText);        
		}        
		else        
		{
			text = returnText;        
		} 
		
		return text;    
	} 

	// Get orb color
	public OrbColor GetOrbColor(Orb.OrbType Type)
	{
		OrbColor returnOrbColor = null;
		for(int i = 0; i < OrbColors.Length; ++i)
		{
			if(Type == OrbColors[i].Type)
			{
				returnOrbColor = OrbColors[i];
				break;
			}
		}
		
		return returnOrbColor;
	}

	// Get ability rareness color
	public AbilityRarenessColor GetAbilityRarenessColor(Ability.AbilityRareness Rareness)
	{
		AbilityRarenessColor returnColor = null;
		for(int i = 0; i < AbilityRarenessColors.Length; ++i)
		{
			if(Rareness == AbilityRarenessColors[i].Rareness)
			{
				returnColor = AbilityRarenessColors[i];
				break;
			}
		}
		
		return returnColor;
	}
}

[Serializable]
public class LevelSettings
{
	public GameManager.LevelDifficulty Difficulty;
	
	public float StartSpeed = 1f;
	public float SpeedIncrease = 0.1f;
	
	public float SpawnRateSpacing = 2.5f;
	public float UpdateRate = 1f;	// speed increase, difficulty drop speed, time decrease countdown
	
	public Vector2 RareSpawnRate = new Vector2(15f, 30f);
	public Vector2 DarkOrbSpawnRate = new Vector2(15f, 30f);
	
	/// <summary>
	/// 210 seconds is 3 minutes 30 seconds.
	/// </summary>
	public float TimedTime = 210f;	// 3:30 minute countdown
}

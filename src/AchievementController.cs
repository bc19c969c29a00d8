/*
 * Tracks achievement progress on top of AchievementManager and maps level indices to leaderboard
 * ids. Start waits for GAME_LOADED, or runs OnGameLoaded at once if GameManager has already
 * loaded. OnGameLoaded then sets the ability achievement targets to the size of GameManager's
 * ability lists. CheckForAchievement works out progress for one id from PlayerController or
 * GameManager data, or takes the caller's value. It marks the achievement complete once progress
 * reaches CompletedCount, then reports it to the base class and to TrackingController. The
 * leaderboard helpers index Leaderboards by mode group and level.
 */
using UnityEngine;

public class AchievementController : AchievementManager 
{
	// Controller
	public static AchievementController controller;

	// Achievement ID
	public enum AchievementId
	{
		Training, Beginner, Expert, Insane,
		SpareChange, CashOut, Payday, Overactive, Bossman, Rarity, Completionist,
		Jackpot, Boosted, Attractive, Survivor, Replicator, Magnetic, Wipeout, Vorteks, Bomber, Darkknight
	}

	// Awake
	public override void Awake()
	{
		// Nothing runs outside play mode, so the static controller is not assigned and the base
		// setup does not run in edit mode.
		if(Application.isPlaying)
		{
			// The check runs before base.Awake, so it sees createdInstance as it was before this
			// instance's own base setup.
			if(!createdInstance)
				controller = this;

			base.Awake();	
		}
	}

	// Start
	void Start()
	{
		if(Application.isPlaying)
		{
			// GameManager dispatches GAME_LOADED only once, right after setting IsLoaded. A
			// controller that starts later calls the handler directly instead of waiting for an
			// event that has already been sent.
			if(GameManager.instance.IsLoaded == false)
				EventManager.instance.addEventListener(GameEvent.GAME_LOADED, gameObject, "OnGameLoaded");
			else
				OnGameLoaded(null);
		}
	}

	// Destory
	void OnDestroy()
	{
		// Removing the listeners stops EventManager from calling back into a destroyed object.
		if(Application.isPlaying)
			EventManager.instance.removeAllEventListeners(gameObject);
	}

	// On game loaded
	void OnGameLoaded(GameEvent evt)
	{
		// Each list holds one entry per ability value, so these targets are met only when every
		// entry of that type is unlocked. For example, four active abilities with three values
		// each give Overactive a target of 12.
		if(Achievements.Length > 0)
		{	
			for(int i = 0; i < Achievements.Length; i++)
			{
				if(Achievements[i].Id == AchievementId.Overactive.ToString())
					Achievements[i].CompletedCount = GameManager.instance.AllActiveAbilities.Count;
				else if(Achievements[i].Id == AchievementId.Bossman.ToString())
					Achievements[i].CompletedCount = GameManager.instance.AllPlayerAbilities.Count;
				else if(Achievements[i].Id == AchievementId.Rarity.ToString())
					Achievements[i].CompletedCount = GameManager.instance.AllRareAbilities.Count;
			}
		}
	}

	// Check for achievement progress
	public bool CheckForAchievementProgress(AchievementId achievementId)
	{
		return CheckAchievementProgress(achievementId.ToString());
	}

	// Check for achievement and update its progress
	public bool CheckForAchievement(AchievementId achievementID, int value = 0)
	{
		// Without authentication the method returns false and leaves progress unchanged.
		if(!authenticated)
			return false;

		// An achievement the base class already reports as done skips all progress work and is
		// only logged.
		bool completed = CheckForAchievementProgress(achievementID);
		if (!completed) 
		{	
			int progress = 0;

			LocalAchievement ach = GetAchievementBasedOnID(achievementID.ToString());
			if(ach != null)
			{
				if(!ach.Completed)
				{
					completed = ach.Completed;

					if(achievementID == AchievementId.Training)
					{
						if(!completed)
						{
							// Training progress is either 0 or 1. It becomes 1 once the player
							// reaches either of the last two training steps.
							if(PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.DoneTraining ||
							   PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.UnlockAbilities)
							{	
								progress = 1;
							}
						}
					}
					else if(achievementID == AchievementId.Beginner || achievementID == AchievementId.Expert || achievementID == AchievementId.Insane)
					{
						if(!completed)
						{
							// The index selects the PlayedDifficultyLevels slot: Beginner 0,
							// Expert 1, Insane 2.
							int index = 0;

							switch(achievementID)
							{
								case AchievementId.Beginner: index = 0;
									break;

								case AchievementId.Expert: index = 1;
									break;

								case AchievementId.Insane: index = 2;
									break;
							}

							progress = PlayerController.controller.PlayedDifficultyLevels[index];
						}
					}
					else if(achievementID == AchievementId.SpareChange || achievementID == AchievementId.CashOut || achievementID == AchievementId.Payday)
					{
						// All three share EarnedResources as progress and differ only in their
						// CompletedCount targets.
						if(!completed)
							progress = PlayerController.controller.EarnedResources;
					}
					else if(achievementID == AchievementId.Overactive || achievementID == AchievementId.Bossman  ||
							achievementID == AchievementId.Rarity 	   || achievementID == AchievementId.Completionist)
					{
						if(!completed)
						{
							// Abilities
							Ability.AbilityType type = Ability.AbilityType.Active;
							// A single group counts only its own unlocked entries, then re-checks
							// Completionist. That nested call takes the summing branch and does
							// not recurse again.
							if(achievementID != AchievementId.Completionist)
							{
									switch(achievementID)
									{
									case AchievementId.Overactive:
										type = Ability.AbilityType.Active;
										break;

									case AchievementId.Bossman: 
										type = Ability.AbilityType.Player;
										break;

									case AchievementId.Rarity: 
										type = Ability.AbilityType.Rare;
										break;
									}

									// Get progress
									progress = GameManager.instance.GetAbilitiesUnlockedCount(type);
								
									// Check completionist if groups are 100%
									CheckForAchievement(AchievementId.Completionist, 0);
							}
							else
							{
								// Completionist count
								for(int i = 0; i < 3; ++i)
								{
									// Completionist sums the unlocked entries of all three groups,
									// for example 5 active, 3 player and 2 rare give progress 10.
									switch(i)
									{
										case 0: type = Ability.AbilityType.Active;
											break;

										case 1: type = Ability.AbilityType.Player;
											break;

										case 2: type = Ability.AbilityType.Rare;
											break;
									}
									
									progress += GameManager.instance.GetAbilitiesUnlockedCount(type);
								}
							}
						}
					}
					else
					{
						// Any other achievement takes its progress from the caller's value, which
						// defaults to 0.
						progress = value;
					}

					// Set as completed if progress matches completed count
					if(progress != 0 && progress >= ach.CompletedCount)
					{
						// Progress is clamped to the target, so a value of 150 against a target of
						// 100 is reported as 100/100. Zero progress never completes an
						// achievement.
						progress = ach.CompletedCount;
						completed = true;
					}
					else
					{
						completed = false;
					}
					
					// Set
					ach.Completed = completed;

					// Log
					Debug.Log(achievementID + " achievement completed = " + completed + " : " + progress + "/" + ach.CompletedCount);

					// Achievement is complete
					if(completed)
					{
						// A completed achievement reports its full target to the base class, and
						// tracking receives the clamped progress.
						UpdateAchievementProgress(ach, ach.CompletedCount);	
						TrackingController.controller.TrackAchievementProgress(achievementID.ToString(), progress);
					}
					// Update progress
					else if(progress > 0)
					{
						// Partial progress is sent only when it is positive.
						UpdateAchievementProgress(ach, progress);
					}
				}
			} // local achievement != null
		}
		else
		{
			Debug.Log(achievementID + " achievement completed = " + completed);
		}

		return completed;
	}

	// Level leaderboard score ID
	public string GetLevelLeaderboardId(int groupIndex, int levelIndex)
	{
		// The result stays empty unless the player is authenticated, Leaderboards is set and
		// levelIndex lies inside the group's list.
		string leaderboardId = string.Empty;
		if(authenticated && Leaderboards != null)
		{
			if(levelIndex < Leaderboards[groupIndex].Leaderboards.Length)
			{
				LocalLeaderboard leaderboard = Leaderboards[groupIndex].Leaderboards[levelIndex];
				if(leaderboard != null)
					leaderboardId = leaderboard.Id;
			}
		}

		return leaderboardId;
	}
	
	// Update level leaderboard score
	public void UpdateLevelLeaderboardScore(int groupIndex, int levelIndex, int score)
	{
		// Both indices must be in range for Leaderboards.
		UpdateLeaderboard(Leaderboards[groupIndex].Leaderboards[levelIndex].Id, score);
	}
	
	// Update level leaderboard time
	public void UpdateLevelLeaderboardTime(int groupIndex, int levelIndex, System.TimeSpan time)
	{
		UpdateLeaderboard(Leaderboards[groupIndex].Leaderboards[levelIndex].Id, time);
	}

	// Get group index based on level mode
	public int GetGroupIndexBasedOnLevelMode(LevelManager.LevelMode mode)
	{
		// Timed maps to group 0 and Survival to group 1. Any other mode falls back to 0.
		int index = 0;
		switch(mode)
		{
			case LevelManager.LevelMode.Timed: index = 0; 
				break;
			
			case LevelManager.LevelMode.Survival: index = 1;
				break;
		}
		
		return index;
	}
}

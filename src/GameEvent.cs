/*
 * An event that EventManager.dispatchEvent delivers to the listeners registered under its type
 * string, with optional named values in arguments. The constants are the type strings that senders
 * and listeners share, and each one's value equals its name, so a constant and the same text typed
 * out match.
 */
using System.Collections.Generic;

public class GameEvent
{
	public const string APP_LOADED = "APP_LOADED";
	public const string DATA_LOADED = "DATA_LOADED";
	public const string GAME_LOADED = "GAME_LOADED";
	public const string PLAYER_PROGRESS_FIRST_LOAD = "PLAYER_PROGRESS_FIRST_LOAD";
	public const string SOCIAL_AUTHENTICATED_EVENT = "SOCIAL_AUTHENTICATED_EVENT";
	public const string SOCIAL_FAILED_AUTHENTICATION_EVENT = "SOCIAL_FAILED_AUTHENTICATION_EVENT";
	public const string ACHIEVEMENTS_LOADED_EVENT = "ACHIEVEMENTS_LOADED_EVENT";
	public const string ACHIEVEMENTS_PROGRESS_EVENT = "ACHIEVEMENTS_PROGRESS_EVENT";
	public const string SCREEN_STATE_CHANGE = "SCREEN_STATE_CHANGE";
	public const string RESOURCE_GAINED_EVENT = "RESOURCE_GAINED_EVENT";
	public const string DAILY_BONUS_EVENT = "DAILY_BONUS_EVENT";
	public const string RATE_GAME_COUNT_EVENT = "RATE_GAME_COUNT_EVENT";
	public const string RATE_GAME_EVENT = "RATE_GAME_EVENT";
	public const string RATE_GAME_OPEN_EVENT = "RATE_GAME_OPEN_EVENT";
	public const string RATE_GAME_CLOSE_EVENT = "RATE_GAME_CLOSE_EVENT";
	public const string SHOW_AD_DONE_EVENT = "SHOW_AD_DONE_EVENT";
	public const string SHOW_REWARD_AD_DONE_EVENT = "SHOW_REWARD_AD_DONE_EVENT";
	public const string REWARD_AD_REWARDED_EVENT = "REWARD_AD_REWARDED_EVENT";

	public string type;
	public Dictionary<string, object> arguments = new Dictionary<string, object>();

	/// <summary>
	/// A null type makes dispatchEvent throw, because EventManager looks the type up as a
	/// dictionary key.
	/// </summary>
	public GameEvent(string type)
	{
		this.type = type;
	}
}

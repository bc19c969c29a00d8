/*
 * Serializable settings for a group of leaderboards that share one Reign sort order, score format
 * and decimal places, each board with per-platform IDs.
 */
using System;

[Serializable]
public class LocalLeaderboardGroup
{
	public Reign.LeaderboardSortOrders LeaderboardOrder;
	public Reign.LeaderboardScoreFormats LeaderboardFormat;
	public int LeaderboardDecimalPlaces;
	public LocalLeaderboard[] Leaderboards;
}

[Serializable]
public class LocalLeaderboard
{
	public string Id = string.Empty;
	public string iOS_ID = string.Empty;
	public string Android_ID = string.Empty;
}

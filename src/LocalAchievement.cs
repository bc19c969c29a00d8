/*
 * Serializable settings and completed state for one achievement, with per-platform IDs.
 */
using System;

[Serializable]
public class LocalAchievement
{
	public string Id = string.Empty;
	public string iOS_ID = string.Empty;
	public string Android_ID = string.Empty;
	public bool IsIncremental;
	public int CompletedCount = 1;
	public bool Completed;
}

/*
 * Static helpers for arrays, lists, colours and random chances, using UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UtilityHelpers
{
	public static T[] ArrayAddAt<T>(T[] array, int index, T item)
	{
		List<T> list = new List<T>(array);
		list.Insert(index, item);
		return list.ToArray();
	}

	public static List<T> ShuffleList<T>(List<T> list)
	{
		List<T> shuffled = new List<T>(list);
		for(int i = shuffled.Count - 1; i > 0; i--)
		{
			// This is a Fisher-Yates shuffle on a copy. The int form of Random.Range excludes its
			// max, so j covers 0 to i.
			int j = Random.Range(0, i + 1);
			T temp = shuffled[i];
			shuffled[i] = shuffled[j];
			shuffled[j] = temp;
		}
		return shuffled;
	}

	// RRGGBB, as a rich text colour tag takes it after the #.
	public static string ColorToHex(Color color)
	{
		Color32 c = color;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
	}

	public static bool RandomChance(int percent)
	{
		// The range is 0 to 99, so a percent of 0 is never true and 100 or more is always true.
		return Random.Range(0, 100) < percent;
	}
}

// Stand-in for the Reign package: sign-in and scores (ScoreManager), billing (InAppPurchaseManager), store review (MarketingManager) and e-mail (EmailManager).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reign
{
	public enum ScoreAPIs { None, GameCenter, GooglePlay }
	public enum LeaderboardSortOrders { Ascending, Descending }
	public enum LeaderboardScoreFormats { Numerical, Decimal, Time }
	public enum InAppPurchaseTypes { NonConsumable, Consumable }
	public enum InAppPurchaseAPIs { None, Android_GooglePlay }
	public enum MarketingStores { None, GooglePlay }

	public delegate void CreatedScoreAPICallbackMethod(bool succeeded, string errorMessage);
	public delegate void AuthenticateCallbackMethod(bool succeeded, string errorMessage);
	public delegate void ReportScoreCallbackMethod(bool succeeded, string errorMessage);
	public delegate void ReportAchievementCallbackMethod(bool succeeded, string errorMessage);
	public delegate void ResetUserAchievementsCallbackMethod(bool succeeded, string errorMessage);
	public delegate void ShowNativeViewDoneCallbackMethod(bool succeeded, string errorMessage);
	public delegate void RequestAchievementsCallbackMethod(Achievement[] achievements, bool succeeded, string errorMessage);
	public delegate void InAppPurchaseCreatedCallbackMethod(bool succeeded);
	public delegate void InAppPurchaseRestoreCallbackMethod(string inAppID, bool succeeded);
	public delegate void InAppPurchaseGetProductInfoCallbackMethod(InAppPurchaseInfo[] priceInfos, bool succeeded);
	public delegate void InAppPurchaseBuyCallbackMethod(string inAppID, string receipt, bool succeeded);

	public class LeaderboardDesc
	{
		public string ID;
		public string Desc;
		public string iOS_GameCenter_ID;
		public string Android_GooglePlay_ID;
		public LeaderboardSortOrders SortOrder;
		public LeaderboardScoreFormats ScoreFormat;
		public int ScoreFormat_DecimalPlaces;
	}

	public class AchievementDesc
	{
		public string ID;
		public string Desc;
		public string iOS_GameCenter_ID;
		public string Android_GooglePlay_ID;
		public bool IsIncremental;
		public float PercentCompletedAtValue;
	}

	public class ScoreDesc
	{
		public LeaderboardDesc[] LeaderboardDescs;
		public AchievementDesc[] AchievementDescs;
		public ScoreAPIs iOS_ScoreAPI;
		public ScoreAPIs Android_ScoreAPI;
	}

	public class Achievement
	{
		public string ID;
		public float PercentComplete;
	}

	public static class ScoreManager
	{
		private static ScoreDesc desc;
		/// <summary>
		/// Scores and achievement progress live only in memory for the run here, unlike Game Center
		/// and Google Play, which keep them on their servers.
		/// </summary>
		private static readonly Dictionary<string, List<long>> scores = new Dictionary<string, List<long>>();
		private static readonly Dictionary<string, float> progress = new Dictionary<string, float>();

		public static bool IsAuthenticated { get; private set; }
		public static string Username { get; private set; }

		public static void Init(ScoreDesc scoreDesc, CreatedScoreAPICallbackMethod callback)
		{
			ScoreAPIs api = Application.platform == RuntimePlatform.Android ? scoreDesc.Android_ScoreAPI : scoreDesc.iOS_ScoreAPI;
			desc = api != ScoreAPIs.None ? scoreDesc : null;
			Runner.After(0, () => callback(desc != null, desc != null ? null : "No score API for " + Application.platform));
		}

		public static void Authenticate(AuthenticateCallbackMethod callback)
		{
			Runner.After(0, () =>
			{
				IsAuthenticated = desc != null;
				// The name here is the operating system's account name, not the player's name on
				// the score service.
				Username = IsAuthenticated ? Environment.UserName : null;
				callback(IsAuthenticated, IsAuthenticated ? null : "Score API not initialised");
			});
		}

		public static void ReportScore(string leaderboardID, long score, ReportScoreCallbackMethod callback)
		{
			bool known = IsAuthenticated && Array.Exists(desc.LeaderboardDescs, d => d.ID == leaderboardID);
			if (known)
			{
				if (!scores.ContainsKey(leaderboardID))
				{
					scores[leaderboardID] = new List<long>();
				}
				scores[leaderboardID].Add(score);
			}
			Runner.After(0, () => callback(known, known ? null : "Unknown leaderboard " + leaderboardID));
		}

		public static void ReportScore(string leaderboardID, TimeSpan score, ReportScoreCallbackMethod callback)
		{
			ReportScore(leaderboardID, (long)score.TotalMilliseconds, callback);
		}

		public static void ReportAchievement(string achievementID, float percentComplete, ReportAchievementCallbackMethod callback)
		{
			bool known = IsAuthenticated && Array.Exists(desc.AchievementDescs, d => d.ID == achievementID);
			if (known)
			{
				progress[achievementID] = percentComplete;
			}
			Runner.After(0, () => callback(known, known ? null : "Unknown achievement " + achievementID));
		}

		// Progress is kept as reported (1 is done) and given back in the descriptor's units (PercentCompletedAtValue is done).
		public static void RequestAchievements(RequestAchievementsCallbackMethod callback)
		{
			Runner.After(0, () =>
			{
				if (!IsAuthenticated)
				{
					callback(null, false, "Not signed in");
					return;
				}
				List<Achievement> list = new List<Achievement>();
				foreach (AchievementDesc d in desc.AchievementDescs)
				{
					float value;
					progress.TryGetValue(d.ID, out value);
					list.Add(new Achievement { ID = d.ID, PercentComplete = value * d.PercentCompletedAtValue });
				}
				callback(list.ToArray(), true, null);
			});
		}

		public static void ResetUserAchievementsProgress(ResetUserAchievementsCallbackMethod callback)
		{
			progress.Clear();
			Runner.After(0, () => callback(IsAuthenticated, IsAuthenticated ? null : "Not signed in"));
		}

		public static void ShowNativeScoresPage(string leaderboardID, ShowNativeViewDoneCallbackMethod callback)
		{
			LeaderboardDesc board = Array.Find(desc.LeaderboardDescs, d => d.ID == leaderboardID);
			List<long> kept = scores.ContainsKey(leaderboardID) ? new List<long>(scores[leaderboardID]) : new List<long>();
			kept.Sort();
			if (board != null && board.SortOrder == LeaderboardSortOrders.Descending)
			{
				kept.Reverse();
			}
			Debug.Log("Scores page " + leaderboardID + " for " + Username + ": " + string.Join(", ", kept));
			Runner.After(0, () => callback(board != null, board != null ? null : "Unknown leaderboard " + leaderboardID));
		}

		public static void ShowNativeAchievementsPage(ShowNativeViewDoneCallbackMethod callback)
		{
			string line = "Achievements page for " + Username + ":";
			foreach (AchievementDesc d in desc.AchievementDescs)
			{
				float value;
				progress.TryGetValue(d.ID, out value);
				line += " " + d.ID + "=" + value;
			}
			Debug.Log(line);
			Runner.After(0, () => callback(true, null));
		}
	}

	public class InAppPurchaseID
	{
		public string ID;
		public decimal Price;
		public string CurrencySymbol;
		public InAppPurchaseTypes Type;

		public InAppPurchaseID(string id, decimal price, string currencySymbol, InAppPurchaseTypes type)
		{
			ID = id;
			Price = price;
			CurrencySymbol = currencySymbol;
			Type = type;
		}
	}

	public class InAppPurchaseInfo
	{
		public string ID;
		public string FormattedPrice;
	}

	public class InAppPurchaseDesc
	{
		public bool Testing;
		public InAppPurchaseID[] Editor_InAppIDs;
		public InAppPurchaseAPIs Android_InAppPurchaseAPI;
		public InAppPurchaseID[] Android_GooglePlay_InAppIDs;
		public string Android_GooglePlay_Base64Key;
	}

	public class InAppPurchaseAPI
	{
		private readonly InAppPurchaseID[] ids;
		private readonly List<string> owned = new List<string>();

		public InAppPurchaseAPI(InAppPurchaseID[] ids)
		{
			this.ids = ids;
		}

		public int GetAppIndexForAppID(string inAppID)
		{
			return Array.FindIndex(ids, id => id.ID == inAppID);
		}

		public void GetProductInfo(InAppPurchaseGetProductInfoCallbackMethod callback)
		{
			// Prices here come from the IDs passed in, not from the store's listing.
			InAppPurchaseInfo[] infos = Array.ConvertAll(ids, id => new InAppPurchaseInfo { ID = id.ID, FormattedPrice = id.CurrencySymbol + id.Price.ToString("0.00") });
			Runner.After(0, () => callback(infos, true));
		}

		public void Buy(string inAppID, InAppPurchaseBuyCallbackMethod callback)
		{
			int index = GetAppIndexForAppID(inAppID);
			bool paid = index != -1 && InAppPurchaseManager.TestAnswersPaid;
			Debug.Log("Billing: purchase of " + inAppID + (paid ? " paid" : " left unpaid"));
			if (paid && ids[index].Type == InAppPurchaseTypes.NonConsumable)
			{
				owned.Add(inAppID);
			}
			// The receipt is made up here, so no store can verify it.
			Runner.After(0, () => callback(inAppID, paid ? "receipt:" + inAppID + ":" + Guid.NewGuid().ToString("N") : string.Empty, paid));
		}

		public void Restore(InAppPurchaseRestoreCallbackMethod callback)
		{
			Runner.After(0, () =>
			{
				foreach (InAppPurchaseID id in ids)
				{
					callback(id.ID, owned.Contains(id.ID));
				}
			});
		}

		/// <summary>
		/// This never calls back here, whereas with a real store each unfinished purchase would be
		/// reported through the callback.
		/// </summary>
		public void AwardInterruptedPurchases(InAppPurchaseRestoreCallbackMethod callback)
		{
			Debug.Log("Billing: no interrupted purchases to award");
		}
	}

	public static class InAppPurchaseManager
	{
		// Only a test sets this: the billing service then answers purchases of known IDs paid.
		public static bool TestAnswersPaid;

		public static InAppPurchaseAPI MainInAppAPI { get; private set; }

		public static void Init(InAppPurchaseDesc desc, InAppPurchaseCreatedCallbackMethod callback)
		{
			bool googlePlay = Application.platform == RuntimePlatform.Android && desc.Android_InAppPurchaseAPI == InAppPurchaseAPIs.Android_GooglePlay;
			MainInAppAPI = new InAppPurchaseAPI(googlePlay ? desc.Android_GooglePlay_InAppIDs : desc.Editor_InAppIDs);
			Runner.After(0, () => callback(true));
		}
	}

	public class MarketingDesc
	{
		public MarketingStores Android_MarketingStore;
		public string Android_GooglePlay_BundleID;
	}

	public static class MarketingManager
	{
		/// <summary>
		/// This only logs, whereas Reign opens the store's review page.
		/// </summary>
		public static void OpenStoreForReview(MarketingDesc desc)
		{
			Debug.Log("Marketing: opening the " + desc.Android_MarketingStore + " review page of " + desc.Android_GooglePlay_BundleID);
		}
	}

	public static class EmailManager
	{
		/// <summary>
		/// This only logs, whereas Reign opens a mail composer with these fields filled in.
		/// </summary>
		public static void Send(string to, string subject, string body)
		{
			Debug.Log("Email to " + to + ": " + subject + "\n" + body);
		}
	}

	internal class Runner : MonoBehaviour
	{
		private static Runner runner;
		private readonly List<(float at, int frame, Action job)> jobs = new List<(float at, int frame, Action job)>();

		public static void After(float seconds, Action job)
		{
			if (runner == null)
			{
				GameObject holder = new GameObject("ServiceRunner");
				DontDestroyOnLoad(holder);
				runner = holder.AddComponent<Runner>();
			}
			runner.jobs.Add((Time.time + seconds, Time.frameCount, job));
		}

		private void Update()
		{
			for (int i = 0; i < jobs.Count; i++)
			{
				if (Time.time >= jobs[i].at && Time.frameCount > jobs[i].frame)
				{
					Action job = jobs[i].job;
					jobs.RemoveAt(i--);
					job();
				}
			}
		}
	}
}

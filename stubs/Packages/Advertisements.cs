// Stand-in for Unity Ads (UnityEngine.Advertisements): after Initialize every zone is ready; a shown ad lasts one second of game time and finishes.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public enum DebugLevel { None, Error, Warning, Info, Debug }

		public static bool allowPrecache;
		public static DebugLevel debugLevel;
		private static string gameId;

		public static bool isSupported
		{
			get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
		}

		public static bool isShowing { get; private set; }

		public static void Initialize(string appId, bool testMode)
		{
			gameId = appId;
			Debug.Log("Ads: initialised " + appId + (testMode ? " in test mode" : ""));
		}

		/// <summary>
		/// This ignores zoneId and is true after any Initialize, unlike Unity Ads, where readiness
		/// depends on an ad having loaded for that placement.
		/// </summary>
		public static bool isReady(string zoneId)
		{
			return gameId != null;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			bool ready = isReady(zoneId);
			isShowing = ready;
			Debug.Log(ready ? "Ads: showing zone " + zoneId : "Ads: not initialised, zone " + zoneId + " not shown");
			Reign.Runner.After(ready ? 1f : 0f, () =>
			{
				isShowing = false;
				if (options != null && options.resultCallback != null)
				{
					options.resultCallback(ready ? ShowResult.Finished : ShowResult.Failed);
				}
			});
		}
	}
}

// Stand-in for Unity Analytics (UnityEngine.Cloud.Analytics): after StartSDK each event is printed with its parameters; before it, events are dropped.
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
	public static class UnityAnalytics
	{
		private static string appId;
		private static string userId;

		public static void SetUserId(string id)
		{
			userId = id;
		}

		public static void StartSDK(string id)
		{
			appId = id;
			Debug.Log("Analytics: started " + appId + " for user " + userId);
		}

		public static void CustomEvent(string name, IDictionary<string, object> parameters)
		{
			if (appId == null)
			{
				return;
			}
			string line = "Analytics: event " + name;
			if (parameters != null)
			{
				foreach (KeyValuePair<string, object> pair in parameters)
				{
					line += " " + pair.Key + "=" + pair.Value;
				}
			}
			Debug.Log(line);
		}

		/// <summary>
		/// A purchase is only logged here and sent to no server, whereas Unity Analytics reports it
		/// to the service.
		/// </summary>
		public static void Transaction(string productId, decimal amount, string currency, string receipt, string signature)
		{
			if (appId != null)
			{
				Debug.Log("Analytics: transaction " + productId + " " + amount + " " + currency + " receipt=" + receipt + " signature=" + signature);
			}
		}
	}
}

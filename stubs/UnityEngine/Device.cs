// Stand-in for the Unity engine: Ping (a real ICMP ping), SystemInfo and QualitySettings.
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class Ping
	{
		volatile bool _done;
		volatile int _time = -1;

		public Ping(string address)
		{
			IPAddress ip;
			if (IPAddress.TryParse(address, out ip))
			{
				Task.Run(async () =>
				{
					using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
					{
						System.Net.NetworkInformation.PingReply reply = await ping.SendPingAsync(ip, 4000);
						if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
						{
							_time = (int)reply.RoundtripTime;
							_done = true;
						}
					}
				});
			}
		}

		public bool isDone { get { return _done; } }
		public int time { get { return _time; } }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
	}

	public static class QualitySettings
	{
		static int _level;

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			_level = index;
		}

		public static int GetQualityLevel()
		{
			return _level;
		}
	}
}

// Stand-in for the Unity engine: Ping (a real ICMP ping), SystemInfo and QualitySettings.
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class Ping
	{
		volatile bool _done;
		Task _reply;

		public Ping(string address)
		{
			IPAddress ip;
			if (IPAddress.TryParse(address, out ip))
			{
				_reply = Task.Run(async () =>
				{
					using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
					{
						System.Net.NetworkInformation.PingReply reply = await ping.SendPingAsync(ip, 4000);
						_done = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
					}
				});
			}
		}

		// The host runs frames faster than real time, so the first look waits for the reply (or the ping's own timeout).
		public bool isDone { get { return _reply != null && ((System.IAsyncResult)_reply).AsyncWaitHandle.WaitOne(5000) && _done; } }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
	}

	public static class QualitySettings
	{
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			Debug.Log("Quality level: " + index);
		}
	}
}

using System;
using System.Net.NetworkInformation;

namespace Valnelix.Util
{
	/// <summary>
	/// Network checks of hosts.
	/// </summary>
	public static class Tcp
	{
		/// <summary>
		/// The host answers an ICMP echo within 3 seconds.
		/// </summary>
		public static bool Ping(string host)
		{
			try
			{
				using (Ping ping = new Ping())
				{
					return ping.Send(host, 3000).Status == IPStatus.Success;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

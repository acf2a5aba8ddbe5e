using System.Net.NetworkInformation;

namespace Garbera.Util.Web
{
	public class WebFunctions
	{
		/// <summary>
		/// Whether a network connection other than loopback is up; no outside host is asked.
		/// </summary>
		public static bool IsConnectedToInternet()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}
	}
}

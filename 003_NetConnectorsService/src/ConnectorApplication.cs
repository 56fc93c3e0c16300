using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace NetConnectors
{
	/// <summary>
	/// Application helper class.
	/// </summary>
	internal static class ConnectorApplication
	{
		/// <summary>
		/// GetApplicationID is set to store PID and host current IP address
		/// </summary>
		internal static string GetApplicationID()
		{
			string applicationPID = Process.GetCurrentProcess().Id.ToString();
			string applicationHost = GetHostAddress();

			// Format is "PID@address", for example "4120@" followed by the host address; the
			// address part is empty when the host has no addresses.
			return $"{applicationPID}@{applicationHost}";
		}

		/// <summary>
		/// Returns current host address
		/// </summary>
		internal static string GetHostAddress()
		{
            var host = Dns.GetHostEntry(Dns.GetHostName());

            // Prefers the first IPv4 address and falls back to the first address of any family,
            // such as IPv6. The result is null if the list is empty.
            var ipv4 = host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

            if (ipv4 == null)
            {
                ipv4 = host.AddressList.FirstOrDefault();
            }

            return ipv4?.ToString();
        }
    }
}

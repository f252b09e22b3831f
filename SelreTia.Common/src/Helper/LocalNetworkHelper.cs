namespace SelreTia.Common.Helper;

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
/// Provides helper methods for retrieving local network information.
/// </summary>
public static class LocalNetworkHelper
{
    /// <summary>
    /// Determines the local IPv4 address of the device on the network.
    /// </summary>
    /// <returns>
    /// The local IPv4 address as a string in dotted decimal notation (e.g. "192.168.178.21").
    /// </returns>
    /// <remarks>
    /// Excludes loopback, inactive, and link‑local addresses.
    /// Returns "localhost" if no available address is found.
    /// </remarks>
    public static string GetLocalIpAddress()
    {
        // Takes the first matching address in interface enumeration order, so with several active
        // adapters the result depends on that order. 169.254.x.x is link-local and is skipped.
        var localIp = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up)
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Where(a => !IPAddress.IsLoopback(a.Address))
            .Where(a => !a.Address.ToString().StartsWith("169.254"))
            .Select(a => a.Address.ToString())
            .FirstOrDefault();

        if (localIp is not null)
            return localIp;

        // Fallback: first non-loopback IPv4 from host entry
        try
        {
            // Consulted only when no interface yields a usable address; name resolution may throw
            // SocketException, which falls through to "localhost".
            var address = Dns.GetHostEntry(Dns.GetHostName())
                .AddressList
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .Where(a => !IPAddress.IsLoopback(a))
                .Where(a => !a.ToString().StartsWith("169.254"))
                .Select(a => a.ToString())
                .FirstOrDefault();

            if (address is not null)
                return address;
        }
        catch (SocketException)
        {
            // ignore
        }

        // Callers must accept a host name here, not only a dotted IPv4 address.
        return "localhost";
    }
}

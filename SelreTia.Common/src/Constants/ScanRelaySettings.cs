using SelreTia.Common.Helper;

namespace SelreTia.Common.Constants
{
    /// <summary>
    /// Addresses of the scan relay, built from the ScanRelayBaseUrl setting: the phone opens the
    /// scan page of a session, the desktop listens on the SignalR hub for the scanned text.
    /// </summary>
    public static class ScanRelaySettings
    {
        private static string BaseUrl => KeyValueHelper.Instance.ScanRelayBaseUrl.TrimEnd('/');

        public static string HubUrl => $"{BaseUrl}/hubs/scan";

        public static string GetScanPageUrl(string sessionId) => $"{BaseUrl}/scan/{Uri.EscapeDataString(sessionId)}";
    }
}

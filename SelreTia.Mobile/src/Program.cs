using SelreTia.Common.Constants;

namespace SelreTia.Mobile;

/// <summary>
/// Einstiegswerte des mobilen Webservers, den BlazorHost in der Desktop-Anwendung startet.
/// </summary>
public static class Program
{
    /// <summary>
    /// Port, auf dem Kestrel lauscht; der Wert kommt aus MobileHostSettings.
    /// </summary>
    public static int Port => MobileHostSettings.Port;
}

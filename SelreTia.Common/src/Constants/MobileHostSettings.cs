namespace SelreTia.Common.Constants
{
    /// <summary>
    /// Kompilierzeit-Konstanten für den Embedded-API-Host. Werden von sowohl
    /// <c>SelreTia.Mobile.MobileHost</c> (Service-Registration) als auch
    /// <c>SelreTia.Common.Models.ServiceConnection.ServiceConnectionManager</c>
    /// (Connection-URL für Clients) referenziert — Single Source of Truth.
    /// </summary>
    public static class MobileHostSettings
    {
        /// <summary>
        /// Compile-time constant, so every referencing assembly bakes the value in; change it only
        /// with host and clients rebuilt together.
        /// </summary>
        public const int Port = 7145;
    }
}

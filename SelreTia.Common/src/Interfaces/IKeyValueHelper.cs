using SelreTia.Common.LLM;
using SelreTia.Common.Models;

namespace SelreTia.Common.Interfaces
{
    public interface IKeyValueHelper
    {
        IgnoreProfileManager IgnoreProfileManager { get; set; }
        /// <summary>
        /// Evaluation keeps its own ignore profile, so changing one profile leaves the other
        /// untouched.
        /// </summary>
        IgnoreProfileManager EvaluationIgnoreProfileManager { get; set; }
        string ImportPath { get; set; }
        string BackupPath { get; set; }
        string GoogleMailAddress { get; set; }
        int GoogleMailNewerThanDays { get; set; }
        int GoogleMailMaxMessageNumber { get; set; }
        /// <summary>
        /// Passed to GetAllContractsAsync as the extension window in months.
        /// </summary>
        int ContractExtensionMonthTime { get; set; }
        bool InactivityCounterIsActive { get; set; }
        int InactivityCountSeconds { get; set; }
        /// <summary>
        /// Threshold for showing the countdown, read together with InactivityCountSeconds while the
        /// counter is active.
        /// </summary>
        int InactivityCountdownDisplayThreshold { get; set; }
        string GetInactivityInfo { get; }
        bool FritzBoxMonitoringIsActive { get; set; }
        /// <summary>
        /// This list feeds the notCountableTarifs argument of contract grouping; entries must match
        /// tariff names exactly.
        /// </summary>
        string[] NotCountableTarifs { get; set; }
        string ZipCityStreetsUrl { get; set; }
        /// <summary>
        /// The ETag is stored beside the URL so an unchanged street list can be recognised without
        /// downloading it again.
        /// </summary>
        string ZipCityStreetsETag { get; set; }
        LargeLanguageModel SelectedLargeLanguageModel { get; set; }
        string LocalLlmModelPath { get; set; }
        string FenrotecServerAddress { get; set; }
        string FenrotecEmail { get; set; }
        string FenrotecPassword { get; set; }
        string FenrotecTenant { get; set; }
        string SenderId { get; set; }
        /// <summary>
        /// HMAC-Key für Mobile-JWT-Signatur. Wird beim ersten Zugriff lazy
        /// generiert und persistiert — pro Installation eindeutig.
        /// </summary>
        string MobileJwtSecret { get; }
        /// <summary>
        /// Switches the embedded host that listens on MobileHostSettings.Port.
        /// </summary>
        bool MobileWebServerIsActive { get; set; }
        /// <summary>
        /// Base-URL des Scan-Relay-Servers (VPS), auf dem Scan-Uploads
        /// zwischen Phone und Windows-Host zwischengepuffert werden.
        /// Leer-String deaktiviert die Funktion — Phone-Foto-Aufnahme
        /// im ScanPopup wird dann ausgeblendet.
        /// </summary>
        string ScanRelayBaseUrl { get; set; }
        /// <summary>
        /// Global einstellbarer Umsatzsteuer-Satz in Prozent (z.B. 19 = 19 %),
        /// gespeichert im MwSt-Rechner (VatCalculatorDialog). Singular — ein einziger Wert
        /// gilt für die gesamte Anwendung.
        /// </summary>
        decimal VatRate { get; set; }
    }
}

/*
 * Exposes typed application settings as properties of one lazily created shared instance, each
 * property reading and writing a single string row through the base key-value store. Getters
 * convert the stored text to the property type, and many of them write a default back when the row
 * is missing or unreadable, so the first read creates the row. Numbers, booleans and enums are
 * stored as text, string arrays are joined with a three-semicolon separator, and profile managers
 * are stored as JSON. Credentials and the generated token secret go through the encrypted per-user
 * path. The base factory must be set before any property is touched.
 */
using SelreTia.Common.Models;
using System.Text.Json;

namespace SelreTia.Data.Helper
{
    public sealed class DbKeyValueHelper : DbKeyValueHelperBase, SelreTia.Common.Interfaces.IKeyValueHelper
    {
        /// <summary>
        /// The private constructor and the lazy field below allow no instance except the shared
        /// one.
        /// </summary>
        private DbKeyValueHelper()
        {
        }

        /// <summary>
        /// With isThreadSafe set, concurrent first reads of Instance run the factory once and all
        /// receive the same object.
        /// </summary>
        private static readonly Lazy<DbKeyValueHelper> _instance = new(() => new DbKeyValueHelper(), isThreadSafe: true);
        public static DbKeyValueHelper Instance => _instance.Value;

        /// <summary>
        ///     Gets or sets the ignore profile manager.
        /// </summary>
        public IgnoreProfileManager IgnoreProfileManager
        {
            get
            {
                // A null result means no row or a null value; the fresh default returned then is
                // not stored, so each such read builds a new manager until the setter runs.
                var value = GetStringValue(Keys.IgnoreProfileManager);
                if (value == null)
                    return IgnoreProfileManager.Create();

                try
                {
                    // Each read deserializes a new object, so changes made to a returned manager
                    // persist only when it is assigned back through the setter. A stored JSON
                    // "null" deserializes to null and falls back to an unstored default.
                    return JsonSerializer.Deserialize<IgnoreProfileManager>(value) ?? IgnoreProfileManager.Create();
                }
                catch (Exception)
                {
                    // Any exception replaces the unreadable row with a serialized fresh default,
                    // so the next read deserializes without error.
                    var ignoreProfileManager = IgnoreProfileManager.Create();
                    SetStringValue(Keys.IgnoreProfileManager, JsonSerializer.Serialize(ignoreProfileManager));
                    return ignoreProfileManager;
                }
            }
            set
            {
                // Assigning null stores the text "null", which the getter turns back into a fresh
                // default.
                SetStringValue(Keys.IgnoreProfileManager, JsonSerializer.Serialize(value));
            }
        }

        /// <summary>
        /// Gets or sets the evaluation-only ignore profile manager. Falls back to the
        /// regular ignore profile manager when none is stored.
        /// </summary>
        public IgnoreProfileManager EvaluationIgnoreProfileManager
        {
            get
            {
                // With no row of its own, the regular manager is returned, so evaluation uses the
                // regular profiles until an evaluation manager is saved.
                var value = GetStringValue(Keys.EvaluationIgnoreProfileManager);
                if (value == null)
                    return IgnoreProfileManager;

                try
                {
                    return JsonSerializer.Deserialize<IgnoreProfileManager>(value) ?? IgnoreProfileManager;
                }
                catch (JsonException)
                {
                    // Only JSON errors are caught here and the bad row is left in place, so each
                    // read falls back to the regular manager again; other exception types reach
                    // the caller.
                    return IgnoreProfileManager;
                }
            }
            set => SetStringValue(Keys.EvaluationIgnoreProfileManager, JsonSerializer.Serialize(value));
        }

        /// <summary>Gets or sets whether the inactivity counter is active.</summary>
        public bool InactivityCounterIsActive
        {
            // GetBoolValue yields false for a missing or unparseable row, so the counter starts
            // inactive.
            get => GetBoolValue(Keys.InactivityCounterIsActive);
            set => SetBoolValue(Keys.InactivityCounterIsActive, value);
        }

        public bool FritzBoxMonitoringIsActive
        {
            get => GetBoolValue(Keys.FritzBoxMonitoringIsActive);
            set => SetBoolValue(Keys.FritzBoxMonitoringIsActive, value);
        }

        public int ContractExtensionMonthTime
        {
            get
            {
                // GetIntValue returns -1 for a missing or non-numeric row. Example: no row gives
                // -1, so 3 is written and returned, and the next read gets 3 from the cache. A
                // stored -1 is also reset to 3.
                var value = GetIntValue(Keys.ContractExtensionMonthTime);
                if (value == -1)
                {
                    value = 3;
                    SetIntValue(Keys.ContractExtensionMonthTime, value);
                }
                return value;
            }
            set => SetIntValue(Keys.ContractExtensionMonthTime, value);
        }

        public int GoogleMailNewerThanDays
        {
            get
            {
                // Same -1 sentinel as above, with a default of 100 written back on first read.
                var value = GetIntValue(Keys.GoogleMailNewerThanDays);
                if (value == -1)
                {
                    value = 100;
                    SetIntValue(Keys.GoogleMailNewerThanDays, value);
                }
                return value;
            }
            set => SetIntValue(Keys.GoogleMailNewerThanDays, value);
        }

        public int GoogleMailMaxMessageNumber
        {
            get
            {
                // Same -1 sentinel, with a default of 20 written back on first read.
                var value = GetIntValue(Keys.GoogleMailMaxMessageNumber);
                if (value == -1)
                {
                    value = 20;
                    SetIntValue(Keys.GoogleMailMaxMessageNumber, value);
                }
                return value;
            }
            set => SetIntValue(Keys.GoogleMailMaxMessageNumber, value);
        }

        /// <summary>Gets or sets the seconds of inactivity that trigger the locked-screen popup.</summary>
        public int InactivityCountSeconds
        {
            // No default is applied, so a missing row reaches the caller as -1.
            get => GetIntValue(Keys.InactivityCountSeconds);
            set => SetIntValue(Keys.InactivityCountSeconds, value);
        }

        /// <summary>
        /// Gets or sets the idle-time threshold at which the countdown is shown.
        /// </summary>
        public int InactivityCountdownDisplayThreshold
        {
            get => GetIntValue(Keys.InactivityCountdownDisplayThreshold);
            set => SetIntValue(Keys.InactivityCountdownDisplayThreshold, value);
        }

        /// <summary>
        /// Reads both settings separately and joins them with a slash, e.g. 300 and 60 give
        /// "300/60"; a missing row shows as -1.
        /// </summary>
        public string GetInactivityInfo => $"{InactivityCountSeconds}/{InactivityCountdownDisplayThreshold}";

        public string GoogleMailAddress
        {
            get
            {
                // LoadSettings turns a missing row into an empty string, so this check covers both
                // cases.
                var value = LoadSettings(Keys.GoogleMailAddress);
                if (string.IsNullOrEmpty(value))
                {
                    // Storing the empty string creates the row, so later reads are served from the
                    // cache instead of querying again.
                    value = "";
                    SaveSettings(Keys.GoogleMailAddress, value);
                }
                return value;
            }
            set => SaveSettings(Keys.GoogleMailAddress, value);
        }

        public string ImportPath
        {
            get
            {
                var value = LoadSettings(Keys.ImportPath);
                if (string.IsNullOrEmpty(value))
                {
                    // Assigning an empty string makes the next read restore and store this default
                    // path.
                    value = @"C:\SelreTiaPdfs";
                    SaveSettings(Keys.ImportPath, value);
                }
                return value;
            }
            set => SaveSettings(Keys.ImportPath, value);
        }

        public string BackupPath
        {
            get
            {
                var value = LoadSettings(Keys.BackupPath);
                if (string.IsNullOrEmpty(value))
                {
                    // Same write-back default as ImportPath, for the backup folder.
                    value = @"C:\SelreTiaBackups";
                    SaveSettings(Keys.BackupPath, value);
                }
                return value;
            }
            set => SaveSettings(Keys.BackupPath, value);
        }

        public string ZipCityStreetsUrl
        {
            get
            {
                var value = LoadSettings(Keys.ZipCityStreetsUrl);
                if (string.IsNullOrEmpty(value))
                {
                    // Default download source, stored on first read and restored whenever the
                    // setting is emptied.
                    value = @"https://raw.githubusercontent.com/openpotato/openplzapi.data/refs/heads/main/src/de/osm/streets.csv";
                    SaveSettings(Keys.ZipCityStreetsUrl, value);
                }
                return value;
            }
            set => SaveSettings(Keys.ZipCityStreetsUrl, value);
        }

        public string ZipCityStreetsETag
        {
            get
            {
                var value = LoadSettings(Keys.ZipCityStreetsETag);
                if (string.IsNullOrEmpty(value))
                {
                    // An empty value means no tag is known yet; it is stored so the row exists and
                    // later reads hit the cache.
                    value = "";
                    SaveSettings(Keys.ZipCityStreetsETag, value);
                }
                return value;
            }
            set => SaveSettings(Keys.ZipCityStreetsETag, value);
        }

        /// <summary>
        /// Gets or sets the not countable tarifs data.
        /// </summary>
        /// <value>
        /// The not countable tarifs data.
        /// </value>
        public string[] NotCountableTarifs
        {
            get
            {
                var value = LoadSettings(Keys.NotCountableTarifs);
                if (string.IsNullOrEmpty(value))
                {
                    value = "IoT";
                    SaveSettings(Keys.NotCountableTarifs, value);
                }
                // Entries are stored as one string joined with ";;;". Example: {"IoT","Data"} is
                // stored as "IoT;;;Data" and split back into two entries. An empty array joins to
                // "", which the next read replaces with "IoT".
                return value.Split(";;;");
            }
            set => SaveSettings(Keys.NotCountableTarifs, string.Join(";;;", value));
        }

        /// <summary>
        /// Gets or sets the large language model to use for text processing.
        /// </summary>
        /// <value>
        /// A <see cref="SelreTia.Common.LLM.LargeLanguageModel"/> that specifies which model library should be used.
        /// Defaults to <see cref="SelreTia.Common.LLM.LargeLanguageModel.Local"/>.
        /// </value>
        public SelreTia.Common.LLM.LargeLanguageModel SelectedLargeLanguageModel
        {
            get
            {
                // The model is stored by member name via ToString and parsed back with
                // Enum.TryParse.
                var value = GetStringValue(Keys.SelectedLargeLanguageModel);
                if (string.IsNullOrEmpty(value))
                {
                    var defaultModel = SelreTia.Common.LLM.LargeLanguageModel.Local;
                    SetStringValue(Keys.SelectedLargeLanguageModel, defaultModel.ToString());
                    return defaultModel;
                }
                if (Enum.TryParse<SelreTia.Common.LLM.LargeLanguageModel>(value, out var result))
                {
                    return result;
                }
                // Text that does not parse returns Local without overwriting the row, unlike the
                // empty case above, which stores the default.
                return SelreTia.Common.LLM.LargeLanguageModel.Local;
            }
            set => SetStringValue(Keys.SelectedLargeLanguageModel, value.ToString());
        }

        public string LocalLlmModelPath
        {
            get
            {
                var value = GetStringValue(Keys.LocalLlmModelPath);
                // Missing or whitespace-only values give the catalog default path, which is not
                // stored.
                return string.IsNullOrWhiteSpace(value) ? DefaultLocalLlmModelPath : value;
            }
            set => SetStringValue(Keys.LocalLlmModelPath, value);
        }

        /// <summary>
        /// Recomputed on each access from the catalog's models root.
        /// </summary>
        private static string DefaultLocalLlmModelPath =>
            Path.Combine(SelreTia.Common.LLM.Local.LocalModelCatalog.ModelsRoot, "Qwen3-4B-Instruct-2507-cpu-int4");

        #region Mënterium

        public string FenrotecServerAddress
        {
            get
            {
                // The getter stores a default on first read; the setter writes the same row, since
                // SaveSettings only forwards to SetStringValue.
                var value = LoadSettings(Keys.FenrotecServerAddress);
                if (string.IsNullOrEmpty(value))
                {
                    value = "https://hub-api.example";
                    SaveSettings(Keys.FenrotecServerAddress, value);
                }
                return value;
            }
            set => SetStringValue(Keys.FenrotecServerAddress, value);
        }

        public string FenrotecEmail
        {
            // A missing row yields "" without creating the row.
            get => GetStringValue(Keys.FenrotecEmail) ?? "";
            set => SetStringValue(Keys.FenrotecEmail, value);
        }

        public string FenrotecPassword
        {
            // Read from the encrypted per-user row; null, meaning nothing is stored, becomes "".
            get => GetEncryptedValue(Keys.FenrotecPassword) ?? "";
            set => SetEncryptedValue(Keys.FenrotecPassword, value);
        }

        public string FenrotecTenant
        {
            get => GetStringValue(Keys.FenrotecTenant) ?? "";
            set => SetStringValue(Keys.FenrotecTenant, value);
        }

        public string SenderId
        {
            get => GetStringValue(Keys.SenderId) ?? "";
            set => SetStringValue(Keys.SenderId, value);
        }

        #endregion

        #region Mobile API & Web Server

        /// <summary>
        /// Gets the JWT secret key for mobile API authentication.
        /// Automatically generated on first access if not already set.
        /// </summary>
        private static readonly object _mobileJwtSecretLock = new();

        /// <summary>
        /// Has no setter, so the secret is only ever created here. It is stored encrypted under the
        /// current user's scope, so a different Windows account finds no row and generates its own
        /// secret.
        /// </summary>
        public string MobileJwtSecret
        {
            get
            {
                // Fast path without the lock; once the base cache holds the secret, later reads
                // return here.
                var value = GetEncryptedValue(Keys.MobileJwtSecret);
                if (!string.IsNullOrEmpty(value))
                    return value;

                lock (_mobileJwtSecretLock)
                {
                    // Re-check under lock in case another thread just generated one
                    value = GetEncryptedValue(Keys.MobileJwtSecret);
                    if (!string.IsNullOrEmpty(value))
                        return value;

                    // Generate a cryptographically secure 32-byte key and cache it
                    var secretBytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
                    // 32 random bytes encode to a 44-character Base64 string, which is stored
                    // encrypted and returned.
                    var newSecret = Convert.ToBase64String(secretBytes);
                    SetEncryptedValue(Keys.MobileJwtSecret, newSecret);
                    return newSecret;
                }
            }
        }

        public bool MobileWebServerIsActive
        {
            // False when no row exists, so the server starts inactive.
            get => GetBoolValue(Keys.MobileWebServerIsActive);
            set => SetBoolValue(Keys.MobileWebServerIsActive, value);
        }

        #endregion

        #region Scan (QR relay)

        public string ScanRelayBaseUrl
        {
            get
            {
                // A missing or whitespace value returns the default without storing it; the setter
                // writes the same row that LoadSettings reads.
                var value = LoadSettings(Keys.ScanRelayUrl);
                return string.IsNullOrWhiteSpace(value) ? "https://api.example" : value;
            }
            set => SetStringValue(Keys.ScanRelayUrl, value);
        }

        #endregion
        public decimal VatRate
        {
            get
            {
                var value = GetStringValue(Keys.VatRate);
                // decimal.TryParse uses the current culture and ToString writes in that same
                // culture, so a value stored under one culture may not parse under another and is
                // then reset to 19. Thousands separators are not accepted, so the other culture's
                // decimal separator cannot pass as one.
                if (string.IsNullOrEmpty(value) || !decimal.TryParse(value, System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out var vatRate))
                {
                    // Example: a stored "abc" fails to parse, so 19 is written back in the current
                    // culture and returned.
                    vatRate = 19.0M;
                    SetStringValue(Keys.VatRate, vatRate.ToString());
                }
                return vatRate;
            }
            set
            {
                // Written with the current culture's decimal separator, e.g. 7.5 becomes "7,5"
                // under a comma culture, which is what the getter expects.
                SetStringValue(Keys.VatRate, value.ToString());
            }
        }
    }
}

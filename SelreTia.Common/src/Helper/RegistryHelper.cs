/*
 * Exposes the application's settings as typed properties on one lazily created instance. Each
 * property is backed by its own registry subkey, named after a Keys member, through the base class
 * helpers. Many getters write a default back when they find no usable value, so reading a setting
 * can create its subkey. Integers come back as -1 when missing or unreadable, and several getters
 * treat that -1 as unset; strings come back empty when missing. The ignore profile manager is
 * stored as JSON, and the model choice and VAT rate are stored as text.
 */
namespace SelreTia.Common.Helper;

using Microsoft.Win32;
using SelreTia.Common.LLM;
using SelreTia.Common.Models;
using System.Runtime.Versioning;
using System.Text.Json;

/// <summary>
/// Provides helper methods for interacting with the Windows Registry using the Singleton pattern.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class RegistryHelper : RegistryHelperBase
{
    #region Explorer Context properties
    private const string Explorer_Context_RegistryKey = @"Software\Classes\CLSID";
    private const string Explorer_Context_CLSID = "{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}";
    private const string Explorer_Context_CLSID_Child = "InprocServer32";
    private const string Explorer_Context_QuickStartDirectoryEntryRegistryKey = @"Software\Classes\Directory";
    private const string Explorer_Context_QuickStartFileEntryRegistryKey = @"Software\Classes\*";
    #endregion

    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safety mode builds the instance once, even under
    /// concurrent first access; the private constructor makes Instance the only way to obtain it.
    /// </summary>
    private static readonly Lazy<RegistryHelper> _instance = new(() => new RegistryHelper());
    /// <summary>
    /// Stored as a JSON string. A missing value or a JSON null gives a fresh default manager that
    /// is not written back. Any deserialization exception replaces the stored text with the
    /// serialized defaults, and the old content is discarded.
    /// </summary>
    public IgnoreProfileManager IgnoreProfileManager
    {
        get
        {
            var json = GetStringValue(RegistryHelperBase.Keys.IgnoreProfileManager);
            
            if (json == null)
            {
                // Initialize on first launch with current defaults
                return IgnoreProfileManager.Create();
            }
            
            try
            {
                var manager = JsonSerializer.Deserialize<IgnoreProfileManager>(json);
                return manager ?? IgnoreProfileManager.Create();
            }
            catch (Exception)
            {
                // Reinitialize on old or invalid format
                var defaultManager = IgnoreProfileManager.Create();
                // Writing the defaults back means the next read deserializes them instead of
                // failing again on the same text.
                var serialized = JsonSerializer.Serialize(defaultManager);
                SetStringValue(RegistryHelperBase.Keys.IgnoreProfileManager, serialized);
                return defaultManager;
            }
        }
        set
        {
            var json = JsonSerializer.Serialize(value);
            SetStringValue(RegistryHelperBase.Keys.IgnoreProfileManager, json);
        }
    }
    /// <summary>
    /// Reads false when the subkey is missing or when its text does not parse as a boolean, so an
    /// unset flag counts as inactive.
    /// </summary>
    public bool InactivityCounterIsActive
    {
        get => GetBoolValue(RegistryHelperBase.Keys.InactivityCounterIsActive);
        set => SetBoolValue(RegistryHelperBase.Keys.InactivityCounterIsActive, value);
    }
    public bool FritzBoxMonitoringIsActive
    {
        get => GetBoolValue(RegistryHelperBase.Keys.FritzBoxMonitoringIsActive);
        set => SetBoolValue(RegistryHelperBase.Keys.FritzBoxMonitoringIsActive, value);
    }
    public int ContractExtensionMonthTime
    {
        get
        {
            var intValue = GetIntValue(RegistryHelperBase.Keys.ContractExtensionMonthTime);

            // GetIntValue returns -1 both for a missing subkey and for unparsable text, so a
            // stored -1 is also replaced by the default 3 on the next read.
            if (intValue == -1)
            {
                intValue = 3;
                SetIntValue(RegistryHelperBase.Keys.ContractExtensionMonthTime, intValue);
            }

            return intValue;
        }
        set => SetIntValue(RegistryHelperBase.Keys.ContractExtensionMonthTime, value);
    }
    public int GoogleMailNewerThanDays
    {
        get
        {
            var intValue = GetIntValue(RegistryHelperBase.Keys.GoogleMailNewerThanDays);

            // Same -1 rule as above; the default 100 is saved on the first read.
            if (intValue == -1)
            {
                intValue = 100;
                SetIntValue(RegistryHelperBase.Keys.GoogleMailNewerThanDays, intValue);
            }

            return intValue;
        }
        set => SetIntValue(RegistryHelperBase.Keys.GoogleMailNewerThanDays, value);
    }
    public int GoogleMailMaxMessageNumber
    {
        get
        {
            var intValue = GetIntValue(RegistryHelperBase.Keys.GoogleMailMaxMessageNumber);

            // Same -1 rule again, with a saved default of 20.
            if (intValue == -1)
            {
                intValue = 20;
                SetIntValue(RegistryHelperBase.Keys.GoogleMailMaxMessageNumber, intValue);
            }

            return intValue;
        }
        set => SetIntValue(RegistryHelperBase.Keys.GoogleMailMaxMessageNumber, value);
    }
    /// <summary>
    /// No default is applied here: a missing value reads as -1, and callers receive it unchanged.
    /// </summary>
    public int InactivityCountSeconds
    {
        get => GetIntValue(RegistryHelperBase.Keys.InactivityCountSeconds);
        set => SetIntValue(RegistryHelperBase.Keys.InactivityCountSeconds, value);
    }
    public int InactivityCountdownDisplayThreshold
    {
        get => GetIntValue(RegistryHelperBase.Keys.InactivityCountdownDisplayThreshold);
        set => SetIntValue(RegistryHelperBase.Keys.InactivityCountdownDisplayThreshold, value);
    }
    /// <summary>
    /// Formats the two inactivity values as seconds/threshold; e.g. 30 and 10 give "30/10", and
    /// with neither stored the result is "-1/-1".
    /// </summary>
    public string GetInactivityInfo
    {
        get => $"{InactivityCountSeconds}/{InactivityCountdownDisplayThreshold}";
    }
    public string GoogleMailAddress
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.GoogleMailAddress);

            // LoadSettings turns a missing value into an empty string, so empty and missing look
            // the same here. Every read of an empty address therefore writes the empty string
            // again, which also creates the subkey on the first read.
            if (string.IsNullOrEmpty(value))
            {
                value = "";
                SaveSettings(RegistryHelperBase.Keys.GoogleMailAddress, value);
            }

            return value;
        }
        set => SaveSettings(RegistryHelperBase.Keys.GoogleMailAddress, value);
    }
    public string ImportPath
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.ImportPath);

            // Empty counts as unset, so a user who clears the path gets the default folder back on
            // the next read.
            if (string.IsNullOrEmpty(value))
            {
                value = @"C:\SelreTiaPdfs";
                SaveSettings(RegistryHelperBase.Keys.ImportPath, value);
            }

            return value;
        }
        set => SaveSettings(RegistryHelperBase.Keys.ImportPath, value);
    }
    public string BackupPath
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.BackupPath);

            if (string.IsNullOrEmpty(value))
            {
                value = @"C:\SelreTiaBackups";
                SaveSettings(RegistryHelperBase.Keys.BackupPath, value);
            }

            return value;
        }
        set => SaveSettings(RegistryHelperBase.Keys.BackupPath, value);
    }
    public string ZipCityStreetsUrl
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.ZipCityStreetsUrl);

            // An empty URL is replaced by the built-in download address, which is then saved.
            if (string.IsNullOrEmpty(value))
            {
                value = "https://raw.githubusercontent.com/openpotato/openplzapi.data/refs/heads/main/src/de/osm/streets.csv";
                SaveSettings(RegistryHelperBase.Keys.ZipCityStreetsUrl, value);
            }

            return value;
        }
        set => SaveSettings(RegistryHelperBase.Keys.ZipCityStreetsUrl, value);
    }
    public string ZipCityStreetsETag
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.ZipCityStreetsETag);

            // Like the mail address, an empty tag is rewritten as empty, and callers see "" until
            // a tag has been stored.
            if (string.IsNullOrEmpty(value))
            {
                value = "";
                SaveSettings(RegistryHelperBase.Keys.ZipCityStreetsETag, value);
            }

            return value;
        }
        set => SaveSettings(RegistryHelperBase.Keys.ZipCityStreetsETag, value);
    }
    /// <summary>
    /// Items are joined with the separator ";;;"; e.g. ["IoT", "Tarif B"] is stored as "IoT;;;Tarif
    /// B" and split back into the same two items. Saving an empty array stores "", which the next
    /// read turns into the single default item "IoT". An item that itself contains ";;;" comes back
    /// as several items.
    /// </summary>
    public string[] NotCountableTarifs
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.NotCountableTarifs);

            if (string.IsNullOrEmpty(value))
            {
                value = "IoT";
                SaveSettings(RegistryHelperBase.Keys.NotCountableTarifs, value);
            }

            return value.Split(";;;");
        }
        set => SaveSettings(RegistryHelperBase.Keys.NotCountableTarifs, string.Join(";;;", value));
    }
    /// <summary>
    /// Stored as the enum member name. An empty value writes the default and returns it. Text that
    /// Enum.TryParse rejects returns the default without overwriting what is stored. Enum.TryParse
    /// also accepts numeric text, so a stored "5" parses even when no member has that value.
    /// </summary>
    public LargeLanguageModel SelectedLargeLanguageModel
    {
        get
        {
            var value = GetStringValue(RegistryHelperBase.Keys.SelectedLargeLanguageModel);
            if (string.IsNullOrEmpty(value))
            {
                var defaultModel = LargeLanguageModel.MistralSmall;
                SetStringValue(RegistryHelperBase.Keys.SelectedLargeLanguageModel, defaultModel.ToString());
                return defaultModel;
            }
            return Enum.TryParse<LargeLanguageModel>(value, out var model) ? model : LargeLanguageModel.MistralSmall;
        }
        set => SetStringValue(RegistryHelperBase.Keys.SelectedLargeLanguageModel, value.ToString());
    }

    public string FenrotecServerAddress
    {
        get
        {
            var value = LoadSettings(RegistryHelperBase.Keys.FenrotecServerAddress);
            // Empty counts as unset, so the default server address is saved and returned.
            if (string.IsNullOrEmpty(value))
            {
                value = "https://hub-api.example";
                SaveSettings(RegistryHelperBase.Keys.FenrotecServerAddress, value);
            }
            return value;
        }
        set => SetStringValue(RegistryHelperBase.Keys.FenrotecServerAddress, value);
    }

    /// <summary>
    /// Email, password and tenant return "" when missing, and their getters never write a default.
    /// </summary>
    public string FenrotecEmail
    {
        get => GetStringValue(RegistryHelperBase.Keys.FenrotecEmail) ?? "";
        set => SetStringValue(RegistryHelperBase.Keys.FenrotecEmail, value);
    }

    public string FenrotecPassword
    {
        get => GetStringValue(RegistryHelperBase.Keys.FenrotecPassword) ?? "";
        set => SetStringValue(RegistryHelperBase.Keys.FenrotecPassword, value);
    }

    public string FenrotecTenant
    {
        get => GetStringValue(RegistryHelperBase.Keys.FenrotecTenant) ?? "";
        set => SetStringValue(RegistryHelperBase.Keys.FenrotecTenant, value);
    }

    public decimal VatRate
    {
        get
        {
            var value = GetStringValue(RegistryHelperBase.Keys.VatRate);
            // Parsing and ToString use the current culture, so a value written under one decimal
            // separator may fail to parse under another and be reset to 19; thousands separators are
            // not accepted, so the other separator cannot pass as one.
            if (string.IsNullOrEmpty(value) || !decimal.TryParse(value, System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out var vatRate))
            {
                vatRate = 19.0m;
                // Persisting the fallback means a value that failed to parse is lost, not tried
                // again later under another culture.
                SetStringValue(RegistryHelperBase.Keys.VatRate, vatRate.ToString());
            }
            return vatRate;
        }
        set => SetStringValue(RegistryHelperBase.Keys.VatRate, value.ToString());
    }
    /// <summary>
    /// Gets the singleton instance of the RegistryHelper class.
    /// </summary>
    /// <value>
    /// The singleton instance of the RegistryHelper class.
    /// </value>
    public static RegistryHelper Instance => _instance.Value;

    private RegistryHelper()
    {
    }
}

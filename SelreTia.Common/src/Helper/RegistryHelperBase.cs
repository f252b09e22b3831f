/*
 * Reads and writes single values in the current user's registry hive, with one subkey per setting.
 * The path is RegistryKey plus the Keys member name, and the value inside always carries the name
 * in RegistryValue. Each call opens and disposes its own key handle, so nothing is cached between
 * calls. A missing key maps to null, -1, false or an empty string, depending on the reader.
 */
namespace SelreTia.Common.Helper;

using Microsoft.Win32;
using System.Runtime.Versioning;

/// <summary>
/// Provides helper methods for interacting with the Windows Registry.
/// </summary>
[SupportedOSPlatform("windows")]
public abstract class RegistryHelperBase
{
    #region Structs
    /// <summary>
    /// Member names become subkey names. Renaming a member moves the setting to a new, empty
    /// subkey, and the old stored value is no longer read.
    /// </summary>
    protected enum Keys
    {
        ImportPath,
        BackupPath,
        GoogleMailAddress,
        GoogleMailNewerThanDays,
        GoogleMailMaxMessageNumber,
        ContractExtensionMonthTime,
        InactivityCounterIsActive,
        FritzBoxMonitoringIsActive,
        InactivityCountSeconds,
        InactivityCountdownDisplayThreshold,
        NotCountableTarifs,
        ZipCityStreetsUrl,
        ZipCityStreetsETag,
        IgnoreProfileManager,
        SelectedLargeLanguageModel,
        FenrotecServerAddress,
        FenrotecEmail,
        FenrotecPassword,
        FenrotecTenant,
        VatRate,
    }
    #endregion

    #region Constants
    protected const string RegistryKey = @"Software\Fenrotec\SelreTia";
    protected const string RegistryValue = "Settings";
    #endregion

    protected void SetStringValue(Keys key, string value)
    {
        // CreateSubKey opens the subkey, or creates it together with any missing parents, so
        // writes succeed on first launch.
        using var registryKey = Registry.CurrentUser.CreateSubKey($@"{RegistryKey}\{key}");
        registryKey?.SetValue(RegistryValue, value);
    }

    protected string? GetStringValue(Keys key)
    {
        using var registryKey = Registry.CurrentUser.OpenSubKey($@"{RegistryKey}\{key}");
        return registryKey?.GetValue(RegistryValue)?.ToString();
    }

    protected void SetIntValue(Keys key, int value)
    {
        using var registryKey = Registry.CurrentUser.CreateSubKey($@"{RegistryKey}\{key}");
        // An int is stored as a registry DWORD; GetIntValue reads it back through its string form.
        registryKey?.SetValue(RegistryValue, value);
    }

    /// <summary>
    /// Returns -1 for a missing subkey, a missing value, or text that int.TryParse rejects, so a
    /// stored -1 cannot be told apart from unset.
    /// </summary>
    protected int GetIntValue(Keys key)
    {
        using var registryKey = Registry.CurrentUser.OpenSubKey($@"{RegistryKey}\{key}");

        if (registryKey == null)
            return -1;

        var stringValue = registryKey.GetValue(RegistryValue)?.ToString();

        if (int.TryParse(stringValue, out var intValue))
            return intValue;

        return -1;
    }

    protected void SetBoolValue(Keys key, bool value)
    {
        using var registryKey = Registry.CurrentUser.CreateSubKey($@"{RegistryKey}\{key}");
        // SetValue stores a bool as the text "True" or "False", which GetBoolValue parses back.
        registryKey?.SetValue(RegistryValue, value);
    }

    protected bool GetBoolValue(Keys key)
    {
        using var registryKey = Registry.CurrentUser.OpenSubKey($@"{RegistryKey}\{key}");

        if (registryKey == null)
            return false;

        var stringValue = registryKey.GetValue(RegistryValue)?.ToString();

        return bool.TryParse(stringValue, out var boolValue) ? boolValue : false;
    }

    protected void SaveSettings(Keys key, string value) =>
        SetStringValue(key, value);

    /// <summary>
    /// Maps a missing value to "", so callers treat missing and empty the same way.
    /// </summary>
    protected string LoadSettings(Keys key) =>
        GetStringValue(key) ?? string.Empty;
}

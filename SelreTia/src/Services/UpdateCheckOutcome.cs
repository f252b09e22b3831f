namespace SelreTia.Services;

/// <summary>
/// Discrete outcomes of the most recent MSIX update detection routine
/// </summary>
public enum UpdateCheckOutcome
{
    /// <summary>
    /// Values are implicit ints from 0, so reordering changes any stored or compared numbers.
    /// </summary>
    None,
    NotRunningAsMsix,
    AppInstallerUriMissing,
    InvalidAppInstallerUri,
    AppInstallerDownloadFailed,
    AppInstallerInvalidXml,
    MainPackageMissing,
    VersionMissing,
    CurrentVersionUnavailable,
    VersionParseFailed,
    NoUpdateAvailable,
    UpdateAvailable,
    UnknownError
}

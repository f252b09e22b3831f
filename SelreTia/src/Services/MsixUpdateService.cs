using System.Diagnostics;
using System.Threading;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;

namespace SelreTia.Services;

/// <summary>
/// Service for checking and installing updates via MSIX package manager.
/// </summary>
public class MsixUpdateService
{
    private readonly PackageManager _packageManager;

    /// <summary>
    /// Gets a value that indicates the current state of an update operation.
    /// </summary>
    public static readonly string Checking = "Wird geprüft...";

    /// <summary>
    /// Gets the message displayed while an update is being downloaded.
    /// </summary>
    public static readonly string UpdateDownloading = "Update wird heruntergeladen...";

    /// <summary>
    /// Gets the message displayed while an update is being installed.
    /// </summary>
    public static readonly string UpdateInstalling = "Update wird installiert...";

    /// <summary>
    /// Gets the message displayed when an update is ready to be installed.
    /// </summary>
    public static readonly string UpdateReady = "Update bereit";

    /// <summary>
    /// Gets the message displayed when an update operation is cancelled by the user.
    /// </summary>
    public static readonly string UpdateCancelled = "Update abgebrochen";

    /// <summary>
    /// Gets the message displayed when an update operation fails with an error.
    /// </summary>
    public static readonly string UpdateFailedMessage = "Beim Aktualisieren der Anwendung ist ein Fehler aufgetreten.";

    /// <summary>
    /// Gets the message displayed when no update is available.
    /// </summary>
    public static readonly string NoUpdateAvailable = "Kein Update verfügbar";

    /// <summary>
    /// Gets a more detailed message explaining that the application is already up to date.
    /// </summary>
    public static readonly string NoUpdateAvailableMessage = "Sie verwenden bereits die neueste Version.";

    /// <summary>
    /// Event raised when update progress changes.
    /// </summary>
    public event EventHandler<UpdateProgressEventArgs>? UpdateProgress;

    /// <summary>
    /// Initializes a new instance of the <see cref="MsixUpdateService"/> class.
    /// </summary>
    public MsixUpdateService()
    {
        _packageManager = new PackageManager();
    }

    /// <summary>
    /// Checks if an update is available for the current MSIX package.
    /// </summary>
    /// <returns>Detailed update check result.</returns>
    public async Task<UpdateCheckResult> CheckForUpdatesDetailedAsync()
    {
        // The result starts as UnknownError so any path that returns without setting Outcome still
        // reports a failure rather than a default success.
        var result = new UpdateCheckResult { Outcome = UpdateCheckOutcome.UnknownError };

        // Every exception is turned into an UnknownError result, so callers never see this method
        // throw and must inspect Outcome instead.
        try
        {
            // Check if running as MSIX package
            if (!IsRunningAsMsix())
            {
                result.Outcome = UpdateCheckOutcome.NotRunningAsMsix;
                result.Message = "Application is not running as an MSIX package.";
                return result;
            }

            // Set only after the package check passes; on the NotRunningAsMsix path it stays
            // false.
            result.IsRunningAsMsix = true;

            var package = Package.Current;
            var version = package.Id.Version;
            result.CurrentVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

            // Get AppInstaller info
            var appInstallerInfo = package.GetAppInstallerInfo();

            // Check if AppInstaller info is available and has an Update URI
            if (appInstallerInfo?.Uri != null)
            {
                // The remote version is fetched only when an AppInstaller URI exists; otherwise
                // RemoteVersion stays null while the Windows availability check below still runs.
                result.AppInstallerUri = appInstallerInfo.Uri.ToString();

                // Try to get remote version from AppInstaller XML
                result.RemoteVersion = await GetRemoteVersionAsync(appInstallerInfo.Uri);
            }

            // Check for available updates using Windows API (this updates the cached state)
            var updateAvailability = await package.CheckUpdateAvailabilityAsync();
            
            // The Windows availability result alone decides IsUpdateAvailable; RemoteVersion is
            // informational and is never compared here.
            switch (updateAvailability.Availability)
            {
                case PackageUpdateAvailability.Available:
                // Required and Available both count as an available update and differ only in the
                // message text.
                case PackageUpdateAvailability.Required:
                    result.IsUpdateAvailable = true;
                    result.Outcome = UpdateCheckOutcome.UpdateAvailable;
                    result.Message = updateAvailability.Availability == PackageUpdateAvailability.Required 
                        ? "A required update is available." 
                        : "An update is available.";
                    break;
                    
                case PackageUpdateAvailability.NoUpdates:
                    result.IsUpdateAvailable = false;
                    result.Outcome = UpdateCheckOutcome.NoUpdateAvailable;
                    result.Message = "No updates available. You are running the latest version.";
                    break;
                    
                case PackageUpdateAvailability.Unknown:
                // An Unknown availability is reported as a missing AppInstaller configuration, not
                // as an error, so callers can tell it apart from exceptions.
                default:
                    result.Outcome = UpdateCheckOutcome.AppInstallerUriMissing;
                    result.Message = "Unable to check for updates. AppInstaller configuration may be missing.";
                    break;
            }

            return result;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Update check failed: {ex}");
            result.Outcome = UpdateCheckOutcome.UnknownError;
            result.Message = $"Update check failed: {ex.Message}";
            return result;
        }
    }

    /// <summary>
    /// Checks if an update is available for the current MSIX package.
    /// </summary>
    /// <returns>True if update is available, false otherwise.</returns>
    public async Task<bool> CheckForUpdatesAsync()
    {
        // Collapses every non-update outcome, including errors and not running as MSIX, into
        // false.
        var result = await CheckForUpdatesDetailedAsync();
        return result.IsUpdateAvailable;
    }

    /// <summary>
    /// Installs available updates for the current MSIX package.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="autoRestart">Whether to automatically restart the application after installation.</param>
    /// <returns>Task representing the update operation.</returns>
    public async Task InstallUpdateAsync(CancellationToken cancellationToken, bool autoRestart = true)
    {
        try
        {
            if (!IsRunningAsMsix())
            {
                throw new InvalidOperationException("Not running as MSIX package");
            }

            // The 0% Downloading event is raised before the AppInstaller lookup, so a failure
            // there is followed by the failure message without any real progress.
            OnUpdateProgress(new UpdateProgressEventArgs(0, UpdateDownloading));

            var package = Package.Current;
            
            // Get AppInstaller info
            var appInstallerInfo = package.GetAppInstallerInfo();
            
            // Installing relies on the AppInstaller file URI; a package installed another way
            // cannot be updated through this path.
            if (appInstallerInfo == null)
            {
                throw new InvalidOperationException("AppInstaller information not found. The package may not have been installed via AppInstaller.");
            }
            
            // Use AddPackageByAppInstallerFileAsync with AppInstaller file URI
            // This will check for updates and install if available
            var appInstallerUri = appInstallerInfo.Uri;
            
            // ForceTargetAppShutdown lets the deployment close the running app, so code after the
            // await may never run when the current process is the target.
            var updateOperation = _packageManager.AddPackageByAppInstallerFileAsync(
                appInstallerUri,
                AddPackageByAppInstallerOptions.ForceTargetAppShutdown,
                _packageManager.GetDefaultPackageVolume());

            // Handle progress
            var progressReporter = new Progress<DeploymentProgress>(p =>
            {
                // The percentage is truncated, so 49.9 becomes 49 and still shows the download
                // message.
                var percentage = (int)p.percentage;
                // Processing is split at 50%: below it reads as downloading, from 50 on as
                // installing; every other state reads as installing.
                string status = p.state switch
                {
                    DeploymentProgressState.Queued => UpdateDownloading,
                    DeploymentProgressState.Processing => percentage < 50 ? UpdateDownloading : UpdateInstalling,
                    _ => UpdateInstalling
                };
                // Progress<T> posts to the context captured when it was created, so handlers run
                // on the calling thread's context if it has one.
                OnUpdateProgress(new UpdateProgressEventArgs(percentage, status));
            });

            // Ensure update can be cancelled
            var cancellationRegistration = cancellationToken.Register(() => updateOperation.Cancel());

            // The registration is disposed in finally so a cancellation after completion no longer
            // calls Cancel on a finished operation.
            try
            {
                // Wait for completion
                var result = await updateOperation.AsTask(progressReporter);
                
                // Check result
                if (!string.IsNullOrEmpty(result.ErrorText))
                {
                    // A completed operation can still carry error text; this turns it into an
                    // exception handled by the general catch below.
                    throw new InvalidOperationException($"Update failed: {result.ErrorText}");
                }
            }
            finally
            {
                cancellationRegistration.Dispose();
            }

            // 100% with the ready message is reported only after the operation finished without
            // error text.
            OnUpdateProgress(new UpdateProgressEventArgs(100, UpdateReady));

            // Give user a moment to see the "Update ready" message
            await Task.Delay(500, CancellationToken.None);

            // With autoRestart false the caller owns the restart; the update is installed but the
            // old process keeps running.
            if (autoRestart)
            {
                RestartApplication();
            }
        }
        catch (OperationCanceledException)
        {
            // Progress -1 marks a terminal non-success state; the exception is rethrown so callers
            // still observe the cancellation.
            OnUpdateProgress(new UpdateProgressEventArgs(-1, UpdateCancelled));
            throw;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Update failed: {ex}");
            // The German message is shown to the user while the full exception goes to the trace
            // log and is rethrown.
            OnUpdateProgress(new UpdateProgressEventArgs(-1, UpdateFailedMessage));
            throw;
        }
    }

    /// <summary>
    /// Fetches the remote version from the AppInstaller XML.
    /// </summary>
    /// <param name="appInstallerUri">The AppInstaller URI.</param>
    /// <returns>Remote version string or null if not available.</returns>
    private async Task<string?> GetRemoteVersionAsync(Uri appInstallerUri)
    {
        try
        {
            // A new HttpClient per call, disposed afterwards; the 10 second timeout bounds how
            // long the update check waits on the remote file.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(10);
            
            var xmlContent = await httpClient.GetStringAsync(appInstallerUri);
            var doc = System.Xml.Linq.XDocument.Parse(xmlContent);
            
            // AppInstaller XML structure: <AppInstaller ...><MainBundle ... Version="..."/><PackageDependencies>...</PackageDependencies></AppInstaller>
            // Or: <AppInstaller ...><MainPackage ... Version="..."/><PackageDependencies>...</PackageDependencies></AppInstaller>
            var appElement = doc.Root;
            if (appElement != null)
            {
                // Elements are looked up in the root's default namespace, since the AppInstaller
                // schema declares one and unqualified names would not match.
                var ns = appElement.GetDefaultNamespace();
                
                // Try MainBundle first
                var mainBundle = appElement.Element(ns + "MainBundle");
                // MainBundle wins when both are present; MainPackage is read only if no bundle
                // version exists.
                if (mainBundle?.Attribute("Version") != null)
                {
                    return mainBundle.Attribute("Version")?.Value;
                }
                
                // Try MainPackage as fallback
                var mainPackage = appElement.Element(ns + "MainPackage");
                if (mainPackage?.Attribute("Version") != null)
                {
                    return mainPackage.Attribute("Version")?.Value;
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            // Any download or parse failure yields null so the update check continues without a
            // remote version.
            Trace.WriteLine($"Failed to fetch remote version: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Checks if the application is running as an MSIX package.
    /// </summary>
    private bool IsRunningAsMsix()
    {
        // Package.Current throws when the process has no package identity, so the exception itself
        // is the negative answer.
        try
        {
            // Check if we can access the current package
            var package = Package.Current;
            return package != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Restarts the application.
    /// </summary>
    private void RestartApplication()
    {
        // Restart on UI thread
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            // Try to get the application executable path
            var exePath = Environment.ProcessPath;
            
            // If the process path is unknown the app still shuts down, just without starting a new
            // instance.
            if (!string.IsNullOrEmpty(exePath))
            {
                Process.Start(exePath);
            }
            
            // Shutdown current application
            System.Windows.Application.Current.Shutdown();
        });
    }

    /// <summary>
    /// Called when update progress changes.
    /// </summary>
    protected virtual void OnUpdateProgress(UpdateProgressEventArgs e)
    {
        // Handlers run synchronously on the thread that raises the event, which may be the
        // progress context or the awaiting thread.
        UpdateProgress?.Invoke(this, e);
    }
}

/// <summary>
/// Event args for update progress.
/// </summary>
public class UpdateProgressEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProgressEventArgs"/> class.
    /// </summary>
    /// <param name="progressPercentage">The update progress percentage (0-100).</param>
    /// <param name="statusMessage">The status message.</param>
    public UpdateProgressEventArgs(int progressPercentage, string statusMessage)
    {
        // Percentage is not validated; -1 is used for cancelled and failed states.
        ProgressPercentage = progressPercentage;
        StatusMessage = statusMessage;
    }

    /// <summary>
    /// Gets the progress percentage.
    /// </summary>
    public int ProgressPercentage { get; }

    /// <summary>
    /// Gets the status message.
    /// </summary>
    public string StatusMessage { get; }
}

/// <summary>
/// Represents the result of checking for application updates.
/// </summary>
public class UpdateCheckResult
{
    /// <summary>
    /// Gets or sets a value indicating whether an update is available.
    /// </summary>
    public bool IsUpdateAvailable { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the application is running as an MSIX package.
    /// </summary>
    public bool IsRunningAsMsix { get; set; }

    /// <summary>
    /// Gets or sets the AppInstaller URI if available.
    /// </summary>
    public string? AppInstallerUri { get; set; }

    /// <summary>
    /// Gets or sets the current installed version.
    /// </summary>
    public string? CurrentVersion { get; set; }

    /// <summary>
    /// Gets or sets the remote version if available.
    /// </summary>
    public string? RemoteVersion { get; set; }

    /// <summary>
    /// Gets or sets the result of the update check.
    /// </summary>
    public UpdateCheckOutcome Outcome { get; set; }

    /// <summary>
    /// Gets or sets an error message or additional information.
    /// </summary>
    public string? Message { get; set; }
}

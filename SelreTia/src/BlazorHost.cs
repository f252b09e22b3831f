using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SelreTia
{
    /// <summary>
    /// Hosts a Blazor web server using the Kestrel web server and provides methods to start and stop the server
    /// asynchronously.
    /// </summary>
    /// <remarks>The BlazorHost class is intended for scenarios where a Blazor application needs to be
    /// embedded within another application or service. It manages the lifecycle of the underlying Kestrel host,
    /// ensuring that server startup and shutdown are handled safely in multithreaded environments. All public methods
    /// are thread-safe. Typical usage includes hosting Blazor components in desktop or cross-platform applications that
    /// require an embedded web server.</remarks>
    public class BlazorHost
    {
        private IHost? _host;
        /// <summary>
        /// A count of one serializes start and stop, so two overlapping calls cannot build two
        /// hosts or dispose a host while it is still starting.
        /// </summary>
        private readonly SemaphoreSlim _startStopLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Startet den Kestrel-Webserver mit der Blazor-App (SelreTia.Mobile.Startup).
        /// </summary>
        /// <returns>True bei Erfolg, False bei Fehler (Fehlermeldung wird angezeigt).</returns>
        public async Task<bool> StartServerAsync()
        {
            await _startStopLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Repeated starts are harmless and report success without binding the port again.
                if (_host != null)
                    return true;

                IHost? host = null;
                try
                {
                    host = Host.CreateDefaultBuilder()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder
                        .UseUrls($"http://0.0.0.0:{(global::SelreTia.Mobile.Program.Port)}")
                        // Verwende die vorhandene Startup-Klasse.
                        .UseStartup<global::SelreTia.Mobile.Startup>()
                        // Web-Root auf die kopierten Blazor-Dateien setzen
                        .UseWebRoot(Path.Combine(AppContext.BaseDirectory, "wwwroot"))
                        // Content-Root auf das Anwendungsverzeichnis setzen,
                        // damit statische Dateien korrekt aufgelöst werden
                        .UseContentRoot(AppContext.BaseDirectory)
                        .UseEnvironment(Microsoft.Extensions.Hosting.Environments.Production);
                })
                .Build();

                await host.StartAsync().ConfigureAwait(false);
                // Assigned only after StartAsync succeeds, so a failed start leaves _host null and
                // a later retry is possible.
                _host = host;
                return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Fehler beim Start des mobilen Webservers: {ex}");
                    // A built but unstarted host is disposed here so partly created resources are
                    // released; host is null when Build itself threw.
                    host?.Dispose();
                    ShowStartupError(ex);
                    return false;
                }
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// Stoppt den Webserver.
        /// </summary>
        public async Task StopServerAsync()
        {
            await _startStopLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_host == null)
                    return;

                var hostToStop = _host;
                // Cleared before stopping, so even if StopAsync fails the next start creates a
                // fresh host instead of seeing a dead one.
                _host = null;
                try
                {
                    // Bounds shutdown to five seconds so OnExit, which waits on this, cannot hang
                    // on slow requests.
                    await hostToStop.StopAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Fehler beim Stoppen des mobilen Webservers: {ex}");
                }
                finally
                {
                    hostToStop.Dispose();
                }
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// Displays an error message indicating that the mobile web server failed to start, including details about the
        /// exception.
        /// </summary>
        /// <remarks>The method ensures that the error message is shown on the UI thread, making it safe
        /// to call from background threads associated with UI-based applications.</remarks>
        /// <param name="e">The exception that caused the web server startup to fail. Cannot be null.</param>
        private static void ShowStartupError(Exception e)
        {
            string msg = "Der mobile Webserver konnte nicht gestartet werden:\n\n"
                + e.Message
                + "\n\nHäufige Ursache: Port belegt oder keine Berechtigung, den Port zu öffnen.";
            var dispatcher = Application.Current?.Dispatcher;
            // Shows the box directly on the UI thread or when no WPF application exists; otherwise
            // it marshals, because StartServerAsync continues on a pool thread after
            // ConfigureAwait(false).
            if (dispatcher == null || dispatcher.CheckAccess())
                MessageBox.Show(msg, "Mobile Vertragsübersicht", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                dispatcher.Invoke(() => MessageBox.Show(msg, "Mobile Vertragsübersicht", MessageBoxButton.OK, MessageBoxImage.Error));
        }

    }
}

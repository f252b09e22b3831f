/*
 * Shows a QR code and URL for a phone scan page tied to a fresh session id, joins that session on
 * a SignalR hub, and displays any text the hub pushes as "ScanReceived". Hub callbacks arrive off
 * the UI thread, so they reach the controls through the Dispatcher. Closing is cancelled at first
 * so the connection can be stopped and disposed. Each of those steps is capped by a timeout, and
 * then the window closes itself again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.SignalR.Client;
using SelreTia.Common.Constants;
using SelreTia.UI.Helper;

namespace SelreTia.UI.UserControls.Dialogs;

/// <summary>
/// Scan-QR-Dialog: Der Desktop bestimmt die SignalR-Session und oeffnet sie - das Handy baut nur die Scanner-Seite auf.
/// </summary>
public partial class ScanQrDialog : Window
{
    /// <summary>
    /// 32 hex digits with no hyphens ("N" format); the same value goes into the scan page URL and
    /// into every JoinSession call.
    /// </summary>
    private readonly string _sessionId;
    private HubConnection? _connection;
    private string? _scannedText;
    private bool _isDisconnecting;
    private bool _readyToClose;
    /// <summary>
    /// Applies separately to stopping and to disposing, so closing can wait about six seconds in
    /// all.
    /// </summary>
    private static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(3);

    public ScanQrDialog()
    {
        InitializeComponent();

        _sessionId = Guid.NewGuid().ToString("N");

        var scanUrl = ScanRelaySettings.GetScanPageUrl(_sessionId);

        //2026-07-27 QR-Code anzeigen
        QrCodeImage.Source = QrCodeGenerator.GenerateQrCodeForUrl(scanUrl);
        ScanUrlTextBox.Text = scanUrl;
        StatusTextBlock.Text = "Verbindung wird hergestellt …";

        // Connecting happens here because a constructor cannot await.
        Loaded += async (_, _) =>
        {
            try
            {
                await ConnectAsync();
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = $"Verbindung fehlgeschlagen: {ex.Message}";
            }
        };
    }

    private async Task ConnectAsync()
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(ScanRelaySettings.HubUrl)
            .WithAutomaticReconnect()
            .Build();
        // Kept so the closing handler can stop and dispose it.
        _connection = connection;

        connection.On<string>("ScanReceived", text =>
        {
            // WPF controls may only be touched on the dispatcher thread, and hub handlers do not
            // run there.
            Dispatcher.BeginInvoke(() => HandleScanReceived(text));
        });

        // Uses the captured connection, not the field, which closing sets to null. After each
        // automatic reconnect the session is joined again with the same id.
        connection.Reconnected += async _ =>
        {
            try
            {
                await connection.InvokeAsync("JoinSession", _sessionId);

                Dispatcher.BeginInvoke(() => StatusTextBlock.Text = "Bereit - mit dem Handy scannen.");
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(() => StatusTextBlock.Text = $"Verbindung verloren: {ex.Message}");
            }
        };

        try
        {
            await connection.StartAsync();
            // Invoking only works once StartAsync has completed.
            await connection.InvokeAsync("JoinSession", _sessionId);

            StatusTextBlock.Text = "Bereit - mit dem Handy scannen.";
        }
        catch (Exception ex)
        {
            StatusTextBlock.Text = $"Verbindung fehlgeschlagen: {ex.Message}";
        }
    }

    private void HandleScanReceived(string text)
    {
        // Stored for the copy button; a later scan overwrites it.
        _scannedText = text;
        ResultTextBox.Text = text;
        ResultBorder.Visibility = Visibility.Visible;
        CopyResultButton.IsEnabled = true;
        StatusTextBlock.Text = "✓ Code empfangen.";
    }

    private void CopyScanUrlButton_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(ScanUrlTextBox.Text))
        {
            Clipboard.SetText(ScanUrlTextBox.Text);
        }
    }

    private void CopyResultButton_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(_scannedText))
        {
            Clipboard.SetText(_scannedText);
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void ScanQrDialog_OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_readyToClose)
            return;

        // An async void handler returns at its first await, so without this cancel the window
        // would close before the connection is shut down.
        e.Cancel = true;

        // Further close requests during the shutdown are cancelled and ignored.
        if (_isDisconnecting)
            return;

        _isDisconnecting = true;

        var connection = _connection;

        _connection = null;

        if (connection is not null)
        {
            try
            {
                try
                {
                    using var stopCts = new System.Threading.CancellationTokenSource(DisconnectTimeout);
                    // Failures, including the timeout firing, are swallowed so that disposal still
                    // runs.
                    await connection.StopAsync(stopCts.Token);
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    var disposeTask = connection.DisposeAsync().AsTask();
                    // Disposal races a delay of the same length. If it loses, the continuation
                    // reads the task's exception so a late fault is observed.
                    if (await Task.WhenAny(disposeTask, Task.Delay(DisconnectTimeout)) == disposeTask)
                    {
                        await disposeTask;
                    }
                    else
                    {
                        _ = disposeTask.ContinueWith(
                            t => _ = t.Exception,
                            System.Threading.CancellationToken.None,
                            TaskContinuationOptions.NotOnRanToCompletion
                            | TaskContinuationOptions.NotOnCanceled
                            | TaskContinuationOptions.ExecuteSynchronously,
                            TaskScheduler.Default);
                    }
                }
                catch
                {
                }
            }
        }

        // Lets the second Close pass the first check in this handler.
        _readyToClose = true;
        Close();
    }
}

/*
 * Runs an MSIX update install through MsixUpdateService and shows its progress. Install disables
 * the controls, creates a fresh cancellation token and awaits the service. While installing, the
 * cancel button cancels that token instead of closing the dialog. Progress events are marshalled
 * to the UI thread. Success, cancel and failure each set the status texts, and the last two also
 * go through ResetToInitialState. Closing unsubscribes from the service and disposes the token
 * source.
 */
using System.Diagnostics;
using System.Windows;
using SelreTia.Services;

namespace SelreTia.Dialogs;

/// <summary>
/// Interaction logic for UpdateDialog.xaml
/// </summary>
public partial class UpdateDialog : Window
{
    public  bool                       IsConfirmed { get; private set; } = false;
    private readonly MsixUpdateService _updateService;
    private CancellationTokenSource?   _cancellationTokenSource;
    /// <summary>
    /// Blocks a second install from starting while one runs, and switches the cancel button between
    /// cancelling and closing.
    /// </summary>
    private bool                       _isInstalling = false;

    public UpdateDialog()
    {
        InitializeComponent();
        _updateService                =  new MsixUpdateService();
        _updateService.UpdateProgress += OnUpdateProgress;
    }

    private async void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        if (_isInstalling) return;

        _isInstalling             = true;
        _cancellationTokenSource  = new CancellationTokenSource();
        var autoRestart           = AutoRestartCheckBox.IsChecked ?? false;

        // UI Updates
        InstallButton.IsEnabled           = false;
        AutoRestartCheckBox.IsEnabled     = false;
        CancelButton.Content              = "Abbrechen";
        StatusTextBlock.Text              = "Update wird installiert...";
        MessageTextBlock.Text             = "Bitte warten Sie, bis die Installation abgeschlossen ist.";
        UpdateProgressBar.Visibility      = Visibility.Visible;
        ProgressTextBlock.Visibility      = Visibility.Visible;

        try
        {
            await _updateService.InstallUpdateAsync(_cancellationTokenSource.Token, autoRestart);

            // When auto restart is chosen, the method returns without touching the dialog.
            if (autoRestart) return;

            StatusTextBlock.Text  = "Update erfolgreich installiert";
            MessageTextBlock.Text = "Das Update wurde installiert. Bitte starten Sie die Anwendung manuell neu.";
            CancelButton.Content = "Schließen";
            _isInstalling        = false;
        }
        catch (OperationCanceledException)
        {
            StatusTextBlock.Text  = "Installation abgebrochen";
            MessageTextBlock.Text = "Die Update-Installation wurde abgebrochen.";
            ResetToInitialState();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Update installation failed: {ex}");
            StatusTextBlock.Text  = "Installation fehlgeschlagen";
            // The full exception goes to the trace output, while the user sees only the service's
            // fixed failure message.
            MessageTextBlock.Text = MsixUpdateService.UpdateFailedMessage;
            ResetToInitialState();
        }
    }

    private void OnUpdateProgress(object? sender, UpdateProgressEventArgs e)
    {
        // Invoke runs the UI changes on the dialog's thread, so the handler works whichever thread
        // raises the event.
        Dispatcher.Invoke(() =>
        {
            // A negative percentage shows only the status message and leaves the bar where it is.
            if (e.ProgressPercentage >= 0)
            {
                UpdateProgressBar.Value = e.ProgressPercentage;
                ProgressTextBlock.Text  = $"{e.StatusMessage} ({e.ProgressPercentage}%)";
            }
            else
            {
                ProgressTextBlock.Text = e.StatusMessage;
            }
        });
    }

    /// <summary>
    /// Leaves the status texts set by the caller and returns the controls to a state where the
    /// install can be retried.
    /// </summary>
    private void ResetToInitialState()
    {
        _isInstalling                = false;
        InstallButton.IsEnabled      = true;
        AutoRestartCheckBox.IsEnabled = true;
        CancelButton.Content         = "Schließen";
        UpdateProgressBar.Value      = 0;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        if (_isInstalling && _cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
        }
        else
        {
            IsConfirmed  = false;
            DialogResult = false;
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        _updateService.UpdateProgress -= OnUpdateProgress;
        _cancellationTokenSource?.Dispose();
        base.OnClosed(e);
    }
}

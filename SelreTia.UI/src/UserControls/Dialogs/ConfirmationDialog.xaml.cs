/*
 * Asks the user for a confirmation code and compares the trimmed input with the code given to the
 * constructor, allowing three wrong attempts. The button and the Enter key both go through
 * ValidateCode. A match sets IsConfirmed and closes with DialogResult true, while the third miss
 * disables the input and leaves the window open until it is cancelled. Afterwards, callers can
 * check MaxAttemptsReached to tell a lockout from a plain cancel.
 */
using System.Windows;
using System.Windows.Input;

namespace SelreTia.UI.UserControls.Dialogs;

public partial class ConfirmationDialog : Window
{
    public bool IsConfirmed { get; private set; }
    /// <summary>
    /// Becomes true once all attempts are used; only wrong codes count, not empty input.
    /// </summary>
    public bool MaxAttemptsReached => _remainingAttempts <= 0;
    
    private readonly string _expectedCode;
    private int _remainingAttempts;
    private const int MaxAttempts = 3;
    
    public ConfirmationDialog(string expectedCode, string? receiver = null)
    {
        InitializeComponent();
        
        _expectedCode = expectedCode;
        _remainingAttempts = MaxAttempts;
        
        UpdateAttemptsDisplay();
        
        // Without a receiver, the info text defined in the XAML is kept.
        if (!string.IsNullOrEmpty(receiver))
        {
            InfoTextBlock.Text = $"Bitte geben Sie den 6-stelligen Bestätigungscode ein,\nder an {receiver} gesendet wurde.";
        }
        
        // Focus auf Eingabefeld setzen wenn Fenster geladen ist
        Loaded += (_, _) => ConfirmationCodeTextBox.Focus();
    }
    
    private void UpdateAttemptsDisplay()
    {
        AttemptsTextBlock.Text = $"Verbleibende Versuche: {_remainingAttempts}";
    }
    
    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        ValidateCode();
    }
    
    private void ConfirmationCodeTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ValidateCode();
        }
    }
    
    private void ValidateCode()
    {
        // Surrounding spaces are ignored; the comparison below is exact and case-sensitive.
        var enteredCode = ConfirmationCodeTextBox.Text?.Trim();
        
        // Leere Eingabe
        if (string.IsNullOrEmpty(enteredCode))
        {
            ShowError("Bitte geben Sie einen Bestätigungscode ein.");
            return;
        }
        
        // Code stimmt nicht überein
        if (enteredCode != _expectedCode)
        {
            // Each miss costs one attempt: the first two misses show the remaining count, and the
            // third locks the dialog.
            _remainingAttempts--;
            UpdateAttemptsDisplay();
            
            // Keine Versuche mehr übrig
            if (_remainingAttempts <= 0)
            {
                ShowError("Maximale Anzahl an Versuchen erreicht.\nBitte fordern Sie einen neuen Code an.");
                // Disabling both controls stops further tries, including by Enter, because a
                // disabled text box receives no key input.
                ConfirmButton.IsEnabled = false;
                ConfirmationCodeTextBox.IsEnabled = false;
                return;
            }
            
            ShowError($"Ungültiger Code. Noch {_remainingAttempts} Versuch(e) übrig.");
            
            // Feld leeren und Fokus setzen
            ConfirmationCodeTextBox.Clear();
            ConfirmationCodeTextBox.Focus();
            return;
        }
        
        // Code ist korrekt
        IsConfirmed = true;
        DialogResult = true;
    }
    
    private void ShowError(string message)
    {
        ErrorTextBlock.Text = message;
        ErrorTextBlock.Visibility = Visibility.Visible;
    }
    
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaves IsConfirmed false even if it was never set, so callers can rely on it after a
        // cancel.
        IsConfirmed = false;
        DialogResult = false;
    }
}

/*
 * Edits one User held in DataContext, inside a dialog that UserListControl opens. OK raises OnOK
 * with the current User and Cancel raises OnCancel, and the handler does the saving. Only the
 * QR-code button saves on its own, through the UserViewModel it is given: it creates a fresh
 * access token, stores the user at once, then redraws the code and login URL from that token.
 * Mobile-number confirmation sends a six-digit code by SMS, then asks for it in a
 * ConfirmationDialog and marks the number confirmed when it matches.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using SelreTia.Common.Fenrotec.API;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;

namespace SelreTia.UI.UserControls;

public partial class UserDetailsControl : UserControl
{
    public static readonly DependencyProperty UsersListProperty = DependencyProperty.Register("UsersList",
        typeof(ObservableCollection<User>), typeof(UserDetailsControl));

    public static readonly DependencyProperty UserViewModelProperty = DependencyProperty.Register("UserViewModel",
        typeof(UserViewModel), typeof(UserDetailsControl));

    public UserDetailsControl()
    {
        InitializeComponent();

        // User is read at click time, so the event carries whatever object DataContext holds then,
        // or null when it is not a User.
        OkButton.Click += (s, e) => OnOK?.Invoke(this, User);
        CancelButton.Click += (s, e) => OnCancel?.Invoke(this, EventArgs.Empty);

        Loaded += (s, e) =>
        {
            // Runs on Loaded, after the caller has set DataContext, so the QR image and URL
            // reflect the token the user already has.
            RefreshQrCode();
            // The switch shows an unlocked user as active.
            UserActiveToggleSwitch.IsChecked = User?.IsLocked == false;
        };
    }

    public event EventHandler<object>? OnOK;
    public event EventHandler? OnCancel;

    /// <summary>
    /// Wraps DataContext, so setting User and setting DataContext directly are the same thing; a
    /// DataContext that is not a User reads as null.
    /// </summary>
    public User? User
    {
        get => DataContext as User;
        set => DataContext = value;
    }

    public ObservableCollection<User> UsersList
    {
        get => (ObservableCollection<User>)GetValue(UsersListProperty);
        set => SetValue(UsersListProperty, value);
    }

    public UserViewModel? UserViewModel
    {
        get => (UserViewModel?)GetValue(UserViewModelProperty);
        set => SetValue(UserViewModelProperty, value);
    }

    private async void GenerateQrCodeButton_Click(object sender, RoutedEventArgs e)
    {
        var user = User;
        if (user == null)
            return;

        if (UserViewModel == null)
        {
            MessageBox.Show(
                "QR-Code kann hier nicht gespeichert werden (kein UserViewModel übergeben).", "Fehler",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if (!UserViewModel.IsValidUser(user))
        {
            MessageBox.Show(
                "Bitte zuerst einen gültigen Benutzernamen (mind. 6 alphanumerische Zeichen) und eine gültige E-Mail-Adresse eintragen - erst dann kann der QR-Code gespeichert werden.",
                "Angaben unvollständig", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The old token and date are kept so they can be put back if saving fails or throws,
        // leaving the user as it was before the click.
        var previousToken = user.AccessToken;
        var previousCreateDate = user.AccessTokenCreateDate;
        user.AccessToken = Guid.NewGuid().ToString();
        user.AccessTokenCreateDate = DateTime.UtcNow;

        GenerateQrCodeButton.IsEnabled = false;
        try
        {
            // Chooses by UniqueIdentifier. A clone of a user already in Users is updated, while a
            // new user not yet in the list is added, so a new user is stored here before OK is
            // ever pressed.
            var exists = UserViewModel.Users.Any(u => u.UniqueIdentifier == user.UniqueIdentifier);
            var success = exists
                ? await UserViewModel.UpdateUser(user.UniqueIdentifier, user)
                : await UserViewModel.AddUserAsync(user);

            if (!success)
            {
                user.AccessToken = previousToken;
                user.AccessTokenCreateDate = previousCreateDate;
                MessageBox.Show(
                    "Der QR-Code konnte nicht gespeichert werden (z.B. weil der Benutzername bereits vergeben ist). Bitte Angaben prüfen und erneut versuchen.",
                    "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }
        catch (Exception ex)
        {
            // Bei Fehlern den alten Zustand wiederherstellen, falls das Speichern fehlschlägt
            user.AccessToken = previousToken;
            user.AccessTokenCreateDate = previousCreateDate;
            MessageBox.Show("Der QR-Code konnte nicht gespeichert werden: " + ex.Message, "Fehler",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        finally
        {
            // Runs on every exit, including the failure returns above, so the button is never left
            // disabled.
            GenerateQrCodeButton.IsEnabled = true;
        }

        // Reached only after a successful save; the failure paths return first, so the shown code
        // keeps matching the restored token.
        RefreshQrCode();
    }

    private void RefreshQrCode()
    {
        var token = User?.AccessToken;
        // A null or empty token clears the QR image, empties the URL box and collapses the URL
        // grid.
        var hasToken = !string.IsNullOrEmpty(token);

        MobileQrCodeImage.Source = hasToken ? Helper.QrCodeGenerator.GenerateQrCode(token!) : null;
        MobileLoginUrlTextBox.Text = hasToken ? Helper.QrCodeGenerator.GetLoginUrl(token!) : "";
        MobileLoginUrlGrid.Visibility = hasToken ? Visibility.Visible : Visibility.Collapsed;
    }

    private void CopyMobileLoginUrlButton_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(MobileLoginUrlTextBox.Text))
            Clipboard.SetText(MobileLoginUrlTextBox.Text);
    }

    private void SendInitialPwViaMail_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Switching a user off locks it; the change is saved with OK.
    /// </summary>
    private void UserActiveToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        // An IsChecked of null counts as not checked, so an undetermined switch locks the user.
        if (User != null)
            User.IsLocked = UserActiveToggleSwitch.IsChecked != true;
    }

    private async void SendConfirmNumberToPhoneButton_Click(object sender, RoutedEventArgs e)
    {
        if (User == null || string.IsNullOrWhiteSpace(User.MobileNumber))
        {
            MessageBox.Show("Bitte geben Sie eine gültige Mobilnummer ein.", "Fehler", MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        try
        {
            SendConfirmNumberToPhoneButton.IsEnabled = false;

            // Bestätigungscode generieren
            var confirmationCode = GenerateConfirmationCode();

            // SMS senden
            var connection = new Connection();
            var message = $"Ihr Bestätigungscode lautet: {confirmationCode}";

            var response = await connection.SendShortMessageAsync(
                User.MobileNumber,
                message,
                senderId: "SelreTia");

            // A response with at least one message part is taken as sent; zero parts goes to the
            // error branch.
            if (response.Parts_count > 0)
            {
                // Bestätigungsdialog öffnen
                var dialog = new Dialogs.ConfirmationDialog(confirmationCode, User.MobileNumber)
                {
                    Owner = Window.GetWindow(this)
                };

                // The flag changes only on this in-memory user and nothing here saves it. A dialog
                // closed without confirming, before the attempt limit, shows no message.
                if (dialog.ShowDialog() == true && dialog.IsConfirmed)
                {
                    User.IsMobileNumberConfirmed = true;
                    MessageBox.Show("Ihre Mobilnummer wurde erfolgreich bestätigt.", "Bestätigung erfolgreich",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (dialog.MaxAttemptsReached)
                {
                    MessageBox.Show("Die maximale Anzahl an Versuchen wurde erreicht.\n" +
                                    "Bitte fordern Sie einen neuen Bestätigungscode an.",
                        "Zu viele Fehlversuche", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // When Is_error is set the server's message is shown, otherwise a generic text.
                var error = response.Is_error ? response.Error_message : "SMS konnte nicht versendet werden.";
                MessageBox.Show(error, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Fehler beim Senden der SMS: {ex.Message}", "Fehler", MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Once the number is confirmed the button stays disabled, so no further code is sent
            // for it.
            if (!User.IsMobileNumberConfirmed)
            {
                SendConfirmNumberToPhoneButton.IsEnabled = true;
            }
        }
    }

    private static string GenerateConfirmationCode()
    {
        // The upper bound of GetInt32 is exclusive, so codes run from 100000 to 999998 and always
        // have six digits.
        return RandomNumberGenerator.GetInt32(100000, 999999).ToString();
    }
}

/*
 * Shows users from a UserViewModel and opens UserDetailsControl in the DialogHost named
 * MainDialogHost to edit or add one. The view model set through UserListViewModel becomes the
 * DataContext and is loaded once, on the first Loaded event. Each dialog's OK handler saves
 * through the same view model and closes the dialog only when the save returns true, so a failed
 * save leaves the form open for correction. The view model is also handed to the dialog, whose
 * QR-code button uses it to save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Common.ViewModels;

namespace SelreTia.UI.UserControls
{
    public partial class UserListControl
    {
        /// <summary>
        /// The change callback makes the new view model the DataContext, so the bindings in the
        /// XAML resolve against it.
        /// </summary>
        public static readonly DependencyProperty UserListViewModelProperty =
            DependencyProperty.Register(nameof(UserListViewModel), typeof(UserViewModel), typeof(UserListControl),
                new PropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; this flag limits
        /// LoadAsync to one call.
        /// </summary>
        private bool _isLoaded;

        public UserListControl()
        {
            InitializeComponent();
            Loaded += UserListControl_Loaded;
        }

        private async void UserListControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;

            _isLoaded = true;

            // If no view model is set at the first Loaded, nothing is loaded, and the flag stops
            // later Loaded events from trying again.
            if (UserListViewModel != null) await UserListViewModel.LoadAsync();
        }

        public UserViewModel? UserListViewModel
        {
            get => (UserViewModel?)GetValue(UserListViewModelProperty);
            set => SetValue(UserListViewModelProperty, value);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UserListControl uc)
            {
                uc.DataContext = e.NewValue;
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedUser = UserDataGrid.SelectedItem as User;
            if (selectedUser == null)
                return;

            // The dialog edits the object returned by Clone, not the grid's selected item; the
            // list changes only through UpdateUser.
            var dialog = new UserDetailsControl
            {
                DataContext = selectedUser.Clone(),
                UsersList = UserListViewModel.Users,
                UserViewModel = UserListViewModel
            };

            dialog.OnOK += async (s, e) =>
            {
                try
                {
                    // When the argument is not a User, nothing is saved and the dialog still
                    // closes.
                    if (e is User user)
                    {
                        var ok = await UserListViewModel.UpdateUser(user.UniqueIdentifier, user);
                        if (!ok)
                        {
                            MessageBox.Show(
                                "Speichern fehlgeschlagen. Bitte Benutzername (mind. 6 alphanumerische Zeichen) und E-Mail-Adresse prüfen.",
                                "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                            // Returning without closing keeps the dialog and its input on screen.
                            return;
                        }
                    }

                    DialogHost.CloseDialogCommand.Execute(null, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Speichern fehlgeschlagen: " + ex.Message, "Fehler", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            };
            dialog.OnCancel += (s, e) => { DialogHost.CloseDialogCommand.Execute(null, null); };
            // OnDialogClosed is passed as the closing handler and does nothing.
            DialogHost.Show(dialog, "MainDialogHost", OnDialogClosed);
        }

        private void OnDialogClosed(object sender, DialogClosingEventArgs eventArgs)
        {
        }

        private void AddUserButton_Click(object sender, RoutedEventArgs e)
        {
            AddNewUser();
        }

        public void AddNewUser()
        {
            // A new User starts with fixed birth and hire dates so both date fields open with
            // values.
            var dialog = new UserDetailsControl
            {
                DataContext = new User
                {
                    BirthDate = DateOnly.FromDateTime(new DateTime(1974, 1, 1)),
                    HiredDate = DateOnly.FromDateTime(new DateTime(2000, 1, 1))
                },
                UsersList = UserListViewModel.Users,
                UserViewModel = UserListViewModel
            };

            dialog.OnOK += async (s, e) =>
            {
                try
                {
                    if (e is User user)
                    {
                        // Unlike the edit dialog, OK here adds the user instead of updating it.
                        var ok = await UserListViewModel.AddUserAsync(user);
                        if (!ok)
                        {
                            MessageBox.Show(
                                "Speichern fehlgeschlagen. Bitte Benutzername (mind. 6 alphanumerische Zeichen) und E-Mail-Adresse prüfen.",
                                "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    DialogHost.CloseDialogCommand.Execute(null, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Speichern fehlgeschlagen: " + ex.Message, "Fehler", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            };
            dialog.OnCancel += (s, e) => { DialogHost.CloseDialogCommand.Execute(null, null); };
            DialogHost.Show(dialog, "MainDialogHost");
        }
    }
}

/*
 * Maintains the list of users shown in the UI, loaded from IUserService, and validates users
 * against a username rule and an e-mail pattern. UpdateUser edits the tracked instance in place
 * and saves it. If that save throws, it writes the previous field values back. AddUserAsync fills
 * in defaults for new users, saves them and only then starts tracking them. Each tracked user's
 * PropertyChanged feeds OnUserPropertyChanged, which keeps CanSave current for the selected user.
 * OpenDetailsCommand raises RequestOpenDetails with the selection.
 */
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace SelreTia.Common.ViewModels
{
    public class UserViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the user list and of every save; UpsertAsync serves both inserts and updates.
        /// </summary>
        private readonly IUserService _userService;

        /// <summary>
        /// Every user added through LoadAsync or AddUserAsync is also subscribed to
        /// OnUserPropertyChanged.
        /// </summary>
        public ObservableCollection<User> Users { get; } = [];

        private User? _selectedUser;
        public User? SelectedUser
        {
            get => _selectedUser;
            // No equality check, so assigning the same user again still raises both events.
            set
            {
                _selectedUser = value;
                OnPropertyChanged(nameof(SelectedUser));
                // CanSave is computed from SelectedUser, so it has to be announced with it.
                OnPropertyChanged(nameof(CanSave));
            }
        }

        public ICommand RefreshCommand { get; }
        public ICommand OpenDetailsCommand { get; }

        public event Action<User>? RequestOpenDetails;

        public UserViewModel(IUserService userService)
        {
            _userService = userService;
            // Starts LoadAsync from a synchronous command delegate, so the command returns before
            // the load finishes.
            RefreshCommand = new RelayCommand(async _ => await LoadAsync());
            // Does nothing when no user is selected.
            OpenDetailsCommand = new RelayCommand(_ => { if (SelectedUser != null) RequestOpenDetails?.Invoke(SelectedUser); });
        }

        public async Task LoadAsync()
        {
            // The list is cleared after the await, so two overlapping loads list each user once.
            // Old items keep their PropertyChanged handler.
            var users = await _userService.GetAllAsync();
            Users.Clear();
            foreach (var u in users)
            {
                u.PropertyChanged += OnUserPropertyChanged;
                Users.Add(u);
            }
        }

        private void OnUserPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Reference comparison, so only events from the exact selected instance count.
            if (sender == SelectedUser)
            {
                // Only the two fields that IsValidUser checks can change CanSave, so other
                // property changes are ignored.
                if (e.PropertyName == nameof(User.UserName) || e.PropertyName == nameof(User.Email))
                {
                    OnPropertyChanged(nameof(CanSave));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// False with no selection; otherwise the same rules as IsValidUser.
        /// </summary>
        public bool CanSave => SelectedUser != null && IsValidUser(SelectedUser);

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public bool IsValidUser(User user)
        {
            // The username is checked first; a bad one returns false without looking at the
            // e-mail.
            if (!IsValidUserName(user.UserName))
            {
                return false;
            }

            if (!IsValidEmail(user.Email))
            {
                return false;
            }

            return true;
        }

        private bool IsValidUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            // Six characters minimum, then ASCII letters and digits only: "abc12" fails on length,
            // "abc_123" on the underscore, "abc123" passes.
            if (userName.Length < 6)
            {
                return false;
            }

            Regex regex = new Regex(@"^[a-zA-Z0-9]+$");
            return regex.IsMatch(userName);
        }

        private bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            Regex regex = new Regex(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$");
            return regex.IsMatch(email);
        }

        /// <summary>
        /// Returns false for an invalid updatedUser or an unknown id without changing anything;
        /// validation looks at updatedUser, not at the stored values.
        /// </summary>
        public async Task<bool> UpdateUser(Guid id, User updatedUser)
        {
            if (!IsValidUser(updatedUser))
            {
                return false;
            }

            // Matches on UniqueIdentifier; if identifiers repeat in the list, the first match is
            // updated.
            var existingUser = Users.FirstOrDefault(c => c.UniqueIdentifier == id);
            if (existingUser == null)
            {
                return false;
            }

            // 🔐 Snapshot (Clone) für Rollback
            Models.User backup = existingUser.Clone();

            // Verhindere, dass Id (falls vorhanden) überschrieben wird
            // Update durchführen
            existingUser.Title = updatedUser.Title ?? "";
            // UniqueIdentifier and CreateDate are not in this list, so the tracked user keeps
            // them. FirstName, LastName and Note are copied even when null.
            existingUser.FirstName = updatedUser.FirstName;
            existingUser.LastName = updatedUser.LastName;
            existingUser.BirthDate = updatedUser.BirthDate;
            existingUser.UserName = updatedUser.UserName ?? "";
            existingUser.IsLocked = updatedUser.IsLocked;
            existingUser.SalesNumber = updatedUser.SalesNumber ?? "";
            existingUser.Email = updatedUser.Email ?? "";
            existingUser.IsEmailConfirmed = updatedUser.IsEmailConfirmed;
            existingUser.MobileNumber = updatedUser.MobileNumber ?? "";
            existingUser.IsMobileNumberConfirmed = updatedUser.IsMobileNumberConfirmed;
            existingUser.PrivateNumber = updatedUser.PrivateNumber ?? "";
            existingUser.Password = updatedUser.Password ?? "";
            existingUser.InitPassword = updatedUser.InitPassword ?? "";
            existingUser.InitPasswordCreateDate = updatedUser.InitPasswordCreateDate;
            existingUser.HiredDate = updatedUser.HiredDate;
            existingUser.DismissedDate = updatedUser.DismissedDate;
            existingUser.Note = updatedUser.Note;
            existingUser.AccessToken = updatedUser.AccessToken;
            existingUser.AccessTokenCreateDate = updatedUser.AccessTokenCreateDate;
            existingUser.LastMobileAccessDate = updatedUser.LastMobileAccessDate;
            // Stamped with local time before the save; a rollback restores the previous stamp
            // through RestoreFrom.
            existingUser.UpdateDate = System.DateTime.Now;
            existingUser.DeletedBy = updatedUser.DeletedBy;

            try
            {
                // The tracked instance itself is saved, so the service receives the already
                // modified object.
                await _userService.UpsertAsync(existingUser);
            }
            catch (ArgumentException)
            {
                // Rollback: UI und Cache auf Backup zurücksetzen
                RestoreFrom(existingUser, backup);
                return false; // Validierung / Regel verletzt
            }
            catch
            {
                // Rollback auch bei allgemeinen Fehlern
                RestoreFrom(existingUser, backup);
                throw; // Weitergeben an Aufrufer
            }

            // Users itself is unchanged; this only notifies bindings on the property as a whole
            // after a successful save.
            OnPropertyChanged(nameof(Users));
            return true;
        }

        // Hilfsmethode: Backup-Felder zurückschreiben
        private static void RestoreFrom(User target, User backup)
        {
            // Writes back exactly the fields UpdateUser overwrote, including UpdateDate, so after
            // a rollback the object matches the snapshot in those fields.
            target.Title = backup.Title;
            target.FirstName = backup.FirstName;
            target.LastName = backup.LastName;
            target.BirthDate = backup.BirthDate;
            target.UserName = backup.UserName;
            target.IsLocked = backup.IsLocked;
            target.SalesNumber = backup.SalesNumber;
            target.Email = backup.Email;
            target.IsEmailConfirmed = backup.IsEmailConfirmed;
            target.MobileNumber = backup.MobileNumber;
            target.IsMobileNumberConfirmed = backup.IsMobileNumberConfirmed;
            target.PrivateNumber = backup.PrivateNumber;
            target.Password = backup.Password;
            target.InitPassword = backup.InitPassword;
            target.InitPasswordCreateDate = backup.InitPasswordCreateDate;
            target.HiredDate = backup.HiredDate;
            target.DismissedDate = backup.DismissedDate;
            target.Note = backup.Note;
            target.AccessToken = backup.AccessToken;
            target.AccessTokenCreateDate = backup.AccessTokenCreateDate;
            target.LastMobileAccessDate = backup.LastMobileAccessDate;
            target.UpdateDate = backup.UpdateDate;
            target.DeletedBy = backup.DeletedBy;
        }

        public async Task<bool> AddUserAsync(User insertUser)
        {
            // Null and invalid users are rejected before anything is written to them.
            if (insertUser == null)
            {
                return false;
            }

            if (!IsValidUser(insertUser))
            {
                return false;
            }

            // Chooses between insert and update by UniqueIdentifier; for a known id the tracked
            // instance in Users is neither replaced nor changed here.
            var alreadyTracked = Users.Any(u => u.UniqueIdentifier == insertUser.UniqueIdentifier);

            // New users get timestamps and empty strings for null text fields. These values are
            // written to insertUser before the save and stay there even if the save fails.
            if (!alreadyTracked)
            {
                insertUser.CreateDate = System.DateTime.Now;
                insertUser.UpdateDate = insertUser.CreateDate; // initial identisch
                insertUser.Title ??= "";
                insertUser.FirstName ??= "";
                insertUser.LastName ??= "";
                insertUser.UserName ??= "";
                insertUser.SalesNumber ??= "";
                insertUser.Email ??= "";
                insertUser.MobileNumber ??= "";
                insertUser.PrivateNumber ??= "";
                insertUser.Password ??= "";
                insertUser.Note ??= "";
                // An unset HiredDate, the type's default value, becomes today's local date; any
                // other value is kept.
                insertUser.HiredDate = insertUser.HiredDate == default ? System.DateOnly.FromDateTime(System.DateTime.Now) : insertUser.HiredDate;
            }
            else
            {
                insertUser.UpdateDate = System.DateTime.Now;
            }

            try
            {
                // Only ArgumentException is caught; any other exception propagates, and the user
                // is not tracked.
                await _userService.UpsertAsync(insertUser);
            }
            catch (ArgumentException)
            {
                // Validierung verletzt (z.B. doppelte UserName/Email) -> nicht tracken
                return false;
            }

            // Erst nach erfolgreichem Speichern ggf. in die ObservableCollection aufnehmen
            if (!alreadyTracked)
            {
                // Subscribed only for new users, so a known id gets neither a second handler nor a
                // duplicate list entry.
                insertUser.PropertyChanged += OnUserPropertyChanged;
                Users.Add(insertUser);
                OnPropertyChanged(nameof(Users));
            }

            // True both for a new insert and for a save under a known id.
            return true;
        }
    }
}

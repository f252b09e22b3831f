/*
 * Exposes a short-message package overview to the UI. Nearly every property reads through to one
 * PackageOverviewDto and falls back to null, 0 or false until an overview has been loaded.
 * LoadDataAsync asks the API connection for the current user's id and fetches that user's
 * overview. It then hands the overview to UpdatePackageOverview, which swaps the DTO and raises
 * change events for the dependent properties. ShowShortMessagePackageProductDialog opens the
 * ordering dialog through the injected dialog service and reloads only when the dialog returns
 * true. Setters write into the loaded DTO and are ignored while none is loaded.
 */
using Fenrotec.Hub.Blazor.Infrastructure.Api;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ApiPackageDto = Fenrotec.Hub.Blazor.Infrastructure.Api.PackageDto;
using ApiPackageOptionDto = Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto;
using SelreTia.Common.Fenrotec.API;

using System.Threading.Tasks;

namespace SelreTia.Common.ViewModels.ShortMessage
{
    public class PackageOverviewViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to open the package product dialog; supplied through the constructor.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Backing object for the read-through properties; null until LoadDataAsync succeeds, and
        /// replaced as a whole on each reload rather than patched.
        /// </summary>
        private PackageOverviewDto? _packageOverview;
        /// <summary>
        /// View-only flag kept outside the DTO, so a reload does not reset it.
        /// </summary>
        private bool _showPackageOrdering;

        public PackageOverviewViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            // Can-execute depends on HasManualPackage, so ordering is offered only while no manual
            // package is reported.
            OrderManualPackageCommand = new RelayCommand(OrderManualPackageAsync, CanOrderManualPackage);
        }

        #region Properties

        /// <summary>
        /// All DTO-backed properties below follow this pattern. The getter returns the DTO value or
        /// a default. The setter writes into the current DTO and notifies under its own name via
        /// CallerMemberName. A set before any load is silently dropped without an event.
        /// </summary>
        public ApiPackageDto? MonthlyPackage
        {
            get => _packageOverview?.MonthlyPackage;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.MonthlyPackage = value;
                    OnPropertyChanged();
                }
            }
        }

        public ApiPackageDto? ManualPackage
        {
            get => _packageOverview?.ManualPackage;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.ManualPackage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Defaults to false with no overview, which makes CanOrderManualPackage return true before
        /// the first load.
        /// </summary>
        public bool HasManualPackage
        {
            get => _packageOverview?.HasManualPackage ?? false;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.HasManualPackage = value;
                    OnPropertyChanged();
                }
            }
        }

        public int MonthlyTotalShortMessages
        {
            get => _packageOverview?.MonthlyTotalShortMessages ?? 0;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.MonthlyTotalShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        public int MonthlyRemainingShortMessages
        {
            get => _packageOverview?.MonthlyRemainingShortMessages ?? 0;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.MonthlyRemainingShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ManualTotalShortMessages
        {
            get => _packageOverview?.ManualTotalShortMessages ?? 0;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.ManualTotalShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ManualRemainingShortMessages
        {
            get => _packageOverview?.ManualRemainingShortMessages ?? 0;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.ManualRemainingShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Taken from the DTO as delivered and not recomputed here from the monthly and manual
        /// counts, so setting ManualRemainingShortMessages does not change this value.
        /// </summary>
        public int TotalRemainingShortMessages
        {
            get => _packageOverview?.TotalRemainingShortMessages ?? 0;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.TotalRemainingShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        public int TotalAvailableShortMessages
        {
            get => _packageOverview?.TotalAvailableShortMessages ?? 0;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.TotalAvailableShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Feeds the two button properties. Its setter raises only its own name, so views bound to
        /// ManualInUseButton or ManualActiveButton refresh only through UpdatePackageOverview.
        /// </summary>
        public bool IsMonthlyExhausted
        {
            get => _packageOverview?.IsMonthlyExhausted ?? false;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.IsMonthlyExhausted = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsManualExhausted
        {
            get => _packageOverview?.IsManualExhausted ?? false;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.IsManualExhausted = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsOutOfShortMessages
        {
            get => _packageOverview?.IsOutOfShortMessages ?? false;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.IsOutOfShortMessages = value;
                    OnPropertyChanged();
                }
            }
        }

        public System.DateTime? LastUsedDate
        {
            get => _packageOverview?.LastUsedDate;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.LastUsedDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public System.DateTime? NextMonthlyRenewalDate
        {
            get => _packageOverview?.NextMonthlyRenewalDate;
            set
            {
                if (_packageOverview != null)
                {
                    _packageOverview.NextMonthlyRenewalDate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Reads the nested ManualPackage, so it is null when either the overview or its manual
        /// package is missing; a set is dropped in both cases.
        /// </summary>
        public System.DateTime? ManualPackageExpiration
        {
            get => _packageOverview?.ManualPackage?.Expiration;
            set
            {
                if (_packageOverview?.ManualPackage != null)
                {
                    _packageOverview.ManualPackage.Expiration = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Notifies only on an actual change; UpdatePackageOverview never touches it.
        /// </summary>
        public bool ShowPackageOrdering
        {
            get => _showPackageOrdering;
            set
            {
                if (_showPackageOrdering != value)
                {
                    _showPackageOrdering = value;
                    OnPropertyChanged();
                }
            }
        }

        // Button-Visibility basierend auf Package-Status
        public bool ManualInUseButton => IsMonthlyExhausted && !IsManualExhausted;
        /// <summary>
        /// Covers both button flags. Monthly exhausted with manual not exhausted gives in-use true
        /// and active false. Neither exhausted gives in-use false and active true, which is also
        /// the state before any load because both flags default to false. Manual exhausted makes
        /// both false.
        /// </summary>
        public bool ManualActiveButton => !IsManualExhausted && !IsMonthlyExhausted;

        #endregion

        #region Commands

        public RelayCommand OrderManualPackageCommand { get; }

        #endregion

        #region Command Methods

        /// <summary>
        /// Ignores the command parameter; the result depends only on whether the loaded overview
        /// reports a manual package.
        /// </summary>
        private bool CanOrderManualPackage(object? parameter)
        {
            return !HasManualPackage;
        }

        private async void OrderManualPackageAsync(object? parameter)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each call builds its own connection and disposes it when the block ends. Any exception
        /// reaches the caller, and _packageOverview stays unchanged if either request fails.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                using Connection connection = new Connection(null,null,null,null);
                System.Guid userId = await connection.GetCurrentUserId();
                // After ConfigureAwait(false) the rest of the method may run on a thread-pool
                // thread instead of the caller's context. That includes UpdatePackageOverview and
                // its PropertyChanged events.
                PackageOverviewDto packageOverview = await connection.GetPackageOverview(userId.ToString()).ConfigureAwait(false);
                UpdatePackageOverview(packageOverview);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Zeigt den PackageProductDialog an
        /// </summary>
        /// <returns>True wenn ein Paket erfolgreich bestellt wurde</returns>
         public async Task<bool> ShowShortMessagePackageProductDialog()
        {
            // A false result skips the reload, so the shown figures stay as they were.
            var result = await _dialogService.ShowShortMessagePackageProductDialog();
            if (result)
            {
                // If the reload throws, the caller gets that exception instead of the true result.
                await LoadDataAsync();
            }
            return result;
        }

        #endregion

        #region Private Methods

        private void UpdatePackageOverview(PackageOverviewDto packageOverview)
        {
            // Assigning the field bypasses the setters, so every read-through property and both
            // computed button properties are announced explicitly below. A property added to this
            // class that reads from the DTO must be added to that list too.
            _packageOverview = packageOverview;

                // Kommunikation der Änderungen an die UI
                OnPropertyChanged(nameof(MonthlyPackage));
                OnPropertyChanged(nameof(ManualPackage));
                OnPropertyChanged(nameof(HasManualPackage));
                OnPropertyChanged(nameof(MonthlyTotalShortMessages));
                OnPropertyChanged(nameof(MonthlyRemainingShortMessages));
                OnPropertyChanged(nameof(ManualTotalShortMessages));
                OnPropertyChanged(nameof(ManualRemainingShortMessages));
                OnPropertyChanged(nameof(TotalRemainingShortMessages));
                OnPropertyChanged(nameof(TotalAvailableShortMessages));
                OnPropertyChanged(nameof(IsMonthlyExhausted));
                OnPropertyChanged(nameof(IsManualExhausted));
                OnPropertyChanged(nameof(IsOutOfShortMessages));
                OnPropertyChanged(nameof(LastUsedDate));
                OnPropertyChanged(nameof(NextMonthlyRenewalDate));
                OnPropertyChanged(nameof(ManualPackageExpiration));
                OnPropertyChanged(nameof(ManualInUseButton));
                OnPropertyChanged(nameof(ManualActiveButton));
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// With no argument the caller's member name is used, which is how the setters above notify
        /// under their own names.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

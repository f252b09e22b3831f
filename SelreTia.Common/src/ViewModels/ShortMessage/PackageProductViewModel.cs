/*
 * Backs the package ordering dialog. On construction it starts loading the purchasable
 * short-message package options into AvailablePackages, sorted by size. It exposes an order
 * command that takes the chosen option as its parameter. OrderPackageAsync sends the order through
 * the API connection, turns every outcome into an OrderResult with a German title and message, and
 * raises PackageOrdered on success. IsOrdering disables the command while an order runs, and
 * ActivateManualPackageAsync forwards an id and confirmation code to the API.
 */
using Fenrotec.Hub.Blazor.Infrastructure.Api;
using SelreTia.Common.Extensions;
using SelreTia.Common.Helper;
using SelreTia.Common.Fenrotec.API;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SelreTia.Common.ViewModels.ShortMessage
{
    /// <summary>
    /// ViewModel für die Paket-Produktansicht
    /// </summary>
    public class PackageProductViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One connection per view model instance, shared by loading, ordering and activation.
        /// </summary>
        private readonly Connection _connection;
        private global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto? _selectedPackage;
        private bool _isOrdering;

        /// <summary>
        /// LoadPackages is called last, after AvailablePackages and the command exist, because it
        /// adds to that collection once its request completes.
        /// </summary>
        public PackageProductViewModel()
        {
            _connection = new Connection(null, null, null, null);
            // Initialisiere verfügbare Pakete von API
            this.AvailablePackages = [];

            // Initialisiere Commands
            this.OrderPackageCommand = new AsyncRelayCommand(this.OrderPackageAsync, this.CanOrderPackage);

            // Lade Pakete beim Start
            this.LoadPackages();
        }

        #region Properties

        public ObservableCollection<global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto> AvailablePackages { get; }

        public global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto? SelectedPackage
        {
            get => this._selectedPackage;
            set
            {
                if (this._selectedPackage == value)
                    return;

                this._selectedPackage = value;
                this.OnPropertyChanged();
                // Makes WPF re-query CanExecute, so buttons bound to OrderPackageCommand
                // re-evaluate CanOrderPackage when selection or ordering state changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsOrdering
        {
            get => this._isOrdering;
            set
            {
                if (this._isOrdering == value)
                    return;

                this._isOrdering = value;
                this.OnPropertyChanged();
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public ICommand OrderPackageCommand { get; }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Checks the command parameter, not SelectedPackage; a button bound without a
        /// PackageOptionDto parameter stays disabled.
        /// </summary>
        private bool CanOrderPackage(object? parameter)
        {
            return !this.IsOrdering && parameter is global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto;
        }

        public async Task<Fenrotec.API.OrderResult> OrderPackageAsync(object? parameter)
        {
            // Direct callers can pass anything; a non-package value returns a failure without
            // touching SelectedPackage or IsOrdering.
            if (parameter is not global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto package)
                return new Fenrotec.API.OrderResult() { Success = false, Message = "Ungültiges Paket", Title="Fehler"};

            this.SelectedPackage = package;
            // From here on the finally block resets IsOrdering on every path, including thrown
            // exceptions.
            this.IsOrdering = true;

            try
            {
                // Only the package size is sent; price and the other option fields are not part of
                // the request.
                var result = await _connection.OrderManualPackage(package.PackageSize);
           
                // Runs after every completed request, success or error, so IsOrdering stays true
                // at least 1.5 seconds longer than the call itself.
                await Task.Delay(1500);

                // API-level failures come back as a result flagged IsError; thrown failures are
                // handled by the catch blocks below.
                if (result.IsError)
                {
                    return new Fenrotec.API.OrderResult() { Success = false, Message = result.Error, Title = "Fehler" };
                }

                // Raised only for successful orders, before the result is returned. The ordered
                // package is reported even if the selection changed meanwhile.
                PackageOrdered?.Invoke(package);

                // TotalPrice is formatted with two decimals in the current culture; for example,
                // size 500 and price 39.9 give "Paket mit 500 SMS für 39,90 €" under a German
                // culture.
                return new Fenrotec.API.OrderResult()
                {
                    Id = result.Id,
                    Success = true,
                    Message = $"Paket mit {package.PackageSize} SMS für {package.TotalPrice:F2} € erfolgreich bestellt!",
                    Title = "Bestellung erfolgreich",
                    OrderedPackage = package
                };
            }
            catch (ApiException ex)
            {
                // The text of an ApiException comes from GetDetail; any other exception
                // contributes only its Message.
                return new Fenrotec.API.OrderResult() { Success = false, Message = "Fehler bei der Bestellung: " + ex.GetDetail(), Title = "Fehler" };
            }
            catch (Exception ex)
            {
                return new Fenrotec.API.OrderResult() { Success = false, Message = "Fehler bei der Bestellung: " + ex.Message, Title = "Fehler" };
            }
            finally
            {
                this.IsOrdering = false;
            }
        }

        /// <summary>
        /// No error handling here, so exceptions from the connection reach the caller.
        /// </summary>
        public async Task<ActivatePackageResponse> ActivateManualPackageAsync(Guid id, string confirmationCode)
        {
            return await _connection.ActivateManualPackage(id, confirmationCode);
        }

        #endregion

        #region Events

        public event Action<global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto>? PackageOrdered;

        #endregion

        #region Private Methods

        /// <summary>
        /// Started from the constructor as async void, so the list fills in later; a failed
        /// request leaves it empty instead of escaping onto the UI thread.
        /// </summary>
        private async void LoadPackages()
        {
            global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDtoPagedList packages;
            try
            {
                packages = await _connection.GetPackageOptionOverview();
            }
            catch (Exception)
            {
                return;
            }
            // A response without items leaves the collection empty, as a failed request does.
            if (packages.Items == null)
                return;

            // Sorted ascending by size, so sizes 1000, 100, 500 are added as 100, 500, 1000. Items
            // are appended without clearing, so a second run would list them twice.
            foreach (var package in packages.Items.OrderBy(p => p.PackageSize))
            {
                // Each option is copied into a new instance with these six fields; any other field
                // of the API object keeps its default value in the copy.
                this.AvailablePackages.Add(new global::Fenrotec.Hub.Blazor.Infrastructure.Api.PackageOptionDto
                {
                    PackageSize = package.PackageSize,
                    PricePerShortMessage = package.PricePerShortMessage,
                    TotalPrice = package.TotalPrice,
                    Notes = package.Notes,
                    IsPopular = package.IsPopular,
                    IsActive = package.IsActive
                });
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

/*
 * Backs a contract-termination form: it fills the customer's name and address fields, offers zip,
 * city and street autocomplete lists drawn from the ZipCityStreets singleton, and lists the
 * customer's contracts to choose from. The constructor builds the full zip/city list, the full
 * city and street lists and the provider list. After that, each address setter narrows its
 * suggestion collection by a case-insensitive substring match against the stored full list, and
 * swaps in a new collection rather than editing the old one. Update loads the customer, fills the
 * fields and rebuilds the contract list, with any preselected contract sorted first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Singletons;
using SelreTia.Common.Helper;

namespace SelreTia.Common.ViewModels
{
    public class ContractTerminationViewModel : ViewModelBase
    {
        string _customerFullNameString = "";
        public string CustomerFullNameString
        {
            get => _customerFullNameString;
            set => SetProperty(ref _customerFullNameString, value);
        }

        private ObservableCollection<ZipCity> _zipCitySuggestions;
        public ObservableCollection<ZipCity> ZipCitySuggestions
        {
            get => _zipCitySuggestions;
            set => SetProperty(ref _zipCitySuggestions, value);
        }

        public ObservableCollection<string> CitySuggestions
        {
            get => _citySuggestions;
            set => SetProperty(ref _citySuggestions, value);
        }

        public ObservableCollection<string> StreetSuggestions
        {
            get => _streetSuggestions;
            set => SetProperty(ref _streetSuggestions, value);
        }

        public ObservableCollection<ContractSelectionViewModel> ContractSelections
        {
            get => _contractSelections;
            set => SetProperty(ref _contractSelections, value);
        }

        public ObservableCollection<Provider> Providers
        {
            get => _providers;
            set => SetProperty(ref _providers, value);
        }

        public Provider SelectedProvider
        {
            get => _selectedProvider;
            set => SetProperty(ref _selectedProvider, value);
        }

        /// <summary>
        /// Setting false reloads the city and street lists for all zips before the value is stored.
        /// This runs on every false assignment, even when the value is already false; setting true
        /// narrows nothing here.
        /// </summary>
        public bool ZipSuggestionChosen
        {
            get => _zipSuggestionChosen;
            set
            {
                if (!value)
                    UpdateCitySuggestions();

                SetProperty(ref _zipSuggestionChosen, value);
            }
        }
        private readonly IContractService _contractService;
        private readonly ICustomerService _customerService;

        /// <summary>
        /// Built once in the constructor and never changed afterwards, so deleting typed characters
        /// widens the suggestions again: each filter starts from this full list.
        /// </summary>
        private List<ZipCity> _originalZipCitySuggestions;
        private string _customerZipCityString = null;
        public string CustomerZipCityString
        {
            get => _customerZipCityString;
            set
            {
                // SetProperty returns true only when the text actually changed, so assigning the
                // same text skips the rebuild. A null value leaves the previous suggestions in
                // place.
                if (SetProperty(ref _customerZipCityString, value) && _originalZipCitySuggestions != null)
                {
                    if (value != null)
                    {
                        // Matches anywhere in the zip, not only at its start: text "12" keeps both
                        // "12345" and "81245".
                        var suggestions = _originalZipCitySuggestions.Where(x => IsMatch(x.Zip, value));
                        ZipCitySuggestions = new ObservableCollection<ZipCity>(suggestions);
                    }
                }
            }
        }

        private string _providerZipCityString = null;
        public string ProviderZipCityString
        {
            get => _providerZipCityString;
            set
            {
                // Filters into the same ZipCitySuggestions collection as the customer zip, so
                // whichever of the two fields was edited last decides what the list shows.
                if (SetProperty(ref _providerZipCityString, value) && _originalZipCitySuggestions != null)
                {
                    if (value != null)
                    {
                        var suggestions = _originalZipCitySuggestions.Where(x => IsMatch(x.Zip, value));
                        ZipCitySuggestions = new ObservableCollection<ZipCity>(suggestions);
                    }
                }
            }
        }


        /// <summary>
        /// Replaced by UpdateCitySuggestions, which the constructor calls, so it holds a list
        /// before any setter runs. Its scope is either all zips or a single zip.
        /// </summary>
        private List<string> _originalCitySuggestions;
        private string _customerCityString;
        public string CustomerCityString
        {
            get => _customerCityString;
            set
            {
                if (SetProperty(ref _customerCityString, value) && _originalCitySuggestions != null)
                {
                    if (value != null)
                    {
                        var suggestions = _originalCitySuggestions.Where(x => IsMatch(x, value));
                        CitySuggestions = new ObservableCollection<string>(suggestions);
                    }
                }
            }
        }

        private List<string> _originalStreetSuggestions;
        private string _customerStreetString;
        public string CustomerStreetString
        {
            get => _customerStreetString;
            set
            {
                if (SetProperty(ref _customerStreetString, value) && _originalCitySuggestions != null)
                {
                    if (value != null)
                    {
                        // Filters the street list for the current zip scope, the same way the city
                        // setter filters cities.
                        var suggestions = _originalStreetSuggestions.Where(x => IsMatch(x, value));
                        StreetSuggestions = new ObservableCollection<string>(suggestions);
                    }
                }
            }
        }

        private string _customerStreetNoString;
        public string CustomerStreetNoString
        {
            get => _customerStreetNoString;
            set => SetProperty(ref _customerStreetNoString, value);
        }

        private ObservableCollection<string> _citySuggestions;
        private ObservableCollection<string> _streetSuggestions;
        private bool _zipSuggestionChosen;
        private ObservableCollection<Provider> _providers;
        private ObservableCollection<ContractSelectionViewModel> _contractSelections;
        private Provider _selectedProvider;

        public ContractTerminationViewModel(IContractService contractService, ICustomerService customerService)
        {
            _contractService = contractService;
            _customerService = customerService;

            // Materialized once, so later typing never queries the singleton again.
            _originalZipCitySuggestions = GetZipCities().ToList();

            _providers = new ObservableCollection<Provider>(ProviderManager.Instance.Providers);

            // Uses the ordinal, case-sensitive string.Contains, so only the exact text "O2" in the
            // company name counts. If no provider matches, SelectedProvider stays null.
            var o2 = _providers.FirstOrDefault(p => p.CompanyName.Contains("O2"));
            if (o2 != null)
            {
                SelectedProvider = o2;
            }

            UpdateCitySuggestions();
        }

        /// <summary>
        /// With zip null, gathers cities and streets across every zip. With a zip, only the entry
        /// whose key equals it, ignoring case under the current culture. Both the stored full lists
        /// and the visible collections are reset, which discards any typed filter.
        /// </summary>
        public void UpdateCitySuggestions(string? zip = null)
        {
            _originalCitySuggestions = GetCities(zip).ToList();
            _originalStreetSuggestions = GetStreets(zip).ToList();

            CitySuggestions = new ObservableCollection<string>(_originalCitySuggestions);
            StreetSuggestions = new ObservableCollection<string>(_originalStreetSuggestions);
        }

        /// <summary>
        /// An empty currentText matches every item, so clearing a field shows the whole list.
        /// </summary>
        private static bool IsMatch(string item, string currentText)
        {
            return item.Contains(currentText, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<ZipCity> GetZipCities()
        {
            // Yields one ZipCity per city of each zip, so a zip listing two cities gives two
            // pairs. Pairs are sorted by zip, then by city.
            return ZipCityStreets.Instance.ZipCode.SelectMany(x => x.Value.Cities.Select(city => new ZipCity(x.Key, city)))
                .OrderBy(z => z.Zip).ThenBy(c => c.City).ToList();
        }

        private IEnumerable<string> GetCities(string? zip = null)
        {
            // Sorting comes before Distinct. In LINQ to objects, Distinct keeps each value's first
            // occurrence in order, so the result stays sorted. A city listed under three zips
            // appears once.
            return (zip != null ? ZipCityStreets.Instance.ZipCode.Where(z => z.Key.Equals(zip, StringComparison.CurrentCultureIgnoreCase)) : ZipCityStreets.Instance.ZipCode)
                .SelectMany(x => x.Value.Cities).OrderBy(x => x).Distinct().ToList();
        }

        private IEnumerable<string> GetStreets(string? zip = null)
        {
            return (zip != null ? ZipCityStreets.Instance.ZipCode.Where(z => z.Key.Equals(zip, StringComparison.CurrentCultureIgnoreCase)) : ZipCityStreets.Instance.ZipCode)
                .SelectMany(x => x.Value.Streets).OrderBy(x => x).Distinct().ToList();
        }

        /// <summary>
        /// Returns without touching any field when the customer lookup gives null, so the form
        /// keeps whatever it showed before.
        /// </summary>
        public async Task Update(Contract contract)
        {
            var customer = await _customerService.GetCustomerByIdAsync(contract.CustomerId);
            if (null == customer)
                return;

            await Update(customer, contract);
        }

        /// <summary>
        /// Passes no contract, so no entry is marked selected.
        /// </summary>
        public async Task Update(Customer customer)
        {
            await Update(customer, null);
        }

        private async Task Update(Customer customer, Contract? contract)
        {
            // The address values go through the property setters, which narrows the zip, city and
            // street suggestions to the customer's current values.
            CustomerFullNameString = $"{customer.FirstName} {customer.LastName}";

            CustomerZipCityString = customer.Zip;
            CustomerCityString = customer.City;
            CustomerStreetString = customer.Street;
            CustomerStreetNoString = customer.StreetNo;

            var contractExtensionMonthTime = KeyValueHelper.Instance.ContractExtensionMonthTime;
            // ContractExtensionMonthTime is passed to the contract service as the extension window in months.
            // MyHandy contracts never appear in the list.
            var customerContracts = (await _contractService.GetAllContractsAsync(contractExtensionMonthTime)).Where(c => c.CustomerId == customer.Id && c.ContractType != ContractType.MyHandy).ToList();

            var contractsViewModel = new List<ContractSelectionViewModel>();
            foreach (var con in customerContracts)
            {
                // IsSelected compares mobile number or IMEI, so every entry sharing the given
                // contract's number is marked. Only the newest one survives the grouping below.
                contractsViewModel.Add(new ContractSelectionViewModel
                {
                    MobileNumber = con.MobilNumberOrImei,
                    Tariff = con.Tariff,
                    EndDate = con.EndDate,
                    ExtensionDate = con.ExtensionDate,
                    IsSelected = contract != null && contract.MobilNumberOrImei.Equals(con.MobilNumberOrImei),
                    ContractType = con.ContractType,
                });
            }

            // Keeps one entry per number, the one with the latest ExtensionDate: two entries for
            // one number whose extension dates fall in months 3 and 7 reduce to the month-7 one.
            // The selected entry then comes first (true sorts after false, reversed by the
            // descending order), and the rest follow by earliest extension date.
            var limited = contractsViewModel.GroupBy(uc => uc.MobileNumber)
               .Select(group => group.OrderByDescending(uc => uc.ExtensionDate).First())
               .OrderByDescending(uc => uc.IsSelected).ThenBy(uc => uc.ExtensionDate);

            // Replaced as a whole, so a bound list sees a single change notification rather than
            // one per item.
            ContractSelections = new ObservableCollection<ContractSelectionViewModel>(limited);
        }
    }
}

/*
 * Holds the customer list the UI shows and keeps it in step with the customer service.
 * LoadDataAsync fills an observable collection once, or again on reload, and wraps it in the
 * default collection view with FilterCustomers as its filter. Changes to the shared filter text
 * are debounced for 300 ms and then refresh the view on the captured synchronization context. The
 * edit, delete and add paths call the service first and change the local collection only when it
 * reports success, then raise a change for FilteredCustomers. Most members that read _customers
 * expect LoadDataAsync to have run, while AddCustomer loads it itself when needed.
 */
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Extensions;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Data;

namespace SelreTia.Models;

public class CustomerViewModel : INotifyPropertyChanged
{
    private bool _isLoading;
    private ObservableCollection<Customer> _customers;
    private ICollectionView _filteredCustomers;
    private readonly ICustomerService _customerService;
    private readonly IDialogService _dialogService;
    private readonly ISharedFilterText _sharedFilterText;
    /// <summary>
    /// Captured at construction so that debounced refreshes, which run in a thread-pool
    /// continuation, can be posted back to the thread that built the view model.
    /// </summary>
    private readonly SynchronizationContext _syncContext;
    /// <summary>
    /// Replaced on every filter-text change, and cancelling the previous source drops its pending
    /// refresh.
    /// </summary>
    private CancellationTokenSource _debounceToken;
    
    public ICommand EditCustomerCommand { get; }
    public ICommand DeleteCustomerCommand { get; }
    public  ICommand TerminateContractsCommand { get; }
    public event PropertyChangedEventHandler? PropertyChanged;

    public CustomerViewModel(IServiceProvider serviceProvider, IDialogService dialogService, ISharedFilterText sharedFilterText)
    {
        // A dedicated scope gives this view model its own scoped ICustomerService instance.
        var scope = serviceProvider.CreateScope();
        _customerService = scope.ServiceProvider.GetRequiredService<ICustomerService>();
        _dialogService = dialogService;
        _sharedFilterText = sharedFilterText;
        // Every change to the shared text, from any holder of the same ISharedFilterText,
        // re-raises FilterText here and schedules a refresh of this view.
        _sharedFilterText.PropertyChanged += OnSharedFilterTextChanged;
        // All three commands share one predicate, so each is enabled only when its parameter is a
        // Customer.
        EditCustomerCommand = new RelayCommand(EditCustomer, CanEditOrDeleteCustomer);
        DeleteCustomerCommand = new RelayCommand(DeleteCustomer, CanEditOrDeleteCustomer);
        TerminateContractsCommand = new RelayCommand(TerminateContracts, CanEditOrDeleteCustomer);
        
        // Capture the current synchronization context
        _syncContext = SynchronizationContext.Current;
    }

    private bool CanEditOrDeleteCustomer(object parameter)
    {
        // Allow edit and delete only if a customer is selected
        return parameter is Customer;
    }  

    /// <summary>
    /// The local copy, matched by Id and not by reference, is overwritten only after
    /// UpdateCustomerAsync returns true.
    /// </summary>
    private async void EditCustomer(object parameter)
    {
        if (parameter is Customer customer)
        {
            var updated = await _customerService.UpdateCustomerAsync(customer);
            if (updated)
            {
                // Update the local collection if the customer exists
                var existingCustomer = _customers.FirstOrDefault(c => c.Id == customer.Id);
                if (existingCustomer != null)
                {
                    existingCustomer.Title = customer.Title;
                    existingCustomer.FirstName = customer.FirstName;
                    existingCustomer.LastName = customer.LastName;
                    existingCustomer.Street = customer.Street;
                    existingCustomer.StreetNo = customer.StreetNo;
                    existingCustomer.Zip = customer.Zip;
                    existingCustomer.City = customer.City;
                    existingCustomer.Mail = customer.Mail;
                    existingCustomer.PKK = customer.PKK;
                    existingCustomer.AccountNumber = customer.AccountNumber;
                    existingCustomer.MobilNumber = customer.MobilNumber;
                    existingCustomer.PrivateNumber = customer.PrivateNumber;
                    existingCustomer.OfficeNumber = customer.OfficeNumber;
                    existingCustomer.BirthDate = customer.BirthDate;
                    existingCustomer.Note = customer.Note;
                    // UpdateDate is set locally to now rather than taken from the passed customer.
                    existingCustomer.UpdateDate = DateTime.Now;
                    // Raising FilteredCustomers makes bindings re-read the property, which still
                    // returns the same view instance.
                    OnPropertyChanged(nameof(FilteredCustomers));
                }
            }
        }
    }

    public async void DeleteCustomer(object parameter)
    {
        if (parameter is Customer customer)
        {
            // The dialog gets the name as "LastName, FirstName", e.g. "Doe, Jane", and nothing is
            // deleted unless it returns true.
            var result = await _dialogService.ShowDeleteCustomerConfirmationAsync($"{customer.LastName}, {customer.FirstName}");
            if (result)
            {
                // The service deletes by UniqueIdentifier, while the local removal below uses the
                // object itself.
                var deleted = await _customerService.DeleteCustomerAsync(customer.UniqueIdentifier);
                if (deleted)
                {
                    _customers.Remove(customer);
                    OnPropertyChanged(nameof(FilteredCustomers));
                }
            }
        }
    }

    private async void TerminateContracts(object parameter)
    {
        if(parameter is not Customer customer)
            return;
        
        // Termination is left entirely to the dialog service, and the local list is not changed
        // here.
        await _dialogService.ShowContractTerminationForCustomerAsync(customer);
        
    }

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            // No equality check is made, so setting the same value still raises PropertyChanged.
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    /// <summary>
    /// Fetches a fresh list from the service on each call and leaves the cached collection
    /// untouched.
    /// </summary>
    public async Task<List<Customer>> GetData()
    {
        var customers = await _customerService.GetAllCustomersAsync();
        return customers.ToList();
    }

    public async Task<bool> DeleteAllData()
    {
        // Only forwards to the service, so _customers and the view keep their contents until
        // LoadDataAsync(true) runs.
        return await _customerService.DeleteAllDataAsync();
    }

    public async Task LoadDataAsync(bool reload = false)
    {
            // Set before the early return too, so a cached call still toggles IsLoading to true
            // and back to false through the finally block.
            IsLoading = true;

            try
            {
                // Avoid reloading if data already exists
                if (_customers != null && !reload) return;

                // Fetch customers from the service
                var customers = await _customerService.GetAllCustomersAsync();
                // A reload replaces both the collection and its view, so the filter must be
                // attached again each time.
                _customers = new ObservableCollection<Customer>(customers);
                // GetDefaultView returns the view that bindings to this collection use, so its
                // Filter applies to every control bound to it.
                _filteredCustomers = CollectionViewSource.GetDefaultView(_customers);
                _filteredCustomers.Filter = FilterCustomers;
                
                // Notify UI about the change
                OnPropertyChanged(nameof(FilteredCustomers));
            }
            finally
            {
                IsLoading =  false;
            }
    }

    /// <summary>
    /// Imports a Latin-1 file split on ';', and a missing file gives an empty list. Columns are
    /// read by fixed index up to 16, so a line with fewer fields throws IndexOutOfRangeException,
    /// and an Id that fails int.Parse or a birth date that does not fit the exact format throws
    /// FormatException.
    /// </summary>
    public static List<Customer> GetCustomersFromCsv(string filePath)
        {
            var customers = new List<Customer>();
            if (!File.Exists(filePath))
                return customers;

            // Read all lines and parse the information, skipping the header line
            var lines = File.ReadAllLines(filePath, System.Text.Encoding.Latin1);
            // Starting at 1 skips the header row, so an empty or header-only file yields no
            // customers.
            for (var i = 1; i < lines.Length; i++)
            {
                var values = lines[i].Split(';');
                // Names are stripped of line breaks and repeated spaces and then trimmed, while
                // the other columns are stored as read.
                var customer = new Customer
                {
                    Id = int.Parse(values[0]),
                    FirstName = values[1].RemoveLineBreaks().RemoveMultipleSpaces().TrimStart().TrimEnd(),
                    LastName = values[2].RemoveLineBreaks().RemoveMultipleSpaces().TrimStart().TrimEnd(),
                    BirthDate = DateOnly.ParseExact(values[3], "dd.MM.yyyy HH:mm:ss",
                        System.Globalization.CultureInfo.InvariantCulture),
                    Street = values[15],
                    StreetNo = values[16],
                    Zip = values[12],
                    City = values[5],
                    Mail = values[6],
                    MobilNumber = values[10],
                    PrivateNumber = values[10],
                    AccountNumber = values[4],
                    PKK = values[11],
                    Title = values[13],
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };

                customers.Add(customer);
            }

            return customers;
        }

    /// <summary>
    /// Null until LoadDataAsync has run.
    /// </summary>
    public ICollectionView FilteredCustomers => _filteredCustomers;

    /// <summary>
    /// Position of the customer (matched by Id) in the filtered view; -1 when it is not shown.
    /// </summary>
    public int GetCustomerIndex(Customer customer) =>
        _filteredCustomers?.Cast<Customer>().ToList().FindIndex(c => c.Id == customer.Id) ?? -1;

    // Filter text for searching
    public string FilterText
    {
        // Reads and writes go straight to the shared object, and the change event comes from that
        // object, not from this setter.
        get => _sharedFilterText.Text;
        set => _sharedFilterText.Text = value;
    }
    /// <summary>
    /// Each change restarts a 300 ms delay. Typing "ma" and then "max" within 300 ms cancels the
    /// first delay, so only one Refresh runs, 300 ms after the last change.
    /// </summary>
    private void OnSharedFilterTextChanged(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(FilterText));

        // Cancel any previous debounce requests
        _debounceToken?.Cancel();
        _debounceToken = new CancellationTokenSource();

        // Debounce refresh for 300ms
        Task.Delay(300, _debounceToken.Token).ContinueWith(t =>
        {
            // A cancelled delay still runs the continuation with a canceled task, and this check
            // stops it there.
            if (t.IsCanceled) return;  // Skip refresh if token was canceled
            // Refresh runs FilterCustomers again over the collection, and Post sends that work to
            // the captured context.
            _syncContext.Post(_ =>
            {
                _filteredCustomers?.Refresh(); // Refresh after debounce interval
            }, null);
        });
    }

    // Filter logic based on FilterText
    private bool FilterCustomers(object obj)
    {
        // Items that are not customers are hidden.
        if (obj is not Customer customer)
            return false;

        // If the FilterText is empty, show all customers
        if (string.IsNullOrEmpty(FilterText))
            return true;
        // A customer is shown only if every space-separated tag occurs, ignoring case, in at least
        // one of the listed fields. "max berlin" shows a customer whose FirstName holds "Max" and
        // whose City holds "Berlin". Split(' ') keeps empty tags from double spaces, and an empty
        // tag matches any non-null field.
        const StringComparison stringComparison = StringComparison.OrdinalIgnoreCase;
        // Split the FilterText into individual words (tags)
        var filterTags = FilterText.Split(' ');

        // Ensure that each tag matches at least one property
        return filterTags.All(filter =>
            (customer.Note != null && customer.Note.Contains(filter, stringComparison)) ||
            (customer.FirstName != null && customer.FirstName.Contains(filter, stringComparison)) ||
            (customer.LastName != null && customer.LastName.Contains(filter, stringComparison)) ||
            (customer.Street != null && customer.Street.Contains(filter, stringComparison)) ||
            (customer.Zip != null && customer.Zip.Contains(filter, stringComparison)) ||
            (customer.City != null && customer.City.Contains(filter, stringComparison)) ||
            (customer.MobilNumber != null && customer.MobilNumber.Contains(filter, stringComparison)) ||
            (customer.Mail != null && customer.Mail.Contains(filter, stringComparison))
        );
    }
    
    // Notify UI about changes
    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    //helping methods
    public int GetCustomerIdByName(string customerName)
    {
        // Needs the exact, case-sensitive string FirstName + " " + LastName, such as "Jane Doe".
        // The first match wins among duplicates, and 0 is returned when none match.
        var customer = _customers.FirstOrDefault(c => c.FirstName + " " + c.LastName == customerName);
        return customer?.Id ?? 0;
    }

    public Customer GetCustomerById(int id)
    {
        // Returns null when no loaded customer has this Id.
        return _customers.FirstOrDefault(c => c.Id == id);
    }
    
    public async Task<Customer> GetCustomerByPhoneNumber(string phoneNumber)
    {
        // Queries the service directly instead of the local list.
        return await _customerService.GetCustomerByPhoneNumberAsync(phoneNumber);
    }

    /// <summary>
    /// Loads the list first if no view has done so yet; the customer is only added locally after
    /// the service reports success.
    /// </summary>
    public async Task AddCustomer(Customer updatedCustomer)
    {
        // Loading first ensures that _customers exists before the Id is worked out below.
        if (_customers == null)
            await LoadDataAsync();

        if (updatedCustomer.Id == 0)
        {
            // New Ids follow the local maximum: with Ids 3, 7 and 5 loaded the new Id is 8, and an
            // empty list gives 1.
            var maxId = _customers.Count == 0 ? 0 : _customers.Max(c => c.Id);
            updatedCustomer.Id = maxId + 1;
            updatedCustomer.CreateDate = DateTime.Now;
            updatedCustomer.UpdateDate = updatedCustomer.CreateDate;
        }

        // Optional text fields go from null to empty strings before storing, while names and phone
        // numbers pass unchanged.
        updatedCustomer.Title ??= "";
        updatedCustomer.Street ??= "";
        updatedCustomer.StreetNo ??= "";
        updatedCustomer.Zip ??= "";
        updatedCustomer.City ??= "";
        updatedCustomer.Mail ??= "";
        updatedCustomer.PKK ??= "";
        updatedCustomer.AccountNumber  ??= "";
        
        // Call database service to add the customer
        var result = await _customerService.AddCustomerAsync(updatedCustomer);
        // On failure nothing is added locally and no event is raised.
        if (!result.Success)
            return;
        // Add customer to local collection if successful
        _customers.Add(updatedCustomer);
        OnPropertyChanged(nameof(FilteredCustomers));
    }

    /// <summary>
    /// The local customer is changed before the service call; if the update fails, the unchanged
    /// copy takes its place in the list again.
    /// </summary>
    public async void UpdateCustomer(int id, Customer updatedCustomer)
    {
        var existingCustomer = _customers.FirstOrDefault(c => c.Id == id);
        // Nothing happens when no loaded customer has this Id.
        if (existingCustomer != null)
        {
            // The clone keeps the values from before the assignments below and serves as the
            // rollback copy.
            var previousCustomer = existingCustomer.Clone();
            existingCustomer.Title = updatedCustomer.Title ??"";
            existingCustomer.FirstName = updatedCustomer.FirstName;
            existingCustomer.LastName = updatedCustomer.LastName;
            existingCustomer.Street = updatedCustomer.Street ??"";
            existingCustomer.StreetNo = updatedCustomer.StreetNo ??"";
            existingCustomer.Zip = updatedCustomer.Zip ??"";
            existingCustomer.City = updatedCustomer.City ??"";
            existingCustomer.Mail = updatedCustomer.Mail ??"";
            existingCustomer.PKK = updatedCustomer.PKK ??"";
            existingCustomer.AccountNumber = updatedCustomer.AccountNumber ??"";
            existingCustomer.MobilNumber = updatedCustomer.MobilNumber;
            existingCustomer.PrivateNumber = updatedCustomer.PrivateNumber;
            existingCustomer.OfficeNumber = updatedCustomer.OfficeNumber;
            existingCustomer.BirthDate = updatedCustomer.BirthDate;
            existingCustomer.TradeRegisterNumber = updatedCustomer.TradeRegisterNumber;
            existingCustomer.Note = updatedCustomer.Note;
            existingCustomer.UpdateDate = DateTime.Now;
            
            var result = await _customerService.UpdateCustomerAsync(existingCustomer);
            if (!result)
            {
                // The clone takes the edited object's slot, so the list shows the old values again
                // through a Replace notification. The edited instance itself keeps the new values.
                _customers[_customers.IndexOf(existingCustomer)] = previousCustomer;
                return;
            }
            OnPropertyChanged(nameof(FilteredCustomers));
        }
    }
}

using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Helper;
using SelreTia.Common.Models;
using SelreTia.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SelreTia.Common.ViewModels;

/// <summary>
/// ViewModel for managing phone contracts, providing data loading, displaying, and extending functionality.
/// </summary>
public class ContractViewModel : INotifyPropertyChanged
{
    private string _statusText = "ABc Text";
    private bool _isLoading;
    private ObservableCollection<Contract> _contracts;
    private int? _preSelectedMonthIndex;
    private bool _isProgrammaticUpdate;
    private List<string> _selectedTypes;
    private string[] _notCountableTarifs;
    private int _dateRowIndex = 2;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private ICollectionView _filteredContracts;
    private readonly IContractService _contractService;
    private readonly IDialogService _dialogService;
    private readonly ISharedFilterText _sharedFilterText;
    private readonly SynchronizationContext _syncContext;

    // Debounce + caching
    private bool _showAllContracts;
    private CancellationTokenSource _debounceToken;
    private Dictionary<string, Contract> _latestContractByNumber;
    /// <summary>
    /// Stands in for a null MobilNumberOrImei as a dictionary key; must be the same value when
    /// building and when looking up the map.
    /// </summary>
    private const string NullNumberKey = "\x00";

    // Wo wird das INotifyPropertyChanged benötigt? Wird XAML UI dynamisch zur Laufzeit gebunden? => Ja, das ist der Fall, wenn z. B. Texte oder Datacontext-Objekte gebunden sind, dann ist das INotifyPropertyChanged erforderlich:

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand EditContractCommand { get; }
    public ICommand DeleteContractCommand { get; }
    public ICommand TerminateContractCommand { get; }
    public ICommand SendShortMessageContractCommand { get; }

    // Konstruktoren der ViewModels mit IServiceScope-Parametern verhindern die automatische Dependency Injection (DI),
    // da der DI-Container den Parameter nicht auflösen kann. Um dennoch IServiceScope im ViewModel zu verwenden,
    // sollten Sie den Scope im Details-Fenster an die ViewModels übergeben oder eine neue Scope im ViewModel erstellen.
    public ContractViewModel(IServiceProvider serviceProvider, IDialogService dialogService, ISharedFilterText sharedFilterText)
    {
        // The scope is never disposed, so the contract service lives as long as this view model.
        var scope = serviceProvider.CreateScope();
        _contractService = scope.ServiceProvider.GetRequiredService<IContractService>();
        _dialogService = dialogService;
        _sharedFilterText = sharedFilterText;

        _sharedFilterText.PropertyChanged += OnSharedFilterTextChanged;

        EditContractCommand = new RelayCommand(EditContract, CanEditOrDeleteContract);
        DeleteContractCommand = new RelayCommand(DeleteContract, CanEditOrDeleteContract);
        TerminateContractCommand = new RelayCommand(TerminateContract, CanEditOrDeleteContract);
        SendShortMessageContractCommand = new RelayCommand(SendShortMessageContract, CanEditOrDeleteContract);

        // Captured here because the debounce and collection-change handlers post back to it; the
        // view model must be created on the UI thread or Post would run the refresh elsewhere.
        _syncContext = SynchronizationContext.Current;
    }

    private bool CanEditOrDeleteContract(object parameter)
    {
        return parameter is Contract;
    }

    private async void EditContract(object parameter)
    {
        if (parameter is Contract contract)
        {
            await _contractService.UpdateContractAsync(contract);
            OnPropertyChanged(nameof(FilteredContracts));
        }
    }

    private async void DeleteContract(object parameter)
    {
        if (parameter is Contract contract)
        {
            var result = await _dialogService.ShowDeleteContractConfirmationAsync(contract.MobilNumberOrImei);
            if (result)
            {
                var success = await _contractService.DeleteContractAsync(contract.UniqueIdentifier);
                if (!success)
                    return;

                // Removal only after the service reports success; the collection change then
                // triggers a deferred refresh.
                _contracts?.Remove(contract);
                OnPropertyChanged(nameof(FilteredContracts));
            }
        }
    }

    private async void TerminateContract(object parameter)
    {
        if (parameter is not Contract contract)
            return;

        await _dialogService.ShowContractTerminationAsync(contract);
    }

    private async void SendShortMessageContract(object parameter)
    {
        if (parameter is not Contract contract)
            return;

        // A clone is passed so edits in the dialog do not change the listed contract.
        await _dialogService.ShowSendShortMessageAsync(contract.Clone(), Contracts);
    }

    public async Task<List<Contract>> GetData()
    {
        var numberOfMonths = KeyValueHelper.Instance.ContractExtensionMonthTime;
        var contracts = await _contractService.GetAllContractsAsync(numberOfMonths);
        return [.. contracts];
    }

    public async Task<bool> DeleteAllData()
    {
        return await _contractService.DeleteAllDataAsync();
    }

    /// <summary>
    /// Loads data asynchronously and updates the ViewModel.
    /// </summary>
    public async Task LoadDataAsync()
    {
        IsLoading = true;

        try
        {
            var numberOfMonths = KeyValueHelper.Instance.ContractExtensionMonthTime;
            var contracts = await _contractService.GetAllContractsAsync(numberOfMonths);
            if (_contracts != null)
            {
                _contracts.CollectionChanged -= OnContractsCollectionChanged;
            }

            // The old collection is unsubscribed first so its later changes no longer trigger
            // refreshes on this view model.
            _contracts = new ObservableCollection<Contract>(contracts);
            _latestContractByNumber = null;

            // Subscribe so sub-object replaces (ContractType, Tariff, etc.) are detected
            _contracts.CollectionChanged += OnContractsCollectionChanged;

            // Create a CollectionView to apply filtering logic
            _filteredContracts = CollectionViewSource.GetDefaultView(_contracts);
            _filteredContracts.Filter = FilterContracts;

            // Update the status bar information
            UpdateStatus();

            OnPropertyChanged(nameof(FilteredContracts));
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Gets or sets the status text displayed in the status bar.
    /// </summary>
    public string StatusText
    {
        get { return _statusText; }
        set
        {
            _statusText = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the data is currently being loaded.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    /// <summary>
    /// Gets or sets the collection of contracts.
    /// </summary>
    public ObservableCollection<Contract> Contracts
    {
        get => _contracts;
        set
        {
            if (_contracts != null)
                _contracts.CollectionChanged -= OnContractsCollectionChanged;

            _contracts = value;
            _latestContractByNumber = null;

            if (_contracts != null)
            {
                _contracts.CollectionChanged += OnContractsCollectionChanged;
                // The filtered view and the status follow the new collection, as after a load.
                _filteredContracts = CollectionViewSource.GetDefaultView(_contracts);
                _filteredContracts.Filter = FilterContracts;
                UpdateStatus();
            }

            OnPropertyChanged(nameof(Contracts));
            OnPropertyChanged(nameof(FilteredContracts));
        }
    }

    /// <summary>
    /// Gets or sets the list of available contract types.
    /// </summary>
    public List<string> AvailableTypes { get; set; }

    /// <summary>
    /// Gets or sets the list of selected contract types.
    /// </summary>
    public List<string> SelectedTypes
    {
        get => _selectedTypes;
        set
        {
            _selectedTypes = value;
            FilteredContractsRefresh();
            OnPropertyChanged(nameof(SelectedTypes));
        }
    }

    /// <summary>
    /// Gets or sets the tariffs that are not counted in the status.
    /// </summary>
    public string[] NotCountableTarifs
    {
        get => _notCountableTarifs;
        set
        {
            _notCountableTarifs = value;
            FilteredContractsRefresh();
            OnPropertyChanged(nameof(NotCountableTarifs));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether all items are selected.
    /// </summary>
    public bool? IsAllItemsSelected
    {
        get
        {
            // Returns null when items disagree, true or false when all share one value; an empty
            // list also yields null. Throws if no data has been loaded yet.
            var selectionStates = _contracts.Select(item => item.IsSelected).Distinct().ToList();
            if (selectionStates.Count != 1)
                return null;

            return selectionStates.Single();
        }

        set
        {
            if (!value.HasValue)
                return;

            SelectAll(value.Value, _contracts);
            // All items are changed before the refresh, so filter and status see the new selection
            // at once.
            OnPropertyChanged("IsAllItemsSelected");

            FilteredContractsRefresh();
        }
    }

    /// <summary>
    /// Selects all items.
    /// </summary>
    /// <param name="select">if set to <c>true</c> [select].</param>
    /// <param name="models">The models.</param>
    private static void SelectAll(bool select, IEnumerable<Contract> models)
    {
        foreach (var item in models)
        {
            item.IsSelected = select;
        }
    }

    /// <summary>
    /// Gets the filtered contracts.
    /// </summary>
    public ICollectionView FilteredContracts => _filteredContracts;

    /// <summary>
    /// Position of the contract (matched by Id) in the filtered view; -1 when it is not shown.
    /// </summary>
    public int GetContractIndex(Contract contract) =>
        _filteredContracts?.Cast<Contract>().ToList().FindIndex(c => c.Id == contract.Id) ?? -1;

    /// <summary>
    /// Names of the periods offered for preselection; the index is the value passed to
    /// UpdateDatesBasedOnMonthSelection.
    /// </summary>
    public List<string> MonthSelections { get; } =
        ["Aktueller Monat", "Vorheriger Monat", "Nächster Monat", "Übernächster Monat", "Aktuelles Quartal", "Vorheriges Quartal", "Vorvorheriges Quartal"];

    /// <summary>
    /// Gets or sets the preselected month index. Date changes made by UpdateDatesBasedOnMonthSelection
    /// itself do not clear the preselection.
    /// </summary>
    public int? PreSelectedMonthIndex
    {
        get { return _preSelectedMonthIndex; }
        set
        {
            if (_preSelectedMonthIndex == value || _isProgrammaticUpdate)
                return;

            _preSelectedMonthIndex = value;
            OnPropertyChanged(nameof(PreSelectedMonthIndex));
        }
    }

    public bool ShowAllContracts
    {
        get => _showAllContracts;
        set
        {
            if (_showAllContracts == value)
                return;

            _showAllContracts = value;
            OnPropertyChanged(nameof(ShowAllContracts));
            FilteredContractsRefresh();
        }
    }

    public int DateRowIndex
    {
        get => _dateRowIndex;
        set
        {
            if (_dateRowIndex == value)
                return;

            _dateRowIndex = value;
            OnPropertyChanged(nameof(DateRowIndex));
            FilteredContractsRefresh();
        }
    }

    public DateTime? FromDate
    {
        get => _fromDate;
        set
        {
            if (_fromDate != value)
            {
                _fromDate = value;
                OnPropertyChanged(nameof(FromDate));
                FilteredContractsRefresh();
            }
        }
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set
        {
            if (_toDate != value)
            {
                _toDate = value;
                OnPropertyChanged(nameof(ToDate));
                FilteredContractsRefresh();
            }
        }
    }

    public void UpdateDatesBasedOnMonthSelection(int? value, int dateRowIndex, bool showAllContracts)
    {
        // Ranges are whole months from the first of the month to the last day, e.g. for value 0 in
        // February of a leap year: 1 Feb to 29 Feb.
        var currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        _isProgrammaticUpdate = true;

        // These setters each trigger a refresh, and so do FromDate and ToDate below, so one call
        // can refresh up to four times.
        this.ShowAllContracts = showAllContracts;
        DateRowIndex = dateRowIndex;

        if (value is 0) // current month
        {
            FromDate = currentMonth;
            ToDate = currentMonth.AddMonths(1).AddDays(-1);
        }
        else if (value is 1) // previous month
        {
            FromDate = currentMonth.AddMonths(-1);
            ToDate = currentMonth.AddDays(-1);
        }
        else if (value is 2) // next month
        {
            FromDate = currentMonth.AddMonths(1);
            ToDate = currentMonth.AddMonths(2).AddDays(-1);
        }
        else if (value is 3) // next past month
        {
            FromDate = currentMonth.AddMonths(2);
            ToDate = currentMonth.AddMonths(3).AddDays(-1);
        }
        else if (value is 4) // current quarter
        {
            var now = DateTime.Now;
            // Quarter start month: (month-1)/3*3+1, e.g. May gives (4/3)*3+1 = 4, so April.
            var currentQuarterStart = new DateTime(now.Year, ((now.Month - 1) / 3) * 3 + 1, 1);
            FromDate = currentQuarterStart;
            ToDate = currentQuarterStart.AddMonths(3).AddDays(-1);
        }
        else if (value is 5) // previous quarter
        {
            var now = DateTime.Now;
            var currentQuarterStart = new DateTime(now.Year, ((now.Month - 1) / 3) * 3 + 1, 1);
            // AddMonths crosses years, e.g. a January quarter start gives 1 October of the
            // previous year.
            var previousQuarterStart = currentQuarterStart.AddMonths(-3);
            FromDate = previousQuarterStart;
            ToDate = previousQuarterStart.AddMonths(3).AddDays(-1);
        }
        else if (value is 6) // quarter before previous
        {
            var now = DateTime.Now;
            var currentQuarterStart = new DateTime(now.Year, ((now.Month - 1) / 3) * 3 + 1, 1);
            var quarterBeforePreviousStart = currentQuarterStart.AddMonths(-6);
            FromDate = quarterBeforePreviousStart;
            ToDate = quarterBeforePreviousStart.AddMonths(3).AddDays(-1);
        }
        _isProgrammaticUpdate = false;
    }

    public string FilterText
    {
        get => _sharedFilterText.Text;
        set => _sharedFilterText.Text = value;
    }

    // Event Handlers
    private void OnSharedFilterTextChanged(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(FilterText));

        // Debounce: Vorherigen Timer abbrechen und neuen starten
        _debounceToken?.Cancel();
        _debounceToken = new CancellationTokenSource();

        // Refresh runs only after 300 ms without a new keystroke; each change cancels the pending
        // delay. The continuation runs on a pool thread, so the refresh is posted back to the UI
        // context captured in the constructor.
        Task.Delay(300, _debounceToken.Token).ContinueWith(t =>
        {
            if (t.IsCanceled) return;
            _syncContext.Post(_ => FilteredContractsRefresh(), null);
        });
    }

    private void FilteredContractsRefresh()
    {
        if (_filteredContracts == null) return;

        // Commit open sub-object editors (ContractType combo box, TextBox edits)
        // before Refresh() to avoid ItemIndexRange crash in display name builder
        if (_filteredContracts is IEditableCollectionView editable)
        {
            if (editable.IsAddingNew) editable.CommitNew();
            if (editable.IsEditingItem) editable.CommitEdit();
        }

        _latestContractByNumber = null;
        _filteredContracts.Refresh();
        UpdateStatus();
    }

    // Methods
    private void UpdateStatus()
    {
        if (_filteredContracts == null)
        {
            StatusText = "Keine Verträge gefunden.";
            return;
        }

        var contracts = _filteredContracts.Cast<Contract>().ToList();
        // Counts mobile contracts whose tariff contains any not-countable tariff text. Throws if
        // NotCountableTarifs is still null when a Mobilfunk contract with a tariff is shown, so it
        // must be set before data is loaded.
        var notCountableCount = contracts.Count(c => c.ContractType == ContractType.Mobilfunk && !string.IsNullOrEmpty(c.Tariff) && _notCountableTarifs.Any(notCountableTarif => c.Tariff.Contains(notCountableTarif, StringComparison.CurrentCulture)));
        // Mobile count excludes the not-countable ones, e.g. 10 Mobilfunk with 3 matching gives
        // "Mobilfunk: 7 (3 nicht zählbare)".
        var mobilCount = contracts.Count(c => c.ContractType == ContractType.Mobilfunk) - notCountableCount;

        var vvlCount = contracts.Count(c => c.ContractType == ContractType.VVL);
        var dslCount = contracts.Count(c => c.ContractType == ContractType.DSL);
        var myhandyCount = contracts.Count(c => c.ContractType == ContractType.MyHandy);
        StatusText = $"Mobilfunk: {mobilCount} ({notCountableCount} nicht zählbare)\t\tVVL: {vvlCount}\t\t DSL: {dslCount}\t\tMyHandy: {myhandyCount}";
    }

    /// <summary>
    /// Determines whether the specified object should be included based on the filter criteria.
    /// </summary>
    /// <param name="obj">The object to be evaluated for filtering.</param>
    /// <returns>True if the object passes the filter criteria; otherwise, false.</returns>
    private bool FilterContracts(object obj)
    {
        if (obj is Contract contractDetails)
        {
            // Check if the string is not empty or null
            if (!string.IsNullOrEmpty(FilterText))
            {
                var contractTypeText = contractDetails.ContractType?.ToString();
                // Splitting on single spaces gives empty parts for double or trailing spaces; an
                // empty part matches any non-empty field, so it does not narrow the result. Every
                // part must match at least one field.
                var filterTexts = FilterText.Split(' ');
                if (!filterTexts.All(filter =>
                {
                    return contractDetails.Note != null && contractDetails.Note.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                           contractDetails.DeviceDescription != null && contractDetails.DeviceDescription.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                           !string.IsNullOrEmpty(contractDetails.Tariff) && contractDetails.Tariff.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                           contractDetails.ContractType != null && contractTypeText != null && contractTypeText.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                           !string.IsNullOrEmpty(contractDetails.FirstName) && contractDetails.FirstName.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                           !string.IsNullOrEmpty(contractDetails.LastName) && contractDetails.LastName.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                           !string.IsNullOrEmpty(contractDetails.MobilNumberOrImei) && contractDetails.MobilNumberOrImei.Contains(filter, StringComparison.OrdinalIgnoreCase);
                }))
                {
                    return false;
                }
            }

            // DateRowIndex picks the date the range applies to: 0 StartDate, 1 EndDate, any other
            // value ExtensionDate (the default field value 2 lands here).
            var chosenDate = DateRowIndex switch
            {
                0 => contractDetails.StartDate,
                1 => contractDetails.EndDate,
                _ => contractDetails.ExtensionDate
            };

            // Only the date part is compared, so a time of day in FromDate or ToDate has no
            // effect.
            DateOnly? from = FromDate.HasValue ? DateOnly.FromDateTime(FromDate.Value) : null;
            DateOnly? to = ToDate.HasValue ? DateOnly.FromDateTime(ToDate.Value) : null;

            // A contract without the chosen date is hidden as soon as either bound is set. Both
            // bounds are inclusive: with FromDate 1 March and ToDate 31 March, dates on 1 and 31
            // March pass.
            if (from != null && chosenDate is not null && chosenDate < from ||
                from != null && chosenDate == null)
                return false;

            if (to != null && chosenDate is not null && chosenDate > to ||
                to != null && chosenDate == null)
                return false;

            // Only show contracts that the client currently has
            if (!ShowAllContracts && contractDetails.MobilNumberOrImei != "")
            {
                // The map is built lazily on first use during a filter pass and reset to null
                // before every Refresh and on every collection change, so one pass reuses it and
                // later passes never see stale entries.
                _latestContractByNumber ??= BuildLatestContractByNumber();
                // A null number is looked up under NullNumberKey so it matches the entry
                // BuildLatestContractByNumber stored for null numbers; an empty number never
                // reaches here because the condition above skips it, so such contracts are always
                // shown.
                if (_latestContractByNumber.TryGetValue(contractDetails.MobilNumberOrImei ?? NullNumberKey, out var latest))
                {
                    // Reference comparison: only the instance picked as latest for this number
                    // passes, so two contracts with equal field values are still told apart.
                    if (latest != contractDetails)
                        return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a dictionary mapping each phone number to its most recent contract (by StartDate).
    /// </summary>
    private Dictionary<string, Contract> BuildLatestContractByNumber()
    {
        var dict = new Dictionary<string, Contract>();
        if (_contracts == null) return dict;

        foreach (var c in _contracts)
        {
            // Dictionary keys cannot be null, so contracts without a number are grouped under
            // NullNumberKey.
            var key = c.MobilNumberOrImei ?? NullNumberKey;
            // A later contract replaces the stored one only if its StartDate is strictly greater;
            // on equal dates the first one in collection order is kept. Comparer<DateOnly?> orders
            // null below any date, so a dated contract always wins over an undated one.
            if (!dict.TryGetValue(key, out var existing) ||
                Comparer<DateOnly?>.Default.Compare(c.StartDate, existing.StartDate) > 0)
            {
                dict[key] = c;
            }
        }

        return dict;
    }

    private bool _refreshAfterChangePending;

    private void OnContractsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        _latestContractByNumber = null;

        // Nicht synchron refreshen – sonst exception: "You cannot perform a data item selection operation during implicit data bind..."
        if (_refreshAfterChangePending)
            return;

        _refreshAfterChangePending = true;
        // The pending flag is cleared before refreshing, so a change raised during the refresh
        // schedules another one rather than being dropped.
        _syncContext.Post(_ =>
        {
            _refreshAfterChangePending = false;
            FilteredContractsRefresh();
        }, null);
    }

    /// <summary>
    /// Raises the PropertyChanged event to notify the view of changes to a specific property.
    /// </summary>
    /// <param name="name">The name of the property that has changed.</param>
    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public List<Contract> GetContracts()
    {
        return _filteredContracts.Cast<Contract>().ToList();
    }

    public string GetEndDateMonthDescription()
    {
        // Reads only the currently filtered rows; returns "" when none has an end date, one
        // "yyyy.MM" value when first and last fall in the same month, else "first - last".
        var endDates = GetContracts().Where(c => c.EndDate.HasValue).Select(c => c.EndDate.Value).ToList();
        if (!endDates.Any())
        {
            return "";
        }
        else
        {
            var first = endDates.Min().ToString("yyyy.MM");
            var last = endDates.Max().ToString("yyyy.MM");
            return first == last ? first : first + " - " + last;
        }
    }

    public string GetContractDateMonthDescription()
    {
        var contractDates = GetContracts().Where(c => c.ContractDate.HasValue).Select(c => c.ContractDate.Value).ToList();
        if (!contractDates.Any())
        {
            return "";
        }
        else
        {
            var first = contractDates.Min().ToString("yyyy.MM");
            var last = contractDates.Max().ToString("yyyy.MM");
            return first == last ? first : first + " - " + last;
        }
    }

    public async Task AddContract(Contract newContract, DateTime? createDate = null)
    {
        // Loads the list first if no view has done so yet, so the new Id follows the stored ones.
        if (_contracts == null)
            await LoadDataAsync();

        createDate ??= DateTime.Now;

        if (newContract.Id == 0)
        {
            // New Id is one above the highest Id in memory, e.g. 1 for an empty list, 8 if the
            // highest is 7. Only contracts loaded in this view are considered.
            var newId = _contracts.Count == 0 ? 0 : _contracts.Max(c => c.Id);
            newContract.Id = newId + 1;
            newContract.CreateDate = createDate.Value;
            newContract.UpdateDate = newContract.CreateDate;
        }

        var result = await _contractService.AddContractAsync(newContract);
        // On a failed save the contract is not added to the local list, so the view stays in step
        // with the service.
        if (!result.Success)
        {
            return;
        }
        _contracts.Add(newContract);
        OnPropertyChanged(nameof(FilteredContracts));
    }

    public List<Contract> GetContractByCustomerId(int customerId)
    {
        return _contracts.Where(c => c.CustomerId == customerId).OrderByDescending(x => x.StartDate).ToList();
    }

    public Contract GetContractByImportPdfFileName(string fileName)
    {
        return _contracts.FirstOrDefault(c => c.ImportPdfFileName == fileName);
    }

    public Contract GetContractByMobilNumberAndStartDate(string mobilNumberOrImei, DateOnly? startDate)
    {
        // Two missing start dates count as equal here; with nullable comparison this is already
        // true, so undated contracts match an undated search.
        return _contracts?.FirstOrDefault(c =>
            c.MobilNumberOrImei == mobilNumberOrImei &&
            (c.StartDate == startDate || (!c.StartDate.HasValue && !startDate.HasValue)));
    }

    public List<Contract> GetContractByCustomerIdAndStartDate(int customerId, int contractId, DateOnly? startDate)
    {
        // The contract with contractId is left out so a contract is not reported as a duplicate of
        // itself.
        return _contracts?.Where(c =>
                c.CustomerId == customerId &&
                c.Id != contractId &&
                (c.StartDate == startDate || (!c.StartDate.HasValue && !startDate.HasValue)))
            .ToList() ?? [];
    }

    public async Task<Contract> SaveContractAsync(Contract contract)
    {
        contract.UpdateDate = DateTime.Now;
        var savedContract = await _contractService.UpdateContractAsync(contract);
        if (savedContract is null)
            return null;

        // Aktualisiere den Contract-Eintrag im lokalen ObservableCollection
        var existing = _contracts?.FirstOrDefault(c => c.UniqueIdentifier == savedContract.UniqueIdentifier);
        if (existing != null)
        {
            // The existing instance is updated in place rather than replaced, so the selected row
            // and the latest-per-number identity check keep the same object.
            existing.UpdateFrom(savedContract);
            FilteredContractsRefresh();

            OnPropertyChanged(nameof(FilteredContracts));
        }
        return savedContract;
    }

    public async void UpdateContract(int id, Contract updatedContract)
    {
        var existingContract = _contracts.FirstOrDefault(c => c.Id == id);
        if (existingContract != null)
        {
            updatedContract.UpdateDate = DateTime.Now;
            var savedContract = await _contractService.UpdateContractAsync(updatedContract);
            if (savedContract is null)
                return;

            existingContract.UpdateFrom(savedContract);
            FilteredContractsRefresh();
            OnPropertyChanged(nameof(FilteredContracts));
        }
    }
}

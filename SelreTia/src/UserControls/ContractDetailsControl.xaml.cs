/*
 * Edits one contract in a WPF user control. Assigning the Contract property rebinds the
 * DataContext, refills the provision types for the contract type, reruns the duplicate check and
 * reselects the contract options. The duplicate check asks the contract view model and shows a
 * warning button. Customers are picked from a list bound to the customer view model and copied
 * into a cloned contract. The two option list boxes and the semicolon-separated ContractOptions
 * string are kept in step both ways, and a shared flag stops selection handling while the code
 * changes selections itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SelreTia.Common.Extensions;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Data;

namespace SelreTia.UserControls
{
    /// <summary>
    /// Interaction logic for ContractDetailsControl.xaml
    /// </summary>
    public partial class ContractDetailsControl : UserControl
    {
        /// <summary>
        /// OK sends the bound contract as the event argument, and Cancel sends EventArgs.Empty.
        /// Listeners decide what to do with the edited contract.
        /// </summary>
        public event EventHandler<object>? OnOK;
        public event EventHandler? OnCancel;
        
        public Array ContractTypes { get; set; }
        
        public Common.Models.ProvisionType[] OnlineschutzOptionValues { get; set; }

        public Common.Models.ProvisionType[] O2TVOptionValues { get; set; }
        
        public Common.Models.ProvisionType[] OnlineschutzPlusOptionValues { get; set; }

        public Common.Models.Contract? Contract
        {
            // Returns null while the DataContext still holds the customer view model set by the
            // constructor, so every method that checks Contract for null does nothing until a
            // contract is assigned.
            get => this.DataContext as Common.Models.Contract;
            set
            {
                // While this flag is true, ContractOptionsListBox_SelectionChanged returns at
                // once, so selection changes raised by rebinding cannot overwrite the new
                // contract's ContractOptions.
                _isUpdatingContractOptions = true;
                
                // Provision Type Values basierend auf ContractType initialisieren
                PopulateProvisionTypeValues(value?.ContractType);
                
                this.DataContext = value;
                
                _isUpdatingContractOptions = false;
                // Both run only after the DataContext holds the new contract, so they read its
                // values. UpdateContractOptionsSelection sets the flag again for its own work.
                CheckContractIfExists();
                UpdateContractOptionsSelection();
            }
        }

        public bool ShowOkCancelButtons
        {
            get => OkCancelButtonStackPanel.Visibility == Visibility.Visible;
            // Collapsed is used instead of Hidden, so the panel takes no layout space. The getter
            // reports true only for Visible.
            set => OkCancelButtonStackPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool ShowPdfButtonVisible
        {
            get => ShowPdfButton.Visibility == Visibility.Visible;
            set => ShowPdfButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Refilled in place by PopulateProvisionTypeValues rather than replaced, so bindings get
        /// Clear and Add notifications on the same instance.
        /// </summary>
        public ObservableCollection<Common.Models.ProvisionType> ProvisionTypeValues { get; set; } = new ObservableCollection<Common.Models.ProvisionType>();

        /// <summary>
        /// Key is the sales number key from the user service; value is the display text built in
        /// LoadPerformedByArrayAsync.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> PerformedByArray { get; set; } = new ObservableCollection<KeyValuePair<string, string>>();
        
        /// <summary>
        /// Taken from App statics at construction and possibly null; several handlers dereference
        /// them with ! and assume they are set.
        /// </summary>
        private readonly Models.CustomerViewModel? _customerViewModel;
        private readonly Common.ViewModels.ContractViewModel? _contractViewModel;
        private readonly IUserService? _userService;
        private SelreTia.Models.ImportContractData? importContractData = null;

        public ContractDetailsControl()
        {
            InitializeComponent();
            
            this._customerViewModel = App.CustomerViewModel;
            this._contractViewModel = App.ContractViewModel;
            this._userService = App.ServiceProvider.GetService(typeof(IUserService)) as IUserService;
            
            // Until Contract is set, the DataContext is the customer view model, so Contract
            // returns null and the duplicate check hides its button.
            this.DataContext = this._customerViewModel;
            // Every ContractType value is offered, O2TV included.
            this.ContractTypes = System.Enum.GetValues(typeof(Common.Models.ContractType));
            
            // Vertragsoptionen: Provisionsarten filtern
            OnlineschutzOptionValues = SelreTia.Common.Helper.ProvisionClassHelper.GetProvisionTypesForContractType(Common.Models.ContractType.Onlineschutz);
            O2TVOptionValues = SelreTia.Common.Helper.ProvisionClassHelper.GetProvisionTypesForContractType(Common.Models.ContractType.O2TV);
            OnlineschutzPlusOptionValues = SelreTia.Common.Helper.ProvisionClassHelper.GetProvisionTypesForContractType(Common.Models.ContractType.OnlineschutzPlus);
            
            // Kombiniere beide Arrays für Filterung
            OnlineschutzOptionValues = OnlineschutzOptionValues.Concat(OnlineschutzPlusOptionValues).ToArray();
            
            // Daten für Customerliste setzen
            CustomerStackPanel.DataContext = _customerViewModel;
            
            // Contract! only silences the null warning, so the handler receives null if no
            // contract was assigned.
            this.OkButton.Click += (s, e) => { OnOK?.Invoke(this, Contract!); };
            this.CancelButton.Click += (s, e) => { OnCancel?.Invoke(this, EventArgs.Empty); };
            
            // The options are applied again on Loaded because ApplySelectionToListBox needs
            // generated ListBoxItem containers, which may not exist before the control is loaded.
            this.Loaded += ContractDetailsControl_Loaded;
            
            // PerformedByArray laden
            LoadPerformedByArrayAsync();
        }
        
        /// <summary>
        /// Only does work once a contract is bound; before that, the DataContext is still the
        /// customer view model.
        /// </summary>
        private void ContractDetailsControl_Loaded(object? sender, System.Windows.RoutedEventArgs e)
        {
            // Vertragsoptionen laden, wenn Control geladen ist
            if (this.DataContext is Common.Models.Contract)
            {
                CheckContractIfExists();
                UpdateContractOptionsSelection();
            }
        }
        
        private async Task LoadPerformedByArrayAsync()
        {
            // Without a user service the list stays empty and no message is shown.
            if (_userService == null) return;
            
            try
            {
                var salesNumbers = await _userService.GetUserSalesNumbersAsync();
                // Cleared before filling so a second load does not duplicate entries.
                PerformedByArray.Clear();
                foreach (var kvp in salesNumbers)
                {
                    // Display text shows the value followed by the key in parentheses, e.g. key K1
                    // with value V gives "V (K1)", while the key stays available as the selected
                    // value.
                    PerformedByArray.Add(new KeyValuePair<string, string>(kvp.Key, $"{kvp.Value} ({kvp.Key})"));
                }
            }
            catch (Exception ex)
            {
                // The call from the constructor is not awaited, so failures surface only through
                // this message box.
                MessageBox.Show($"Die Verkäufer konnten nicht geladen werden: {ex.Message}");
            }
        }

        /// <summary>
        /// Selects the customer immediately, then repeats the scroll and selection at Background
        /// priority, after pending layout work has run.
        /// </summary>
        private void ScrollToCustomerAndSelect(Common.Models.Customer? customer)
        {
            this.CustomerListBox.ScrollIntoView(customer);
            this.CustomerListBox.SelectedItem = customer;

            // UI-Thread kurz warten und nochmal ScrollIntoView mit Index nutzen
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The index comes from the view model and is used directly on
                // CustomerListBox.Items, so both must list customers in the same order; a negative
                // index skips the second pass.
                var index = _customerViewModel!.GetCustomerIndex(customer!);
                if (index >= 0)
                {
                    this.CustomerListBox.ScrollIntoView(this.CustomerListBox.Items[index]);
                    this.CustomerListBox.SelectedIndex = index;
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Requires a bound Contract; its CustomerId is looked up in the customer view model, and
        /// nothing is selected when no customer matches.
        /// </summary>
        public void ShowCustomerStackPanel()
        {
            CustomerStackPanel.Visibility = Visibility.Visible;
            // Falls ein Customer in _contract gesetzt ist → suchen
            var customer = _customerViewModel!.GetCustomerById(Contract!.CustomerId);
            if (customer != null)
            {
                ScrollToCustomerAndSelect(customer);
            }
        }

        private async void AddCustomerButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With import data, its prepared customer control is used; otherwise a blank one is
            // used. The new customer is added only when the dialog returns true with a Customer
            // result.
            var customerControl = importContractData == null ? new CustomerDetailsControl() : importContractData.GetCustomerControl();
            var customerDialog = new UniversalDialog<CustomerDetailsControl>(customerControl, Window.GetWindow(this));
            if (customerDialog.ShowDialog() == true && customerDialog.DialogResult is Common.Models.Customer result)
            {
                await _customerViewModel!.AddCustomer(result);
            }
        }
        
        private void ShowCustomerDetailsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reads the customer from the clicked element's DataContext, so the button must sit
            // inside a customer item template; anything else returns quietly.
            if (!(sender is FrameworkElement element) || !(element.DataContext is Common.Models.Customer customer)) return;
            // The dialog edits a copy; only OK stores the changes, as the customer list does.
            var customerControl = new CustomerDetailsControl { Customer = customer.Clone() };
            var customerDialog = new UniversalDialog<CustomerDetailsControl>(customerControl, Window.GetWindow(this));
            // UpdateCustomer receives the edited copy keyed by its Id.
            if (customerDialog.ShowDialog() == true && customerDialog.DialogResult is Common.Models.Customer changedCustomer)
                _customerViewModel!.UpdateCustomer(changedCustomer.Id, changedCustomer);
        }

        /// <summary>
        /// With no selection, the names are cleared on the bound contract in place, and CustomerId
        /// keeps its old value.
        /// </summary>
        private void CustomerListBox_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var selectedCustomer = this.CustomerListBox.SelectedItem as Common.Models.Customer;

            if (selectedCustomer == null)
            {
                this.Contract!.FirstName = "";
                this.Contract!.LastName = "";
                return;
            }

            // Wichtig: neues Clone erzwingen, damit INPC greift
            var newContract = this.Contract!.Clone();
            newContract.FirstName = selectedCustomer.FirstName ?? "";
            newContract.LastName = selectedCustomer.LastName ?? "";
            newContract.CustomerId = selectedCustomer.Id;

            // Going through the Contract setter rebinds the DataContext and reruns the provision
            // type fill, the duplicate check (now possibly by customer) and the option selection
            // for the clone.
            this.Contract = newContract;
        }

        private void MobilNumberOrImeiTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Reruns the duplicate check on every text change, because the check reads the text
            // box content directly rather than the contract.
            CheckContractIfExists();
        }

        private void ContractTypeComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The duplicate check runs before the provision types are refilled for the newly
            // selected type.
            CheckContractIfExists();
            UpdateProvisionTypeValues();
        }
        
        /// <summary>
        /// Empties the list for a null type. Otherwise it adds the types the helper returns for
        /// that contract type.
        /// </summary>
        private void PopulateProvisionTypeValues(SelreTia.Common.Models.ContractType? contractType)
        {
            ProvisionTypeValues.Clear();
            
            if (contractType.HasValue)
            {
                // Provisionsarten filtern basierend auf ContractType
                var filteredProvisionTypes = SelreTia.Common.Helper.ProvisionClassHelper.GetProvisionTypesForContractType(contractType.Value);
                
                foreach (var provisionType in filteredProvisionTypes)
                {
                    ProvisionTypeValues.Add(provisionType);
                }
            }
        }

        private void UpdateProvisionTypeValues()
        {
            // The combo box selection wins; if it is not a ContractType, the bound contract's type
            // is used, and if both are missing the list ends up empty.
            var changedContractType = this.ContractTypeComboBox.SelectedItem as Common.Models.ContractType?;
            var contractType = changedContractType ?? (this.DataContext as Common.Models.Contract)?.ContractType;
            
            // Provisionsarten basierend auf Vertragstyp aktualisieren
            PopulateProvisionTypeValues(contractType);
        }

        private void DatePicker_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckContractIfExists();
        }

        private void CheckContractIfExists()
        {
            // Without a view model or a bound contract, the warning button is hidden.
            if (this._contractViewModel == null || Contract == null)
            {
                ShowContractExistsInfo(false, "", "");
                return;
            }

            // Id 0 marks a contract not yet stored.
            var isNew = Contract.Id == 0;

            // Any contract type other than O2TV is checked by mobile number or IMEI plus start
            // date, and only for new contracts that have a start date. O2TV, or a missing
            // type, falls through to the customer check below.
            if (Contract.ContractType.HasValue && Contract.ContractType != Common.Models.ContractType.O2TV)
            {
                if (isNew && Contract.StartDate.HasValue)
                {
                    // The mobile number or IMEI comes from the text box, not from the contract, so
                    // unsaved typing is checked too.
                    var existingContract = _contractViewModel.GetContractByMobilNumberAndStartDate(this.MobilNumberOrImeiTextBox.Text, Contract.StartDate);

                    if (existingContract != null)
                    {
                        var contractAlreadyExistsButtonText = "Kombinationsfehler!";
                        var contractAlreadyExistsButtonTooltip =
                            $"Mobilnummer mit Startdatum existiert bereits!!\n\nErzeugt am: {existingContract?.CreateDate:dd.MM.yyyy HH:mm:ss}";

                        ShowContractExistsInfo(true, contractAlreadyExistsButtonText, contractAlreadyExistsButtonTooltip);
                        return;
                    }
                }

                // Types other than O2TV hide the warning here and never reach the customer check,
                // even for stored contracts or missing start dates.
                ShowContractExistsInfo(false, "", "");
                return;
            }
            
            // A CustomerId of 0 means no customer is linked, so nothing is checked and the warning
            // is hidden.
            if (Contract.CustomerId != 0)
            {
                // The contract's own Id is passed along with the customer and start date; the view
                // model decides how it is used.
                var existingContracts = _contractViewModel.GetContractByCustomerIdAndStartDate(Contract.CustomerId, Contract.Id, Contract.StartDate);

                if (existingContracts.Count > 0)
                {
                    var contractAlreadyExistsButtonText = "Kombinationsfehler!";
                    var contractAlreadyExistsButtonTooltip =
                        $"Vertrag mit Startdatum existiert bereits!!!\n\nErzeugt am: {existingContracts[0].CreateDate:dd.MM.yyyy HH:mm:ss}";

                    // With several matches the tooltip has one block per contract, each repeating
                    // the total. For 3 matches, "3 Verträge…" appears three times, each with that
                    // contract's creation date.
                    if (existingContracts.Count > 1)
                    {
                        contractAlreadyExistsButtonText = "Multikombinationsfehler!";
                        contractAlreadyExistsButtonTooltip = existingContracts.Aggregate("",
                            (current, existingContract) => current + $"\n{existingContracts.Count} Verträge mit Startdatum existieren bereits\n\nErzeugt am: {existingContract.CreateDate:dd.MM.yyyy HH:mm:ss}\n");
                    }
                    
                    ShowContractExistsInfo(true, contractAlreadyExistsButtonText, contractAlreadyExistsButtonTooltip);
                    return;
                }
            }

            ShowContractExistsInfo(false, "", "");
        }

        /// <summary>
        /// Hiding only collapses the button and leaves the old text and tooltip, which are
        /// overwritten the next time it is shown.
        /// </summary>
        private void ShowContractExistsInfo(bool show, string contractAlreadyExistsButtonText = "", string contractAlreadyExistsButtonTooltip = "")
        {
            if (show)
            {
                this.ContractAlreadyExistsButton.Visibility = Visibility.Visible;
                this.ContractAlreadyExistsButton.Content = contractAlreadyExistsButtonText;
                this.ContractAlreadyExistsButton.ToolTip = contractAlreadyExistsButtonTooltip;
            }
            else
            {
                this.ContractAlreadyExistsButton.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Aktualisiert die Selektion der Vertragsoptionen in den ListBoxen basierend auf ContractOptions-String
        /// </summary>
        private void UpdateContractOptionsSelection()
        {
            if (Contract == null) return;
            
            // Set so that the IsSelected changes below do not come back through the
            // SelectionChanged handler and rewrite ContractOptions; finally clears it even if
            // applying throws.
            _isUpdatingContractOptions = true;
            
            try
            {
                // Parse ContractOptions String und erstelle HashSet der ausgewählten ProvisionTypes
                var selectedProvisionTypes = new HashSet<Common.Models.ProvisionType>();
                
                if (!string.IsNullOrWhiteSpace(Contract.ContractOptions))
                {
                    // Entries are split on ';', trimmed and empty ones dropped, then anything that
                    // is not an integer or not a defined ProvisionType is skipped. For example,
                    // "2; 5;;abc" yields 2 and 5 if both are defined.
                    var optionValues = Contract.ContractOptions.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    
                    foreach (var optionValueStr in optionValues)
                    {
                        if (int.TryParse(optionValueStr, out var optionValue) && Enum.IsDefined(typeof(Common.Models.ProvisionType), optionValue))
                        {
                            var provisionType = (Common.Models.ProvisionType)optionValue;
                            selectedProvisionTypes.Add(provisionType);
                        }
                    }
                }
                
                // Aktualisiere Selektion in beiden ListBoxen
                ApplySelectionToListBox(ContractOptionsOnlineschutzListBox, selectedProvisionTypes);
                // The same set goes to both list boxes; each box selects only the items it
                // contains, and items not in the set are deselected.
                ApplySelectionToListBox(ContractOptionsO2TVListBox, selectedProvisionTypes);
            }
            finally
            {
                _isUpdatingContractOptions = false;
            }
        }
        
        private static void ApplySelectionToListBox(System.Windows.Controls.ListBox listBox, HashSet<Common.Models.ProvisionType> selectedOptions)
        {
            // Warte bis alle Items geladen sind
            listBox.UpdateLayout();
            
            // ContainerFromItem returns null for items with no generated container, for example
            // ones not realized by virtualization, and those items keep their state.
            foreach (var item in listBox.Items)
            {
                var listBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListBoxItem;
                if (listBoxItem != null)
                {
                    // Prüfe ob das Item ausgewählt werden soll
                    listBoxItem.IsSelected = item is Common.Models.ProvisionType provisionType && selectedOptions.Contains(provisionType);
                }
            }
        }
        
        /// <summary>
        /// Shared guard between the Contract setter, UpdateContractOptionsSelection and the
        /// selection handler; while it is true, the handler ignores selection events.
        /// </summary>
        private bool _isUpdatingContractOptions = false;

        private void ContractOptionsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Verhindere Selection während automatischer Updates
            if (_isUpdatingContractOptions || Contract == null)
                return;
                
            var listBox = sender as System.Windows.Controls.ListBox;
            if (listBox == null) return;
            
            // Wurde eine Option neu ausgewählt?
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is Common.Models.ProvisionType addedProvisionType)
            {
                // Keeps each list box to one chosen option. The flag makes the nested
                // SelectionChanged events from removing the others return early. Only the first
                // added item is taken as the new choice.
                _isUpdatingContractOptions = true;
                try
                {
                    // Entferne alle anderen ausgewählten Optionen dieser ListBox
                    var otherProvisionTypes = listBox.SelectedItems.Cast<Common.Models.ProvisionType>().Where(pt => pt != addedProvisionType).ToList();
                    foreach (var toRemove in otherProvisionTypes)
                        listBox.SelectedItems.Remove(toRemove);
                }
                finally
                {
                    _isUpdatingContractOptions = false;
                }
            }

            // Collect all selected provision types from all ListBoxes (now after cleanup)
            var allSelectedProvisionTypes = ContractOptionsOnlineschutzListBox.SelectedItems.Cast<Common.Models.ProvisionType>()
                .Concat(ContractOptionsO2TVListBox.SelectedItems.Cast<Common.Models.ProvisionType>());

            // Convert enum values to string array
            var contractOptionsArray = allSelectedProvisionTypes
                .Select(opt => ((int)opt).ToString());

            // Update the Contract's ContractOptions property
            Contract.ContractOptions = string.Join(";", contractOptionsArray);
        }

        private void ShowPdfButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing when no import file name is recorded.
            if (Contract?.ImportPdfFileName == null || string.IsNullOrWhiteSpace(Contract.ImportPdfFileName))
                return;
            
            try
            {
                // The path is ImportPath, a backslash and the file name, without any further path
                // normalisation.
                var fullPath = SelreTia.Common.Helper.KeyValueHelper.Instance.ImportPath + "\\" + Contract.ImportPdfFileName;
                if (System.IO.File.Exists(fullPath))
                {
                    // UseShellExecute hands the file to the program the system associates with its
                    // extension.
                    System.Diagnostics.Process.Start(new ProcessStartInfo
                    {
                        FileName = fullPath,
                        UseShellExecute = true
                    });
                }
                else
                {
                    MessageBox.Show($"Die Datei '{Contract.ImportPdfFileName}' konnte nicht gefunden werden.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Fehler beim Öffnen der PDF: {ex.Message}");
            }
        }

        private void CalculateNetRevenueButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new SelreTia.UI.UserControls.Dialogs.VatCalculatorDialog
            {
                Owner = Window.GetWindow(this)
            };
            
            // The contract is changed only when the dialog returns true and also reports
            // IsConfirmed.
            if (dialog.ShowDialog() == true && dialog.IsConfirmed)
            {
                // Rounded to three decimals, e.g. 12.34567 becomes 12.346. Math.Round's default
                // midpoint rule rounds exact halves to the even digit.
                Contract!.NetRevenuePerMonth = Math.Round(dialog.TotalNetAmount, 3);
            }
        }
    }
}

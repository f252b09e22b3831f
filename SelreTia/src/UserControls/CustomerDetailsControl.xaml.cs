/*
 * Dialog for editing a Customer, which it holds as its DataContext. OK raises OnOK with that
 * customer and Cancel raises OnCancel, leaving the closing of the dialog to the caller. Assigning
 * Customer also refills Contracts with ContractQuick entries for that customer's Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SelreTia.Common;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;
using SelreTia.Interfaces;

namespace SelreTia.UserControls;

public partial class CustomerDetailsControl : IDialogControl
{
    #region EVENTS

    public event EventHandler<object> OnOK;
    public event EventHandler OnCancel;

    #endregion
    #region PRIVATE VARIABLES

    private readonly ContractViewModel _contractViewModel;

    #endregion
    #region PUBLIC PROPERTIES

    public ObservableCollection<ContractQuick> Contracts { get; set; }

    public Customer Customer
    {
        // Throws an InvalidCastException if DataContext holds something other than a Customer.
        get => (Customer)DataContext;
        set
        {
            DataContext = value;
            LoadContracts(value.Id);
        }
    }

    #endregion
    #region CONSTRUCTOR

    public CustomerDetailsControl()
    {
        InitializeComponent();
        _contractViewModel = App.ContractViewModel;
        Contracts = new ObservableCollection<ContractQuick>();
        // A dialog opened without a customer edits a new, empty one; callers that pass a customer
        // replace it.
        DataContext = new Customer();
        OkButton.Click += (s, e) => OnOK?.Invoke(this, Customer);
        CancelButton.Click += (s, e) => OnCancel?.Invoke(this, EventArgs.Empty);
    }

    #endregion
    #region PRIVATE METHODS

    /// <summary>
    /// Runs as async void, so the Customer setter returns before the list is filled; items appear
    /// in the view as they are added to the ObservableCollection.
    /// </summary>
    private async void LoadContracts(int customerId)
    {
        // Cleared first, so contracts of a previously set customer are dropped.
        Contracts.Clear();

        // The dialog can open before any view has loaded the contract list.
        if (_contractViewModel.Contracts is null)
            await _contractViewModel.LoadDataAsync();

        var customerContracts = _contractViewModel.GetContractByCustomerId(customerId);

        foreach (Contract contract in customerContracts)
        {
            Contracts.Add(new ContractQuick(contract));
        }
    }

    #endregion
}

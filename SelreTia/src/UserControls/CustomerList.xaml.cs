/*
 * Shows the customers from the shared App.CustomerViewModel, binding it as DataContext once the
 * control has loaded and the data is in. Adding a customer, opening one by phone number and
 * double-clicking a row each open CustomerDetailsControl on MainDialogHost and act on its OK
 * result. New customers are added and scrolled to, and existing ones are updated by Id. Cancel
 * only closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using SelreTia.Common.Models;
using SelreTia.Models;

namespace SelreTia.UserControls;

public partial class CustomerList : UserControl
{
    #region PRIVATE VARIABLES

    private readonly CustomerViewModel _customerViewModel;

    #endregion
    #region CONSTRUCTOR

    public CustomerList()
    {
        InitializeComponent();
        _customerViewModel = App.CustomerViewModel;
        Loaded += CustomerList_Loaded;
    }

    #endregion
    #region EVENT HANDLERS

    private async void CustomerList_Loaded(object sender, RoutedEventArgs e)
    {
        await _customerViewModel.LoadDataAsync(false);
        DataContext = _customerViewModel;
    }

    private void AddCustomerButton_Click(object sender, RoutedEventArgs e)
    {
        AddNewCustomer();
    }

    #endregion
    #region PUBLIC METHODS

    public void AddNewCustomer()
    {
        // Only DataContext is set, not Customer, so the dialog's contract list stays empty for a
        // new customer.
        CustomerDetailsControl customerDetailsControl = new()
        {
            DataContext = new Customer()
        };
        customerDetailsControl.OnOK += (s, e) =>
        {
            if (e is Customer newCustomer)
            {
                _customerViewModel.AddCustomer(newCustomer);
            }
            // The dialog is closed before scrolling, and scrolling happens only for a Customer
            // result.
            DialogHost.CloseDialogCommand.Execute(null, null);
            if (e is Customer customer)
            {
                ScrollToCustomer(customer);
            }
        };
        customerDetailsControl.OnCancel += (s, e) =>
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        };
        DialogHost.Show(customerDetailsControl, "MainDialogHost");
    }

    public async void OpenCustomer(string phoneNumber)
    {
        // If the lookup returns null, no dialog opens.
        Customer customer = await _customerViewModel.GetCustomerByPhoneNumber(phoneNumber);
        if (customer is not null)
        {
            CustomerDetailsControl customerDetailsControl = new()
            {
                DataContext = customer,
                Customer = customer
            };
            customerDetailsControl.OnOK += (s, e) =>
            {
                if (e is Customer updatedcustomer)
                {
                    _customerViewModel.UpdateCustomer(updatedcustomer.Id, updatedcustomer);
                }
                DialogHost.CloseDialogCommand.Execute(null, null);
            };
            customerDetailsControl.OnCancel += (s, e) =>
            {
                DialogHost.CloseDialogCommand.Execute(null, null);
            };
            DialogHost.Show(customerDetailsControl, "MainDialogHost");
        }
    }

    private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (CustomerDataGrid.SelectedItem is Customer selectedRow)
        {
            // The dialog is given the result of Clone rather than the selected row itself; changes
            // reach the view model only through UpdateCustomer on OK.
            Customer customer = selectedRow.Clone();

            CustomerDetailsControl customerDetailsControl = new()
            {
                DataContext = customer,
                Customer = customer
            };
            customerDetailsControl.OnOK += (s, e) =>
            {
                if (e is Customer updatedcustomer)
                {
                    _customerViewModel.UpdateCustomer(updatedcustomer.Id, updatedcustomer);
                }
                DialogHost.CloseDialogCommand.Execute(null, null);
            };
            customerDetailsControl.OnCancel += (s, e) =>
            {
                DialogHost.CloseDialogCommand.Execute(null, null);
            };

            DialogHost.Show(customerDetailsControl, "MainDialogHost");
        }
    }

    public void ScrollToCustomer(Customer customer)
    {
        // The first scroll targets the object directly; the queued one runs at Background
        // priority, after pending layout work such as the grid picking up a newly added row.
        CustomerDataGrid.ScrollIntoView(customer);

        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            // The index comes from the view model and is used on the grid's Items; a negative
            // index skips the second scroll.
            int index = _customerViewModel.GetCustomerIndex(customer);
            if (index >= 0)
            {
                CustomerDataGrid.ScrollIntoView(CustomerDataGrid.Items[index]);
            }
        }, System.Windows.Threading.DispatcherPriority.Background);
    }
    private void CustomerDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Makes WPF re-query CanExecute on its commands, so command-bound controls refresh their
        // enabled state for the new selection.
        CommandManager.InvalidateRequerySuggested();
    }


    #endregion
}

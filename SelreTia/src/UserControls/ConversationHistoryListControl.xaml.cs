/*
 * Lists conversation history from the shared App.ConversationHistoryViewModel, loading it when the
 * control loads and again when the update button is clicked. Each load finishes before
 * LoadContracts binds the view model as DataContext. A checkbox marks a row done and saves that
 * row, and a list box sets the view model's DoneIndex. Double-clicking a row that has a customer
 * opens that customer in the details dialog on MainDialogHost.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using SelreTia.Common.Models;
using SelreTia.Models;

namespace SelreTia.UserControls;

public partial class ConversationHistoryListControl
{
    #region PRIVATE VARIABLES

    private readonly ConversationHistoryViewModel _conversationHistoryViewModel;

    #endregion
    #region CONSTUCTOR

    public ConversationHistoryListControl()
    {
        InitializeComponent();
        _conversationHistoryViewModel = App.ConversationHistoryViewModel;
        Loaded += ConversationHistoryList_Loaded;
    }

    #endregion
    #region EVENT HANDLER

    private async void UpdateTableButton_Click(object sender, RoutedEventArgs e)
    {
        await _conversationHistoryViewModel.LoadDataAsync();
        LoadContracts();
    }


    private async void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Rows without a CustomerId are ignored, so the double-click does nothing for them.
        if (HistoryDataGrid.SelectedItem is ConversationHistory selectedRow && selectedRow.CustomerId.HasValue)
        {
            // The customer list may not have been loaded by the customer tab yet.
            await App.CustomerViewModel.LoadDataAsync(false);
            Customer customer = App.CustomerViewModel.GetCustomerById(selectedRow.CustomerId.Value);
            // Setting Customer after DataContext also makes the dialog load that customer's
            // contracts.
            CustomerDetailsControl customerDetailsControl = new()
            {
                DataContext = customer,
                Customer = customer
            };
            // OK writes the edited customer back by Id before closing; Cancel only closes, so
            // edits made in the dialog are not passed to UpdateCustomer.
            customerDetailsControl.OnOK += (s, m) =>
            {
                if (m is Customer updatedcustomer)
                {
                    App.CustomerViewModel.UpdateCustomer(updatedcustomer.Id, updatedcustomer);
                }
                DialogHost.CloseDialogCommand.Execute(null, null);
            };
            customerDetailsControl.OnCancel += (s, m) =>
            {
                DialogHost.CloseDialogCommand.Execute(null, null);
            };
            DialogHost.Show(customerDetailsControl, "MainDialogHost");
        }
    }

    private async void ConversationHistoryList_Loaded(object sender, RoutedEventArgs e)
    {
        await _conversationHistoryViewModel.LoadDataAsync();
        LoadContracts();
    }

    #endregion
    #region PUBLIC METHODS

    public void LoadContracts()
    {
        DataContext = _conversationHistoryViewModel;
    }

    #endregion
    #region PRIVATE METHODS

    private void DoneListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged can fire during InitializeComponent, which runs before the constructor
        // assigns the view model field.
        if (_conversationHistoryViewModel is null) return;
        int selectedIndex = DoneListBox.SelectedIndex;
        _conversationHistoryViewModel.DoneIndex = selectedIndex;
    }


    private async void DoneCheckBox_Click(object sender, RoutedEventArgs e)
    {
        // The checkbox's DataContext is the row it sits in; other senders are ignored.
        if (sender is CheckBox { DataContext: ConversationHistory conversationHistory } checkBox)
        {
            await _conversationHistoryViewModel.UpdateConversationHistoryAsync(conversationHistory);
        }
    }


    #endregion
}

/*
 * Code-behind for the send-short-message window, driven by a SendShortMessageViewModel. Assigning
 * the ViewModel dependency property makes it the DataContext through its change callback, which
 * replaces the constructor's temporary DataContext. Choosing a contract from outside, or a
 * recipient in the combo box, writes the recipient into the view model. The credit package button
 * loads the package overview view model that the embedded overview control received in the
 * constructor, then shows the overlay. A mouse-up on the overlay hides it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels.ShortMessage;

namespace SelreTia.UI.UserControls.ShortMessageControls;

public partial class SendShortMessageDialog
{
    public static readonly System.Windows.DependencyProperty ViewModelProperty =
        DependencyProperty.Register(
            nameof(ViewModel),
            typeof(SendShortMessageViewModel),
            typeof(SendShortMessageDialog),
            new PropertyMetadata(null, OnViewModelChanged));

    public SendShortMessageViewModel ViewModel
    {
        get => (SendShortMessageViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public PackageOverviewViewModel PackageOverviewViewModel { get; set; }

    /// <summary>
    /// Write-only entry point for preselecting a contract. It looks up the recipient by contract
    /// id. If the view model has no recipient for that id, contract selection mode is switched off.
    /// Otherwise the recipient is selected and the mode is switched on. Nothing happens while no
    /// view model is assigned.
    /// </summary>
    public Contract SelectedContract
    {
        set
        {
            if (ViewModel == null)
                return;

            var recipient = ViewModel.GetShortMessageContractRecipientByContractId(value.Id);

            if (recipient == null)
            {
                ViewModel.IsContractSelection = false;
            }
            else
            {
                ViewModel.SelectedContractRecipient = recipient;
                ViewModel.IsContractSelection = true;
            }
        }
    }

    /// <summary>
    /// Runs on every ViewModel assignment, so the window always binds to the latest view model, or
    /// to null when it is cleared.
    /// </summary>
    private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var window = (SendShortMessageDialog)d;
        window.DataContext = e.NewValue;
    }

    public SendShortMessageDialog(PackageOverviewViewModel packageOverviewViewModel)
    {
        InitializeComponent();

        ShortMessagePackageOverview.PackageOverviewViewModel = packageOverviewViewModel;
        // Binds to the window itself until ViewModel is set; OnViewModelChanged then overwrites
        // this.
        DataContext = this;
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems == null || e.AddedItems.Count == 0)
            return;

        if (e.AddedItems[0] is not ShortMessageContractRecipient selected)
            return;

        if (ViewModel == null)
            return;

        // Skips reassigning the recipient the view model already holds, so its setter is not run
        // again for an unchanged choice.
        if (ViewModel.SelectedContractRecipient != selected)
        {
            ViewModel.SelectedContractRecipient = selected;
        }
    }
    
    private void ReceiverComboBox_OnGotFocus(object sender, RoutedEventArgs e)
    {
        // Opening the list on focus shows the recipients without a separate click.
        ReceiverComboBox.IsDropDownOpen = true;
    }

    private async void ShortMessageCreditPackageButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
            return;

        try
        {
            // The loading flag is raised before the await and cleared in finally, so it is reset
            // whether loading succeeds or throws.
            ViewModel.LoadingCredits = true;
           
            await ShortMessagePackageOverview.PackageOverviewViewModel.LoadDataAsync();
            // The overlay is shown only after the data loaded; on an exception the catch reports
            // the message instead.
            ViewModel.ShowPackageOverview = true;
        }
        catch (Exception exception)
        {
            MessageBox.Show($"Fehler beim Laden der Daten: {exception.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            ViewModel.LoadingCredits = false;
        }
    }

    private void ShortMessagePackageOverlay_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel == null)
            return;

        ViewModel.ShowPackageOverview = false;
    }
}

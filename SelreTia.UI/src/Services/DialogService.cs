/*
 * Opens the application's dialogs and turns each outcome into a bool or string task for the
 * caller. Contract termination is shown inside the MaterialDesign DialogHost named
 * "MainDialogHost", and its close parameter is awaited. The other dialogs are modal WPF windows
 * opened with ShowDialog, which blocks until they close; their results are wrapped in completed
 * tasks. View models come from the injected service provider and are loaded before a dialog opens,
 * so it appears with its data in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;
using SelreTia.Common.ViewModels.ShortMessage;
using SelreTia.UI.UserControls;
using SelreTia.UI.UserControls.Dialogs;
using System.Windows;
using SelreTia.UI.UserControls.ShortMessageControls;
using Task = System.Threading.Tasks.Task;

namespace SelreTia.UI.Services;

public class DialogService : IDialogService
{
    /// <summary>
    /// GetRequiredService throws when a requested view model type isn't registered here.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public DialogService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }
    public async Task<bool> ShowContractTerminationAsync(Contract contract)
    {
        // Resolve the ViewModel from the service provider
        var viewModel = _serviceProvider.GetRequiredService<ContractTerminationViewModel>();
        
        // Create and show the dialog
        var dialog = new ContractTerminationControl();
        dialog.ViewModel = viewModel;
        // Awaited before DialogHost.Show so the control opens with the contract loaded. The host's
        // close parameter counts as saved only when it is the boolean true, so null or any other
        // object yields false.
        await viewModel.Update(contract);
        // Show the dialog and wait for the result
        // Für DialogHost.Show ist kein Window-Owner-Parameter nötig — Identifier reicht
        var result = await DialogHost.Show(dialog, "MainDialogHost");
        
        // Return true if the user saved the termination
        return result is bool b && b;
    }

    /// <summary>
    /// Combines the short message view model with the package overview view model, which is passed
    /// to the window's constructor.
    /// </summary>
    public async Task<bool> ShowSendShortMessageAsync(Contract contract, ObservableCollection<Contract> contractList)
    {
        var viewModel = _serviceProvider.GetRequiredService<SendShortMessageViewModel>();
        var packageOverviewViewModel = _serviceProvider.GetRequiredService<PackageOverviewViewModel>();
        
        var sendShortMessageDialog = new SendShortMessageDialog(packageOverviewViewModel)
        {
            ViewModel = viewModel,
            Owner = Application.Current.MainWindow
        };
        // The contract list is assigned and the recipients are awaited before SelectedContract is
        // set and the window opens.
        viewModel.ContractList = contractList;
        await LoadContractRecipientsOnceAsync(viewModel);
        
        sendShortMessageDialog.SelectedContract = contract;
        var result = sendShortMessageDialog.ShowDialog();
        
        // ShowDialog returns bool?, and a null result counts as false.
        return result ?? false;
    }

    public async Task<bool> ShowShortMessagePackageProductDialog()
    {
        var dialog = new ShortMessagePackageProductDialog
        {
            Owner = Application.Current.MainWindow
        };
        var result = dialog.ShowDialog();

        return result ?? false;
    }

    /// <summary>
    /// Awaits the view model's recipient load; ShowSendShortMessageAsync awaits this before opening
    /// its window.
    /// </summary>
    private async Task LoadContractRecipientsOnceAsync(SendShortMessageViewModel viewModel)
    {
        await viewModel.LoadContractRecipientsAsync();
    }

    public async Task<bool> ShowContractTerminationForCustomerAsync(Customer customer)
    {
        // Resolve the ViewModel from the service provider
        var viewModel = _serviceProvider.GetRequiredService<ContractTerminationViewModel>();
        
        // Create and show the dialog
        var dialog = new ContractTerminationControl();
        dialog.ViewModel = viewModel;
        // Same flow as ShowContractTerminationAsync, but uses the view model's Update overload
        // that takes a customer.
        await viewModel.Update(customer);
        // Show the dialog and wait for the result
        var result = await DialogHost.Show(dialog, "MainDialogHost");
        
        // Return true if the user saved the termination
        return result is bool b && b;
    }
    public Task<bool> ShowDeleteCustomerConfirmationAsync(string customerName)
    {
        var dialog = new DeleteCustomerDialog(customerName);
        var result = dialog.ShowDialog();
        // Both a true DialogResult and the dialog's own IsConfirmed flag are required, so closing
        // the window any other way gives false.
        return Task.FromResult(result == true && dialog.IsConfirmed);
    }

    public Task<bool> ShowDeleteContractConfirmationAsync(string contractIdentifier)
    {
        var dialog = new DeleteContractDialog(contractIdentifier);
        var result = dialog.ShowDialog();
        return Task.FromResult(result == true && dialog.IsConfirmed);
    }

    public Task<string?> ShowPromptDialogAsync(string message, string defaultValue = "")
    {
        // The default value becomes the initial PromptText, which is read back after the window
        // closes.
        var dialog = new PromptDialog { PromptText = defaultValue };
        dialog.MessageTextBlock.Text = message;
        var result = dialog.ShowDialog();
        // Null signals cancellation, while an empty string is a confirmed answer.
        return Task.FromResult(result == true && dialog.IsConfirmed ? dialog.PromptText : null);
    }

    public Task ShowMessageAsync(string title, string message)
    {
        // Blocks on a modal message box, then hands back an already completed task.
        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        return Task.CompletedTask;
    }
}

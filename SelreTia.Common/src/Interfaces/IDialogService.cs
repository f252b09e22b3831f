/*
 * Declares the dialogs that shared code can request; each returns a Task, so callers can await the
 * user's answer, mostly as a bool.
 */
using SelreTia.Common.Models;
using System.Collections.ObjectModel;

namespace SelreTia.Common.Interfaces
{
    public interface IDialogService
    {
        Task<bool> ShowContractTerminationAsync(Contract contract);
        /// <summary>
        /// Takes the selected contract together with an ObservableCollection of contracts.
        /// </summary>
        Task<bool> ShowSendShortMessageAsync(Contract contract, ObservableCollection<Contract> contractList);
        Task<bool> ShowShortMessagePackageProductDialog();
        Task<bool> ShowContractTerminationForCustomerAsync(Customer customer);
        Task<bool> ShowDeleteCustomerConfirmationAsync(string customerName);
        Task<bool> ShowDeleteContractConfirmationAsync(string contractIdentifier);
        /// <summary>
        /// When defaultValue is omitted, it is an empty string.
        /// </summary>
        Task<string> ShowPromptDialogAsync(string message, string defaultValue = "");
        Task ShowMessageAsync(string title, string message);
    }
}

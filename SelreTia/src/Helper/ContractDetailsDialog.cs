/*
 * Opens a contract editor in the main dialog host for a copy of the given contract. It returns the
 * edited contract after OK, or null after cancel. Before showing it, the customer and contract
 * lists are loaded and any customer filter is cleared. The filter is put back in a finally block
 * once the dialog closes.
 */
using MaterialDesignThemes.Wpf;
using SelreTia.UserControls;
using System.Windows.Controls;

namespace SelreTia.Helper
{
    /// <summary>
    /// Öffnet den **Vertrags-Editor** im DialogHost (ohne Tab-UI).
    /// </summary>
    public static class ContractDetailsDialog
    {
        private const string DialogIdentifier = "MainDialogHost";


        public static async Task<Common.Models.Contract?> ShowAsync(Common.Models.Contract contract)
        {
            // 1) Referenzen holen
            var customerViewModel = App.CustomerViewModel;

            // 2) Listen sicherstellen
            await customerViewModel.LoadDataAsync(false);

            // Contracts are loaded only while the list is still null, so an already loaded list is
            // reused.
            if (App.ContractViewModel.Contracts is null)
            {
                await App.ContractViewModel.LoadDataAsync();
            }

            // 3) aktuellen Filter sichern und ggf. löschen
            string previousFilter = customerViewModel.FilterText;
            if (!string.IsNullOrEmpty(previousFilter))
            {
                customerViewModel.FilterText = "";
            }

            Common.Models.Contract? savedContract = null;

            try
            {
                // The editor works on a clone, so cancelling leaves the caller's contract
                // unchanged.
                var detailsControl = new ContractDetailsControl
                {
                    Contract = contract.Clone(),
                };

                detailsControl.ShowCustomerStackPanel();
                detailsControl.ShowPdfButtonVisible = true;

                detailsControl.OnOK += (_, e) =>
                {
                    // The OK argument is cast with as, so anything that is not a Contract yields
                    // null as the result.
                    savedContract = e as Common.Models.Contract;
                    DialogHost.Close(DialogIdentifier);
                };

                detailsControl.OnCancel += (_, _) =>
                {
                    DialogHost.Close(DialogIdentifier);
                };

                await DialogHost.Show(detailsControl, DialogIdentifier);
            }
            finally
            {
                // 4) Filter wiederherstellen, falls er sich geändert hat
                if ((customerViewModel.FilterText ?? "") != (previousFilter ?? ""))
                {
                    // The comparison above treats null and empty as equal, so a null filter is not
                    // rewritten as an empty one.
                    customerViewModel.FilterText = previousFilter;
                }
            }

            return savedContract;
        }
    }
}

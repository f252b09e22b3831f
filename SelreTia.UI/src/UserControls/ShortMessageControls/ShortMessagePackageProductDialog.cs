/*
 * Dialog for ordering a short message package and confirming it with an emailed code. A successful
 * order stores the returned package id and switches from the package list to the activation grid.
 * The activation button sends that id with the typed code. On error it shows the message and
 * disables itself once the maximum number of attempts is reached. On success it closes the dialog
 * with a true DialogResult. Cancel switches back to the package list.
 */
using System.Windows;
using System.Windows.Controls;
using Fenrotec.Hub.Blazor.Infrastructure.Api;
using SelreTia.Common.Fenrotec.API;
using SelreTia.Common.ViewModels.ShortMessage;
using Visibility = System.Windows.Visibility;

namespace SelreTia.UI.UserControls.ShortMessageControls;

public partial class ShortMessagePackageProductDialog
{
    /// <summary>
    /// Stays Guid.Empty until an order succeeds; the activation handler passes it on unchecked.
    /// </summary>
    private Guid currentManualPackageId = Guid.Empty;
    
    public ShortMessagePackageProductDialog()
    {
        InitializeComponent();

        WrongActivationCodeText.Visibility = Visibility.Collapsed;
        CheckActivationCodeButton.IsEnabled = true;
        
        DataContext = new PackageProductViewModel();
    }
    
    private async void OrderButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: PackageOptionDto package })
            return;

        if (DataContext is not PackageProductViewModel vm)
            return;
        
        var result = await vm.OrderPackageAsync(package);

        if (result.Success)
        {
            currentManualPackageId = result.Id;
            // Shows only the first six characters of the id as a short reference; a default Guid
            // string begins with eight hex digits, so the substring always fits, e.g. an id
            // starting "3f2a9c1e" shows "3f2a9c".
            ConfirmationCodeTextBlock.Text = $@"Bitte geben Sie den Bestätigungscode für das SMS-Paket {package.PackageSize} (Nr. {currentManualPackageId.ToString().Substring(0, 6)}) ein.{Environment.NewLine}Der Code wurde Ihnen per E-Mail zugesandt. Prüfen Sie ggf. auch Ihren Spam-Ordner.";
            ShowActivationGrid(true);
        }
        else
        {
            MessageBox.Show(result.Message, result.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void CheckActivationCodeButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PackageProductViewModel vm)
            return;
        
        var response = await vm.ActivateManualPackageAsync(currentManualPackageId, ConfirmationCodeTextBox.Text);

        if (response.IsError)
        {
            // Nothing else in this class turns the button back on, so after the limit the dialog
            // can only be cancelled or closed.
            if (response.MaxAttemptsReached)
                CheckActivationCodeButton.IsEnabled = false;
            
            WrongActivationCodeText.Visibility = Visibility.Visible;
            WrongActivationCodeText.Text = response.Error;
        }
        else
        {
            MessageBox.Show("Die Aktivierung war erfolgreich", "Aktivierung erfolgreich", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            DialogResult = true;
            Close();
        }
    }
    
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        ShowActivationGrid(false);
    }

    /// <summary>
    /// Toggles the two grids against each other, so exactly one of them is visible.
    /// </summary>
    private void ShowActivationGrid(bool show)
    {
        ActivationCodeGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        SelectionPackageGrid.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
    }
}

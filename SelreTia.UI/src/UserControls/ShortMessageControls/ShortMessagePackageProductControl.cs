/*
 * Lists package options bound to its own PackageProductViewModel. An order button reads the
 * package from its row's DataContext, records it as the selection and runs the order command.
 */
using System.Windows;
using System.Windows.Controls;
using Fenrotec.Hub.Blazor.Infrastructure.Api;
using SelreTia.Common.ViewModels.ShortMessage;

namespace SelreTia.UI.UserControls.ShortMessageControls;

public partial class ShortMessagePackageProductControl
{
    public ShortMessagePackageProductControl()
    {
        InitializeComponent();
        DataContext = new PackageProductViewModel();
    }

    private void OrderButton_Click(object sender, RoutedEventArgs e)
    {
        // Ignores clicks from anything but a button whose DataContext is a PackageOptionDto row.
        if (sender is not Button { DataContext: PackageOptionDto package })
            return;

        if (DataContext is not PackageProductViewModel vm)
            return;
        
        //Übernahme in selector
        vm.SelectedPackage = package;
        
        // The command runs only when CanExecute allows it for this package; the selection above is
        // set either way.
        if (vm.OrderPackageCommand.CanExecute(package))
            vm.OrderPackageCommand.Execute(package);
    }
}

/*
 * Shows the short message package overview. The owner assigns a PackageOverviewViewModel, as the
 * send dialog does in its constructor, and the change callback makes it the control's DataContext.
 * The order button hands over to that view model to open the package product dialog.
 */
using System.Windows;
using System.Windows.Controls;
using SelreTia.Common.ViewModels.ShortMessage;

namespace SelreTia.UI.UserControls.ShortMessageControls;

public partial class ShortMessagePackageOverviewControl
{
    /// <summary>
    /// Registered under the PackageOverviewViewModel name, which ties it to the CLR property below.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(PackageOverviewViewModel),
        typeof(PackageOverviewViewModel),
        typeof(ShortMessagePackageOverviewControl),
        new PropertyMetadata(null, OnViewModelChanged));

    public PackageOverviewViewModel PackageOverviewViewModel
    {
        get => (PackageOverviewViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ShortMessagePackageOverviewControl)d;
        control.DataContext = e.NewValue;
    }

    public ShortMessagePackageOverviewControl()
    {
        InitializeComponent();
    }

    private async void OrderManualPackageButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Until an owner assigns the view model, the click does nothing.
        if (PackageOverviewViewModel == null)
            return;

        await PackageOverviewViewModel.ShowShortMessagePackageProductDialog();
    }
}

/*
 * Shows one ContractQuick by making it the control's DataContext, so the XAML bindings read their
 * values from it.
 */
using System.Windows.Controls;
using SelreTia.Common.Models;

namespace SelreTia.UserControls;

public partial class ContractQuickViewControl : UserControl
{
    #region PUBLIC PROPERTIES

    public ContractQuick ContractQuick
    {
        get => (ContractQuick)DataContext;
        set => DataContext = value;
    }

    #endregion
    #region CONSTRUCTOR

    public ContractQuickViewControl()
    {
        InitializeComponent();
    }

    #endregion
}

using System.Windows.Controls;

namespace SelreTia.UI.UserControls;

/// <summary>
///     UserLoginControl.xaml - Interaction Logic
/// </summary>
public partial class UserLoginControl : UserControl
{
    /// <summary>
    /// Holds only a text field with no logic of its own.
    /// </summary>
    public UserLoginControl()
    {
        InitializeComponent();
    }
}

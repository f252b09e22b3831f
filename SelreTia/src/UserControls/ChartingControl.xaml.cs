/*
 * Code-behind that only loads the chart control's XAML layout and has no logic of its own.
 */
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using System.Windows.Controls;

namespace SelreTia.UserControls
{
    /// <summary>
    /// Interaction logic for ChartingControl.xaml
    /// </summary>
    public partial class ChartingControl : UserControl
    {
        public ChartingControl()
        {
            InitializeComponent();
        }
    }
}

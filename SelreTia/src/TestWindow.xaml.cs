using System.Windows;
using System.Windows.Threading;

namespace SelreTia
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            // Only initializes the XAML; the window has no logic of its own.
            InitializeComponent();
        }
    }
}

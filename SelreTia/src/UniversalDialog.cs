/*
 * Wraps a UserControl that implements IDialogControl in a resizable tool window. The control's
 * OnOK stores its payload and closes the window with true, and OnCancel closes it with false.
 * After the control loads, the window is sized to it and capped at 90% of the owner or of the
 * screen work area.
 */
using SelreTia.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SelreTia
{
    public class UniversalDialog<T> : Window where T : UserControl
    {
        /// <summary>
        /// Hides Window.DialogResult to carry the OK payload, which stays null after a cancel. Code
        /// that holds the dialog as a plain Window reads the base bool? instead.
        /// </summary>
        public new object? DialogResult { get; private set; }

        private T contentControl;

        // Constructor accepts a UserControl that implements IDialogControl
        public UniversalDialog(T userControl, Window? owner = null)
        {
            Title = "Dialog";
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.CanResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.WidthAndHeight;

            if (owner is not null)
            {
                Owner = owner;
            }

            // Store and set the dynamic content control
            contentControl = userControl;
            Content = contentControl;

            MinWidth = 200;
            MinHeight = 100;

            // If it's IDialogControl, subscribe to events
            if (contentControl is IDialogControl dialogControl)
            {
                dialogControl.OnOK += (sender, result) =>
                {
                    // The payload is stored before the base result is set, so it is in place when
                    // ShowDialog returns.
                    DialogResult = result;
                    base.DialogResult = true;
                    Close();
                };

                dialogControl.OnCancel += (sender, e) =>
                {
                    base.DialogResult = false;
                    Close();
                };
            }
            else
            {
                // Any other control makes the constructor fail, so a dialog without OK and Cancel
                // handling is never built.
                throw new ArgumentException("UserControl must implement IDialogControl", nameof(userControl));
            }

            // Sizing waits for Loaded because ActualWidth and ActualHeight are still zero before
            // layout.
            contentControl.Loaded += ContentControl_Loaded;
        }

        private void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // UserControl'un gerçek boyutlarını al
            Width = contentControl.ActualWidth+ 20;
            // Together with the width above, a 400×300 control gives a 420×340 window.
            Height = contentControl.ActualHeight + 40;

            // Owner yoksa ekran boyutlarına göre ayar yap
            if (Owner != null)
            {
                // With a 1000×800 owner the caps are 900×720. WPF lets MaxWidth and MaxHeight
                // override larger Width and Height values.
                MaxWidth = Owner.ActualWidth * 0.9;
                MaxHeight = Owner.ActualHeight * 0.9;
            }
            else
            {
                MaxWidth = SystemParameters.WorkArea.Width * 0.9;
                MaxHeight = SystemParameters.WorkArea.Height * 0.9;
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog, so the main-window fallback owner applies only when the call is
        /// made through this type.
        /// </summary>
        public new bool? ShowDialog()
        {
            // If Owner is null, set MainWindow as owner
            if (Owner == null)
            {
                Owner = Application.Current.MainWindow;
            }
            return base.ShowDialog();
        }
    }
}

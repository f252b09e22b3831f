/*
 * Typed confirmation before a deletion: the text box must hold J in either case, checked on Enter
 * or on the delete button. A match sets IsConfirmed and DialogResult true and ends ShowDialog;
 * cancel sets both false.
 */
using System.Windows;
using System.Windows.Input;

namespace SelreTia.Dialogs
{
    public partial class DeletePdfDialog : Window
    {
        public bool IsConfirmed { get; private set; }

        public DeletePdfDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            CheckConfirmation();
        }

        private void ConfirmationTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CheckConfirmation();
            }
        }

        private void CheckConfirmation()
        {
            // Only the exact letter passes after lowercasing. Empty input, whitespace or longer
            // text gets the message box, and the window stays open for another try.
            if (ConfirmationTextBox.Text.ToLower() == "j")
            {
                IsConfirmed = true;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Bitte geben Sie 'J' ein, um die Löschung zu bestätigen.");
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = false;
            DialogResult = false;
        }
    }
}

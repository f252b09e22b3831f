/*
 * Guards a deletion behind typing J, using the same flow as the contract dialog. Clicking delete
 * or pressing Enter checks the text box; a match sets IsConfirmed and closes with true, and cancel
 * closes with false.
 */
using System.Windows;
using System.Windows.Input;

namespace SelreTia.UI.UserControls.Dialogs
{
    public partial class DeleteCustomerDialog : Window
    {
        public string CustomerName { get; set; }
        public bool IsConfirmed { get; private set; }
        
        public DeleteCustomerDialog(string customerName)
        {
            InitializeComponent();
            CustomerName = customerName;
            // CustomerName is set before DataContext, so bindings read the passed name when they
            // first resolve.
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
            // No trimming is done, so only a box holding exactly "J" or "j" confirms; an empty box
            // shows the hint.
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
            // Assigning false closes a ShowDialog window and makes ShowDialog return false.
            DialogResult = false;
        }
    }
}

/*
 * A modal text prompt: OK, Enter or Cancel set IsConfirmed and DialogResult. Setting DialogResult
 * closes a window shown with ShowDialog.
 */
using System.Windows;
using Input = System.Windows.Input;

namespace SelreTia.UI.UserControls.Dialogs;

public partial class PromptDialog : Window
{
    public PromptDialog()
    {
        InitializeComponent();
        DataContext = this;
    }

    public bool IsConfirmed { get; private set; }

    public string PromptText
    {
        get => PromptTextBox.Text;
        set => PromptTextBox.Text = value;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        IsConfirmed = true;
        DialogResult = true;
    }

    private void ConfirmationTextBox_KeyDown(object sender, Input.KeyEventArgs e)
    {
        // Enter confirms the same way as OK.
        if (e.Key == Input.Key.Enter)
        {
            IsConfirmed = true;
            DialogResult = true;
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        IsConfirmed = false;
        DialogResult = false;
    }
}

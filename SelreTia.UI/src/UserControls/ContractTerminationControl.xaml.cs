/*
 * Collects a customer's name and address, up to five mobile numbers and a provider's address and
 * fax, then passes them to ContractTerminationHelper to build a PDF. The ViewModel dependency
 * property is copied into DataContext, and most handlers act only when DataContext is a
 * ContractTerminationViewModel. Zip/city auto-suggest boxes fill the city from a chosen zip and
 * move focus by hand, with Tab and Shift+Tab tracked through a shared shift flag. Mobile-number
 * boxes are built in code as grids whose first child is the TextBox, and are renumbered whenever
 * one is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelreTia.Common.Helper;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;

namespace SelreTia.UI.UserControls;

public partial class ContractTerminationControl : UserControl
{
    #region public

    /// <summary>
    /// Registers ViewModel with a null default; every change runs OnViewModelChanged.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(ContractTerminationViewModel),
            typeof(ContractTerminationControl), new PropertyMetadata(null, OnViewModelChanged));

    public ContractTerminationViewModel ViewModel
    {
        get => (ContractTerminationViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    #region ZipCity

    /// <summary>
    /// InitializeComponent must run first because AddContractTextBox uses ContractTextBoxPanel,
    /// AddButton and FindResource. When no view model is set yet, the provider update returns
    /// without changes.
    /// </summary>
    public ContractTerminationControl()
    {
        InitializeComponent();
        AddContractTextBox();
        UpdateProviderZipCityAutoSuggestBox();
    }

    #endregion

    #endregion

    #region private

    /// <summary>
    /// Sets DataContext to the new view model so XAML bindings and the DataContext type checks in
    /// the handlers see it.
    /// </summary>
    private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ContractTerminationControl)d).DataContext = e.NewValue;
    }

    private void ZipCityAutoSuggestBox_OnSuggestionChosen(object sender,
        RoutedPropertyChangedEventArgs<object> e)
    {
        // Reads the tag from the customer zip box itself, not from sender. A null tag marks the
        // event handled and changes nothing.
        var tag = CustomerZipCityAutoSuggestBox.Tag?.ToString();
        if (tag == null)
        {
            e.Handled = true;
            return;
        }

        var zipCity = ZipCity.GetZipCity(tag);
        if(DataContext is not ContractTerminationViewModel viewModel) return;

        // Refreshes city suggestions for the chosen zip, fills the city, clears the street and
        // flags that a zip was picked. Focus then moves to the city box with all its text
        // selected, so typing replaces it.
        viewModel.UpdateCitySuggestions(zipCity.Zip);

        viewModel.CustomerCityString = zipCity.City;
        viewModel.CustomerStreetString = "";
        viewModel.ZipSuggestionChosen = true;

        CustomerCityAutoSuggestBox.Focus();
        CustomerCityAutoSuggestBox.SelectionStart = 0;
        CustomerCityAutoSuggestBox.SelectionLength = CustomerCityAutoSuggestBox.Text.Length;
    }

    private void ZipCityAutoSuggestBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Any edit to the customer zip empties the city box, but only while a view model is
        // attached.
        if (DataContext is not ContractTerminationViewModel) return;
        CustomerCityAutoSuggestBox.Text = "";
    }

    private void CityAutoSuggestBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        
    }

    private void StreetAutoSuggestBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
       
    }

    private void ZipCityAutoSuggestBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void ZipCityAutoSuggestBox_OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        // Tab released in the zip box is consumed and sends focus to the city box with its text
        // selected.
        if (e.Key == Key.Tab)
        {
            e.Handled = true;
            CustomerCityAutoSuggestBox.Focus();
            CustomerCityAutoSuggestBox.SelectionStart = 0;
            CustomerCityAutoSuggestBox.SelectionLength = CustomerCityAutoSuggestBox.Text.Length;
        }
    }

    /// <summary>
    /// Shared by the city and street boxes. It is set on LeftShift key-down and cleared on
    /// LeftShift key-up, so a Tab key-up with it set counts as Shift+Tab. Right Shift does not
    /// change it.
    /// </summary>
    private bool _isLeftShiftPressed;

    /// <summary>
    /// Shift+Tab goes back to the customer zip box and Tab goes forward to the street box, each
    /// with its text selected.
    /// </summary>
    private void CityAutoSuggestBox_OnKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.LeftShift)
        {
            _isLeftShiftPressed = false;
            return;
        }

        if (e.Key == Key.Tab)
        {
            if (_isLeftShiftPressed)
            {
                CustomerZipCityAutoSuggestBox.Focus();
                CustomerZipCityAutoSuggestBox.SelectionStart = 0;
                CustomerZipCityAutoSuggestBox.SelectionLength = CustomerZipCityAutoSuggestBox.Text.Length;
                return;
            }

            CustomerStreetAutoSuggestBox.Focus();
            CustomerStreetAutoSuggestBox.SelectionStart = 0;
            CustomerStreetAutoSuggestBox.SelectionLength = CustomerStreetAutoSuggestBox.Text.Length;
        }
    }

    private void CityAutoSuggestBox_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.LeftShift)
        {
            _isLeftShiftPressed = true;
        }
    }

    private void CustomerStreetAutoSuggestBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.LeftShift)
        {
            _isLeftShiftPressed = true;
        }
    }

    /// <summary>
    /// Same pattern one field later: Shift+Tab goes back to city and Tab goes on to the
    /// street-number box.
    /// </summary>
    private void CustomerStreetAutoSuggestBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.LeftShift)
        {
            _isLeftShiftPressed = false;
            return;
        }

        if (e.Key == Key.Tab)
        {
            if (_isLeftShiftPressed)
            {
                CustomerCityAutoSuggestBox.Focus();
                CustomerCityAutoSuggestBox.SelectionStart = 0;
                CustomerCityAutoSuggestBox.SelectionLength = CustomerCityAutoSuggestBox.Text.Length;
                return;
            }

            CustomerStreetNoTextBox.Focus();
            CustomerStreetNoTextBox.SelectionStart = 0;
            CustomerStreetNoTextBox.SelectionLength = CustomerStreetNoTextBox.Text.Length;
        }
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ContractTerminationViewModel viewModel) return;
        List<string> contracts;
        // Starts with the mobile numbers of selected contracts, or an empty list when there are no
        // selections.
        if (viewModel.ContractSelections != null)
        {
            contracts = viewModel.ContractSelections
                .Where(cs => cs.IsSelected)
                .Select(s => s.MobileNumber)
                .ToList();
        }
        else
        {
            contracts = new List<string>();
        }

        for (int i = 0; i < ContractTextBoxPanel.Children.Count; i++)
        {
            var grid = ContractTextBoxPanel.Children[i] as Grid;
            if(grid == null) continue;
            // Relies on AddContractTextBox putting the TextBox at index 0 of each grid. Empty
            // boxes are skipped, and typed numbers are appended after the selected ones.
            var textBox = grid.Children[0] as TextBox;
            if (textBox?.Text.Length > 0)
            {
                contracts.Add(textBox.Text);
            }
        }

        try
        {
            // Address lines are joined with a single space, for example street "Hauptstr" and
            // number "5" give "Hauptstr 5". The current time is passed as the date.
            ContractTerminationHelper.GenerateKündigungPdf(
                "Kuendigung.pdf",
                FullNameTextBox.Text,
                CustomerStreetAutoSuggestBox.Text + " " + CustomerStreetNoTextBox.Text,
                CustomerZipCityAutoSuggestBox.Text + " " + CustomerCityAutoSuggestBox.Text,
                contracts.ToArray(),
                ProviderCompanyNameTextBox.Text,
                ProviderStreetOrDepartmentTextBox.Text,
                ProviderZipCityAutoSuggestBox.Text + " " + ProviderCityAutoSuggestBox.Text,
                ProviderFaxTextBox.Text,
                DateTime.Now);
        }
        catch (Exception exception)
        {
            // Any exception from PDF generation is shown as a warning box instead of propagating.
            MessageBox.Show(exception.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void AddContractButton_Click(object sender, RoutedEventArgs e)
    {
        AddContractTextBox();
    }

    private void AddContractTextBox()
    {
        // Caps the panel at five boxes, so further calls do nothing.
        if (ContractTextBoxPanel.Children.Count >= 5) return;
        int initVerticalMargin = 5;
        // Each row is a grid: a star-width column holds the TextBox and an auto-width column holds
        // the remove button.
        var grid = new Grid()
        {
            Margin = new Thickness(0, 0, 0, initVerticalMargin),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        // Define columns: 0 = Textbox, 1 = Push-Button
        grid.ColumnDefinitions.Add(new ColumnDefinition()
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        grid.ColumnDefinitions.Add(new ColumnDefinition()
        {
            Width = GridLength.Auto
        });

        // Textbox erstellen
        int verticalMargin = ContractTextBoxPanel.Children.Count switch
        {
            0 => initVerticalMargin,
            4 => 24,
            _ => 0
        };
        // The bottom margin depends on how many boxes exist before this one: the first gets 5, the
        // fifth gets 24 and the rest get 0.
        var textBox = new TextBox
        {
            Margin = new Thickness(0, 0, 0, verticalMargin),
            VerticalAlignment = VerticalAlignment.Center,
            Style = (Style)FindResource("MaterialDesignFloatingHintTextBox"),
        };
        
        // The number in the hint is one-based: with two boxes already present, the new one is
        // numbered 3.
        MaterialDesignThemes.Wpf.HintAssist.SetHint(textBox, 
            $"Mobilfunknummer {ContractTextBoxPanel.Children.Count + 1}");
        MaterialDesignThemes.Wpf.HintAssist.SetHelperText(textBox, 
            "Vollständige Mobilfunknummer angeben");
        // TabIndex starts at 7 for the first box, so the third box gets 9.
        textBox.TabIndex = ContractTextBoxPanel.Children.Count + 7;

        Grid.SetColumn(textBox, 0);
        grid.Children.Add(textBox);
        
        // Icon width and height in device-independent units.
        const int Size = 32;
        // Lösch-Button erstellen
        if (ContractTextBoxPanel.Children.Count > 0)
        {
            // Only boxes after the first get a remove button, so the first box can never be
            // removed.
            var removeButton = new Button
            {
                ToolTip = "Textfeld löschen",
                Style = (Style)FindResource("MaterialDesignIconButton")
            };

            var icon =  new MaterialDesignThemes.Wpf.PackIcon
            {
                Kind = MaterialDesignThemes.Wpf.PackIconKind.RemoveCircle,
                Width = Size,
                Height = Size
            };
            removeButton.Content = icon;

            // The lambda captures this row's grid, so the click removes exactly this row.
            removeButton.Click += (s, e) => RemoveTextBox(grid);

            Grid.SetColumn(removeButton, 1);
            grid.Children.Add(removeButton);
        }


        // Grid zum Panel hinzufügen
        ContractTextBoxPanel.Children.Add(grid);
        // Hides the add button once the fifth box is added.
        AddButton.Visibility = ContractTextBoxPanel.Children.Count >=5? Visibility.Collapsed: Visibility.Visible;
    }

    private void RemoveTextBox(Grid grid)
    {
        // After a removal fewer than five boxes remain, so the add button is shown again.
        ContractTextBoxPanel.Children.Remove(grid);
        AddButton.Visibility = Visibility.Visible;
        UpdateTextBoxProperties();
    }

    /// <summary>
    /// Renumbers hints and tab indexes by position. After removing box 2 of 3, the old box 3
    /// becomes "Mobilfunknummer 2" with TabIndex 8. Margins are not recalculated.
    /// </summary>
    private void UpdateTextBoxProperties()
    {
        for (int i = 0; i < ContractTextBoxPanel.Children.Count; i++)
        {
            if (ContractTextBoxPanel.Children[i] is not Grid grid || grid.Children[0] is not TextBox txtBox) continue;
            txtBox.TabIndex = i + 7;
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txtBox, $"Mobilfunknummer {i + 1}");
        }
    }

    private void ProviderZipCityAutoSuggestBox_OnSuggestionChosen(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Uses the provider zip box's tag and writes the city straight into the provider city box,
        // not through the view model.
        var tag = ProviderZipCityAutoSuggestBox.Tag?.ToString();
        if (tag == null)
        {
            e.Handled = true;
            return;
        }

        var zipCity = ZipCity.GetZipCity(tag);
        if (DataContext is not ContractTerminationViewModel viewModel) return;
        ProviderCityAutoSuggestBox.Text = zipCity.City;
    }

    private void ProviderZipCityAutoSuggestBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        
    }

    private void ProviderZipCityAutoSuggestBox_OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
      
    }

    private void ProviderComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateProviderZipCityAutoSuggestBox();
    }

    /// <summary>
    /// Called from the constructor and on provider selection. It copies SelectedProvider's zip into
    /// the view model and its city, street or department and fax directly into the text boxes.
    /// </summary>
    private void UpdateProviderZipCityAutoSuggestBox()

    {
        if (DataContext is not ContractTerminationViewModel viewModel) return;
        viewModel.ProviderZipCityString = viewModel.SelectedProvider.Zip;
        ProviderCityAutoSuggestBox.Text = viewModel.SelectedProvider.City;
        ProviderStreetOrDepartmentTextBox.Text = viewModel.SelectedProvider.StreetOrDepartment;
        ProviderFaxTextBox.Text = viewModel.SelectedProvider.Fax;
    }

    #endregion
}

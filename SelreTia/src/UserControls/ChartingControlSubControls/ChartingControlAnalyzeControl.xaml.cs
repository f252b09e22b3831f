/*
 * Lets the user pick one of the last 24 months and hands the chosen month to the shared analysis
 * view model taken from App. The combo box holds month strings in MM.yyyy form, and each selection
 * change parses that string back into a DateOnly and passes it to UpdateMonth.
 */
using SelreTia.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SelreTia.UserControls.ChartingControlSubControls;

public partial class ChartingControlAnalyzeControl : UserControl
{
    private readonly ChartAnalyzeViewModel _viewModel = null!;

    public ChartingControlAnalyzeControl()
    {
        InitializeComponent();

        // In the designer no view model is fetched and no month list is built, so _viewModel keeps
        // its null default.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        _viewModel = App.ChartAnalyzeViewModel;
        DataContext = _viewModel;

        PopulateComboBoxWithLast24Months();

        // Setting index 0 fires SelectionChanged, so the chart opens on the current month.
        ComboBoxMonths.SelectedIndex = 0;
    }

    private void PopulateComboBoxWithLast24Months()
    {
        var months = new List<string>();
        var currentDate = DateTime.Now;

        for (var i = 0; i < 24; i++)
        {
            // Items run newest first: with a current month of March, i = 2 gives January of the
            // same year and i = 23 gives April two years earlier.
            months.Add(currentDate.AddMonths(-i).ToString("MM.yyyy"));
        }

        ComboBoxMonths.ItemsSource = months;
    }

    private void ComboBoxMonths_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores any non-string item.
        if (ComboBoxMonths.SelectedItem is not string)
        {
            return;
        }

        try
        {
            // The pattern matches the one used to build the list, and with no day given the result
            // falls on the first day of the chosen month.
            var parsedDate = DateOnly.ParseExact(
                (string)ComboBoxMonths.SelectedItem,
                "MM.yyyy",
                System.Globalization.CultureInfo.InvariantCulture);

            _viewModel.UpdateMonth(parsedDate);
        }
        catch (FormatException ex)
        {
            MessageBox.Show($"Error parsing date: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

/*
 * Lets the user pick a week, month, quarter, half-year or year and passes that period's start date
 * and type to the shared targets view model through UpdatePeriod. The constructor fills the
 * pickers and preselects the current month, quarter and half-year. Only then does it set
 * _isInitialized, which gates the selection handlers so that setup and programmatic changes do not
 * trigger loads. ShiftPeriod steps the selection back or forward, and GetSelectedMonth and
 * SetSelectedMonth convert between the visible pickers and the first month of a period. The
 * remaining handlers close detail overlays, redraw charts, and open, save and reload contracts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveChartsCore.SkiaSharpView.WPF;
using SelreTia.Common.Models;
using SelreTia.Helper;
using SelreTia.Models;
namespace SelreTia.UserControls.ChartingControlSubControls;

public partial class ChartingControlTargetsControl : UserControl
{
    /// <summary>
    /// Stays null in design mode, so every use goes through a null check.
    /// </summary>
    private readonly ChartTargetsViewModel? _viewModel;
    /// <summary>
    /// False during the constructor and during ShiftPeriod's own picker updates, so
    /// selection-changed handlers do not load data in between.
    /// </summary>
    private bool _isInitialized;

    public ChartingControlTargetsControl()
    {
        InitializeComponent();

        // In the designer the control skips view model wiring and picker setup, leaving _viewModel
        // null.
        if (DesignerProperties.GetIsInDesignMode(this)) return;

        _viewModel = App.ChartTargetsViewModel;
        DataContext = _viewModel;

        // Monat Combo befuellen
        MonthComboBox.ItemsSource = Enumerable.Range(1, 12)
            .Select(m => new { Value = m, Display = new DateTime(2000, m, 1).ToString("MMMM") })
            .ToList();
        // The items are anonymous objects, so binding Display for the text and Value for the
        // selection makes SelectedValue an int month, which GetSelectedMonth reads and
        // SetSelectedMonth writes.
        MonthComboBox.DisplayMemberPath = "Display";
        MonthComboBox.SelectedValuePath = "Value";
        MonthComboBox.SelectedValue = DateTime.Now.Month;

        var currentYear = DateTime.Now.Year;
        // For current year Y the list holds Y-1 through Y+3, and ShiftPeriod refuses any step that
        // leaves this range.
        YearComboBox.ItemsSource = Enumerable.Range(currentYear - 1, 5).ToList();
        YearComboBox.SelectedItem = currentYear;

        WeekDatePicker.SelectedDate = DateTime.Today;

        // Quartal/Halbjahr-Auswahl auf das aktuelle Quartal vorbelegen
        var currentMonth = DateTime.Now.Month;
        // For example, May gives quarter index 1 and half-year index 0.
        if (currentMonth <= 3)
        {
            QuarterListBox.SelectedIndex = 0;
            HalfYearListBox.SelectedIndex = 0;
        }
        else if (currentMonth <= 6)
        {
            QuarterListBox.SelectedIndex = 1;
            HalfYearListBox.SelectedIndex = 0;
        }
        else if (currentMonth <= 9)
        {
            QuarterListBox.SelectedIndex = 2;
            HalfYearListBox.SelectedIndex = 1;
        }
        else
        {
            QuarterListBox.SelectedIndex = 3;
            HalfYearListBox.SelectedIndex = 1;
        }

        // Set only after every picker holds its default, so the selection events raised by the
        // assignments above do not load data.
        _isInitialized = true;

        // Initiale Auswahl nachdem das UI fertig gerendert wurde
        Loaded += (_, _) => MonthRadio.IsChecked = true;
    }

    private void Period_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isInitialized) LoadData();
    }

    private void PeriodType_Changed(object sender, RoutedEventArgs e)
    {
        // MonthComboBox can still be null if this handler fires while InitializeComponent is
        // building the tree.
        if (MonthComboBox == null) return;
        var isWeek = WeekRadio.IsChecked == true;
        WeekDatePicker.Visibility = isWeek ? Visibility.Visible : Visibility.Collapsed;
        WeekLabel.Visibility = isWeek ? Visibility.Visible : Visibility.Collapsed;
        // Week mode is driven by the date picker alone, so the year combo is hidden.
        YearComboBox.Visibility = isWeek ? Visibility.Collapsed : Visibility.Visible;

        if (isWeek)
        {
            MonthComboBox.Visibility = Visibility.Collapsed;
            QuarterListBox.Visibility = Visibility.Collapsed;
            HalfYearListBox.Visibility = Visibility.Collapsed;
            UpdateWeekLabel();
        }
        else if (QuarterRadio.IsChecked == true)
        {
            MonthComboBox.Visibility = Visibility.Collapsed;
            QuarterListBox.Visibility = Visibility.Visible;
            HalfYearListBox.Visibility = Visibility.Collapsed;
        }
        else if (HalfYearRadio.IsChecked == true)
        {
            MonthComboBox.Visibility = Visibility.Collapsed;
            QuarterListBox.Visibility = Visibility.Collapsed;
            HalfYearListBox.Visibility = Visibility.Visible;
        }
        else if (YearRadio.IsChecked == true)
        {
            MonthComboBox.Visibility = Visibility.Collapsed;
            QuarterListBox.Visibility = Visibility.Collapsed;
            HalfYearListBox.Visibility = Visibility.Collapsed;
        }
        else
        {
            MonthComboBox.Visibility = Visibility.Visible;
            QuarterListBox.Visibility = Visibility.Collapsed;
            HalfYearListBox.Visibility = Visibility.Collapsed;
        }

        if (_isInitialized) LoadData();
    }

    private void PreviousPeriod_Click(object sender, RoutedEventArgs e) => ShiftPeriod(-1);
    private void NextPeriod_Click(object sender, RoutedEventArgs e) => ShiftPeriod(1);

    private void LoadData_Click(object sender, RoutedEventArgs e) => LoadData();

    private void ShiftPeriod(int direction)
    {
        if (WeekRadio.IsChecked == true)
        {
            // Moves the date by seven days; WeekDatePicker_SelectedDateChanged then reloads, so
            // this path does not call LoadData itself.
            WeekDatePicker.SelectedDate = (WeekDatePicker.SelectedDate ?? DateTime.Today).AddDays(7 * direction);
            return;
        }

        if (YearComboBox.SelectedItem is not int year) return;
        var month = GetSelectedMonth();
        // Anchors on the first month of the currently shown period.
        var date = new DateOnly(year, month, 1);

        var stepMonths = direction;
        if (QuarterRadio.IsChecked == true) stepMonths *= 3;
        else if (HalfYearRadio.IsChecked == true) stepMonths *= 6;
        else if (YearRadio.IsChecked == true) stepMonths *= 12;

        var newDate = date.AddMonths(stepMonths);
        // For example, Q4 (month 10) plus 3 months gives January of the next year; if that year is
        // not in the combo list, nothing changes. The cast relies on ItemsSource being the
        // List<int> set in the constructor.
        if (!((List<int>)YearComboBox.ItemsSource).Contains(newDate.Year)) return;

        // Suppresses loads from the year and month changes so that a single LoadData runs with
        // both values already consistent.
        _isInitialized = false;
        YearComboBox.SelectedItem = newDate.Year;
        SetSelectedMonth(newDate.Month);
        _isInitialized = true;
        LoadData();
    }

    private void LoadData()
    {
        if (WeekRadio.IsChecked == true)
        {
            var selectedDate = WeekDatePicker.SelectedDate ?? DateTime.Today;
            // Normalises to the Monday of the ISO week, using the ISO week-year so that dates
            // around New Year map to the correct week.
            var monday = ISOWeek.ToDateTime(ISOWeek.GetYear(selectedDate), ISOWeek.GetWeekOfYear(selectedDate), DayOfWeek.Monday);
            _viewModel?.UpdatePeriod(DateOnly.FromDateTime(monday), BonusPeriodType.Week);
            return;
        }

        // Without a selected year nothing is loaded.
        if (YearComboBox.SelectedItem is not int year) return;

        var month = GetSelectedMonth();
        var date = new DateOnly(year, month, 1);

        SelreTia.Common.Models.BonusPeriodType periodType;
        if (QuarterRadio.IsChecked == true) periodType = SelreTia.Common.Models.BonusPeriodType.Quarter;
        else if (HalfYearRadio.IsChecked == true) periodType = SelreTia.Common.Models.BonusPeriodType.HalfYear;
        else if (YearRadio.IsChecked == true) periodType = SelreTia.Common.Models.BonusPeriodType.Year;
        else periodType = SelreTia.Common.Models.BonusPeriodType.Month;

        // Month mode is the fallback when no other radio is checked.
        _viewModel?.UpdatePeriod(date, periodType);
    }

    private int GetSelectedMonth()
    {
        // Quarter index 0-3 maps to start months 1, 4, 7, 10; half-year index 0-1 maps to 1 and 7.
        // An unselected list (index -1) counts as its first entry, like the January fallback below.
        if (QuarterRadio.IsChecked == true) return Math.Max(0, QuarterListBox.SelectedIndex) * 3 + 1;
        if (HalfYearRadio.IsChecked == true) return Math.Max(0, HalfYearListBox.SelectedIndex) * 6 + 1;
        if (YearRadio.IsChecked == true) return 1;
        return MonthComboBox.SelectedValue is int m ? m : 1;
    }

    // Klick auf den Hintergrund schliesst die Detail-Uebersicht
    private void ProvisionOverlay_Close(object sender, MouseButtonEventArgs e)
    {
        if (_viewModel != null) _viewModel.IsProvisionDetailOpen = false;
    }

    private void DeviceOverlay_Close(object sender, MouseButtonEventArgs e)
    {
        if (_viewModel != null) _viewModel.IsDeviceDetailOpen = false;
    }

    private void ContractOverlay_Close(object sender, MouseButtonEventArgs e)
    {
        if (_viewModel != null) _viewModel.IsContractDetailOpen = false;
    }

    // Die Diagramme muessen einmal nachgezeichnet werden, nachdem sie im Dialog sichtbar werden
    private void Chart_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Chart chart) return;
        // Invalidation is posted at Background priority so it runs after pending layout, and the
        // IsLoaded check skips charts that were unloaded in the meantime.
        Dispatcher.InvokeAsync(() =>
        {
            if (chart.IsLoaded) chart.CoreCanvas.Invalidate();
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    // Doppelklick auf einen Vertrag in der Uebersicht oeffnet den Vertrags-Dialog
    private async void DetailRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGrid grid) return;
        // Finds the row under the clicked element; double-clicks on headers or empty grid space
        // resolve to no row and are ignored.
        if (ItemsControl.ContainerFromElement(grid, e.OriginalSource as DependencyObject) is not DataGridRow row) return;
        if (row.Item is not IContractRow target) return;

        // Marked handled before the first await so the double-click does not go on to other
        // handlers.
        e.Handled = true;

        Contract? contract;
        try
        {
            contract = await ContractDetailsDialog.ShowAsync(target.Contract);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Der Vertrag konnte nicht geöffnet werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if (contract == null) return; // abgebrochen

        try
        {
            var saved = await App.ContractViewModel.SaveContractAsync(contract);
            // A null result from saving is reported as a failure, just like an exception.
            if (saved == null)
            {
                MessageBox.Show("Der Vertrag konnte nicht gespeichert werden.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Der Vertrag konnte nicht gespeichert werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Details close and data reload only after a successful save, so the figures include the
        // edited contract.
        _viewModel?.CloseDetails();
        LoadData();
    }

    private void SetSelectedMonth(int month)
    {
        // Inverse of GetSelectedMonth: month 7 gives quarter index 2 and half-year index 1. In
        // year mode nothing is set, because only the year combo matters there.
        if (QuarterRadio.IsChecked == true)
            QuarterListBox.SelectedIndex = (month - 1) / 3;
        else if (HalfYearRadio.IsChecked == true)
            HalfYearListBox.SelectedIndex = (month - 1) / 6;
        else if (YearRadio.IsChecked != true)
            MonthComboBox.SelectedValue = month;
    }

    private void WeekDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        // The label is refreshed even during setup, while loading stays gated by _isInitialized.
        UpdateWeekLabel();
        if (_isInitialized) LoadData();
    }

    private void UpdateWeekLabel()
    {
        var date = WeekDatePicker.SelectedDate ?? DateTime.Today;
        var week = ISOWeek.GetWeekOfYear(date);
        var monday = ISOWeek.ToDateTime(ISOWeek.GetYear(date), week, DayOfWeek.Monday);
        var sunday = monday.AddDays(6);
        // For example, KW 1 of an ISO year can start on a Monday in late December of the previous
        // calendar year.
        WeekLabel.Text = $"KW {week} (Mo. {monday:dd.MM.yyyy} - So. {sunday:dd.MM.yyyy})";
    }
}

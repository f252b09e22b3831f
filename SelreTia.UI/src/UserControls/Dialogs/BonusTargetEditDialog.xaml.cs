/*
 * Collects a bonus goal's period and, for each contract type, a target and a bonus amount, either
 * from scratch or prefilled from an existing grouped row. The parameterless constructor fills the
 * month and year pickers and builds one entry per contract type, which is bound to the grid so
 * that grid edits write straight into that list. The edit constructor runs it first, then copies
 * the row's values in and locks the period controls. The radio buttons switch which period picker
 * is visible, and saving turns the chosen type and picker index into the first day of the period.
 * After the window closes, the caller reads IsSaved, SelectedPeriodStart, SelectedPeriodType and
 * Entries.
 */
using System.Windows;
using SelreTia.Common.Models;
using SelreTia.UI.UserControls;

namespace SelreTia.UI.UserControls.Dialogs;

public partial class BonusTargetEditDialog : Window
{
    /// <summary>
    /// Fixed list with one entry per contract type; it is the grid's ItemsSource and is exposed
    /// unchanged through Entries, so values edited in the grid are what the caller receives.
    /// </summary>
    private readonly List<BonusTargetEntry> _entries;

    /// <summary>
    /// Set only on a successful save, together with DialogResult true; cancelling leaves it false.
    /// </summary>
    public bool IsSaved { get; private set; }
    public bool IsEditMode { get; private set; }
    public DateOnly SelectedPeriodStart { get; private set; }
    public BonusPeriodType SelectedPeriodType { get; private set; }
    public List<BonusTargetEntry> Entries => _entries;

    public BonusTargetEditDialog()
    {
        InitializeComponent();

        // Monat-ComboBox befüllen
        var now = DateTime.Now;
        // Each item pairs the month number (SelectedValuePath) with its localized name
        // (DisplayMemberPath); the year 2000 only serves to format the name, and any year would
        // give the same text.
        MonthComboBox.ItemsSource = Enumerable.Range(1, 12)
            .Select(m => new { Value = m, Display = new DateTime(2000, m, 1).ToString("MMMM") })
            .ToList();
        MonthComboBox.DisplayMemberPath = "Display";
        MonthComboBox.SelectedValuePath = "Value";
        MonthComboBox.SelectedValue = now.Month;

        // Jahr-ComboBox: Vorjahr bis drei Jahre voraus
        YearComboBox.ItemsSource = Enumerable.Range(now.Year - 1, 5).ToList();
        // Selecting the current year works because it is the second of the five years listed
        // (previous year through three years ahead).
        YearComboBox.SelectedItem = now.Year;

        // Alle Sparten erstellen
        _entries =
        [
            new BonusTargetEntry { ContractType = ContractType.Mobilfunk, ContractTypeName = "Mobilfunk" },
            new BonusTargetEntry { ContractType = ContractType.VVL, ContractTypeName = "VVL" },
            new BonusTargetEntry { ContractType = ContractType.DSL, ContractTypeName = "DSL" },
            new BonusTargetEntry { ContractType = ContractType.DSLVVL, ContractTypeName = "DSLVVL" },
            new BonusTargetEntry { ContractType = ContractType.Hardware, ContractTypeName = "Hardware" },
            new BonusTargetEntry { ContractType = ContractType.Versicherung, ContractTypeName = "Versicherung" },
            new BonusTargetEntry { ContractType = ContractType.Onlineschutz, ContractTypeName = "Onlineschutz" },
            new BonusTargetEntry { ContractType = ContractType.OnlineschutzPlus, ContractTypeName = "Onlineschutz Plus" },
            new BonusTargetEntry { ContractType = ContractType.O2TV, ContractTypeName = "O2TV" },
            new BonusTargetEntry { ContractType = ContractType.Prepaid, ContractTypeName = "Prepaid" }
        ];
        TargetsDataGrid.ItemsSource = _entries;

        // A new target defaults to a monthly period; the edit constructor overrides this
        // afterwards.
        MonthRadio.IsChecked = true;
    }

    /// <summary>
    /// Runs the default constructor first, so the controls and entries exist before the row's
    /// values are applied over them.
    /// </summary>
    public BonusTargetEditDialog(BonusTargetGroupedRow row) : this()
    {
        IsEditMode = true;
        Title = "Bonus-Ziel bearbeiten";

        // Set even for non-monthly rows; for those the combo is hidden, and SaveButton_Click reads
        // it only when the Month radio is checked.
        MonthComboBox.SelectedValue = row.PeriodStart.Month;
        // The year is locked, so the list holds only the row's year, which may lie outside the
        // usual range.
        YearComboBox.ItemsSource = new List<int> { row.PeriodStart.Year };
        YearComboBox.SelectedItem = row.PeriodStart.Year;
        YearComboBox.IsEnabled = false;

        // Zeitraum-Typ setzen und sperren
        MonthRadio.IsChecked = row.PeriodType == BonusPeriodType.Month;
        QuarterRadio.IsChecked = row.PeriodType == BonusPeriodType.Quarter;
        HalfYearRadio.IsChecked = row.PeriodType == BonusPeriodType.HalfYear;
        YearRadio.IsChecked = row.PeriodType == BonusPeriodType.Year;
        MonthRadio.IsEnabled = false;
        QuarterRadio.IsEnabled = false;
        HalfYearRadio.IsEnabled = false;
        YearRadio.IsEnabled = false;

        // Maps the start month back to a picker index. For example, a quarter starting in month 10
        // gives (10-1)/3 = 3, the fourth item, and a half year starting in month 7 gives (7-1)/6 =
        // 1. Year periods need no picker, and the month combo is locked only for monthly rows.
        switch (row.PeriodType)
        {
            case BonusPeriodType.Quarter:
                QuarterListBox.SelectedIndex = (row.PeriodStart.Month - 1) / 3;
                QuarterListBox.IsEnabled = false;
                break;
            case BonusPeriodType.HalfYear:
                HalfYearListBox.SelectedIndex = (row.PeriodStart.Month - 1) / 6;
                HalfYearListBox.IsEnabled = false;
                break;
            case BonusPeriodType.Month:
                MonthComboBox.IsEnabled = false;
                break;
        }

        // Zielwerte setzen
        foreach (var entry in _entries)
        {
            // Each contract type reads its own target and bonus columns from the row; every entry
            // created in the default constructor has a case here.
            switch (entry.ContractType)
            {
                case ContractType.DSL: entry.TargetValue = row.DslTarget; entry.BonusAmount = row.DslBonus; break;
                case ContractType.Hardware: entry.TargetValue = row.HardwareTarget; entry.BonusAmount = row.HardwareBonus; break;
                case ContractType.Versicherung: entry.TargetValue = row.VersicherungTarget; entry.BonusAmount = row.VersicherungBonus; break;
                case ContractType.O2TV: entry.TargetValue = row.O2TVTarget; entry.BonusAmount = row.O2TVBonus; break;
                case ContractType.Onlineschutz: entry.TargetValue = row.OnlineschutzTarget; entry.BonusAmount = row.OnlineschutzBonus; break;
                case ContractType.Mobilfunk: entry.TargetValue = row.MobilfunkTarget; entry.BonusAmount = row.MobilfunkBonus; break;
                case ContractType.VVL: entry.TargetValue = row.VVLTarget; entry.BonusAmount = row.VVLBonus; break;
                case ContractType.OnlineschutzPlus: entry.TargetValue = row.OnlineschutzPlusTarget; entry.BonusAmount = row.OnlineschutzPlusBonus; break;
                case ContractType.DSLVVL: entry.TargetValue = row.DSLVVLTarget; entry.BonusAmount = row.DSLVVLBonus; break;
                case ContractType.Prepaid: entry.TargetValue = row.PrepaidTarget; entry.BonusAmount = row.PrepaidBonus; break;
            }
            // An entry counts as active when it carries a target or a bonus, so types with both
            // values at zero start unticked.
            entry.IsActive = entry.TargetValue != 0 || entry.BonusAmount != 0;
        }

        // Redraws the grid so its rows show the values assigned after it was bound.
        TargetsDataGrid.Items.Refresh();
        // The select-all box starts ticked only when every entry is active.
        SelectAllCheckBox.IsChecked = _entries.All(entry => entry.IsActive);
    }

    /// <summary>
    /// Ticks or unticks every entry at once; the sender check ignores events from anything other
    /// than a CheckBox.
    /// </summary>
    private void SelectAllCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.CheckBox checkBox) return;
        bool isActive = checkBox.IsChecked == true;
        foreach (var entry in _entries)
        {
            entry.IsActive = isActive;
        }
    }

    private void PeriodType_Changed(object sender, RoutedEventArgs e)
    {
        // Radio button events can fire while InitializeComponent is still building the window,
        // before MonthComboBox is assigned; this return skips that early call.
        if (MonthComboBox == null) return;

        // Exactly one picker is visible at a time, except for Year, which shows none because a
        // yearly period always starts in January.
        if (QuarterRadio.IsChecked == true)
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
    }

    /// <summary>
    /// Validates the year and the picker for the checked period type. On any missing choice it
    /// shows a warning and returns without closing; otherwise it stores the period and closes.
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Jahr validieren
        if (YearComboBox.SelectedItem is not int year)
        {
            MessageBox.Show("Bitte Jahr auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Zeitraum berechnen
        int startMonth;

        // The radios are tested in the same order as in PeriodType_Changed, with Month as the
        // fallback when no other is checked.
        if (QuarterRadio.IsChecked == true)
        {
            SelectedPeriodType = BonusPeriodType.Quarter;
            // The XAML preselects index 0; a selection cleared with Ctrl+click gives -1.
            int quarter = QuarterListBox.SelectedIndex; // 0-3
            if (quarter < 0)
            {
                MessageBox.Show("Bitte Quartal auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Quarter index 0-3 maps to months 1, 4, 7 and 10; for example, index 2 gives 2*3+1 =
            // 7.
            startMonth = quarter * 3 + 1;
        }
        else if (HalfYearRadio.IsChecked == true)
        {
            SelectedPeriodType = BonusPeriodType.HalfYear;
            int halfYear = HalfYearListBox.SelectedIndex; // 0-1
            if (halfYear < 0)
            {
                MessageBox.Show("Bitte Halbjahr auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Index 0 gives month 1, and index 1 gives 1*6+1 = 7.
            startMonth = halfYear * 6 + 1;
        }
        else if (YearRadio.IsChecked == true)
        {
            SelectedPeriodType = BonusPeriodType.Year;
            startMonth = 1;
        }
        else
        {
            SelectedPeriodType = BonusPeriodType.Month;
            // SelectedValue is the month number from the Value property of the items built in the
            // constructor; it is null when nothing is chosen.
            if (MonthComboBox.SelectedValue is not int month)
            {
                MessageBox.Show("Bitte Monat auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            startMonth = month;
        }

        // The period is always stored as the first day of its start month.
        SelectedPeriodStart = new DateOnly(year, startMonth, 1);
        IsSaved = true;
        // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog return
        // true.
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Closes without setting IsSaved or the selected period, so the caller should ignore
        // those; Entries may still hold edits made in the grid.
        DialogResult = false;
    }
}

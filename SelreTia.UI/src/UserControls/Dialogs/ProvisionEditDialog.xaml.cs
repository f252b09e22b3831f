/*
 * Creates or edits a provision. The date, contract type, provision type and bonus amount are
 * chosen in controls, validated on save, and copied into the Selected* properties that callers
 * read along with IsSaved or IsDeleted. The provision type list is rebuilt from
 * ProvisionClassHelper whenever the contract type changes. Both combo boxes hold anonymous
 * Value/Display pairs whose text comes from each member's Description attribute. An optional async
 * hook can stop the save after the values are copied.
 */
using SelreTia.Common.Helper;
using SelreTia.Common.Models;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SelreTia.UI.UserControls.Dialogs
{
    public partial class ProvisionEditDialog : Window
    {
        public ProvisionEditDialog()
        {
            InitializeComponent();
            ProvisionDatePicker.SelectedDate = DateTime.Today;

            // None and All are left out. Display holds the description text, and SelectedValue
            // yields the enum member itself.
            ContractTypeComboBox.ItemsSource = Enum.GetValues<ContractType>()
                .Where(ct => ct != ContractType.None && ct != ContractType.All)
                .Select(ct => new {
                    Value = ct,
                    Display = GetEnumDescription(ct)
                })
                .ToList();
            ContractTypeComboBox.DisplayMemberPath = "Display";
            ContractTypeComboBox.SelectedValuePath = "Value";

            ProvisionTypeComboBox.DisplayMemberPath = "Display";
            ProvisionTypeComboBox.SelectedValuePath = "Value";

            // Choosing the first contract type gives the provision type list a contract type to be
            // built from.
            ContractTypeComboBox.SelectedIndex = 0;
        }

        public ProvisionEditDialog(Provision provision) : this()
        {
            IsEditMode = true;
            Title = "Provision bearbeiten";
            DeleteButton.Visibility = Visibility.Visible;

            ProvisionDatePicker.SelectedDate = provision.ProvisionStart.ToDateTime(TimeOnly.MinValue);
            // Contract type is set before provision type because UpdateProvisionTypeValues
            // rebuilds the provision type items. A value missing from the rebuilt items falls back
            // to the first one.
            ContractTypeComboBox.SelectedValue = provision.ContractType;
            ProvisionTypeComboBox.SelectedValue = provision.ProvisionType;
            // N2 formats in the current culture, e.g. 1234.5 shows as "1,234.50" under an English
            // culture, and decimal.TryParse reads that back on save.
            BonusAmountTextBox.Text = provision.BonusAmount.ToString("N2");
        }

        public bool IsSaved { get; private set; } = false;
        public bool IsDeleted { get; private set; } = false;
        public bool IsEditMode { get; private set; } = false;

        public DateOnly SelectedProvisionStart { get; private set; } = DateOnly.FromDateTime(DateTime.Today);
        public ContractType SelectedContractType { get; private set; } = ContractType.Onlineschutz;
        public ProvisionType SelectedProvisionType { get; private set; } = ProvisionType.OS5;
        public decimal SelectedBonusAmount { get; private set; } = 0;

        /// <summary>
        /// The hook runs after the Selected* properties are set, so it can inspect them. Returning
        /// false keeps the dialog open.
        /// </summary>
        public Func<Task<bool>>? ValidateBeforeSaveAsync { get; set; }

        private void ContractTypeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateProvisionTypeValues();
        }

        private void UpdateProvisionTypeValues()
        {
            if (ContractTypeComboBox.SelectedValue is not ContractType contractType)
                return;

            // The current value is remembered so that a provision type also valid for the new
            // contract type stays selected. Otherwise the first item is chosen.
            var current = ProvisionTypeComboBox.SelectedValue as ProvisionType?;

            ProvisionTypeComboBox.ItemsSource = ProvisionClassHelper.GetProvisionTypesForContractType(contractType)
                .Select(pt => new { Value = pt, Display = GetEnumDescription(pt) })
                .ToList();

            if (current.HasValue)
                ProvisionTypeComboBox.SelectedValue = current.Value;

            if (ProvisionTypeComboBox.SelectedIndex < 0)
                ProvisionTypeComboBox.SelectedIndex = 0;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in field order and stop at the first failure, and nothing is copied
            // until all of them pass.
            if (ProvisionDatePicker.SelectedDate is not { } selectedDate)
            {
                MessageBox.Show("Bitte ein Datum auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (ContractTypeComboBox.SelectedValue is not ContractType contractType)
            {
                MessageBox.Show("Bitte Vertragstyp auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (ProvisionTypeComboBox.SelectedValue is not ProvisionType provisionType)
            {
                MessageBox.Show("Bitte Provisionstyp auswählen.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Negative amounts are refused, while zero is accepted.
            if (!decimal.TryParse(BonusAmountTextBox.Text, out var bonusAmount) || bonusAmount < 0)
            {
                MessageBox.Show("Bitte einen gültigen Betrag eingeben.", "Validierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            SelectedProvisionStart = DateOnly.FromDateTime(selectedDate);
            SelectedContractType = contractType;
            SelectedProvisionType = provisionType;
            SelectedBonusAmount = bonusAmount;

            // If the hook refuses, the Selected* properties already hold the new values while
            // IsSaved stays false.
            if (ValidateBeforeSaveAsync != null && !await ValidateBeforeSaveAsync())
                return;

            IsSaved = true;
            // Setting DialogResult closes the modal window.
            DialogResult = true;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Soll diese Provision wirklich gelöscht werden?", "Löschen bestätigen",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            IsDeleted = true;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private static string GetEnumDescription(Enum value)
        {
            // Reads the DescriptionAttribute from the enum field with the same name. A value with
            // no such field or attribute falls back to its ToString text.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }
    }
}

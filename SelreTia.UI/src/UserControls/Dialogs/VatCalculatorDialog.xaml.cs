/*
 * Converts gross amounts for seven fee lines into net and VAT at an editable rate, showing
 * per-line and total figures formatted for German culture. The gross text-changed handler passes
 * the edited box to CalculateNetForTextBox. That method stores the line's net property, writes its
 * text blocks and then refreshes the totals. A rate edit or a saved rate runs RecalculateAll over
 * all seven lines. The one-off connection fee enters the totals spread over 24 months. The rate
 * starts from KeyValueHelper and Save writes it back there. Apply closes the window only when the
 * total net is above zero, leaving IsConfirmed and the net properties for the caller.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelreTia.Common.Helper;

namespace SelreTia.UI.UserControls.Dialogs
{
    public partial class VatCalculatorDialog : Window
    {
        /// <summary>
        /// Set from KeyValueHelper only in the constructor. The calculations read the rate text box
        /// instead, so editing or saving the rate leaves this property unchanged.
        /// </summary>
        public decimal VatRate { get; set; }
        /// <summary>
        /// Each net property holds the latest result for its line and is 0 when that line's gross
        /// or the rate is unusable.
        /// </summary>
        public decimal NetAmountMonthlyBasicFee { get; private set; }
        /// <summary>
        /// Holds the monthly share, net / 24: a gross of 238 at 19 gives net 200, so this is 8.333…
        /// </summary>
        public decimal NetAmountConnectionFee { get; private set; }
        public decimal NetAmountOnlineschutz { get; private set; }
        public decimal NetAmountOnlineschutzPlus { get; private set; }
        public decimal NetAmountTvStreaming { get; private set; }
        public decimal NetAmountRouter { get; private set; }
        public decimal NetAmountOther { get; private set; }
        
        /// <summary>
        /// Apply requires this sum to be above zero; the connection fee enters only as its monthly
        /// share.
        /// </summary>
        public decimal TotalNetAmount => 
            NetAmountMonthlyBasicFee + NetAmountConnectionFee + NetAmountOnlineschutz + 
            NetAmountOnlineschutzPlus + NetAmountTvStreaming + NetAmountRouter + NetAmountOther;
        
        /// <summary>
        /// True only after Apply succeeded with a positive total net.
        /// </summary>
        public bool IsConfirmed { get; private set; }
        
        /// <summary>
        /// In this culture the comma is the decimal separator and the period groups thousands, so
        /// "N2" renders 1234.5 as "1.234,50".
        /// </summary>
        private static readonly CultureInfo GermanCulture = new CultureInfo("de-DE");

        public VatCalculatorDialog()
        {
            // Named controls such as VatRateTextBox are assigned during InitializeComponent, so it
            // must run before the text box is used.
            InitializeComponent();
            VatRate = KeyValueHelper.Instance.VatRate;
            // "F2" writes the rate with a comma, for example 19 as "19,00", which the same culture
            // parses back.
            VatRateTextBox.Text = VatRate.ToString("F2", GermanCulture);
        }

        private void VatRateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every line depends on the rate, so a rate edit recomputes all seven lines.
            RecalculateAll();
        }

        private void GrossAmountTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // One handler serves all gross boxes; the sender identifies which line to update.
            if (sender is TextBox textBox)
            {
                CalculateNetForTextBox(textBox);
            }
        }

        private void RecalculateAll()
        {
            CalculateNetForTextBox(GrossAmountMonthlyBasicFeeTextBox);
            CalculateNetForTextBox(GrossAmountConnectionFeeTextBox);
            CalculateNetForTextBox(GrossAmountOnlineschutzTextBox);
            CalculateNetForTextBox(GrossAmountOnlineschutzPlusTextBox);
            CalculateNetForTextBox(GrossAmountTvStreamingTextBox);
            CalculateNetForTextBox(GrossAmountRouterTextBox);
            CalculateNetForTextBox(GrossAmountOtherTextBox);
            
            UpdateTotals();
        }

        private void CalculateNetForTextBox(TextBox grossTextBox)
        {
            if (grossTextBox == null) return;

            // Net and VAT stay 0 unless both texts parse, the rate lies in 0–100 and the gross is
            // positive. An empty or zero gross therefore writes 0,00 over the line's previous
            // figures.
            decimal netAmount = 0;
            decimal vatAmount = 0;

            // Replacing the period lets "19.5" become "19,5", which parses as 19.5 under the
            // German culture instead of being read as a group separator.
            if (decimal.TryParse(grossTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossAmount) &&
                decimal.TryParse(VatRateTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal vatRate) &&
                vatRate >= 0 && vatRate <= 100 && grossAmount > 0)
            {
                // Net = Brutto / (1 + MwSt-Satz/100)
                netAmount = grossAmount / (1 + vatRate / 100);
                // Example: a gross of 119 at rate 19 gives net 119 / 1.19 = 100 and VAT 19.
                vatAmount = grossAmount - netAmount;
            }

            // Update the corresponding text blocks and properties
            if (grossTextBox == GrossAmountMonthlyBasicFeeTextBox)
            {
                NetAmountMonthlyBasicFee = netAmount;
                NetAmountMonthlyBasicFeeTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountMonthlyBasicFeeTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
            }
            else if (grossTextBox == GrossAmountConnectionFeeTextBox)
            {
                // The connection fee line shows the full one-off net and VAT, then monthly figures
                // divided by 24. A gross of 238 at 19 shows 200,00 and 38,00, then 8,33 and 1,58
                // per month.
                NetAmountConnectionFeeTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountConnectionFeeTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
                
                // Calculate per-month amounts (divide by 24)
                NetAmountConnectionFee = netAmount / 24;
                VatAmountConnectionFeePerMonthTextBlock.Text = (vatAmount / 24).ToString("N2", GermanCulture);
                NetAmountConnectionFeePerMonthTextBlock.Text = (netAmount / 24).ToString("N2", GermanCulture);
            }
            else if (grossTextBox == GrossAmountOnlineschutzTextBox)
            {
                NetAmountOnlineschutz = netAmount;
                NetAmountOnlineschutzTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountOnlineschutzTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
            }
            else if (grossTextBox == GrossAmountOnlineschutzPlusTextBox)
            {
                NetAmountOnlineschutzPlus = netAmount;
                NetAmountOnlineschutzPlusTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountOnlineschutzPlusTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
            }
            else if (grossTextBox == GrossAmountTvStreamingTextBox)
            {
                NetAmountTvStreaming = netAmount;
                NetAmountTvStreamingTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountTvStreamingTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
            }
            else if (grossTextBox == GrossAmountRouterTextBox)
            {
                NetAmountRouter = netAmount;
                NetAmountRouterTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountRouterTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
            }
            else if (grossTextBox == GrossAmountOtherTextBox)
            {
                NetAmountOther = netAmount;
                NetAmountOtherTextBlock.Text = netAmount.ToString("N2", GermanCulture);
                VatAmountOtherTextBlock.Text = vatAmount.ToString("N2", GermanCulture);
            }
            
            // Refreshing totals after each line keeps them current after a single-line edit
            // without any further call.
            UpdateTotals();
        }

        private void UpdateTotals()
        {
            decimal totalGross = 0;
            decimal totalVat = 0;
            // The net total comes from the stored properties, while the gross is re-read from the
            // text boxes and the VAT total is their difference. When the rate text is unusable
            // every net is 0, so the VAT total equals the gross total.
            decimal totalNet = TotalNetAmount;

            // Calculate total gross amount
            if (decimal.TryParse(GrossAmountMonthlyBasicFeeTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossMonthlyBasicFee))
                totalGross += grossMonthlyBasicFee;
            // Like the total net, the total gross holds only a 24th of the one-off connection fee.
            if (decimal.TryParse(GrossAmountConnectionFeeTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossConnectionFee))
                totalGross += grossConnectionFee / 24;
            if (decimal.TryParse(GrossAmountOnlineschutzTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossOnlineschutz))
                totalGross += grossOnlineschutz;
            if (decimal.TryParse(GrossAmountOnlineschutzPlusTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossOnlineschutzPlus))
                totalGross += grossOnlineschutzPlus;
            if (decimal.TryParse(GrossAmountTvStreamingTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossTvStreaming))
                totalGross += grossTvStreaming;
            if (decimal.TryParse(GrossAmountRouterTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossRouter))
                totalGross += grossRouter;
            if (decimal.TryParse(GrossAmountOtherTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal grossOther))
                totalGross += grossOther;

            // Calculate total VAT
            totalVat = totalGross - totalNet;

            // Update UI
            TotalGrossAmountTextBlock.Text = totalGross.ToString("N2", GermanCulture);
            TotalVatAmountTextBlock.Text = totalVat.ToString("N2", GermanCulture);
            TotalNetAmountTextBlock.Text = totalNet.ToString("N2", GermanCulture);
        }

        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only allow digits and comma
            if (!char.IsDigit(e.Text[0]) && e.Text != ",")
            {
                // Marking the event handled drops the character. A typed period is rejected here,
                // so typed amounts use a comma.
                e.Handled = true;
                return;
            }

            // Only allow one comma
            if (sender is TextBox textBox)
            {
                // A second comma is blocked, leaving at most one decimal separator in typed input.
                if (e.Text == "," && textBox.Text.Contains(","))
                {
                    e.Handled = true;
                }
            }
        }

        private void SaveVatRateButton_Click(object sender, RoutedEventArgs e)
        {
            if (decimal.TryParse(VatRateTextBox.Text.Replace(".", ","), NumberStyles.Any, GermanCulture, out decimal vatRate))
            {
                // The same inclusive 0–100 range that CalculateNetForTextBox accepts.
                if (vatRate >= 0 && vatRate <= 100)
                {
                    // Persisted through the KeyValueHelper instance, which the constructor reads
                    // when later dialogs open; the lines are then recomputed with the text box
                    // rate.
                    KeyValueHelper.Instance.VatRate = vatRate;
                    MessageBox.Show($"MwSt.-Satz wurde auf {vatRate.ToString("F2", GermanCulture)}% gespeichert.", "Erfolg", MessageBoxButton.OK, MessageBoxImage.Information);
                    RecalculateAll();
                }
                else
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen MwSt.-Satz zwischen 0 und 100 ein.", "Ungültige Eingabe", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("Bitte geben Sie einen gültigen MwSt.-Satz ein.", "Ungültige Eingabe", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // At least one line must have a positive gross and the rate must be valid, or every
            // net stays 0.
            if (TotalNetAmount > 0)
            {
                IsConfirmed = true;
                // IsConfirmed is set first, because setting DialogResult on a window opened with
                // ShowDialog closes it and the caller then reads the flag and the net properties.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Bitte geben Sie mindestens einen gültigen Brutto-Betrag ein.", "Ungültige Eingabe", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = false;
            // Closes the window with a false result and leaves IsConfirmed false.
            DialogResult = false;
        }
    }
}

using System.Windows.Controls;

namespace SelreTia.Extensions
{
    /// <summary>
    /// Zahlenwerte von ComboBoxen, deren Einträge den Wert im Tag tragen
    /// (z. B. &lt;ComboBoxItem Tag="300" Content="5 Minuten" /&gt;).
    /// </summary>
    public static class ComboBoxExtensions
    {
        /// <summary>
        /// Returns -1 when nothing is selected, the same "unset" value the settings use.
        /// </summary>
        public static int GetSelectedValue(this ComboBox comboBox)
        {
            return comboBox.SelectedItem is ComboBoxItem { Tag: string tag } && int.TryParse(tag, out var value) ? value : -1;
        }

        public static void SetSelectedItemByValue(this ComboBox comboBox, int value)
        {
            comboBox.SelectedItem = comboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.Tag as string == value.ToString());
        }
    }
}

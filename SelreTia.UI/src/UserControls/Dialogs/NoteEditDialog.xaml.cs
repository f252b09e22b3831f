/*
 * Lets the user edit a consolidated contract PDF result. The constructor copies the item's note,
 * device fields, OCR text, provision class and contract options into the controls, and callers
 * read the edited values from the properties after closing. Contract options are a
 * semicolon-separated string of ProvisionType integers. That string is parsed into list box
 * selections on load and rebuilt from both list boxes on each user change. A shared flag keeps
 * code-driven selection changes from rewriting it.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using SelreTia.Common.Helper;
using SelreTia.Common.Models;
using System.Text.RegularExpressions;

namespace SelreTia.UI.UserControls.Dialogs;

public partial class NoteEditDialog : Window
{
    public NoteEditDialog()
    {
        // These arrays are filled before InitializeComponent, so they already hold values while
        // the component loads.
        OnlineschutzOptionValues = ProvisionClassHelper.GetProvisionTypesForContractType(ContractType.Onlineschutz);
        O2TVOptionValues = ProvisionClassHelper.GetProvisionTypesForContractType(ContractType.O2TV);
        ProvisionTypeValues = Enum.GetValues<ProvisionType>();

        InitializeComponent();
    }

    public NoteEditDialog(ContractPdfConsolidationResult item) : this()
    {
        NoteTextBox.Text = item.Note ?? "";
        DeviceDescriptionTextBox.Text = item.DeviceDescription ?? "";
        DeviceNumberTextBox.Text = item.DeviceNumber ?? "";
        ContractOptions = item.ContractOptions;
        ProvisionClass = item.ProvisionClass;
        // Markup in the stored OCR text is reduced to plain lines before it is shown.
        OcrTextBox.Text = StripHtmlTags(item.OcrText);

        // Only VVL1 through VVL7 are preselected. Any other stored class leaves the combo box
        // empty, and SaveButton_Click then writes 0.
        if (item.ProvisionClass is >= (int)ProvisionType.VVL1 and <= (int)ProvisionType.VVL7)
            ProvisionClassComboBox.SelectedItem = (ProvisionType)item.ProvisionClass;

        // This waits for Loaded because ApplySelectionToListBox needs the item containers, which
        // only exist after layout.
        Loaded += (_, _) => UpdateContractOptionsSelection(item.ContractOptions);
    }

    public bool IsSaved { get; private set; } = false;

    public string? Note
    {
        get
        {
            // Whitespace-only input yields null, and other text comes back trimmed, e.g. "  abc "
            // becomes "abc".
            return !string.IsNullOrWhiteSpace(NoteTextBox.Text) ? NoteTextBox.Text.Trim() : null;
        }
    }
    
    public string? DeviceDescription
    {
        get
        {
            return !string.IsNullOrWhiteSpace(DeviceDescriptionTextBox.Text) ? DeviceDescriptionTextBox.Text.Trim() : null;
        }
    }
    
    public string? DeviceNumber
    {
        get
        {
            return !string.IsNullOrWhiteSpace(DeviceNumberTextBox.Text) ? DeviceNumberTextBox.Text.Trim() : null;
        }
    }
    
    public string? ContractOptions { get; private set; }
    
    public int ProvisionClass { get; private set; } = 0;

    public ProvisionType[] OnlineschutzOptionValues { get; set; }

    public ProvisionType[] O2TVOptionValues { get; set; }

    public Array ProvisionTypeValues { get; set; }

    /// <summary>
    /// Set while code changes selections, so ContractOptionsListBox_SelectionChanged ignores the
    /// events those changes raise.
    /// </summary>
    private bool _isUpdatingContractOptions;

    private void UpdateContractOptionsSelection(string? contractOptions)
    {
        _isUpdatingContractOptions = true;
        try
        {
            var selectedOptions = new HashSet<ProvisionType>();
            if (!string.IsNullOrWhiteSpace(contractOptions))
            {
                // E.g. " 3; x;;7" yields the tokens 3, x and 7. The x fails to parse, and integers
                // with no defined ProvisionType member are dropped.
                foreach (var value in contractOptions
                             .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    if (int.TryParse(value, out var intVal) &&
                        Enum.IsDefined(typeof(ProvisionType), intVal))
                        selectedOptions.Add((ProvisionType)intVal);
            }

            ApplySelectionToListBox(ContractOptionsOnlineschutzListBox, selectedOptions);
            ApplySelectionToListBox(ContractOptionsO2TVListBox, selectedOptions);
        }
        finally
        {
            _isUpdatingContractOptions = false;
        }
    }

    private static void ApplySelectionToListBox(ListBox listBox, HashSet<ProvisionType> selectedOptions)
    {
        // Forces container generation so that ContainerFromItem can find containers. Items that
        // still have no container keep their selection state.
        listBox.UpdateLayout();
        foreach (var item in listBox.Items)
        {
            if (listBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem container)
                container.IsSelected = item is ProvisionType pt && selectedOptions.Contains(pt);
        }
    }

    private void ContractOptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingContractOptions)
            return;

        if (sender is not ListBox listBox)
            return;

        // Keeps one selection per list box: the newly added item stays and the others are removed.
        // The flag is set because each removal raises this event again.
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is ProvisionType added)
        {
            _isUpdatingContractOptions = true;
            try
            {
                foreach (var pt in listBox.SelectedItems.Cast<ProvisionType>()
                             .Where(pt => pt != added).ToList())
                    listBox.SelectedItems.Remove(pt);
            }
            finally
            {
                _isUpdatingContractOptions = false;
            }
        }

        // Selections from both boxes are combined, the Onlineschutz box first, e.g. values 5 and 9
        // give "5;9". No selection gives null rather than an empty string.
        var allSelected = ContractOptionsOnlineschutzListBox.SelectedItems.Cast<ProvisionType>()
            .Concat(ContractOptionsO2TVListBox.SelectedItems.Cast<ProvisionType>());
        ContractOptions = string.Join(";", allSelected.Select(opt => ((int)opt).ToString()));
        if (string.IsNullOrEmpty(ContractOptions))
            ContractOptions = null;
    }

    private static string StripHtmlTags(string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return "";

        if (!html.Contains('<'))
            return html;

        // Word text comes only from spans whose class is 'ocrx_word' in single quotes, and
        // entities are not decoded.
        var wordRegex = new Regex(@"<span\s+class='ocrx_word'[^>]*>([^<]+)</span>", RegexOptions.IgnoreCase);
        var lineSeparatorRegex = new Regex(@"<span\s+class='ocr_line'[^>]*>", RegexOptions.IgnoreCase);

        // Splitting at each ocr_line opening tag gives one chunk per line, e.g. two lines holding
        // A B and C become "A B" and "C".
        string[] lineChunks = lineSeparatorRegex.Split(html);
        var resultLines = new List<string>();

        foreach (var chunk in lineChunks)
        {
            var words = wordRegex.Matches(chunk)
                .Select(m => m.Groups[1].Value.Trim())
                .Where(w => !string.IsNullOrEmpty(w))
                .ToList();

            if (words.Count > 0)
                resultLines.Add(string.Join(" ", words));
        }

        // When no word spans match, every tag is replaced with a space and the result is trimmed.
        return resultLines.Count > 0
            ? string.Join(Environment.NewLine, resultLines)
            : Regex.Replace(html, @"<[^>]+>", " ").Trim();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // ProvisionClass is read from the combo box only here, which replaces the value copied in
        // the constructor.
        if (ProvisionClassComboBox.SelectedItem is ProvisionType pt)
            ProvisionClass = (int)pt;
        else ProvisionClass = 0;

        IsSaved = true;
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        IsSaved = false;
        DialogResult = false;
        Close();
    }
}

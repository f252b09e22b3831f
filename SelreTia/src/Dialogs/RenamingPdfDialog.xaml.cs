/*
 * Lets the user rename an imported PDF in the import folder to a name built from a date, a time, a
 * three-digit counter and the old file name. The single-file constructor reads the date and time
 * from the OCR HTML through HtmlCheck and seeds the calendar and clock with them. Only after that
 * does it enable name building. Each picker, counter or old-name change writes its property and
 * rebuilds the proposed name. Save or Enter hands the text box contents to RenamePdf, which moves
 * the file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HtmlAgilityPack;
using MaterialDesignThemes.Wpf;
using SelreTia.Common.Models;
using SelreTia.Common.Helper;

namespace SelreTia.Dialogs;

/// <summary>
/// Interaction logic for RenamingPdfDialog.xaml
/// </summary>
public partial class RenamingPdfDialog : Window
{
    /// <summary>
    /// Set only by the single-file constructor; without it RenamePdf has nothing to rename.
    /// </summary>
    private readonly PdfImport? _pdfImport;
    /// <summary>
    /// Stays false until the single-file constructor has filled the controls. While it is false,
    /// UpdateNewFileNameTextBox does nothing, so handlers that run while the controls are being
    /// filled do not rebuild the name.
    /// </summary>
    private          bool       _initialized   = false;
    /// <summary>
    /// Appended after "__" to the new name without its extension. An empty value drops that suffix.
    /// </summary>
    public           string?    OldFileNameText = "";

    
    public bool RenamedFileSuccessful { get; private set; }
    
    public string? NewFileName { get; private set; }
    
    public DateOnly? SelectedDate { get; set; } = DateOnly.FromDateTime(DateTime.Now);
    public TimeOnly? SelectedTime { get; set; } = TimeOnly.FromDateTime(DateTime.Now);
    
    /// <summary>
    /// Formatted with three digits in the new name, so 1 becomes "001". This lets the same date and
    /// time give distinct names.
    /// </summary>
    public int SelectedCounter { get; set; } = 1;


    public RenamingPdfDialog(PdfImport pdfImport)
    {
        InitializeComponent();
        _pdfImport = pdfImport;
        if (pdfImport != null)
        {
            OldFileNameText = pdfImport.PdfName;
            HtmlCheck(pdfImport.OcrText);
            OldFileName.Text = OldFileNameText;
            // HtmlCheck may have left either value null. In that case the pickers show the current
            // date and time instead.
            if (SelectedDate.HasValue && SelectedTime.HasValue)
            {
                Calendar.SelectedDate = SelectedDate.Value.ToDateTime((TimeOnly)SelectedTime);
                Clock.Time    = new DateTime(SelectedDate.Value, (TimeOnly)SelectedTime);
            }
            else
            {
                Calendar.SelectedDate = DateTime.Now;
                Clock.Time = DateTime.Now;
            }
        }

        DataContext = this;

        _initialized = true;

        UpdateNewFileNameTextBox();

    }

    public RenamingPdfDialog(List<PdfImport> pdfImportList)
    {
        InitializeComponent();
        DataContext = this;
        var sb = new StringBuilder();
        
        foreach (var pdfImport in pdfImportList!)
        {
           
            // Each call overwrites SelectedDate and SelectedTime, so after the loop they hold the
            // last file's values.
            HtmlCheck(pdfImport.OcrText);
            if (SelectedDate.HasValue && SelectedTime.HasValue)
            {
                sb.AppendLine($"{SelectedDate.Value.ToString("yyyy-MM-dd")} {SelectedTime.Value.ToString("HH-mm-ss")} {pdfImport.PdfName}");
            }
        }
        _ = sb.ToString();
    }

    /// <summary>
    /// Prefers the spans with ids word_2_3 (time) and word_2_4 (date) in the OCR HTML. Only when
    /// neither span exists does it search the page text with regular expressions.
    /// </summary>
    public void HtmlCheck(string html)
    {
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        
        var rawText = doc.DocumentNode.InnerText;

        var timeNode = doc.DocumentNode.SelectSingleNode("//span[@id='word_2_3']");
        var time = timeNode?.InnerText;

        var dateNode = doc.DocumentNode.SelectSingleNode("//span[@id='word_2_4']");
        var date = dateNode?.InnerText;
        
        var timeFormats = new[] { "HHmm", "HH:mm" };
        var dateFormats = new[] { "dd.MM.yy" };

        // Cleared first, so a value that cannot be parsed stays null instead of keeping an earlier
        // value.
        SelectedTime = null;
        SelectedDate = null;

        if (TimeOnly.TryParseExact(time, timeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out TimeOnly parsedTime))
        {
            SelectedTime = parsedTime;
        }

        if (DateOnly.TryParseExact(date, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly parsedDate))
        {
            SelectedDate = parsedDate;
        }
        // If either span was present, its result stands even when parsing failed, and the text
        // search is skipped.
        if (timeNode != null || dateNode != null) return;
        
        var timePattern = @"\b(\d{2}:\d{2}|\d{4})\b";
        var datePattern = @"\b(\d{2}\.\d{2}(?:\.\d{2}(?:\d{2})?)?)\b";

        // The first match in the page text wins, so an earlier number such as 1234 is read as
        // 12:34; numbers in the markup's attributes are not searched.
        var timeMatch = Regex.Match(rawText, timePattern);
        if (timeMatch.Success)
        {
            if (TimeOnly.TryParseExact(timeMatch.Value, timeFormats, null, DateTimeStyles.None,
                                       out TimeOnly timeOnlyValue))
            {
                SelectedTime = timeOnlyValue;
            }
        }

        var dateMatch = Regex.Match(rawText, datePattern);
        if (!dateMatch.Success) return;
        
        var dayMonth = dateMatch.Value;
        // "05.03" gets the current two-digit year, e.g. "05.03.25" in 2025; "05.03.2024" keeps its
        // year.
        var fullDate  = dayMonth.Length switch
        {
            5 => dayMonth + DateTime.Now.ToString(".yy", CultureInfo.InvariantCulture),
            6 => dayMonth + DateTime.Now.ToString("yy", CultureInfo.InvariantCulture),
            _ => dayMonth
        };

        if (DateOnly.TryParseExact(fullDate, ["dd.MM.yy", "dd.MM.yyyy"], null, DateTimeStyles.None, out DateOnly parsedDate2))
        {
            SelectedDate = parsedDate2;
        }
    }

    /// <summary>
    /// For example, 2024-03-05, 14:30:00, counter 1 and old name "scan.pdf" give "2024-03-05
    /// 14-30-00.001__scan.pdf". With an empty old name the "__" part is left out, and a null date
    /// or time leaves that part blank.
    /// </summary>
    public void UpdateNewFileNameTextBox()
    {
        if (!_initialized) return;
        var date    = SelectedDate == null ? "" : SelectedDate.Value.ToString("yyyy-MM-dd");
        var time    = SelectedTime == null ? "" : SelectedTime.Value.ToString("HH-mm-ss");
        var counter = SelectedCounter.ToString("D3");
        // ".pdf" is removed case-insensitively wherever it occurs in the old name, and then the
        // extension is added back.
        NewFileNameTextBox.Text = OldFileNameText == "" ? $"{date} {time}.{counter}.pdf" : $"{date} {time}.{counter}__{OldFileNameText.Replace(".pdf", "", StringComparison.InvariantCultureIgnoreCase)}.pdf";
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        RenamePdf();
    }

    private void NewFileNameTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RenamePdf();
        }
    }
    
    /// <summary>
    /// Does nothing unless the dialog was built for a single PdfImport. Both paths are resolved
    /// against the configured import folder. An existing target or a missing source only shows a
    /// message, and the dialog stays open so the counter can be changed.
    /// </summary>
    private void RenamePdf()
    {
        if (_pdfImport == null)
            return;
        var importPath = KeyValueHelper.Instance.ImportPath;
        
        NewFileName = NewFileNameTextBox.Text;
        var newPath = Path.Combine(importPath!, NewFileName!);
        var fullSourcePath = Path.Combine(importPath!, _pdfImport!.PdfName!);
        if (File.Exists(newPath))
        {
            MessageBox.Show("Dateiname existiert bereits. Bitte 'Counter' erhöhen!");
            return;
        }
        
        if (!File.Exists(fullSourcePath))
        {
            MessageBox.Show("Datei existiert nicht mehr!");
            return;
        }
        
        try
        {
            // On success, setting DialogResult to true closes the dialog. A failed move shows the
            // error text and leaves the dialog open.
            File.Move(fullSourcePath, newPath);
            RenamedFileSuccessful = true;
            DialogResult = true;
        
        }
        catch (IOException ex)
        {
            MessageBox.Show("Ein E/A-Fehler ist aufgetreten: " + ex.Message);
        }
        catch (UnauthorizedAccessException ex)
        {
            MessageBox.Show("Zugriffsfehler: " + ex.Message);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Ein unerwarteter Fehler ist aufgetreten: " + ex.Message);
        }
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        RenamedFileSuccessful = false;
        DialogResult = false;
    }

    private void Calendar_OnSelectedDatesChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A cleared calendar selection falls back to today's date.
        SelectedDate = DateOnly.FromDateTime(Calendar.SelectedDate ?? DateTime.Now);
        UpdateNewFileNameTextBox();
    }
    
    private void Clock_OnTimeChanged(object? sender, TimeChangedEventArgs e)
    {
        
        var pickerTime = Clock.Time;
        // Only hour, minute and second are kept, so sub-second parts of the picker time never
        // reach the file name.
        SelectedTime = TimeOnly.FromDateTime(
            new DateTime(1,1,1, pickerTime.Hour, pickerTime.Minute, pickerTime.Second)
        );
        
        UpdateNewFileNameTextBox();
    }
    
    private void Counter_OnValueChanged(object? sender, RoutedPropertyChangedEventArgs<int> e)
    {
        SelectedCounter = Counter.Value;
        UpdateNewFileNameTextBox();
    }

   
    
    private void OldFileName_OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        OldFileNameText = OldFileName.Text;
        UpdateNewFileNameTextBox();
    }
}

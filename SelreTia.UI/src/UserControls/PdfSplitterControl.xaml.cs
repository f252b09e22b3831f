/*
 * Splits a scanned PDF into one-page PDFs, each named from a time-and-date stamp that OCR reads
 * near the top of its page. LoadPdfAsync renders the pages to bitmaps on a worker thread.
 * BuildPageEntries then runs Tesseract on each bitmap and turns the first stamp found into a file
 * name, giving one PdfPageEntry per page for the data grid. Selecting a row shows that page in a
 * preview that the wheel zooms, a drag pans and FitToScreen centers. Save_OnClick reopens the
 * source PDF and writes page i under entry i's cleaned name into the import directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Notifications.Wpf.Core.Controls;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SelreTia.Common.Helper;
using SelreTia.UI.Converter;
using Size = System.Windows.Size;


namespace SelreTia.UI.UserControls;

/// <summary>
/// One grid row per page; PageNumber is 1-based and indexes _pageImages as PageNumber - 1.
/// </summary>
public class PdfPageEntry : INotifyPropertyChanged
{
    private string _fileName = "";

    public int PageNumber { get; set; }
    public string FileName
    {
        get => _fileName;
        set
        {
            if (_fileName == value)
                return;
            _fileName = value;
            // Any name change clears the OCR flag, so a name edited in the grid shows as manual;
            // BuildPageEntries sets OcrDetected after FileName in its initializer so the flag
            // survives.
            OcrDetected = false;
            OnPropertyChanged(nameof(FileName));
            OnPropertyChanged(nameof(StatusIcon));
            OnPropertyChanged(nameof(StatusColor));
            OnPropertyChanged(nameof(StatusTooltip));
        }
    }
    /// <summary>
    /// Raises no change notification; the status properties below are refreshed only through the
    /// FileName setter.
    /// </summary>
    public bool OcrDetected { get; set; }
    public string StatusIcon => OcrDetected ? "TextRecognition" : "PencilOutline";
    public Brush StatusColor => OcrDetected ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Orange);
    public string StatusTooltip => OcrDetected ? "OCR erkannt" : "Manuell bearbeitet";

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

public partial class PdfSplitterControl : UserControl
{
    /// <summary>
    /// Path of the loaded PDF, which Save_OnClick reopens to copy pages from.
    /// </summary>
    private string? _sourcePdfPath;
    /// <summary>
    /// Rendered pages, where index i holds page i + 1; these bitmaps are disposed when a new PDF
    /// replaces them.
    /// </summary>
    private List<System.Drawing.Bitmap> _pageImages = new List<System.Drawing.Bitmap>();
    private List<PdfPageEntry> _pageEntries = new List<PdfPageEntry>();

    // Pan-State
    private Point _startMousePos;
    /// <summary>
    /// True from left-button down to up on the preview; MouseMove pans only while it is set.
    /// </summary>
    private bool _isPanning;

    public PdfSplitterControl()
    {
        InitializeComponent();

        // The tunneling preview event lets the zoom handler see the wheel before the ScrollViewer
        // does.
        PreviewScrollViewer.PreviewMouseWheel += PreviewScrollViewer_MouseWheel;

        PreviewImage.MouseLeftButtonDown += PreviewImage_MouseLeftButtonDown;
        PreviewImage.MouseMove += PreviewImage_MouseMove;
        PreviewImage.MouseLeftButtonUp += PreviewImage_MouseLeftButtonUp;

        // Every resize refits the preview and discards any manual zoom or pan.
        SizeChanged += (s, e) => FitToScreen();
    }

    private async void OpenPdf_OnClick(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "PDF-Dateien (*.pdf)|*.pdf",
            Title = "PDF-Datei auswählen"
        };

        if (dlg.ShowDialog() != true)
            return;

        _sourcePdfPath = dlg.FileName;
        await LoadPdfAsync(_sourcePdfPath);
    }

    /// <summary>
    /// Save is re-enabled only on the success path, so it stays disabled after a failure or a PDF
    /// with no pages.
    /// </summary>
    private async Task LoadPdfAsync(string pdfPath)
    {
        StatusText.Text = "PDF wird geladen...";
        OpenPdfButton.IsEnabled = false;
        SaveButton.IsEnabled = false;
        Cursor = System.Windows.Input.Cursors.Wait;

        try
        {
            // Rendering at 300 dpi runs off the UI thread; the await resumes on the UI thread, so
            // the controls below can be touched.
            var pageImages = await Task.Run(() =>
                PdfToBitmapConverter.GetImages(pdfPath, 300));

            // The previous document's rows, preview and bitmaps are dropped before OCR starts, so
            // no row can show or touch a page of either document meanwhile.
            PageListDataGrid.ItemsSource = null;
            PreviewImage.Source = null;
            _pageEntries = new List<PdfPageEntry>();
            // The list of old bitmaps is disposed before the new list replaces it.
            _pageImages.ForEach(image => image.Dispose());
            _pageImages = pageImages;

            if (_pageImages.Count == 0)
            {
                StatusText.Text = "Keine Seiten gefunden.";
                return;
            }

            StatusText.Text = "OCR wird durchgeführt...";

            // OCR also runs on a worker thread; the grid has no items during that time.
            _pageEntries = await Task.Run(() => BuildPageEntries(_pageImages));

            PageListDataGrid.ItemsSource = null;
            PageListDataGrid.ItemsSource = _pageEntries;

            // Selecting the first row fires SelectionChanged, which shows page 1 in the preview.
            if (_pageEntries.Count > 0)
                PageListDataGrid.SelectedIndex = 0;

            SaveButton.IsEnabled = true;
            StatusText.Text = $"{_pageImages.Count} Seiten geladen.";
        }
        catch (Exception ex)
        {
            MessageBox.Show("Fehler beim Laden der PDF:\n" + ex.Message, "Fehler",
                MessageBoxButton.OK, MessageBoxImage.Error);
            StatusText.Text = "Fehler beim Laden.";
        }
        finally
        {
            OpenPdfButton.IsEnabled = true;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }

    /// <summary>
    /// One engine serves all pages, and usedNames is shared across them, so repeated stamps in one
    /// PDF get distinct names.
    /// </summary>
    private List<PdfPageEntry> BuildPageEntries(List<System.Drawing.Bitmap> images)
    {
        var entries = new List<PdfPageEntry>();
        var usedNames = new Dictionary<string, int>();

        // tessdata-Deutsch-Modell muss im Ausgabeverzeichnis liegen
        using var engine = new Tesseract.TesseractEngine(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata"), "deu",
            Tesseract.EngineMode.Default);

        engine.SetVariable("tessedit_pageseg_mode", "11"); // Sparse Text
        // Limits recognition to letters including umlauts, digits and a few symbols, among them
        // the ':' and '.' that the stamp pattern needs.
        engine.SetVariable("tessedit_char_whitelist",
            "ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÜabcdefghijklmnopqrstuvwxyzäöüß0123456789()*+&-_,.'\t :/¹²³⁴⁵⁶⁷⁸⁹");

        for (int i = 0; i < images.Count; i++)
        {
            var bitmap = images[i];
            var ocrText = PerformOcrOnPage(engine, bitmap);
            var (fileName, detected) = ExtractFileNameFromOcr(ocrText, usedNames);

            entries.Add(new PdfPageEntry
            {
                PageNumber = i + 1,
                FileName = fileName,
                OcrDetected = detected,
            });
        }

        return entries;
    }

    /// <summary>
    /// Führt OCR auf einer Seite aus.
    /// Gibt nur den Bereich um die erste Zeile zurück (Dateiname ist immer dort).
    /// </summary>
    private static string PerformOcrOnPage(Tesseract.TesseractEngine engine, System.Drawing.Bitmap bitmap)
    {
        // Oberes Siebtel des Bildes (mindestens 100 Pixel)
        var firstLineHeight = Math.Max(100, bitmap.Height / 7);
        // Example: an A4 page at 300 dpi is 2480×3508 px, so the strip is 2480×501 px (3508 / 7).
        var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, firstLineHeight);

        using var cropped = bitmap.Clone(rect, bitmap.PixelFormat);
        using var ms = new System.IO.MemoryStream();
        // The crop is encoded as PNG and loaded as a Tesseract Pix, the image type the engine
        // processes.
        cropped.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        ms.Position = 0;
        using var pix = Tesseract.Pix.LoadFromMemory(ms.ToArray());
        using var page = engine.Process(pix, Tesseract.PageSegMode.SingleBlock);
        return page.GetText();
    }

    /// <summary>
    /// Sucht im OCR-Text nach Pattern: "15:27 06.01.19" oder "15:32 24.01.25"
    /// Format: HH:MM DD.MM.YY
    /// Sekunden: Immer 00 → FileName: YYYY-MM-DD HH-mm-00
    /// Duplikate: "YYYY-MM-DD HH-mm-xx", ohne Treffer: "Seite"
    /// </summary>
    private static (string FileName, bool Detected) ExtractFileNameFromOcr(
        string ocrText, Dictionary<string, int> usedNames)
    {
        // Pattern: Uhrzeit (HH:MM oder HH.MM), danach Datum DD.MM.YY(YY)
        var pattern = @"(\d{1,2})[:.](\d{2})\s+(\d{2})[.](\d{2})[.](\d{2,4})";
        // Only the first match is used. Example: "15:27 06.01.19" gives 15, 27, 06, 01, 19, then
        // year 2019 and name "2019-01-06 15-27-00".
        var match = Regex.Match(ocrText, pattern);

        // "Seite" is not entered in usedNames, so every unmatched page gets this same name; at
        // save time, clashes get a " (n)" suffix instead.
        if (!match.Success)
            return ("Seite", false);

        // The groups hold only digits, so int.Parse succeeds; the values go into the name as read.
        var hour = int.Parse(match.Groups[1].Value);
        var minute = int.Parse(match.Groups[2].Value);
        var day = int.Parse(match.Groups[3].Value);
        var month = int.Parse(match.Groups[4].Value);
        var year = int.Parse(match.Groups[5].Value);

        // Zweistelliges Jahr: 2000 addieren
        if (year < 100) year += 2000;

        // Format: YYYY-MM-DD HH-mm-00
        var baseName = $"{year:D4}-{month:D2}-{day:D2} {hour:D2}-{minute:D2}-00";

        // Example: three pages stamped 2019-01-06 15:27 become "...15-27-00", "...15-27-01" and
        // "...15-27-02"; each generated name is also recorded.
        if (usedNames.ContainsKey(baseName))
        {
            usedNames[baseName]++;
            var counter = usedNames[baseName];
            var name = $"{year:D4}-{month:D2}-{day:D2} {hour:D2}-{minute:D2}-{counter:D2}";
            usedNames[name] = 0;
            return (name, true);
        }

        usedNames[baseName] = 0;
        return (baseName, true);
    }

    private void PageListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PageListDataGrid.SelectedItem is not PdfPageEntry entry)
            return;

        // The row's PageNumber, not its position, picks the bitmap; the bounds check skips rows
        // with no matching page.
        var index = entry.PageNumber - 1;
        if (index >= 0 && index < _pageImages.Count)
            ShowPreviewImage(_pageImages[index]);
    }

    private void ShowPreviewImage(System.Drawing.Bitmap bitmap)
    {
        PreviewImage.Source = ConvertBitmapToBitmapImage(bitmap);
        // The image is sized in source pixels, so FitToScreen's scale is a ratio of viewer size to
        // page pixels.
        PreviewImage.Width = bitmap.Width;
        PreviewImage.Height = bitmap.Height;

        FitToScreen();
    }

    private static System.Windows.Media.Imaging.BitmapImage ConvertBitmapToBitmapImage(
        System.Drawing.Bitmap bitmap)
    {
        using var ms = new System.IO.MemoryStream();
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        // The stream is rewound so BitmapImage reads it from the start.
        ms.Position = 0;

        var bi = new System.Windows.Media.Imaging.BitmapImage();
        bi.BeginInit();
        bi.StreamSource = ms;
        // OnLoad decodes the whole stream during EndInit, so disposing the MemoryStream on return
        // leaves the image intact.
        bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bi.EndInit();
        return bi;
    }

    #region Pan & Zoom

    /// <summary>
    /// Zooms around the pointer, with view position = translate + image point × scale. Example:
    /// pointer X 200, translate 0, scale 1 gives absX 200; zooming in gives scale 1.1 and translate
    /// 200 − 220 = −20, so image point 200 stays under the pointer.
    /// </summary>
    private void PreviewScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (PreviewImage.Source == null)
            return;

        var point = e.GetPosition(PreviewScrollViewer);
        var absX = (point.X - previewTranslateTransform.X) / previewScaleTransform.ScaleX;
        var absY = (point.Y - previewTranslateTransform.Y) / previewScaleTransform.ScaleY;

        // Each wheel event scales by 10% in or out, whatever Delta's size; no upper or lower limit
        // is applied.
        var zoomFactor = e.Delta > 0 ? 1.1 : 0.9;
        var newScale = previewScaleTransform.ScaleX * zoomFactor;

        previewTranslateTransform.X = point.X - absX * newScale;
        previewTranslateTransform.Y = point.Y - absY * newScale;

        previewScaleTransform.ScaleX = newScale;
        previewScaleTransform.ScaleY = newScale;
    }

    private void PreviewImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _isPanning = true;
        _startMousePos = e.GetPosition(this);
        // Capturing the mouse keeps move and up events arriving when the pointer leaves the image
        // while dragging.
        Mouse.Capture(PreviewImage);
    }

    private void PreviewImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (!_isPanning)
            return;

        var current = e.GetPosition(this);
        var dx = current.X - _startMousePos.X;
        var dy = current.Y - _startMousePos.Y;

        previewTranslateTransform.X += dx;
        previewTranslateTransform.Y += dy;

        // The start point moves with each event, so each move adds only the distance since the
        // previous one.
        _startMousePos = current;
    }

    private void PreviewImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        _isPanning = false;
        Mouse.Capture(null);
    }

    /// <summary>
    /// Fits the whole page and centers it. Example: a 800×600 viewer and a 2480×3508 page give
    /// scales 0.323 and 0.171, so scale 0.171; X = (800 − 424) / 2 = 188 and Y = 0.
    /// </summary>
    private void FitToScreen()
    {
        if (PreviewImage.Source == null || PreviewScrollViewer.ActualWidth == 0 || PreviewScrollViewer.ActualHeight == 0)
            return;

        var scaleX = PreviewScrollViewer.ActualWidth / PreviewImage.Width;
        var scaleY = PreviewScrollViewer.ActualHeight / PreviewImage.Height;
        var scale = Math.Min(scaleX, scaleY);

        previewScaleTransform.ScaleX = scale;
        previewScaleTransform.ScaleY = scale;

        previewTranslateTransform.X = (PreviewScrollViewer.ActualWidth - PreviewImage.Width * scale) / 2;
        previewTranslateTransform.Y = (PreviewScrollViewer.ActualHeight - PreviewImage.Height * scale) / 2;
    }

    private void FitToScreen_OnClick(object sender, RoutedEventArgs e)
    {
        FitToScreen();
    }

    #endregion

    #region Speichern

    /// <summary>
    /// Pages and rows are paired by index, and the loop stops at the shorter of the two counts.
    /// </summary>
    private void Save_OnClick(object sender, RoutedEventArgs e)
    {
        if (_sourcePdfPath == null || _pageEntries.Count == 0)
            return;

        // The import directory comes from KeyValueHelper and is created when missing; if that
        // fails, nothing is written.
        var importPath = KeyValueHelper.Instance.ImportPath;
        if (!Directory.Exists(importPath))
        {
            try
            {
                Directory.CreateDirectory(importPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Verzeichnis konnte nicht erstellt werden:\n" + importPath + "\n\n" + ex.Message,
                    "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        try
        {
            SaveButton.IsEnabled = false;
            Cursor = System.Windows.Input.Cursors.Wait;

            // Import mode is required for PdfSharp to copy pages into another document.
            using var sourceDocument = PdfReader.Open(_sourcePdfPath, PdfDocumentOpenMode.Import);
            int savedCount = 0;

            for (int i = 0; i < sourceDocument.PageCount && i < _pageEntries.Count; i++)
            {
                var fileName = SanitizeFileName(_pageEntries[i].FileName);
                // A name left empty after cleaning becomes "Seite_" plus the page number.
                if (string.IsNullOrWhiteSpace(fileName))
                    fileName = $"Seite_{i + 1}";

                var outputPath = Path.Combine(importPath, fileName + ".pdf");

                // Duplikate am Ziel: Zähler anfügen
                var ziel = outputPath;
                int zielCounter = 1;
                // Existing files get " (1)", " (2)", and so on. This also separates pages in one
                // run that share a name, such as several "Seite" pages.
                while (File.Exists(ziel))
                {
                    ziel = Path.Combine(importPath, $"{fileName} ({zielCounter}).pdf");
                    zielCounter++;
                }

                var newDocument = new PdfDocument();
                newDocument.AddPage(sourceDocument.Pages[i]);
                newDocument.Save(ziel);
                savedCount++;
            }

            // If an error stops the loop, the files written before it stay in place, and the count
            // shown here is never reached.
            StatusText.Text = $"{savedCount} PDFs gespeichert in {importPath}";
            MessageBox.Show($"{savedCount} PDF-Dateien wurden gespeichert in:\n{importPath}",
                "Speichern erfolgreich", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Fehler beim Speichern:\n" + ex.Message, "Fehler",
                MessageBoxButton.OK, MessageBoxImage.Error);
            StatusText.Text = "Fehler beim Speichern.";
        }
        finally
        {
            SaveButton.IsEnabled = true;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }

    /// <summary>
    /// Each character that Windows forbids in file names becomes '_', and surrounding whitespace is
    /// trimmed; for example, "a:b " becomes "a_b".
    /// </summary>
    private static string SanitizeFileName(string fileName)
    {
        foreach (var c in Path.GetInvalidFileNameChars())
            fileName = fileName.Replace(c, '_');

        return fileName.Trim();
    }

    #endregion
}

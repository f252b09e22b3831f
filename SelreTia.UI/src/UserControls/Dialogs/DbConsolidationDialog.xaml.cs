using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace SelreTia.UI.UserControls.Dialogs
{
    /// <summary>
    /// Dialog zur Konsolidierung von DB-Vertragsdaten
    /// Zeigt alle Verträge mit ihrem Merge-Status an
    /// </summary>
    public partial class DbConsolidationDialog : Window
    {
        /// <summary>
        /// Resolved once in the constructor; constructing the dialog throws if the service cannot
        /// be found, so it never runs without one.
        /// </summary>
        private readonly IContractService _contractService;
        private List<ContractPdfConsolidationResult> _consolidationData = new();
        /// <summary>
        /// Empty means no PDF check and no preview: the existence flags keep their loaded value and
        /// the viewer is never filled.
        /// </summary>
        private string _pdfBasePath = "";

        public DbConsolidationDialog()
        {
            InitializeComponent();
            _contractService = GetContractService();
            Loaded += DbConsolidationDialog_Loaded;
        }

        /// <summary>
        /// Basispfad für PDF-Dateien (wird von MainWindow gesetzt).
        /// </summary>
        public string PdfBasePath
        {
            get => _pdfBasePath;
            set => _pdfBasePath = value;
        }

        /// <summary>
        /// Looks the provider up by reflection on a property named ServiceProvider, so any
        /// Application subclass exposing one works without a compile-time reference.
        /// </summary>
        private static IContractService GetContractService()
        {
            var app = Application.Current;

            // Einige Projekte halten den IServiceProvider unter Application.ServiceProvider
            var prop = app.GetType().GetProperty("ServiceProvider");
            if (prop?.GetValue(app) is IServiceProvider sp)
            {
                var svc = sp.GetService(typeof(IContractService)) as IContractService;
                if (svc != null) return svc;
            }

            throw new InvalidOperationException("IContractService konnte nicht aufgelöst werden.");
        }

        private async void DbConsolidationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            try
            {
                StatusTextBlock.Text = "Lade Daten...";
                this.Cursor = Cursors.Wait;

                // Replaces the whole list, so any unsaved flags or extracted values from a
                // previous load are discarded.
                _consolidationData = await _contractService.GetContractPdfConsolidationAsync();

                // Sonderzubuchung-Verträge ausblenden
                _consolidationData = _consolidationData
                    .Where(c => c.ContractType != ContractType.Sonderzubuchung)
                    .ToList();

                // Prüfe welche PDFs physisch existieren
                if (!string.IsNullOrEmpty(_pdfBasePath))
                {
                    // Rows without a file name keep whatever PdfFileExists the service returned.
                    foreach (var item in _consolidationData)
                    {
                        if (!string.IsNullOrEmpty(item.PdfFileName))
                        {
                            var fullPath = Path.Combine(_pdfBasePath, item.PdfFileName);
                            item.PdfFileExists = File.Exists(fullPath);
                        }
                    }
                }

                // Assigns a plain List, so the grid only shows edits after an explicit
                // Items.Refresh.
                ConsolidationDataGrid.ItemsSource = _consolidationData;
                CountTextBlock.Text = $"Einträge: {_consolidationData.Count}";
                StatusTextBlock.Text = "Bereit";
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = $"Fehler: {ex.Message}";
                MessageBox.Show($"Fehler beim Laden der Daten:\n{ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private async void ConsolidationDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Zeige PDF des ausgewählten Eintrags an
            var selectedItem = ConsolidationDataGrid.SelectedItem as ContractPdfConsolidationResult;
            if (selectedItem == null)
            {
                PdfFileNameTextBlock.Text = "";
                return;
            }

            // Selection also fires when the list is reloaded or cleared; a null selection only
            // blanks the file name label.
            var pdfFileName = selectedItem.PdfFileName;
            if (string.IsNullOrEmpty(pdfFileName))
            {
                PdfFileNameTextBlock.Text = "Keine PDF-Datei zugeordnet";
                return;
            }

            PdfFileNameTextBlock.Text = pdfFileName;

            if (!string.IsNullOrEmpty(_pdfBasePath))
            {
                var fullPath = Path.Combine(_pdfBasePath, pdfFileName);
                if (File.Exists(fullPath))
                {
                    try
                    {
                        // An import whose row is no longer selected when rendering ends is
                        // dropped, so fast clicking cannot leave an older PDF shown last.
                        await PdfImageControl.ImportPdf(fullPath, () => ConsolidationDataGrid.SelectedItem == selectedItem);
                        StatusTextBlock.Text = "";
                    }
                    catch (Exception ex)
                    {
                        StatusTextBlock.Text = $"PDF-Fehler: {ex.Message}";
                    }
                }
                else
                {
                    StatusTextBlock.Text = $"PDF nicht gefunden: {fullPath}";
                }
            }
        }

        private void ConsolidationDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = ConsolidationDataGrid.SelectedItem as ContractPdfConsolidationResult;
            if (selectedItem == null)
            {
                return;
            }

            var editDialog = new NoteEditDialog(selectedItem)
            {
                Owner = this
            };

            // Both flags are set even if nothing was changed in the dialog, so the row is always
            // included in the next save.
            if (editDialog.ShowDialog() == true && editDialog.IsSaved)
            {
                // RemainingNote is cleared, so the edited Note wins over a note cleaned earlier by
                // device consolidation at save time.
                selectedItem.Note = editDialog.Note;
                selectedItem.RemainingNote = null;
                selectedItem.DeviceDescription = editDialog.DeviceDescription;
                selectedItem.DeviceNumber = editDialog.DeviceNumber;
                selectedItem.ContractOptions = editDialog.ContractOptions;
                selectedItem.ProvisionClass = editDialog.ProvisionClass;
                selectedItem.DeviceDescriptionNumberChanged = true;
                selectedItem.ContractOptionsProvisionClassChanged = true;

                ConsolidationDataGrid.Items.Refresh();
                StatusTextBlock.Text = $"Eintrag wurde aktualisiert.";
            }
        }

        /// <summary>
        /// Lädt die Daten neu (kann von außen aufgerufen werden)
        /// </summary>
        public async Task RefreshDataAsync()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Konsolidiert Geräteinformationen (Endgerät und Artikelnummer) aus Notes in die entsprechenden Datenbankfelder.
        /// Extrahiert die Werte und entfernt sie aus den Notes.
        /// </summary>
        private async void ConsolidateDeviceInfoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConsolidateDeviceInfoButton.IsEnabled = false;
                this.Cursor = Cursors.Wait;
                StatusTextBlock.Text = "Konsolidiere Geräteinformationen...";

                int updatedCount = 0;
                // Only rows with a non-blank note are looked at; running the button twice changes
                // nothing because filled fields are never overwritten.
                foreach (var item in _consolidationData)
                {
                    // Prüfe ob Note vorhanden ist
                    if (!string.IsNullOrWhiteSpace(item.Note))
                    {
                        // Extrahiere "Endgerät: " und "Artikelnummer: " aus der Note und entferne diese Zeilen
                        var (endgeraet, artikelnummer, cleanedNote) = ExtractDeviceInfoFromNote(item.Note);

                        // The note is only replaced when at least one field was actually filled;
                        // if both fields were already set, the tag lines stay in the note.
                        bool hasChanges = false;

                        // Setze DeviceDescription nur wenn extrahiert und aktuell leer
                        if (!string.IsNullOrWhiteSpace(endgeraet) && string.IsNullOrWhiteSpace(item.DeviceDescription))
                        {
                            item.DeviceDescription = endgeraet;
                            hasChanges = true;
                        }

                        // Setze DeviceNumber nur wenn extrahiert und aktuell leer
                        if (!string.IsNullOrWhiteSpace(artikelnummer) && string.IsNullOrWhiteSpace(item.DeviceNumber))
                        {
                            item.DeviceNumber = artikelnummer;
                            hasChanges = true;
                        }

                        if (hasChanges)
                        {
                            // RemainingNote is used instead of Note so the grid keeps showing the
                            // original text until saving; an empty string here later saves as
                            // null.
                            item.RemainingNote = cleanedNote?.Trim() ?? "";
                            item.DeviceDescriptionNumberChanged = true;
                            updatedCount++;
                        }
                    }
                }

                // Aktualisiere die DataGrid
                ConsolidationDataGrid.Items.Refresh();
                StatusTextBlock.Text = $"Konsolidierung abgeschlossen. {updatedCount} Einträge aktualisiert.";
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = $"Fehler: {ex.Message}";
                MessageBox.Show($"Fehler bei der Konsolidierung:\n{ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ConsolidateDeviceInfoButton.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Extrahiert Endgerät und Artikelnummer aus einer Note und gibt die bereinigte Note zurück.
        /// Die Zeilen mit Endgerät und Artikelnummer werden aus der Note entfernt.
        /// </summary>
        /// <param name="note">Die ursprüngliche Note</param>
        /// <returns>Tuple mit (Endgerät, Artikelnummer, bereinigte Note)</returns>
        private static (string? endgeraet, string? artikelnummer, string? cleanedNote) ExtractDeviceInfoFromNote(string note)
        {
            // Only the first match of each tag is taken; later duplicates stay in the note.
            string? endgeraet = null;
            string? artikelnummer = null;
            // Example: "Endgerät: X\nArtikelnummer: 12\nRest" becomes "\n\nRest", then "Rest"
            // after collapsing and trimming.
            string cleanedNote = note;

            // Suche nach "Endgerät: " (case-insensitive)
            var endgeraetRegex = new Regex(@"Endger[äa]t:\s*(.+?)(?=\r?\n|$)", RegexOptions.IgnoreCase);
            // The lookahead stops at the line end without consuming it, so removing the match
            // leaves the newline behind for the blank-line cleanup below.
            var endgeraetMatch = endgeraetRegex.Match(cleanedNote);

            if (endgeraetMatch.Success)
            {
                endgeraet = endgeraetMatch.Groups[1].Value.Trim();
                // Entferne den gefundenen Eintrag (ohne abschließenden Zeilenumbruch)
                cleanedNote = cleanedNote.Replace(endgeraetMatch.Value, "");
            }

            // Suche nach "Artikelnummer: " (case-insensitive)
            var artikelRegex = new Regex(@"Artikelnummer:\s*(.+?)(?=\r?\n|$)", RegexOptions.IgnoreCase);
            // Searched in the already cleaned note, so an Artikelnummer on the same line as the
            // device is not found if it was taken into the device value.
            var artikelMatch = artikelRegex.Match(cleanedNote);

            if (artikelMatch.Success)
            {
                artikelnummer = artikelMatch.Groups[1].Value.Trim();
                // Entferne die gesamte Zeile
                cleanedNote = cleanedNote.Replace(artikelMatch.Value, "");
            }

            // Entferne mehrfache Leerzeilen und trimme
            cleanedNote = Regex.Replace(cleanedNote, @"(\r?\n){2,}", "\n").Trim();

            return (endgeraet, artikelnummer, cleanedNote);
        }

        /// <summary>
        /// Konsolidiert Optionen und Provisionsklassen aus den OCR-Daten.
        /// - Option 1: Sucht in OCR-Text nach "Onlineschutz" (Tippfehlertolerant)
        /// - Option 2: Sucht in OCR-Text nach "O2TV" bzw. "O2TV-Box" etc.
        /// - Provisionsklasse: Sucht in OCR-Zeilen nach "Provisionsklasse" und extrahiert Zahl
        /// </summary>
        private void ConsolidateOptionsAndProvisionClassButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConsolidateOptionsAndProvisionClassButton.IsEnabled = false;
                this.Cursor = Cursors.Wait;
                StatusTextBlock.Text = "Konsolidiere Optionen und Provisionsklassen...";

                int updatedCount = 0;
                foreach (var item in _consolidationData)
                {
                    // Prüfe ob OCR-Daten vorhanden sind
                    if (!string.IsNullOrWhiteSpace(item.OcrText))
                    {
                        // Only empty fields are filled: ProvisionClass 0 and blank ContractOptions
                        // count as empty.
                        bool hasChanges = false;

                        // Extrahiere Textzeilen aus dem hOCR-HTML
                        var lineTexts = ExtractOcrLineTexts(item.OcrText);

                        // Provisionsklasse aus OCR
                        if (item.ProvisionClass == 0)
                        {
                            int provisionClass = ExtractProvisionClassFromLines(lineTexts);
                            if (provisionClass > 0)
                            {
                                item.ProvisionClass = provisionClass;
                                hasChanges = true;
                            }
                        }

                        // Kontraktoptionen aus OCR (Onlineschutz / O2TV)
                        if (string.IsNullOrWhiteSpace(item.ContractOptions))
                        {
                            // Lines are joined with spaces so terms split across line breaks can
                            // still match.
                            string? options = ExtractContractOptions(string.Join(" ", lineTexts));
                            if (!string.IsNullOrEmpty(options))
                            {
                                item.ContractOptions = options;
                                hasChanges = true;
                            }
                        }

                        if (hasChanges)
                        {
                            item.ContractOptionsProvisionClassChanged = true;
                            updatedCount++;
                        }
                    }
                }

                // Aktualisiere die DataGrid
                ConsolidationDataGrid.Items.Refresh();
                StatusTextBlock.Text = $"Konsolidierung abgeschlossen. {updatedCount} Einträge aktualisiert.";
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = $"Fehler: {ex.Message}";
                MessageBox.Show($"Fehler bei der Konsolidierung:\n{ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ConsolidateOptionsAndProvisionClassButton.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Extrahiert Textzeilen aus dem hOCR-HTML des OCR-Textes.
        /// Nutzt die ocrx_word-Spans innerhalb der ocr_line-Spans um die Textzeilen zu erhalten.
        /// </summary>
        private static List<string> ExtractOcrLineTexts(string ocrHtml)
        {
            var lines = new List<string>();

            // Fallback: Falls kein hOCR-HTML vorhanden ist (alte Daten), einfachen Text zurückgeben
            if (!ocrHtml.Contains("<span"))
            {
                // Plain text is split on CR and LF; blank and whitespace-only lines are dropped.
                lines.AddRange(ocrHtml.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Trim())
                    .Where(l => !string.IsNullOrEmpty(l)));
                return lines;
            }

            // hOCR-Format: Jede Zeile ist in <span class='ocr_line' ...> eingebettet
            // Die Wörter innerhalb sind in <span class='ocrx_word' ...>Text</span>
            var wordRegex = new Regex(@"<span\s+class='ocrx_word'[^>]*>([^<]+)</span>", RegexOptions.IgnoreCase);
            var lineRegex = new Regex(@"<span\s+class='ocr_line'[^>]*>", RegexOptions.IgnoreCase);

            // Teile HTML bei ocr_line-Spans auf
            string[] lineSplits = lineRegex.Split(ocrHtml);

            foreach (var lineBlock in lineSplits)
            {
                var words = wordRegex.Matches(lineBlock)
                    .Select(m => m.Groups[1].Value.Trim())
                    .Where(w => !string.IsNullOrEmpty(w))
                    .ToList();

                if (words.Count > 0)
                {
                    lines.Add(string.Join(" ", words));
                }
            }

            return lines;
        }

        /// <summary>
        /// Extrahiert die Provisionsklasse (Zahl) aus den OCR-Zeilen.
        /// Sucht nach Zeilen mit "Provisionsklasse" (Tippfehlertolerant: mindestens 70% Ähnlichkeit)
        /// und extrahiert die Zahl aus der Zeile.
        /// Wenn keine Zahl in der gleichen Zeile gefunden wird, werden alle Zeilen wortweise durchsucht.
        /// </summary>
        private static int ExtractProvisionClassFromLines(List<string> lineTexts)
        {
            // Suche nach "Provisionsklasse" (Tippfehlertolerant)
            foreach (var line in lineTexts)
            {
                if (StringSimilarityHelper.ContainsSimilar(line, "Provisionsklasse", threshold: 0.7))
                {
                    // Extrahiere Zahl aus der Zeile
                    int provisionClass = ProvisionClassHelper.ParseProvisionClass(line);
                    if (provisionClass > 0)
                    {
                        return provisionClass;
                    }

                    // Falls keine Zahl in der gleichen Zeile, suche in allen Zeilen
                    foreach (var otherLine in lineTexts)
                    {
                        // Fallback scans every line from the top, so the first qualifying number
                        // anywhere in the document wins, even before the keyword line.
                        foreach (var word in otherLine.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Words longer than ten characters are skipped to keep long number
                            // sequences from being read as a class.
                            if (word.Length <= 10)
                            {
                                provisionClass = ProvisionClassHelper.ParseProvisionClass(word);
                                if (provisionClass > 0)
                                {
                                    return provisionClass;
                                }
                            }
                        }
                    }
                }
            }

            // 0 means not found and leaves the stored class untouched.
            return 0;
        }

        /// <summary>
        /// Extrahiert Kontraktoptionen aus dem OCR-Text (Tippfehlertolerant).
        /// - Option 1: "Onlineschutz" in verschiedenen Schreibweisen
        /// - Option 2: "O2TV-Box" oder ähnliche Schreibweisen in verschiedenen Varianten
        /// </summary>
        private static string? ExtractContractOptions(string ocrText)
        {
            // Order is fixed: Onlineschutz first, then O2TV, so the saved string is stable.
            var foundOptions = new List<ProvisionType>();

            // Prüfe auf Onlineschutz (Tippfehlertolerant über StringSimilarityHelper)
            if (StringSimilarityHelper.ContainsSimilar(ocrText, "Onlineschutz", threshold: 0.75))
            {
                var onlineschutz = ProvisionClassHelper.GetProvisionTypesForContractType(ContractType.Onlineschutz);
                if (onlineschutz.Length > 0)
                {
                    // Only the first provision type of each contract type is used.
                    foundOptions.Add(onlineschutz[0]);
                }
            }

            // Prüfe auf O2TV-Box oder ähnliche Schreibweisen
            // Direkte Enthält-Prüfung für Kürzel (da StringSimilarity bei kurzen Wörtern unzuverlässig ist)
            if (ocrText.Contains("O2TV", StringComparison.OrdinalIgnoreCase) ||
                ocrText.Contains("O2 TV", StringComparison.OrdinalIgnoreCase) ||
                ocrText.Contains("O2-TV", StringComparison.OrdinalIgnoreCase) ||
                ocrText.Contains("02TV", StringComparison.OrdinalIgnoreCase) ||  // 0 statt O (OCR)
                ocrText.Contains("02 TV", StringComparison.OrdinalIgnoreCase))
            {
                var o2tv = ProvisionClassHelper.GetProvisionTypesForContractType(ContractType.O2TV);
                if (o2tv.Length > 0)
                {
                    foundOptions.Add(o2tv[0]);
                }
            }

            // Gib die gefundenen ProvisionTypen als String zurück
            if (foundOptions.Count > 0)
            {
                // Stored as numeric enum values joined by ";", e.g. "3;7" for two found options.
                return string.Join(";", foundOptions.Select(o => ((int)o).ToString()));
            }

            return null;
        }

        /// <summary>
        /// Speichert alle Änderungen in der Datenbank.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveButton.IsEnabled = false;
                this.Cursor = Cursors.Wait;

                // Sammle alle geänderten Items
                var changedItems = _consolidationData
                    .Where(c => c.DeviceDescriptionNumberChanged || c.ContractOptionsProvisionClassChanged)
                    .ToList();

                // Returning here still runs finally, which re-enables the button.
                if (changedItems.Count == 0)
                {
                    StatusTextBlock.Text = "Keine Änderungen zum Speichern vorhanden.";
                    return;
                }

                StatusTextBlock.Text = $"Speichere {changedItems.Count} Einträge...";

                int savedCount = 0;
                int errorCount = 0;

                // Items are saved one at a time; a failure only counts the error and keeps the
                // flags so the next save retries it.
                foreach (var item in changedItems)
                {
                    // Übermittle die bereinigte Note – ist RemainingNote leer, wird null übermittelt; ist sie null, die bisherige Note
                    string? noteToSave = item.RemainingNote != null
                        ? (string.IsNullOrWhiteSpace(item.RemainingNote) ? null : item.RemainingNote)
                        : item.Note;

                    // Speichere die geänderten Daten über den IContractService
                    bool success = await _contractService.UpdateContractConsolidationDataAsync(
                        item.UniqueIdentifier,
                        item.DeviceDescription,
                        item.DeviceNumber,
                        noteToSave,
                        item.ContractOptions,
                        item.ProvisionClass);

                    if (success)
                    {
                        // Aktualisiere das Item mit dem bereinigten Note
                        item.Note = noteToSave;
                        // Reset so a later save does not send this cleaned note over a newer Note
                        // edit.
                        item.RemainingNote = null; // Marker für "schon bereinigt"
                        item.DeviceDescriptionNumberChanged = false;
                        item.ContractOptionsProvisionClassChanged = false;
                        savedCount++;
                    }
                    else
                    {
                        errorCount++;
                    }
                }

                ConsolidationDataGrid.Items.Refresh();
                StatusTextBlock.Text = errorCount == 0
                    ? $"{savedCount} Einträge erfolgreich gespeichert."
                    : $"{savedCount} gespeichert, {errorCount} Fehler.";
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = $"Fehler: {ex.Message}";
                MessageBox.Show($"Fehler beim Speichern:\n{ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SaveButton.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}

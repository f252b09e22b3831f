/*
 * Code-behind for the contract list view: it shows the shared contract view model in a grid sorted
 * by creation date, and reloads the contract data each time the control is loaded. Its period and
 * date-row selectors pass their indexes to the view model, which filters the contracts, and the
 * code then marks the filtered date column in red. Buttons and row clicks open dialogs that add or
 * edit contracts through the view model and then scroll to the changed row. Two MigraDoc reports
 * render the selected contracts to a PDF in the user's Documents folder and open it with the
 * shell. The end-date report needs the customer list to be loaded first, so its button loads it
 * before building the report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using SelreTia.Common.Helper;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;
using SelreTia.Helper;
using SelreTia.Models;

namespace SelreTia.UserControls;

public partial class ContractList : UserControl
{
    /// <summary>
    /// Shared view models taken from App, so contracts and customers changed here are the same
    /// instances other views use.
    /// </summary>
    private readonly CustomerViewModel _customerViewModel;
    private readonly ContractViewModel _contractViewModel;

    public ContractList()
    {
        InitializeComponent();

        // DataGrid Sortierung hinzufügen
        ContractDataGrid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("CreateDate", System.ComponentModel.ListSortDirection.Descending));

        _contractViewModel = App.ContractViewModel;
        _customerViewModel = App.CustomerViewModel;

        // Sicherstellen, dass die Daten noch geladen werden
        Loaded += ContractList_Loaded;
    }

    /// <summary>
    /// WPF can raise Loaded again each time the control is put back into the visual tree, so the
    /// contract data is reloaded on every such visit. The DataContext is only set after the await.
    /// </summary>
    private async void ContractList_Loaded(object sender, RoutedEventArgs e)
    {
        // Daten erst laden wenn alles fertig ist
        await _contractViewModel.LoadDataAsync();
        LoadContracts();
    }

    private void PackIcon_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The icon's Tag carries the bare file name. Any other sender or tag type is ignored.
        if (sender is not MaterialDesignThemes.Wpf.PackIcon icon || icon.Tag is not string fileName)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(fileName))
        {
            return;
        }

        try
        {
            // The file is looked up under the configured import folder. For example, an ImportPath
            // of C:\Import and a Tag of a.pdf give C:\Import\a.pdf.
            string filePath = $"{KeyValueHelper.Instance.ImportPath}\\{fileName}";

            if (File.Exists(filePath))
            {
                // Mit der Standardanwendung öffnen
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            else
            {
                MessageBox.Show($"Die Datei '{fileName}' konnte nicht gefunden werden.");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Fehler beim Öffnen der PDF: {ex.Message}");
        }
    }

    public void LoadContracts()
    {
        // Setting the DataContext hands the already loaded view model to the XAML bindings. The
        // data itself is loaded by ContractList_Loaded.
        DataContext = _contractViewModel;
    }

    private async void ShowPdfReportButton_Click(object sender, RoutedEventArgs e)
    {
        // The end-date report reads KB, Kto. and Stadt from the customer list, even before the
        // customer tab was opened.
        await _customerViewModel.LoadDataAsync(false);
        var contractList = _contractViewModel.GetContracts();

        // True as soon as one contract is not of type ContractType.MyHandy. An empty list gives
        // false, so it falls to the MyHandy report with zero entries.
        bool vodafoneFound = contractList.Any(c => c.ContractType != ContractType.MyHandy);

        // The names toggle is only passed to the MyHandy report. The end-date report always prints
        // names.
        bool showNames = ShowNamesInPdfReportToggleButton.IsChecked ?? false;

        if (vodafoneFound)
        {
            // Only Mobilfunk and VVL contracts go into the end-date report; CreatePdf then
            // keeps only those with IsSelected set.
            var list = contractList.Where(c => c.ContractType == ContractType.Mobilfunk || c.ContractType == ContractType.VVL)
                .ToList();
            CreatePdf(list);
        }
        else
        {
            // My Handy
            CreateMyHandyPdf(contractList, showNames);
        }
    }

    private async void AddContractButton_Click(object sender, RoutedEventArgs e)
    {
        // The form's customer pick list needs the customer list, even before the customer tab was
        // opened.
        await _customerViewModel.LoadDataAsync(false);
        // A new, empty Contract is the form's DataContext, and the form's customer panel is made
        // visible for picking the owner.
        var form = new ContractDetailsControl { DataContext = new Contract() };
        form.ShowCustomerStackPanel();

        // The contract is added before the dialog closes and the grid scrolls, so it is already in
        // the grid's items when ScrollToCustomer looks for it.
        form.OnOK += (s, data) =>
        {
            if (data is Contract contract)
            {
                _contractViewModel.AddContract(contract);
            }

            // Closes the dialog that is open in the dialog host. The Cancel handler below does the
            // same without adding anything.
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, null);
            if (data is Contract ctr)
            {
                ScrollToCustomer(ctr);
            }
        };

        form.OnCancel += (s, data) =>
        {
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, null);
        };

        // The form is shown in the host named MainDialogHost. Both handlers above close that same
        // host.
        MaterialDesignThemes.Wpf.DialogHost.Show(form, "MainDialogHost");
    }

    /// <summary>
    /// Two passes: the first ScrollIntoView moves the grid straight away. The second runs after
    /// pending layout work, using the position the view model reports for the contract.
    /// </summary>
    public void ScrollToCustomer(Contract contract)
    {
        // Zuerst ScrollIntoView aufrufen, um die Ansicht anzupassen
        ContractDataGrid.ScrollIntoView(contract);

        // Warten, bis die Aktualisierung der Ansicht abgeschlossen ist, um den richtigen Index zu erhalten
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            // Dann den Index finden und dorthin scrollen
            int index = _contractViewModel.GetContractIndex(contract);

            // A negative index means the view model did not find the contract, and the grid is
            // left where the first pass put it.
            if (index >= 0)
            {
                ContractDataGrid.ScrollIntoView(ContractDataGrid.Items[index]);
            }
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private void PeriodPreselectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedIndex -1 means no period is chosen. The date-row list only makes sense with a
        // period, so it is disabled until one is picked.
        DateRowListBox.IsEnabled = PeriodPreselectionComboBox.SelectedIndex != -1;
        int endDateFilter = DateRowListBox.SelectedIndex;
        bool toggleButtonChecked = AllContractsToggleButton.IsChecked ?? false;

        // The view model gets all three inputs together: the period index, the date column to
        // filter on (-1 if none is chosen) and whether all contracts are included.
        _contractViewModel.UpdateDatesBasedOnMonthSelection(PeriodPreselectionComboBox.SelectedIndex, endDateFilter, toggleButtonChecked);

        UpdateDataGridDateRow();
    }

    private void DateRowListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged can fire while InitializeComponent is still creating elements, before
        // the combo box field is assigned. The guard skips that early call.
        if (PeriodPreselectionComboBox == null)
        {
            return;
        }

        int endDateFilter = DateRowListBox.SelectedIndex;
        bool toggleButtonChecked = AllContractsToggleButton.IsChecked ?? false;

        _contractViewModel.UpdateDatesBasedOnMonthSelection(PeriodPreselectionComboBox.SelectedIndex, endDateFilter, toggleButtonChecked);

        UpdateDataGridDateRow();
    }

    /// <summary>
    /// Colours the date column that the current filter applies to red. With no period chosen, all
    /// three columns go back to black.
    /// </summary>
    private void UpdateDataGridDateRow()
    {
        if (PeriodPreselectionComboBox.SelectedIndex == -1)
        {
            DataGridStartDate.Foreground = System.Windows.Media.Brushes.Black;
            DataGridEndDate.Foreground = System.Windows.Media.Brushes.Black;
            DataGridExtensionData.Foreground = System.Windows.Media.Brushes.Black;

            return;
        }

        // 0=Startdatum; 1=Enddatum; 2=Datum Verlängerung
        switch (DateRowListBox.SelectedIndex)
        {
            case 0:
                DataGridStartDate.Foreground = System.Windows.Media.Brushes.Red;
                DataGridEndDate.Foreground = System.Windows.Media.Brushes.Black;
                DataGridExtensionData.Foreground = System.Windows.Media.Brushes.Black;

                break;

            case 1:
                DataGridStartDate.Foreground = System.Windows.Media.Brushes.Black;
                DataGridEndDate.Foreground = System.Windows.Media.Brushes.Red;
                DataGridExtensionData.Foreground = System.Windows.Media.Brushes.Black;

                break;
            case 2:
                DataGridStartDate.Foreground = System.Windows.Media.Brushes.Black;
                DataGridEndDate.Foreground = System.Windows.Media.Brushes.Black;
                DataGridExtensionData.Foreground = System.Windows.Media.Brushes.Red;

                break;
        }
    }

    private void DatePickerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Resets the view model's preset month to -1, the same "nothing selected" value a ComboBox
        // uses for SelectedIndex.
        _contractViewModel.PreSelectedMonthIndex = -1;
    }

    /// <summary>
    /// Only the all-contracts flag changes here, so the filter is rerun with the current
    /// selections. The column colours stay as they are, because they depend only on the two
    /// selectors.
    /// </summary>
    private void AllContractsToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        bool toggleButtonChecked = AllContractsToggleButton.IsChecked ?? false;
        int endDateFilter = DateRowListBox.SelectedIndex;

        _contractViewModel.UpdateDatesBasedOnMonthSelection(PeriodPreselectionComboBox.SelectedIndex, endDateFilter, toggleButtonChecked);
    }

    /// <summary>
    /// Builds a four-column table of the selected contracts, sorted by start date, then last name,
    /// first name and subscription ID. Nullable start dates sort first. Any error is shown in a
    /// message box rather than thrown.
    /// </summary>
    public void CreateMyHandyPdf(List<Contract> contractList, bool showNames)
    {
        try
        {
            // A thin spacing of 0.05 cm is used as the padding above and below each cell's text in
            // every column.
            Unit borderSize = Unit.FromCentimeter(0.05);

            // MigraDoc-Dokument erstellen
            var document = new Document();
            Section section = document.AddSection();
            section.PageSetup.TopMargin = Unit.FromCentimeter(1);
            section.PageSetup.BottomMargin = Unit.FromCentimeter(1);
            section.PageSetup.LeftMargin = Unit.FromCentimeter(1);
            section.PageSetup.RightMargin = Unit.FromCentimeter(1);

            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.Font.Size = 14;
            paragraph.Format.Font.Bold = true;
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(0.5);
            string headerDescription = _contractViewModel.GetContractDateMonthDescription();
            // The count covers only selected contracts. It appears in the heading and in the file
            // name, and it matches the number of table rows.
            int count = contractList.Where(c => c.IsSelected).ToList().Count;
            paragraph.AddText($@"{headerDescription}, {count} Einträge");

            // Tabelle erstellen
            Table table = section.AddTable();
            table.Style = "Table";
            table.Borders.Color = Colors.Black;
            table.Borders.Width = 0.25;
            table.Rows.LeftIndent = 0;

            // Spalten hinzufügen

            Column col;
            // name
            col = table.AddColumn("5cm");
            col.Format.Alignment = ParagraphAlignment.Left;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;
            // SubID / IMEI
            col = table.AddColumn("3.2cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;
            // Endgerät
            col = table.AddColumn("8.5cm");
            col.Format.Alignment = ParagraphAlignment.Left;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;
            // Datum
            col = table.AddColumn("2.3cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // Überschriften hinzufügen
            Row header = table.AddRow();
            header.Shading.Color = Colors.LightGray;
            header.Cells[0].AddParagraph("Name");
            header.Cells[1].AddParagraph("SubID / IMEI");
            header.Cells[2].AddParagraph("Endgerät");
            header.Cells[3].AddParagraph("Datum");

            // Daten hinzufügen
            var sortedList = contractList.Where(c => c.IsSelected).OrderBy(x => x.StartDate).ThenBy(x => x.LastName).ThenBy(x => x.FirstName)
                .ThenBy(x => x.SubscriptionId);

            foreach (Contract contract in sortedList)
            {
                Row row = table.AddRow();

                // name
                if (showNames)
                {
                    // With names hidden, the cell still gets an empty paragraph, so the row keeps
                    // its layout.
                    row.Cells[0].AddParagraph(contract.FirstName + " " + contract.LastName);
                }
                else
                {
                    row.Cells[0].AddParagraph("");
                }

                // Prefers the subscription ID. It falls back to the number or IMEI, and then to an
                // empty text when both are missing.
                row.Cells[1].AddParagraph(!string.IsNullOrEmpty(contract.SubscriptionId) ? contract.SubscriptionId : contract.MobilNumberOrImei ?? "");

                var addedDevice = "";
                // A device description of two or more characters is used directly. Otherwise the
                // note is searched for lines that contain the label "Endgerät: ".
                if (contract.DeviceDescription?.Length >= 2)
                {
                    addedDevice = contract.DeviceDescription;
                    row.Cells[2].AddParagraph(addedDevice);
                }
                else if (contract.Note?.Length >= 2 && contract.Note.Contains("Endgerät: "))
                {
                    // Each matching line adds one paragraph with the label removed. For example,
                    // the note line "Endgerät: Phone X" gives "Phone X". If there are several
                    // matches, addedDevice keeps the last one.
                    string[] lines = contract.Note!.Split(Environment.NewLine);
                    foreach (string line in lines)
                    {
                        if (line.Contains("Endgerät: "))
                        {
                            addedDevice = line.Replace("Endgerät: ", "");
                            row.Cells[2].AddParagraph(addedDevice);
                        }
                    }
                }

                // An empty paragraph is added when no device text was found. This also happens
                // when the only matching note line held just the label.
                if (addedDevice == "")
                {
                    row.Cells[2].AddParagraph(addedDevice);
                }

                if (contract.StartDate.HasValue)
                {
                    // The date is printed with the current culture's default DateTime format,
                    // which includes the time part.
                    string? datetime = contract.StartDate.ToString();
                    if (datetime != null)
                    {
                        row.Cells[3].AddParagraph(datetime);
                    }
                }
            }

            // RenderDocument lays out the MigraDoc document into a PDF document, which Save then
            // writes to the path built below.
            var pdfRenderer = new PdfDocumentRenderer
            { Document = document };
            pdfRenderer.RenderDocument();

            // Pfad für das PDF-Dokument erstellen
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                $"SelreTia-MyHandy-{headerDescription}-({count}_Einträge).pdf");
            pdfRenderer.PdfDocument.Save(filePath);

            Console.WriteLine($"PDF-Datei wurde erstellt: {filePath}");
            // Opens the saved PDF with the program associated with .pdf files.
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // When there is an inner exception, its message is added to the text, so an error
            // inside MigraDoc rendering still shows its cause.
            string message = ex.InnerException != null
                ? $"{ex.Message}{Environment.NewLine}{ex.StackTrace}{Environment.NewLine}{ex.InnerException.Message}{Environment.NewLine}{ex.StackTrace}"
                : $"{ex.Message}{Environment.NewLine}{ex.StackTrace}";

            MessageBox.Show("Fehler beim Erstellen des PDF-Dokuments: " + message);
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Builds the end-date report: nine columns for the selected contracts, sorted by end date,
    /// then by name and number. Customer columns come from _customerViewModel, so the customer data
    /// must be loaded before this is called.
    /// </summary>
    public void CreatePdf(List<Contract> contractList)
    {
        try
        {
            Unit borderSize = Unit.FromCentimeter(0.05);

            // MigraDoc-Dokument erstellen
            var document = new Document();
            Section section = document.AddSection();
            section.PageSetup.TopMargin = Unit.FromCentimeter(1);
            section.PageSetup.BottomMargin = Unit.FromCentimeter(1);
            section.PageSetup.LeftMargin = Unit.FromCentimeter(1);
            section.PageSetup.RightMargin = Unit.FromCentimeter(1);

            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.Font.Size = 14;
            paragraph.Format.Font.Bold = true;
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(0.5);
            string headerDescription = _contractViewModel.GetEndDateMonthDescription();
            // Only selected contracts are counted and listed. The heading text comes from the view
            // model's end-date month description.
            int count = contractList.Where(c => c.IsSelected).ToList().Count;
            paragraph.AddText($@"{headerDescription}, {count} Einträge");

            // Tabelle erstellen
            Table table = section.AddTable();
            table.Style = "Table";
            table.Borders.Color = Colors.Black;
            table.Borders.Width = 0.25;
            table.Rows.LeftIndent = 0;

            // Spalten hinzufügen

            Column col;
            // Erl.
            col = table.AddColumn("1.0cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // KB
            col = table.AddColumn("0.75cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // VB
            col = table.AddColumn("0.75cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // typ
            col = table.AddColumn("0.75cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // number
            col = table.AddColumn("3cm");
            col.Format.Alignment = ParagraphAlignment.Left;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // name
            col = table.AddColumn("5cm");
            col.Format.Alignment = ParagraphAlignment.Left;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // kto
            col = table.AddColumn("1.5cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // Stadt
            col = table.AddColumn("4cm");
            col.Format.Alignment = ParagraphAlignment.Left;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;

            // datum
            col = table.AddColumn("2.5cm");
            col.Format.Alignment = ParagraphAlignment.Center;
            col.Format.SpaceBefore = borderSize;
            col.Format.SpaceAfter = borderSize;
            // Überschriften hinzufügen
            Row header = table.AddRow();
            header.Shading.Color = Colors.LightGray;
            header.Cells[0].AddParagraph("Erl.");
            header.Cells[1].AddParagraph("KB");
            header.Cells[2].AddParagraph("VB");
            header.Cells[3].AddParagraph("Typ");
            header.Cells[4].AddParagraph("Nummer");
            header.Cells[5].AddParagraph("Name");
            header.Cells[6].AddParagraph("Kto.");
            header.Cells[7].AddParagraph("Stadt");
            header.Cells[8].AddParagraph("Ende");

            // Daten hinzufügen
            var sortedList = contractList.Where(c => c.IsSelected).OrderBy(x => x.EndDate).ThenBy(x => x.LastName).ThenBy(x => x.FirstName)
                .ThenBy(x => x.MobilNumberOrImei);

            foreach (Contract contract in sortedList)
            {
                Row row = table.AddRow();

                // Erl.
                row.Cells[0].AddParagraph("");

                Customer? customerFound;
                // VB
                if (contract.Note?.Length >= 2)
                {
                    var checkMarkParagraph = new Paragraph();
                    checkMarkParagraph.Format.Font.Name = "Arial Unicode MS";
                    checkMarkParagraph.AddText("✓");
                    row.Cells[2].Add(checkMarkParagraph);
                }

                // typ
                row.Cells[3].AddParagraph(contract.ContractType == ContractType.Mobilfunk ? "M" : "V");
                row.Cells[4].AddParagraph(contract.MobilNumberOrImei ?? "");

                // name
                row.Cells[5].AddParagraph(contract.FirstName + " " + contract.LastName);
                if (contract.EndDate.HasValue)
                {
                    string? datetime = contract.EndDate.ToString();
                    if (datetime != null)
                    {
                        row.Cells[8].AddParagraph(datetime);
                    }
                }

                // Looks up the contract's customer. If none is found, the KB, Kto. and Stadt cells
                // stay empty for that row.
                customerFound = _customerViewModel.GetCustomerById(contract.CustomerId);
                if (customerFound != null)
                {
                    // KB
                    if (customerFound.Note?.Length >= 2)
                    {
                        var checkMarkParagraph = new Paragraph();
                        checkMarkParagraph.Format.Font.Name = "Arial Unicode MS";
                        checkMarkParagraph.AddText("✓");
                        row.Cells[1].Add(checkMarkParagraph);
                    }
                    // kto
                    row.Cells[6].AddParagraph(customerFound.ShortAccountNumber ?? "");
                    // stadt
                    row.Cells[7].AddParagraph(customerFound.City ?? "");
                }
            }

            // Rendern und als PDF speichern
            var pdfRenderer = new PdfDocumentRenderer
            { Document = document };
            pdfRenderer.RenderDocument();

            // Pfad für das PDF-Dokument erstellen
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                $"SelreTia-{headerDescription}-({count}_Einträge).pdf");
            pdfRenderer.PdfDocument.Save(filePath);

            Console.WriteLine($"PDF-Datei wurde erstellt: {filePath}");
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            string message = ex.InnerException != null
                ? $"{ex.Message}{Environment.NewLine}{ex.StackTrace}{Environment.NewLine}{ex.InnerException.Message}{Environment.NewLine}{ex.StackTrace}"
                : $"{ex.Message}{Environment.NewLine}{ex.StackTrace}";

            MessageBox.Show("Fehler beim Erstellen des PDF-Dokuments: " + message);
            Console.WriteLine(ex);
        }
    }

    private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Only runs when a Contract row is selected. A double-click with no selected item does
        // nothing.
        if (ContractDataGrid.SelectedItem is not Contract selectedContract)
        {
            return;
        }

        Contract? updatedContract;
        try
        {
            // The dialog returns the edited contract, or null when nothing is to be saved. A
            // failure while opening it is reported and ends the handler.
            updatedContract = await ContractDetailsDialog.ShowAsync(selectedContract);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Der Vertrag konnte nicht geöffnet werden: {ex.Message}",
                "Fehler",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }

        if (updatedContract == null)
        {
            return;
        }

        // The view model replaces the stored contract that has the same Id. The grid then scrolls
        // to the updated row.
        _contractViewModel.UpdateContract(updatedContract.Id, updatedContract);
        ScrollToCustomer(updatedContract);
    }
}

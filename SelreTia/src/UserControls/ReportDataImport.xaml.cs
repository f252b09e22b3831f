/*
 * Lists the PDFs in the configured import folder, can first download new PDFs through the GMail
 * helper, and shows the selected PDF in the image control. An analysis run extracts page images,
 * runs OCR, sends the OCR result to the chosen language model and turns the parsed reply into a
 * prefilled contract form. The user then picks or creates a customer and saves the contract, which
 * also stores an import record holding the OCR text. The fields currentPdfFileInfo,
 * analysisVersion and CompleteFileName are shared by these steps. Each analysis takes a new
 * version number, so results that arrive after another selection or a newer run are dropped.
 */
using SelreTia.Common.Extensions;
using SelreTia.Common.Helper;
using SelreTia.Common.LLM;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;
using SelreTia.Extensions;
using SelreTia.Models;
using SelreTia.UI.Converter;
using SelreTia.UI.Models.OCR;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelreTia.UserControls
{
    public partial class ReportDataImport : UserControl
    {
        /// <summary>
        /// An analysis result is applied only while no newer analysis has started and the same list
        /// entry object is still selected. Example: an analysis of A starts with version 1 and the
        /// user then selects B; currentPdfFileInfo no longer refers to A, so this returns false and
        /// A's result is discarded.
        /// </summary>
        private bool IsCurrentAnalysis(int version, PdfFileInfo? pdfFileInfo)
        {
            return version == analysisVersion
                   && ReferenceEquals(currentPdfFileInfo, pdfFileInfo);
        }

        /// <summary>
        /// Taken from App. The same view model is used for the customer pick list and for the
        /// dialogs that add or edit customers.
        /// </summary>
        private readonly CustomerViewModel _customerViewModel;

        private readonly ContractViewModel _contractViewModel;

        /// <summary>
        /// Folder of the listed PDFs. LoadDirectory and SaveNewContractButton_Click replace it with
        /// the configured import path, and file paths are built by joining it with a backslash and
        /// the file name.
        /// </summary>
        private string path = @"C:\LorroRex\GitReps\SelreTiaPdfs";

        /// <summary>
        /// Full path last passed to LoadPdfAsync. PdfAnalyse compares against it to skip reloading
        /// a PDF the viewer already shows.
        /// </summary>
        private string CompleteFileName = "";
        /// <summary>
        /// Last parsed model reply, or null. AddCustomerButton_Click uses it to prefill the
        /// new-customer dialog.
        /// </summary>
        private ImportContractData? importContractData;
        private PdfFileInfo? currentPdfFileInfo;
        /// <summary>
        /// When false, PdfAnalyse stops after OCR and sends nothing to a language model.
        /// </summary>
        private bool activeAI = true;
        /// <summary>
        /// Incremented at every analysis start. Only the run holding the latest value may update
        /// the form or hide the progress bar.
        /// </summary>
        private int analysisVersion;

        public ReportDataImport()
        {
            InitializeComponent();
            // Both view models are assigned before LoadCustomer binds one of them as a
            // DataContext.
            _customerViewModel = App.CustomerViewModel;
            _contractViewModel = App.ContractViewModel;
            // Each message stays for five seconds. The queue is set before LoadDirectory, whose
            // error message goes through it.
            ReportSnackbar.MessageQueue = new MaterialDesignThemes.Wpf.SnackbarMessageQueue(TimeSpan.FromSeconds(5));
            // Not awaited, so the grid gets its list when loading finishes; LoadDirectory reports
            // its own failures.
            LoadDirectory();
            LoadCustomer();
            // The customer pick list shows the shared customer list, loaded here when the tab is
            // opened before the customer tab.
            Loaded += async (_, _) => await _customerViewModel.LoadDataAsync(false);
        }

        public void LoadCustomer()
        {
            CustomerStackPanel.DataContext = _customerViewModel;
        }

        /// <summary>
        /// Does nothing for an empty path or a file that does not exist. isStillWanted lets the
        /// caller drop stale loads and defaults to always true. If the import throws, the
        /// PdfError.pdf file from the application folder is shown in place of the PDF; if that file
        /// is missing too, a message box names the path.
        /// </summary>
        public async Task LoadPdfAsync(string filePath, Func<bool>? isStillWanted = null)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;

            isStillWanted ??= () => true;
            try
            {
                // Set before the import, so it holds the path even when the import then fails.
                CompleteFileName = filePath;
                await editableImageControl.ImportPdf(filePath, isStillWanted);
            }
            catch (Exception ex)
            {
                if (!isStillWanted()) return;
                var fallbackPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdfError.pdf");
                if (File.Exists(fallbackPath))
                    await editableImageControl.ImportPdf(fallbackPath, isStillWanted);
                else
                    MessageBox.Show($"Error PDF file not found at: {fallbackPath}");
            }
        }

        /// <summary>
        /// Checks the address, initializes mail access and then downloads attachments into the
        /// import folder. The mail count is asked for first only when the badge shows no count, and
        /// a count of zero stops with a message. A count already on the badge skips that check.
        /// After the download the count is fetched again, so the badge shows what is still pending,
        /// for example " 3 " before and an empty badge once 0 remain.
        /// </summary>
        private async Task DownloadPdfs()
        {
            long number = 0;

            var gmail = new Helper.GMail(KeyValueHelper.Instance.GoogleMailAddress);
            if (!gmail.IsValidGmailAddress())
            {
                ReportSnackbar?.MessageQueue?.Enqueue("GMail-Adresse ist nicht valide. Bitte überprüfen!", "OK", () => { });
                return;
            }

            if (!(await gmail.Init()))
            {
                ReportSnackbar?.MessageQueue?.Enqueue("GMail-Access konnte nicht initiiert werden", "OK", () => { });
                return;
            }

            // The cast relies on Badge holding a string, as SetBadge always sets one. An empty
            // badge means no pending count is known.
            if (ReloadPdfBadge.Badge == null || (string)ReloadPdfBadge.Badge == "")
            {
                number = await gmail.GetMailNumber();
                SetBadge(number);

                if (number == 0)
                {
                    ReportSnackbar?.MessageQueue?.Enqueue("Keine neuen PDFs vorhanden", "OK", () => { });
                    return;
                }
            }

            var savedPdfs = await gmail.DownloadFiles(KeyValueHelper.Instance.ImportPath);
            var message = $"{savedPdfs} PDFs erfolgreich gespeichert.";
            ReportSnackbar?.MessageQueue?.Enqueue(message, "OK", () => { });
            number = await gmail.GetMailNumber();
            SetBadge(number);
        }

        /// <summary>
        /// Both badges get the same text, so swapping them during a reload keeps the count in view.
        /// Zero gives an empty string, which DownloadPdfs reads as "count unknown"; 5 gives " 5 ".
        /// </summary>
        private void SetBadge(long number)
        {
            ReloadPdfBadge.Badge = number == 0 ? "" : $" {number} ";
            ReloadPdfBadgeDisabled.Badge = number == 0 ? "" : $" {number} ";
        }

        /// <summary>
        /// Builds a new list view model on every call and assigns it to the grid only after the
        /// list has loaded. If loading fails, the grid keeps its previous list.
        /// </summary>
        private async Task LoadDirectory()
        {
            path = KeyValueHelper.Instance.ImportPath;
            var viewModel = new PdfFileInfoViewModel(path, "*.pdf");
            // The constructor starts this without awaiting it, so a failure is shown here.
            try
            {
                await viewModel.LoadListAsync(path, "*.pdf");
            }
            catch (Exception ex)
            {
                ReportSnackbar?.MessageQueue?.Enqueue($"PDF-Liste konnte nicht geladen werden: {ex.Message}", "OK", () => { });
                return;
            }
            PdfListDataGrid.DataContext = viewModel;
        }

        private void FileFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows only the PDFs whose file name contains the typed text, ignoring case.
            var filter = FileFilterTextBox.Text;
            // An empty filter matches every file name.
            PdfListDataGrid.Items.Filter = item => item is PdfFileInfo pdfFileInfo
                && pdfFileInfo.FileName.Contains(filter, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows the disabled badge while running, so the button cannot start a second download.
        /// The list is reloaded after the download so new files appear.
        /// </summary>
        private async void Reload_Pdf_List_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReloadPdfBadge.Visibility = Visibility.Hidden;
                ReloadPdfBadgeDisabled.Visibility = Visibility.Visible;
                await DownloadPdfs();
                await LoadDirectory();
            }
            catch (Exception ex)
            {
                // Errors from the download are shown; finally still restores the button.
                ReportSnackbar?.MessageQueue?.Enqueue($"Fehler: {ex.Message}", "OK", () => { });
                return;
            }
            finally
            {
                ReloadPdfBadge.Visibility = Visibility.Visible;
                ReloadPdfBadgeDisabled.Visibility = Visibility.Hidden;
            }
        }

        private async void PdfListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set even when the selection is cleared (null), which makes any running analysis
            // stale.
            currentPdfFileInfo = PdfListDataGrid.SelectedItem as PdfFileInfo;
            // Local copy for the closure, so the check compares against this selection and not
            // against whatever is selected later.
            var selectedPdfFileInfo = currentPdfFileInfo;
            if (selectedPdfFileInfo == null) return;

            CompleteFileName = path + @"\" + selectedPdfFileInfo.FileName;
            await LoadPdfAsync(CompleteFileName, () => ReferenceEquals(currentPdfFileInfo, selectedPdfFileInfo));
            // A newer selection took over during the load, so its own handler resets the view
            // instead.
            if (!ReferenceEquals(currentPdfFileInfo, selectedPdfFileInfo)) return;

            if (editableImageControl.ShowIgnoreSections == false) editableImageControl.ShowIgnoreSections = true;
            // Hides the previous OCR result until a new analysis fills it.
            Expander.Visibility = Visibility.Collapsed;
            ExpanderResultTextBox.Text = "";
        }

        private async void ImportPdfButton_Click(object sender, RoutedEventArgs e)
        {
            // Resets the error border a failed run may have left.
            StructuredDataTextBox.BorderBrush = new SolidColorBrush(Color.FromArgb(178, 0, 0, 0));
            // Hidden again here; it is shown only when this run fails, to offer a retry with the
            // larger model.
            BigTokenAiButton.Visibility = Visibility.Hidden;

            var pdfFileInfo = currentPdfFileInfo;
            // IsImporting blocks a second run on the same entry while one is still running.
            if (pdfFileInfo == null || pdfFileInfo.IsImporting) return;

            // Captured before any await, so later checks compare against this run's number.
            var version = ++analysisVersion;
            pdfFileInfo.IsImporting = true;
            var button = (Button)sender;
            try
            {
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndeterminateProperty, true);
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndicatorVisibleProperty, true);
                var largeLanguageModel = KeyValueHelper.Instance.SelectedLargeLanguageModel;
                await PdfAnalyse(pdfFileInfo, largeLanguageModel, version);
            }
            catch (Exception ex)
            {
                // Only the current run writes its error. The message is put above the text already
                // in the box, the form panel opens, and the contract is emptied.
                if (IsCurrentAnalysis(version, pdfFileInfo))
                {
                    StructuredDataTextBox.Text = ex.Message + "\n\n" + StructuredDataTextBox.Text;
                    StructuredDataTextBox.BorderBrush = Brushes.Red;
                    BigTokenAiButton.Visibility = Visibility.Visible;
                    ShowNewContractStackPanel(ex.Message);
                    ContractDetailsControl.Contract = new Contract();
                }
            }
            finally
            {
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndeterminateProperty, false);
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndicatorVisibleProperty, false);
                // Hiding the progress bar is skipped if a newer run started, since that run still
                // shows its own progress. IsImporting is reset in every case.
                if (version == analysisVersion) ShowHideProgress(false);
                pdfFileInfo.IsImporting = false;
            }
        }

        /// <summary>
        /// Same flow as ImportPdfButton_Click but always uses Gpto3Mini, and on success it hides
        /// itself.
        /// </summary>
        private async void BigTokenAiButton_Click(object sender, RoutedEventArgs e)
        {
            StructuredDataTextBox.BorderBrush = new SolidColorBrush(Color.FromArgb(178, 0, 0, 0));
            var pdfFileInfo = currentPdfFileInfo;
            if (pdfFileInfo == null || pdfFileInfo.IsImporting) return;

            var version = ++analysisVersion;
            pdfFileInfo.IsImporting = true;
            var button = (Button)sender;
            try
            {
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndeterminateProperty, true);
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndicatorVisibleProperty, true);
                await PdfAnalyse(pdfFileInfo, LargeLanguageModel.Gpto3Mini, version);
                if (IsCurrentAnalysis(version, pdfFileInfo))
                    BigTokenAiButton.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                if (IsCurrentAnalysis(version, pdfFileInfo))
                {
                    StructuredDataTextBox.Text = ex.Message + "\n\n" + StructuredDataTextBox.Text;
                    StructuredDataTextBox.BorderBrush = Brushes.Red;
                    ShowNewContractStackPanel(ex.Message);
                    ContractDetailsControl.Contract = new Contract();
                }
            }
            finally
            {
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndeterminateProperty, false);
                button.SetValue(MaterialDesignThemes.Wpf.ButtonProgressAssist.IsIndicatorVisibleProperty, false);
                if (version == analysisVersion) ShowHideProgress(false);
                pdfFileInfo.IsImporting = false;
            }
        }

        /// <summary>
        /// Reports progress at 0, 33 and 66 percent for image extraction, OCR and model extraction.
        /// It returns without any message whenever the run becomes stale, and model exceptions go
        /// up to the calling click handler.
        /// </summary>
        private async Task PdfAnalyse(PdfFileInfo pdfFileInfo, LargeLanguageModel largeLanguageModel, int version)
        {
            ShowHideProgress(progressValue: 0, progressText: "Bild Extraction");
            bool isStillWanted() => IsCurrentAnalysis(version, pdfFileInfo);

            // Local path built from the field, which it shadows.
            var path = this.path + "\\" + pdfFileInfo.FileName;
            // The PDF is loaded first only when the viewer shows a different file.
            if (path != CompleteFileName)
            {
                await LoadPdfAsync(path, isStillWanted);
                if (!isStillWanted()) return;
            }

            // Imported again even when already shown. A false result ends the run with the
            // progress bar left for the caller's finally block to hide.
            var extracted = await editableImageControl.ImportPdf(path, isStillWanted);
            if (!extracted)
                return;

            // No images is reported by a message box rather than an exception, so the caller's
            // error handling does not run.
            if (editableImageControl.ImageSources.Count == 0)
            {
                ShowHideProgress(false);
                MessageBox.Show("Es konnten keine Bilder aus der PDF extrahiert werden.", "Fehler", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            ShowHideProgress(progressValue: 33, progressText: "Optische Texterkennung");

            // Must run before OcrHtml and OcrDataEntitiesCleaned are read below.
            editableImageControl.UpdateOcrDataEntities();
            ExpanderResultTextBox.Text = editableImageControl.OcrHtml;
            Expander.Visibility = Visibility.Visible;

            if (!activeAI)
            {
                ShowHideProgress(false);
                pdfFileInfo.IsImporting = false;
                return;
            }

            ShowHideProgress(progressValue: 66, progressText: "KI Informationserkennung");

            var data = editableImageControl.OcrDataEntitiesCleaned;

            // The cloud models get the cleaned OCR entities as JSON; the Local case sends layout
            // text built from the same data instead.
            var ocrText = JsonConvert.SerializeObject(data);
            var ocrHtml = editableImageControl.OcrHtml;
            var gptResponse = "";
            // Any value without its own case, Gpto3Mini included, goes to the default branch.
            switch (largeLanguageModel)
            {
                case LargeLanguageModel.MistralSmall:
                    gptResponse = await new Mistral().SendPromptToOpenAI(ocrText);
                    break;
                case LargeLanguageModel.Gpto4Mini:
                    gptResponse = await new OpenAi().SendPromptToOpenAI(ocrText, OpenAiModel.Gpto4Mini);
                    break;
                case LargeLanguageModel.Local:
                    var layoutText = LayoutTextSerializer.Serialize(data);
                    gptResponse = await SelreTia.Common.LLM.Local.LocalContractExtractor
                        .ExtractWithConfiguredModelAsync(layoutText, documentName: pdfFileInfo.FileName);
                    break;
                default:
                    gptResponse = await new OpenAi().SendPromptToOpenAI(ocrText, OpenAiModel.Gpto3Mini);
                    break;
            }

            // Checked again because the model call can take long and the user may have moved on
            // meanwhile.
            if (!isStillWanted()) return;

            ShowHideProgress(false);
            // The raw reply is shown before parsing, so it stays visible even when parsing yields
            // null and the contract form keeps its previous contents.
            ShowNewContractStackPanel(gptResponse);

            importContractData = ImportContractData.Import(gptResponse);
            if (importContractData != null)
            {
                // Lets the OCR HTML adjust the contract type taken from the reply.
                importContractData.UpdateContractType(ocrHtml);
                // Narrows the customer list to the extracted name. The contract's name stays empty
                // until a customer is picked in the list.
                _customerViewModel.FilterText = $"{importContractData.Vorname} {importContractData.Nachname}";

                // True when the term parses as a plain number after "monate" and spaces are
                // removed. Example: "24 Monate" becomes "24 monate", then "24", which parses. A
                // null term gives false.
                var vertragslaufzeitNumeric = int.TryParse(
                    importContractData.Vertragslaufzeit
                        ?.ToLowerInvariant()
                        .Replace("monate", "")
                        .Replace(" ", ""),
                    out _);

                // MyHandy and DSL contracts get no mobile number or IMEI. The start date falls
                // back to the confirmation date when there is no contract start.
                var contract = new Contract
                {
                    FirstName = "",
                    LastName = "",
                    ContractType = importContractData.ContractType,
                    MobilNumberOrImei =
                        (importContractData?.ContractType == ContractType.MyHandy ||
                         importContractData?.ContractType == ContractType.DSL)
                            ? ""
                            : importContractData?.Mobil,
                    ContractDate = importContractData?.Dokumentdatum,
                    Tariff = importContractData?.Tarif,
                    StartDate = importContractData?.Vertragsbeginn ?? importContractData?.Bestaetigungsdatum,
                    EndDate = vertragslaufzeitNumeric && importContractData != null
                        ? importContractData?.Vertragsverlaengerungsdatum?.AddMonths(0)
                        : importContractData?.Vertragsverlaengerungsdatum,
                    PerformedBy = importContractData?.DurchgefuehrtVon,
                    SubscriptionId = importContractData?.SubscriptionID,
                    ContractDetails = importContractData?.Vertragsdetails,
                    ContractOptions =
                        ContractOptionsHelper.ExtractContractOptions(importContractData?.Vertragsdetails),
                    ProvisionClass = ProvisionClassHelper.ParseProvisionClass(importContractData?.Provisionsklasse),
                    Note = ""
                };

                // Adds fields used only by the device and landline contract types.
                switch (importContractData?.ContractType)
                {
                    case ContractType.MyHandy:
                        contract.DeviceDescription = importContractData.Endgerät;
                        contract.DeviceNumber = importContractData.Artikelnummer;
                        break;
                    case ContractType.DSL:
                        contract.Note = "Festnetznummer: " + importContractData.Festnetznummer;
                        break;
                }

                // Replaces the end date set in the initializer with the contract start, or else
                // the confirmation date, moved on by the term string.
                contract.EndDate = importContractData?.Vertragsbeginn != null
                    ? importContractData.Vertragsbeginn.AddMonthsFromString(importContractData?.Vertragslaufzeit)
                    : importContractData?.Bestaetigungsdatum.AddMonthsFromString(importContractData?.Vertragslaufzeit);

                ContractDetailsControl.Contract = contract;
            }
        }

        /// <summary>
        /// Called with show false, it also resets the value to 100 and clears the text.
        /// </summary>
        private void ShowHideProgress(bool show = true, double progressValue = 100, string progressText = "")
        {
            ProgressDisplay.Value = progressValue;
            ProgressText.Text = progressText;
            ProgressStack.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowNewContractStackPanel(string gptResponse)
        {
            // Saving stays disabled until a customer is picked in CustomerListBox_MouseUp.
            SaveNewContractButton.IsEnabled = false;
            PdfListStackPanel.Visibility = Visibility.Collapsed;
            NewContractStackPanel.Visibility = Visibility.Visible;
            // The reply is cleaned and formatted as JSON before display.
            StructuredDataTextBox.Text = gptResponse.CleanJson().FormatJson();
        }

        /// <summary>
        /// Runs OCR over the bitmaps and returns the result as a string.
        /// </summary>
        private static string GetOCR(List<System.Drawing.Bitmap> images)
        {
            return BitmapToOcrTextConverter.PerformOcr(images).ToString();
        }

        private async void AddCustomerButton_Click(object sender, RoutedEventArgs e)
        {
            // Prefills the dialog from the last parsed reply when one exists, otherwise opens an
            // empty customer control.
            var dialogWindow =
                new UniversalDialog<CustomerDetailsControl>(
                    importContractData == null ? new() : importContractData.GetCustomerControl(), Window.GetWindow(this));
            bool? dialogResult = dialogWindow.ShowDialog();
            // A customer is added only when the dialog is confirmed and returns a Customer.
            if (dialogResult == true && dialogWindow.DialogResult is Customer newCustomer)
            {
                // Änderungen wurden übernommen – z. B. newCustomer verarbeiten
                await _customerViewModel.AddCustomer(newCustomer);
            }
        }

        private void CustomerListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var customer = CustomerListBox.SelectedItem as Customer;
            // A cleared selection blanks the name on the current contract object itself.
            if (customer == null)
            {
                ContractDetailsControl.Contract.FirstName = "";
                ContractDetailsControl.Contract.LastName = "";
                return;
            }

            // A changed clone is assigned rather than the shown contract being edited in place.
            var contract = ContractDetailsControl.Contract.Clone();
            contract.FirstName = customer.FirstName;
            contract.LastName = customer.LastName;
            contract.CustomerId = customer.Id;
            ContractDetailsControl.Contract = contract;
            // A customer is now linked, so the contract can be saved.
            SaveNewContractButton.IsEnabled = true;
        }

        /// <summary>
        /// Abbrechen des Formulars und Rückkehr zur Ladeliste
        /// </summary>
        private void CancelContractFormButton_Click(object sender, RoutedEventArgs e)
        {
            NewContractStackPanel.Visibility = Visibility.Collapsed;
            PdfListStackPanel.Visibility = Visibility.Visible;
            // Removes the name filter, so the list shows all customers again.
            _customerViewModel.FilterText = "";
        }

        private async void SaveNewContractButton_Click(object sender, RoutedEventArgs e)
        {
            var contract = ContractDetailsControl.Contract;
            // One timestamp is used for both the contract and the import record.
            var now = DateTime.Now;
            // With no selected entry the contract records an empty file name and no import record
            // is written.
            contract.ImportPdfFileName = currentPdfFileInfo != null ? currentPdfFileInfo.FileName : "";
            await _contractViewModel.AddContract(contract, now);

            if (currentPdfFileInfo != null)
            {
                currentPdfFileInfo.Imported = true;
                currentPdfFileInfo.ImportedAt = now;
                // Stores both the OCR HTML from the expander and the cleaned OCR entities as JSON.
                var ocrTextJson = JsonConvert.SerializeObject(editableImageControl.OcrDataEntitiesCleaned);
                PdfImport pdfImport = new()
                {
                    PdfName = currentPdfFileInfo.FileName,
                    PdfDate = currentPdfFileInfo.CreationDateTime,
                    ImportedAt = currentPdfFileInfo.ImportedAt,
                    OcrText = ExpanderResultTextBox.Text,
                    OcrTextJson = ocrTextJson
                };

                path = KeyValueHelper.Instance.ImportPath;
                var viewModel = new PdfFileInfoViewModel(path, "*.pdf");
                // A new view model instance does the save; the grid's list view model is not used
                // for it.
                await viewModel.AddPdfImportAsync(pdfImport);
                // Renaming looks the import record up by this id.
                currentPdfFileInfo.Id = pdfImport.UniqueIdentifier;
            }

            // Returns to the list, empties the form and clears the customer filter.
            NewContractStackPanel.Visibility = Visibility.Collapsed;
            PdfListStackPanel.Visibility = Visibility.Visible;
            ContractDetailsControl.Contract = new();
            _customerViewModel.FilterText = "";
        }

        private void EditCustomer_Click(object sender, RoutedEventArgs e)
        {
            // Edits a clone, so cancelling the dialog leaves the listed customer unchanged. The
            // update is passed on by id only when the dialog is confirmed.
            if ((sender as Button)?.DataContext is Customer customer)
            {
                var clonedCustomer = customer.Clone();
                var dialogWindow = new UniversalDialog<CustomerDetailsControl>(new()
                {
                    DataContext = clonedCustomer,
                    Customer = clonedCustomer
                }, Window.GetWindow(this));
                bool? dialogResult = dialogWindow.ShowDialog();
                if (dialogResult == true && dialogWindow.DialogResult is Customer changedCustomer)
                {
                    _customerViewModel.UpdateCustomer(changedCustomer.Id, changedCustomer);
                }
            }
        }
    }
}

/*
 * Backs the settings page: the constructor reads persisted values from the
 * `KeyValueHelper.Instance` singleton into the controls, and the save and toggle handlers write
 * them back to that same store. Services and view models come from `App`'s static properties and
 * are used by the backup, restore and delete handlers, which move whole data sets between the
 * database and an indented JSON file. Restore runs one import loop per entity type in a fixed
 * order and reports progress on a shared progress bar and text block. Other handlers do
 * ETag-checked file downloads, a cancellable local model download, a mobile web server toggle,
 * connection and update checks, and a one-off SQL migration.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.LLM;
using SelreTia.Common.LLM.Local;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;
using SelreTia.Data;
using SelreTia.Dialogs;
using SelreTia.Extensions;
using SelreTia.Helper;
using SelreTia.Mobile;
using SelreTia.Models;
using SelreTia.Services;
using SelreTia.UI.Helper;
using SelreTia.UI.UserControls;
using SelreTia.UI.UserControls.Dialogs;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using SelreTia.Common.Fenrotec.API;

namespace SelreTia.UserControls;

public partial class Config : UserControl
{
    #region Fields
    /// <summary>
    /// These readonly fields are filled from `App`'s static properties in the constructor and are
    /// never reassigned afterwards.
    /// </summary>
    private readonly CustomerViewModel _customerViewModel;
    private readonly ContractViewModel _contractViewModel;
    private readonly IPdfImportService _pdfImportService;
    private readonly IConversationHistoryService _conversationHistoryService;
    private readonly IBonusTargetService _bonusTargetService;
    private readonly IProvisionService _provisionService;
    private readonly IUserService _userService;
    /// <summary>
    /// In this class this field is read only by the contract-options migration, to resolve a
    /// DbContext factory; other lookups go to `App.ServiceProvider` directly.
    /// </summary>
    private IServiceProvider _serviceProvider;

    // Cancellation für den laufenden Modell-Download (null, wenn kein Download läuft).
    private System.Threading.CancellationTokenSource? _localModelDownloadCancellation;
    #endregion



    #region Constructor
    /// <summary>
    /// The fields are assigned before `InitializeComponent`, and every control access comes after
    /// it, because the named XAML controls exist only once that call has run.
    /// </summary>
    public Config()
    {
        _serviceProvider = App.ServiceProvider;
        _contractViewModel = App.ContractViewModel;
        _customerViewModel = App.CustomerViewModel;
        _pdfImportService = App.PdfImportService;
        _conversationHistoryService = App.ConversationHistoryService;
        _bonusTargetService = App.BonusTargetService;
        _provisionService = App.ProvisionService;
        _userService = App.UserService;

        // Every line below touches named controls, so they all depend on this call having run
        // first.
        this.InitializeComponent();
        this.ImportPathTextBox.Text = KeyValueHelper.Instance.ImportPath;
        this.BackupPathTextBox.Text = KeyValueHelper.Instance.BackupPath;
        this.LocalLlmModelPathTextBox.Text = KeyValueHelper.Instance.LocalLlmModelPath;
        // Reads the configured model path from the settings itself, so it does not depend on the
        // text box assigned just above.
        this.InitializeLocalModelDownload();
        this.GoogleMailAddressTextBox.Text = KeyValueHelper.Instance.GoogleMailAddress;
        this.GoogleMailNewerThanDaysTextBox.Text = KeyValueHelper.Instance.GoogleMailNewerThanDays.ToString();
        this.InactivityComboBox.SelectedValue = KeyValueHelper.Instance.InactivityCountSeconds;
        this.ContractExtensionMonthTimeComboBox.SetSelectedItemByValue(KeyValueHelper.Instance.ContractExtensionMonthTime);
        this.InactivityToggleSwitch.IsChecked = KeyValueHelper.Instance.InactivityCounterIsActive;
        this.InactivityComboBox.SetSelectedItemByValue(KeyValueHelper.Instance.InactivityCountSeconds);
        this.CounterDisplayComboBox.SetSelectedItemByValue(KeyValueHelper.Instance.InactivityCountdownDisplayThreshold);
        // The settings may hold null for these connection values, so they are coalesced to empty
        // strings before they reach the controls.
        FenrotecServerAddressTextBox.Text = KeyValueHelper.Instance.FenrotecServerAddress ?? "";
        FenrotecEmailTextBox.Text = KeyValueHelper.Instance.FenrotecEmail ?? "";
        FenrotecPasswordTextBox.Password = KeyValueHelper.Instance.FenrotecPassword ?? "";
        FenrotecTenantTextBox.Text = KeyValueHelper.Instance.FenrotecTenant ?? "";

        // Turns the stored enum value into the checked state of the three model radio buttons.
        SetSelectedModel(KeyValueHelper.Instance.SelectedLargeLanguageModel);
        SetFritzBoxMonitoring(KeyValueHelper.Instance.FritzBoxMonitoringIsActive);
        this.MobileWebServerToggleSwitch.IsChecked = KeyValueHelper.Instance.MobileWebServerIsActive;
        UpdateMobileWebServerStatusText(KeyValueHelper.Instance.MobileWebServerIsActive);
        // The view model receives the stored list of not-countable tariffs; the chip add and
        // delete handlers keep this copy and the stored array in step.
        _contractViewModel.NotCountableTarifs = KeyValueHelper.Instance.NotCountableTarifs;
        // XAML bindings on this page resolve against the contract view model.
        DataContext = _contractViewModel;

        // The embedded user list gets its view model from the DI container. Restore later resolves
        // `UserViewModel` the same way to reload it.
        this.UserList.UserListViewModel = App.ServiceProvider.GetRequiredService<UserViewModel>();

        // Every handler reports through this queue, and each message stays visible for five
        // seconds.
        MainSnackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromSeconds(5));
    }
    #endregion

    /// <summary>
    /// Text values are stored exactly as typed, with no checks. Only the mail day count and the
    /// inactivity settings are validated before they are stored.
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        this.Cursor = Cursors.Wait;
        SaveButton.IsEnabled = false;

        KeyValueHelper.Instance.ImportPath = ImportPathTextBox.Text;
        KeyValueHelper.Instance.BackupPath = BackupPathTextBox.Text;
        KeyValueHelper.Instance.LocalLlmModelPath = LocalLlmModelPathTextBox.Text;
        KeyValueHelper.Instance.GoogleMailAddress = GoogleMailAddressTextBox.Text;
        KeyValueHelper.Instance.ContractExtensionMonthTime = ComboBoxExtensions.GetSelectedValue(ContractExtensionMonthTimeComboBox);
        KeyValueHelper.Instance.FenrotecServerAddress = FenrotecServerAddressTextBox.Text;
        KeyValueHelper.Instance.FenrotecEmail = FenrotecEmailTextBox.Text;
        KeyValueHelper.Instance.FenrotecPassword = FenrotecPasswordTextBox.Password;
        KeyValueHelper.Instance.FenrotecTenant = FenrotecTenantTextBox.Text;           

        // Example: the input "abc" fails the parse, so the stored day count is left as it was, a
        // snackbar explains this, and the box shows "100". That value is persisted only on a later
        // save.
        if (int.TryParse(GoogleMailNewerThanDaysTextBox.Text, out var days))
        {
            KeyValueHelper.Instance.GoogleMailNewerThanDays = days;
        }
        else
        {
            var message = $"'{GoogleMailNewerThanDaysTextBox.Text}' ist keine valide Nummer für 'Letzte Mails (Tage)'. Der Wert wird auf 100 zurückgesetzt!";
            MainSnackbar?.MessageQueue?.Enqueue(message, "OK", () => { });
            GoogleMailNewerThanDaysTextBox.Text = "100";
        }

        // Runs after everything above is already stored. Its validation can therefore only hold
        // back the inactivity values, never the paths or mail settings.
        UpdateInactivity();
        SaveButton.IsEnabled = true;
        Cursor = Cursors.Arrow;
    }

    /// <summary>
    /// The active flag is stored before any check, so it persists even when validation then stops
    /// the method. The seconds values and the timer restart happen only when every check passes.
    /// </summary>
    private void UpdateInactivity()
    {
        KeyValueHelper.Instance.InactivityCounterIsActive = InactivityToggleSwitch.IsChecked ?? false;

        // An empty selection blocks saving only while the counter is active. The helper text is
        // cleared again once the check passes.
        if (KeyValueHelper.Instance.InactivityCounterIsActive && InactivityComboBox.SelectedIndex == -1)
        {
            HintAssist.SetHelperText(InactivityComboBox, "Inaktivität fehlt!");
            return;
        }
        else HintAssist.SetHelperText(InactivityComboBox, "");

        if (KeyValueHelper.Instance.InactivityCounterIsActive && CounterDisplayComboBox.SelectedIndex == -1)
        {
            HintAssist.SetHelperText(CounterDisplayComboBox, "Anzeige fehlt!");
            return;
        }
        else HintAssist.SetHelperText(CounterDisplayComboBox, "");


        // The countdown display threshold must be strictly below the inactivity time. Example: 60
        // and 60 is rejected, while 60 and 30 passes.
        if (InactivityComboBox.GetSelectedValue() <= CounterDisplayComboBox.GetSelectedValue())
        {
            HintAssist.SetHelperText(CounterDisplayComboBox, "Anzeige muss kleiner als Inaktivität sein!");
            return;
        }
        else HintAssist.SetHelperText(CounterDisplayComboBox, "");

        // The values are stored only after all three checks have passed. After that, the main
        // window's inactivity timer is started again, if the main window is a `MainWindow`.
        KeyValueHelper.Instance.InactivityCountSeconds = InactivityComboBox.GetSelectedValue();
        KeyValueHelper.Instance.InactivityCountdownDisplayThreshold = CounterDisplayComboBox.GetSelectedValue();

        (Application.Current.MainWindow as MainWindow)?.StartInactivityTimer();
    }
    /// <summary>
    /// Creates a new `OpenAi` helper on every click. It sends the prompt box text and writes the
    /// returned reply into the answer box.
    /// </summary>
    private async void OpenAITestButton_Click(object sender, RoutedEventArgs e)
    {
        this.Cursor = Cursors.Wait;
        var openAi = new OpenAi();

        string response = await openAi.SendPromptToOpenAI(PromptTextBox.Text);
        AntwortTextBox.Text = response;
        this.Cursor = Cursors.Arrow;
    }

    private void InactivityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    private void CounterDisplayComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    /// <summary>
    /// Shows the update dialog modally, so the page waits until the user closes it.
    /// </summary>
    private void UpdateCheck_Click(object sender, RoutedEventArgs e)
    {
        var updatedialog = new UpdateDialog();
        updatedialog.ShowDialog();
    }

    /// <summary>
    /// One static client serves every instance of this page. It handles both the HEAD check and the
    /// GET download of the street file.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();
    /// <summary>
    /// Adds customers one at a time, awaiting each add, so the database sees them in list order.
    /// The progress display is refreshed only every `batchSize` items and once more at the last
    /// item.
    /// </summary>
    private async Task ImportCustomersAsync(List<Customer> customers, ProgressBar progressDisplay, TextBlock progressText)
    {
        int totalCustomers = customers.Count;
        int processedCustomers = 0;

        // Example: 2,500 customers give batches of 100, so there are 25 updates. 45 customers give
        // batches of 10, with updates at 10, 20, 30, 40 and 45.
        var batchSize = totalCustomers > 1000 ? 100 : 10;

        foreach (var customer in customers)
        {
            await _customerViewModel.AddCustomer(customer);

            processedCustomers++;

            // The second condition shows the final count when the total is not a multiple of the
            // batch size. With an empty list this branch never runs, so there is no division by
            // zero.
            if (processedCustomers % batchSize == 0 || processedCustomers == totalCustomers)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    progressDisplay.Value = (double)processedCustomers / totalCustomers * 100;
                    progressText.Text = $"Importiere {processedCustomers} von {totalCustomers} Kunden...";
                });
            }
        }

        // Runs after the loop even for an empty list, so an empty set still ends at 100% and shows
        // the completed text.
        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;
    }

    /// <summary>
    /// Same loop as the customer import, but it adds contracts through the contract view model and
    /// updates the progress display through a synchronous `Dispatcher.Invoke`.
    /// </summary>
    private async Task ImportContractsAsync(List<Contract> contracts, ProgressBar progressDisplay, TextBlock progressText)
    {

        int totalContracts = contracts.Count;
        int processedContracts = 0;
        var batchSize = totalContracts > 1000 ? 100 : 10;

        foreach (var contract in contracts)
        {
            await _contractViewModel.AddContract(contract);

            processedContracts++;

            if (processedContracts % batchSize == 0 || processedContracts == totalContracts)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressDisplay.Value = (double)processedContracts / totalContracts * 100;
                    progressText.Text = $"Importiere {processedContracts} von {totalContracts} Verträgen...";
                });
            }
        }

        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;
    }

    /// <summary>
    /// Same batching and progress pattern, here for PDF import records added through the PDF import
    /// service.
    /// </summary>
    private async Task ImportPdfImportsAsync(List<PdfImport> pdfImports, ProgressBar progressDisplay, TextBlock progressText)
    {

        int totalPdfImports = pdfImports.Count;
        int processedPdfImports = 0;
        var batchSize = totalPdfImports > 1000 ? 100 : 10;

        foreach (var pdfImport in pdfImports)
        {
            await _pdfImportService.AddPdfImportAsync(pdfImport);

            processedPdfImports++;

            if (processedPdfImports % batchSize == 0 || processedPdfImports == totalPdfImports)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressDisplay.Value = (double)processedPdfImports / totalPdfImports * 100;
                    progressText.Text = $"Importiere {processedPdfImports} von {totalPdfImports} PdfImports...";
                });
            }
        }

        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;
    }

    /// <summary>
    /// Same pattern for conversation histories. Restore calls it only when the backup contains at
    /// least one of them.
    /// </summary>
    private async Task ImportConversationHistoriesAsync(List<ConversationHistory> items, ProgressBar progressDisplay, TextBlock progressText)
    {
        int total = items.Count;
        int processed = 0;
        var batchSize = total > 1000 ? 100 : 10;

        foreach (var item in items)
        {
            await _conversationHistoryService.AddConversationHistoryAsync(item);
            processed++;

            if (processed % batchSize == 0 || processed == total)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressDisplay.Value = (double)processed / total * 100;
                    progressText.Text = $"Importiere {processed} von {total} Gesprächsverläufen...";
                });
            }
        }

        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;
    }

    /// <summary>
    /// Same pattern for bonus targets, again called by restore only for a non-empty list.
    /// </summary>
    private async Task ImportBonusTargetsAsync(List<BonusTarget> bonusTargets, ProgressBar progressDisplay, TextBlock progressText)
    {
        int total = bonusTargets.Count;
        int processed = 0;
        var batchSize = total > 1000 ? 100 : 10;

        foreach (var target in bonusTargets)
        {
            await _bonusTargetService.AddBonusTargetAsync(target);
            processed++;

            if (processed % batchSize == 0 || processed == total)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressDisplay.Value = (double)processed / total * 100;
                    progressText.Text = $"Importiere {processed} von {total} Bonuszielen...";
                });
            }
        }

        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;
    }

    /// <summary>
    /// Same pattern for provisions. In restore it runs after the bonus targets and before the
    /// users.
    /// </summary>
    private async Task ImportProvisionsAsync(List<Provision> provisions, ProgressBar progressDisplay, TextBlock progressText)
    {
        int total = provisions.Count;
        int processed = 0;
        var batchSize = total > 1000 ? 100 : 10;

        foreach (var provision in provisions)
        {
            await _provisionService.AddProvisionAsync(provision);
            processed++;

            if (processed % batchSize == 0 || processed == total)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressDisplay.Value = (double)processed / total * 100;
                    progressText.Text = $"Importiere {processed} von {total} Provisionen...";
                });
            }
        }

        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;
    }


    /// <summary>
    /// Starts in the given folder, or in My Documents if that folder does not exist. It returns an
    /// empty string on cancel, which the restore handler's `File.Exists` check then treats as
    /// "nothing to do".
    /// </summary>
    private string GetFileName(string initialDirectory)
    {
        if (!Directory.Exists(initialDirectory))
            initialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        OpenFileDialog ofd = new OpenFileDialog()
        {
            InitialDirectory = initialDirectory,
            FileName = "",
            Filter = "Alle Dateien (*.*)|*.*",
        };

        if (ofd.ShowDialog() == true)
        {
            return ofd.FileName;
        }
        return "";
    }

    /// <summary>
    /// Loads all seven data sets one after another and writes them as one indented JSON document.
    /// The file name carries a timestamp to the second, and `File.WriteAllText` overwrites a file
    /// that already has that name.
    /// </summary>
    private async void BackupButton_OnClick(object sender, RoutedEventArgs e)
    {
        BackupButton.IsEnabled = false;
        Cursor = Cursors.Wait;

        // `ToList` turns the user service result into the list type the backup object stores.
        var selreTiaData = new SelreTiaData
        {
            Customers = await _customerViewModel.GetData(),
            Contracts = await _contractViewModel.GetData(),
            PdfImports = await _pdfImportService.GetAllPdfImportsAsync(),
            ConversationHistories = await _conversationHistoryService.GetAllConversationHistoryAsync(),
            BonusTargets = await _bonusTargetService.GetAllBonusTargetsAsync(),
            Provisions = await _provisionService.GetAllProvisionsAsync(),
            Users = (await _userService.GetAllAsync()).ToList(),
        };

        // Newtonsoft serializes the whole backup object. Restore later reads it back into the same
        // `SelreTiaData` type.
        var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(selreTiaData, Newtonsoft.Json.Formatting.Indented);
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        var fileName = $"SelreTiaDataBackup_{timestamp}.json";
        string exportDir = BackupPathTextBox.Text;

        // If the configured backup folder is missing, the file goes to `c:\temp`, which is created
        // when needed. The success message names only the file, not the folder.
        if (!Directory.Exists(exportDir))
        {
            exportDir = @"c:\temp";
            if (!Directory.Exists(exportDir))
                Directory.CreateDirectory(exportDir);
        }
        File.WriteAllText(Path.Combine(exportDir, fileName), jsonData);

        var message = $"Backup erfolgreich! Daten in '{fileName}' exportiert.";
        MainSnackbar?.MessageQueue?.Enqueue(message, "OK", () => { });

        Cursor = Cursors.Arrow;
        BackupButton.IsEnabled = true;
    }

    /// <summary>
    /// Does nothing unless the user picks an existing file. Malformed JSON stops the restore before
    /// any import starts; after imports begin, an exception ends the remaining imports while
    /// keeping the records already added. The views are reloaded in every case.
    /// </summary>
    private async void RestoreDataButton_OnClick(object sender, RoutedEventArgs e)
    {
        var initialDirectory = BackupPathTextBox.Text;
        var fileName = GetFileName(initialDirectory);
        if (File.Exists(fileName))
        {
            var jsonData = File.ReadAllText(fileName);

            SelreTiaData? deserializedData;
            try
            {
                deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject<SelreTiaData>(jsonData);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                MainSnackbar?.MessageQueue?.Enqueue($"Wiederherstellung abgebrochen: {ex.Message}", "OK", () => { });
                return;
            }
            // `DeserializeObject` can yield null, for example for a file whose content is the JSON
            // literal `null`. The handler then returns without any message.
            if (deserializedData == null)
                return;

            try
            {
                // Customers, contracts and PDF imports are imported without a presence check. The
                // remaining sets follow in a fixed order, and each is imported only when present.
                await ImportCustomersAsync(deserializedData.Customers, RestoreDataProgressDisplay, RestoreDataProgressText);
                await ImportContractsAsync(deserializedData.Contracts, RestoreDataProgressDisplay, RestoreDataProgressText);
                await ImportPdfImportsAsync(deserializedData.PdfImports, RestoreDataProgressDisplay, RestoreDataProgressText);

                // Backups von Versionen vor dem ConversationHistory-Feature enthalten das Feld nicht.
                if (deserializedData.ConversationHistories?.Count > 0)
                    await ImportConversationHistoriesAsync(deserializedData.ConversationHistories, RestoreDataProgressDisplay, RestoreDataProgressText);

                // Backups von Versionen vor dem Bonus-/Provisions-Feature enthalten diese Felder nicht (null).
                if (deserializedData.BonusTargets?.Count > 0)
                    await ImportBonusTargetsAsync(deserializedData.BonusTargets, RestoreDataProgressDisplay, RestoreDataProgressText);

                // `?.Count > 0` is false both when the list is null and when it is empty, so
                // either case skips the import.
                if (deserializedData.Provisions?.Count > 0)
                    await ImportProvisionsAsync(deserializedData.Provisions, RestoreDataProgressDisplay, RestoreDataProgressText);

                // Users go last and use the merging import, which can skip single records instead
                // of aborting.
                if (deserializedData.Users?.Count > 0)
                    await ImportUsersAsync(deserializedData.Users, RestoreDataProgressDisplay, RestoreDataProgressText);
            }
            catch (Exception ex)
            {
                MainSnackbar?.MessageQueue?.Enqueue($"Wiederherstellung abgebrochen: {ex.Message}", "OK", () => { });
            }

            // Ansichten frisch aus der Datenbank laden, damit importierte Datensätze sofort sichtbar sind.
            try
            {
                // The reload runs even after a failed import, so whatever did reach the database
                // becomes visible.
                await _customerViewModel.LoadDataAsync(true);
                await _contractViewModel.LoadDataAsync();
                await App.ServiceProvider.GetRequiredService<UserViewModel>().LoadAsync();
            }
            catch (Exception ex)
            {
                MainSnackbar?.MessageQueue?.Enqueue($"Daten konnten nicht neu geladen werden: {ex.Message}", "OK", () => { });
            }
            // Only the text is cleared; the progress bar keeps its last value.
            RestoreDataProgressText.Text = "";
        }
    }

    /// <summary>
    /// Loads the local users once and keeps that list current during the loop, so a later entry in
    /// the same backup can match a user that was just imported. A matched user takes over the local
    /// identifier, so the upsert updates that user instead of inserting a new one.
    /// </summary>
    private async Task ImportUsersAsync(List<User> users, ProgressBar progressDisplay, TextBlock progressText)
    {
        int total = users.Count;
        int processed = 0;
        var batchSize = total > 1000 ? 100 : 10;

        // This list is the only source for matching; it is not re-read from the database inside
        // the loop.
        var existingUsers = (await _userService.GetAllAsync()).ToList();
        // Datensätze, die nicht eingespielt werden können.
        var skipped = new List<string>();

        foreach (var user in users)
        {
            // Derselbe User-Datensatz kann lokal unter anderem UniqueIdentifier existieren. Daher zuerst anhand fachlicher Werte zusammenführen.
            var existing = existingUsers.FirstOrDefault(u => u.UniqueIdentifier == user.UniqueIdentifier)
                           ?? existingUsers.FirstOrDefault(u => !string.IsNullOrEmpty(user.SalesNumber) && string.Equals(u.SalesNumber, user.SalesNumber, StringComparison.OrdinalIgnoreCase))
                           ?? existingUsers.FirstOrDefault(u => !string.IsNullOrEmpty(user.UserName) && string.Equals(u.UserName, user.UserName, StringComparison.OrdinalIgnoreCase));
            // Example: a backup user with identifier A and sales number "v12" meets a local user B
            // with "V12". The case-insensitive match sets the imported user's identifier to B, and
            // the upsert updates B.
            if (existing != null)
                user.UniqueIdentifier = existing.UniqueIdentifier;

            // An `ArgumentException` skips just this user. Its message loses the " (Parameter
            // '…')" suffix that .NET adds, so "Name fehlt (Parameter 'user')" is recorded as "Name
            // fehlt".
            try
            {
                await _userService.UpsertAsync(user);
                if (existing != null)
                    existingUsers.Remove(existing);

                // The matched local entry is replaced by the imported user, so the next lookups
                // compare against the stored values.
                existingUsers.Add(user);
            }
            catch (ArgumentException ex)
            {
                // Instead of aborting the entire restore, skip the affected user account and report it at the end.
                skipped.Add(ex.Message.Replace(" (Parameter '" + ex.ParamName + "')", string.Empty));
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateException ex) when (IsRejectedByDatabase(ex))
            {
                // Only the database errors that `IsRejectedByDatabase` accepts are skipped this
                // way. Any other exception leaves the loop and ends the restore in the caller's
                // catch.
                skipped.Add($"Benutzer '{user.UserName}' konnte nicht gespeichert werden.");
            }

            processed++;

            if (processed % batchSize == 0 || processed == total)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressDisplay.Value = (double)processed / total * 100;
                    progressText.Text = $"Importiere {processed} von {total} User...";
                });
            }
        }

        progressText.Text = "Import abgeschlossen!";
        progressDisplay.Value = 100;

        // All skipped reasons are joined by spaces into one snackbar message, together with a
        // count, for example "2 von 40 Benutzern nicht eingespielt: …".
        if (skipped.Count > 0)
        {
            var skippedMessage = $"{skipped.Count} von {total} Benutzern nicht eingespielt: {string.Join(" ", skipped)}";
            MainSnackbar?.MessageQueue?.Enqueue(skippedMessage, "OK", () => { });
        }
    }

    /// <summary>
    /// Returns true only when the inner exception is a `SqlException` whose number is in the fixed
    /// list. Any other inner exception, or any other number, returns false, so the user import lets
    /// the exception propagate.
    /// </summary>
    private static bool IsRejectedByDatabase(Microsoft.EntityFrameworkCore.DbUpdateException ex)
    {
        if (ex.InnerException is not Microsoft.Data.SqlClient.SqlException sqlException)
            return false;

        return sqlException.Number is 515 or 547 or 2601 or 2627 or 2628 or 8152;
    }

    /// <summary>
    /// Deletion needs both a dialog result of true and the dialog's own confirmation. User accounts
    /// are not deleted here.
    /// </summary>
    private async void DeleteDataButton_OnClick(object sender, RoutedEventArgs e)
    {
        var deleteDataDialog = new DeleteCompleteDataDialog();

        if (deleteDataDialog.ShowDialog() == true && deleteDataDialog.IsConfirmed)
        {
            DeleteDataButton.IsEnabled = false;
            Cursor = Cursors.Wait;
            // Each delete is awaited even when an earlier one returned false. The order is
            // contracts, customers, PDF imports, conversation histories, bonus targets,
            // provisions.
            var deletedAllContracts = await _contractViewModel.DeleteAllData();
            var deletedAllCustomer = await _customerViewModel.DeleteAllData();
            var deletedAllPdfImports = await _pdfImportService.DeleteAllDataAsync();
            var deletedAllConversationHistories = await _conversationHistoryService.DeleteAllDataAsync();
            var deletedAllBonusTargets = await _bonusTargetService.DeleteAllDataAsync();
            var deletedAllProvisions = await _provisionService.DeleteAllDataAsync();

            // The success message appears only if all six calls returned true. Otherwise no
            // message is shown.
            var deletedAll = deletedAllCustomer && deletedAllContracts && deletedAllPdfImports &&
                           deletedAllConversationHistories && deletedAllBonusTargets && deletedAllProvisions;
            if (deletedAll)
            {
                var message = $"Alle Daten wurden erfolgreich aus der Datenbank gelöscht.";
                MainSnackbar?.MessageQueue?.Enqueue(message, "OK", () => { });
            }

            Cursor = Cursors.Arrow;
            DeleteDataButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// The chip's text is the tariff to remove. `List.Remove` deletes only its first occurrence, so
    /// if the array holds the value twice, one copy stays.
    /// </summary>
    private void Chip_OnDeleteClick(object sender, RoutedEventArgs e)
    {
        if (sender is not MaterialDesignThemes.Wpf.Chip chip)
            return;

        var value = chip.Content.ToString();

        if (value == null)
            return;

        var tarifs = KeyValueHelper.Instance.NotCountableTarifs.ToList();
        tarifs.Remove(value);

        // The setting and the view model each get their own array built from the same list, so
        // later changes to one do not touch the other.
        KeyValueHelper.Instance.NotCountableTarifs = tarifs.ToArray();

        _contractViewModel.NotCountableTarifs = tarifs.ToArray();
    }

    /// <summary>
    /// Closing or cancelling the prompt leaves the list as it is. A confirmed text is appended to
    /// the end and pushed to both the setting and the view model, as in the delete handler.
    /// </summary>
    private async void AddChipToTarifPanel_OnClick(object sender, RoutedEventArgs e)
    {
        var dialog = new PromptDialog();
        var result = dialog.ShowDialog();

        if (result != true || !dialog.IsConfirmed)
        {
            return;
        }

        var value = dialog.PromptText;

        var tarifs = KeyValueHelper.Instance.NotCountableTarifs.ToList();
        tarifs.Add(value);

        KeyValueHelper.Instance.NotCountableTarifs = tarifs.ToArray();

        _contractViewModel.NotCountableTarifs = tarifs.ToArray();
    }

    /// <summary>
    /// Uses the address currently in the text box, which is not stored here; the save button stores
    /// it. A new OAuth flow is requested when that address differs from the stored one, or when the
    /// manual change toggle is on.
    /// </summary>
    private async void GoogleAccountButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var address = GoogleMailAddressTextBox.Text;

            var changeOAuth = KeyValueHelper.Instance.GoogleMailAddress != address || (ManualGoogleAccountChangeToggleButton.IsChecked ?? false);

            GMail gmail = new(address, changeOAuth);
            await gmail.Init();

            long msgCount = await gmail.GetMailNumber();

            // More than 200 unread mails are shown with a ">" prefix. Example: 350 gives "Anzahl
            // ungelesener E-Mails: >350", while 12 gives the plain count.
            GoogleMailAddressTextBox.ToolTip = msgCount > 200 ? $"Anzahl ungelesener E-Mails: >{msgCount}" : $"Anzahl ungelesener E-Mails: {msgCount}";
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            MainSnackbar?.MessageQueue?.Enqueue($"Fehler: {ex.Message}", "OK", () => { });
        }
        finally
        {
            GoogleAccountButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// The CSV goes to `%LocalAppData%\SelreTia\streets.csv`, and its ETag is kept next to it as
    /// `streets.csv.etag`. The button stays disabled for the whole check and download, and any
    /// exception ends up in the snackbar.
    /// </summary>
    private async void ZipCityStreetDownloadButton_OnClick(object sender, RoutedEventArgs e)
    {        
        var localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelreTia", "streets.csv");
        var etagFilePath = localPath + ".etag";

        ZiCityStreetDownloadButton.IsEnabled = false;

        try
        {
            await CheckAndDownloadFile(KeyValueHelper.Instance.ZipCityStreetsUrl, localPath, etagFilePath);
        }
        catch (Exception ex)
        {
            var messageText = $"Fehler: {ex.Message}";
            MainSnackbar?.MessageQueue?.Enqueue(messageText, "OK", () => { });
        }
        ZiCityStreetDownloadButton.IsEnabled = true;
    }

    /// <summary>
    /// A HEAD request fetches the server's ETag and content length without the body. The download
    /// runs only if the ETag is missing, differs from the stored text, or no stored text exists.
    /// </summary>
    private async Task CheckAndDownloadFile(string url, string localPath, string etagFilePath)
    {
        string? existingEtag = File.Exists(etagFilePath) ? File.ReadAllText(etagFilePath) : null;

        var request = new HttpRequestMessage(HttpMethod.Head, url);
        var response = await client.SendAsync(request);

        // The comparison is an exact string match of the whole header value, quotes included,
        // against the file content.
        if (response.Headers.Contains("ETag") && response.Headers.GetValues("ETag").First() == existingEtag)
        {
            var messageText = "Die lokale Datei ist aktuell. Kein Download nötig.";
            MainSnackbar?.MessageQueue?.Enqueue(messageText, "OK", () => { });
            return;
        }

        // A missing Content-Length gives 0. The download then still runs, but its percentage stays
        // at 0 until it finishes.
        var totalBytes = response.Content.Headers.ContentLength ?? 0;
        await DownloadFileWithProgress(url, localPath, totalBytes, etagFilePath);
    }

    /// <summary>
    /// `ResponseHeadersRead` lets the body be read as a stream rather than buffered whole.
    /// `FileMode.Create` replaces any existing file, and a non-success status throws before the
    /// file is opened.
    /// </summary>
    private async Task DownloadFileWithProgress(string url, string localPath, long totalBytes, string etagFilePath)
    {
        using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
        {
            response.EnsureSuccessStatusCode();
            // %LocalAppData%\SelreTia does not exist yet on a fresh installation.
            Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);

            using (var contentStream = await response.Content.ReadAsStreamAsync())
            using (var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                var totalRead = 0L;
                var buffer = new byte[8192];
                var isMoreToRead = true;

                // A read of 0 bytes marks the end of the stream. `continue` jumps to the `while`
                // test, which is now false.
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                    totalRead += bytesRead;

                    // Example: 40,960 of 1,024,000 bytes gives 4.00, shown with two decimals in
                    // the current culture's format.
                    var percentage = totalBytes > 0 ? totalRead * 100.0 / totalBytes : 0;
                    this.Dispatcher.Invoke(() =>
                    {
                        ZipCityStreetDownloadProgressDisplay.Value = percentage;
                        ZipCityStreetDownloadProgressText.Text = $"{percentage:F2}%";
                    });

                } while (isMoreToRead);
            }

            if (response.Headers.Contains("ETag"))
            {
                var etag = response.Headers.GetValues("ETag").First();
                // The ETag is stored only after the whole body is written, so a download that fails
                // midway is fetched again on the next check.
                File.WriteAllText(etagFilePath, etag);
            }
        }

        var messageText = "Download erfolgreich abgeschlossen!";
        MainSnackbar?.MessageQueue?.Enqueue(messageText, "OK", () => { });
    }

    /// <summary>
    /// A tag that is not a number leaves the setting unchanged. A numeric tag that matches neither
    /// named value falls back to `OpenAiGpt35_Turbo`, and the choice is stored at once rather than
    /// on save.
    /// </summary>
    private void RadioButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rb && rb.Tag is string tagString && int.TryParse(tagString, out int selectedValue))
        {
            KeyValueHelper.Instance.SelectedLargeLanguageModel = selectedValue switch
            {
                (int)LargeLanguageModel.MistralSmall => LargeLanguageModel.MistralSmall,
                (int)LargeLanguageModel.Local => LargeLanguageModel.Local,
                _ => LargeLanguageModel.OpenAiGpt35_Turbo
            };
        }
    }

    /// <summary>
    /// The catalog entry whose target directory matches the configured path, ignoring case, is
    /// selected. Otherwise the first entry is selected, or nothing when the catalog is empty.
    /// </summary>
    private void InitializeLocalModelDownload()
    {
        LocalModelDownloadComboBox.ItemsSource = LocalModelCatalog.Models;

        // Preselect the entry of the currently configured model path, falling back to the first entry.
        LocalModelDownloadComboBox.SelectedItem =
            LocalModelCatalog.Models.FirstOrDefault(model =>
                string.Equals(LocalModelCatalog.GetTargetDirectory(model),
                              KeyValueHelper.Instance.LocalLlmModelPath, StringComparison.OrdinalIgnoreCase))
            ?? LocalModelCatalog.Models.FirstOrDefault();
    }

    private void LocalModelDownloadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateLocalModelDownloadInfo();
    }

    /// <summary>
    /// Clears the text when nothing is selected. Otherwise it shows size, license and note, and
    /// adds " · bereits heruntergeladen" when `OnnxGenAiEngine.IsModelDirectory` accepts the target
    /// directory.
    /// </summary>
    private void UpdateLocalModelDownloadInfo()
    {
        if (LocalModelDownloadComboBox.SelectedItem is not LocalModelInfo model)
        {
            LocalModelDownloadInfoText.Text = "";
            return;
        }

        var existsHint = OnnxGenAiEngine.IsModelDirectory(LocalModelCatalog.GetTargetDirectory(model))
            ? " · bereits heruntergeladen"
            : "";
        LocalModelDownloadInfoText.Text = $"{model.ApproxSize} · Lizenz: {model.License} · {model.Note}{existsHint}";
    }

    /// <summary>
    /// One button starts and cancels the download. A non-null field means a download is running,
    /// and a second click only calls `Cancel`. The first click's awaited call then ends in its
    /// `OperationCanceledException` branch, and its finally block clears the field.
    /// </summary>
    private async void LocalModelDownloadButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_localModelDownloadCancellation != null)
        {
            // A download is already running - this button click cancels it.
            _localModelDownloadCancellation.Cancel();
            return;
        }

        if (LocalModelDownloadComboBox.SelectedItem is not LocalModelInfo model)
            return;

        var targetDirectory = LocalModelCatalog.GetTargetDirectory(model);
        // The token source is disposed when the method returns, after the finally block has
        // already cleared the field, so a later click never cancels a disposed source.
        using var cancellation = new System.Threading.CancellationTokenSource();
        _localModelDownloadCancellation = cancellation;
        LocalModelDownloadButton.Content = "Abbrechen";
        // The combo box stays disabled while the download runs, so the selected model and target
        // directory cannot change midway.
        LocalModelDownloadComboBox.IsEnabled = false;
        LocalModelDownloadProgressDisplay.Value = 0;
        LocalModelDownloadProgressText.Text = $"Lade Dateiliste von {model.Repository} …";

        try
        {
            using var downloader = new HuggingFaceModelDownloader();
            // `Progress<T>` is created here on the UI thread and posts its callbacks back to that
            // thread. That is why the lambda can set the controls directly.
            var progress = new Progress<ModelDownloadProgress>(p =>
            {
                LocalModelDownloadProgressDisplay.Value = p.BytesTotal > 0 ? p.BytesDone * 100.0 / p.BytesTotal : 0;
                LocalModelDownloadProgressText.Text =
                    $"{FormatBytes(p.BytesDone)} von {FormatBytes(p.BytesTotal)} — {p.CurrentFile}";
            });

            await downloader.DownloadAsync(model, targetDirectory, progress, cancellation.Token);

            // The download target becomes the configured model path right away.
            LocalLlmModelPathTextBox.Text = targetDirectory;
            // After a successful download the target becomes the configured path right away, in
            // both the text box and the stored setting, without using the save button.
            KeyValueHelper.Instance.LocalLlmModelPath = targetDirectory;
            LocalModelDownloadProgressText.Text = "Fertig";

            MainSnackbar?.MessageQueue?.Enqueue(
                $"{model.DisplayName} ist heruntergeladen und als Verzeichnis des lokalen Modells eingetragen.",
                "OK",
                () => { });
        }
        catch (OperationCanceledException)
        {
            LocalModelDownloadProgressText.Text = "Abgebrochen. Ein erneuter Klick auf „Herunterladen“ setzt den Download fort.";
        }
        catch (Exception ex)
        {
            LocalModelDownloadProgressText.Text = "";
            MainSnackbar?.MessageQueue?.Enqueue($"Download fehlgeschlagen: {ex.Message}", "OK", () => { });
        }
        finally
        {
            // Runs for success, cancellation and failure alike: it resets the button and combo box
            // and refreshes the downloaded hint.
            _localModelDownloadCancellation = null;
            LocalModelDownloadButton.Content = "Herunterladen";
            LocalModelDownloadComboBox.IsEnabled = true;
            UpdateLocalModelDownloadInfo();
        }
    }

    /// <summary>
    /// Values of at least one GiB are shown in GB with two decimals; smaller values are shown in
    /// whole MB. Both use the German decimal comma. Example: 1,610,612,736 gives "1,50 GB",
    /// 52,428,800 gives "50 MB", and 0 gives "0 MB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        var culture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
        return bytes >= 1_073_741_824L
            ? (bytes / 1_073_741_824.0).ToString("0.00 'GB'", culture)
            : (bytes / 1_048_576.0).ToString("0 'MB'", culture);
    }

    /// <summary>
    /// A numeric tag equal to `RadioButtonType.On` switches monitoring on, and any other number
    /// switches it off. The choice is stored at once and passed to the main window when that window
    /// is a `MainWindow`.
    /// </summary>
    private void FritzBoxRadioButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rb && rb.Tag is string tagString && int.TryParse(tagString, out int selectedValue))
        {
            KeyValueHelper.Instance.FritzBoxMonitoringIsActive = selectedValue == (int)Helper.RadioButtonType.On;

            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow?.StartStopFritzBoxMonitoring(selectedValue == (int)Helper.RadioButtonType.On);
            }            
        }
    }

    /// <summary>
    /// Activates or deactivates the mobile web server. The setting is only persisted
    /// if the server could actually be started - otherwise the switch reverts to its previous state.
    /// </summary>
    private async void MobileWebServerToggleSwitch_Click(object sender, RoutedEventArgs e)
    {
        // The new state comes from the switch itself, which WPF has already toggled by the time
        // Click fires.
        var active = MobileWebServerToggleSwitch.IsChecked == true;

        // Disabled while the server starts or stops, so a second click cannot start another change
        // before this one has finished.
        MobileWebServerToggleSwitch.IsEnabled = false;
        bool success;
        try
        {
            success = await App.SetMobileWebServerActiveAsync(active);
        }
        finally
        {
            MobileWebServerToggleSwitch.IsEnabled = true;
        }

        // Switching off always ends inactive. Switching on ends active only if the start
        // succeeded, and a failed start sets the switch back to off.
        var successfullyActive = active && success;
        KeyValueHelper.Instance.MobileWebServerIsActive = successfullyActive;
        MobileWebServerToggleSwitch.IsChecked = successfullyActive;

        UpdateMobileWebServerStatusText(successfullyActive);
    }

    /// <summary>
    /// The active text includes the base URL that `QrCodeGenerator.GetBaseUrl` returns at the
    /// moment it is called.
    /// </summary>
    private void UpdateMobileWebServerStatusText(bool isActive)
    {
        MobileWebServerStatusTextBlock.Text = isActive
            ? $"Aktiv - erreichbar unter {QrCodeGenerator.GetBaseUrl()}"
            : "Deaktiviert - im lokalen Netzwerk nicht erreichbar.";
    }

    /// <summary>
    /// Each of the three named enum values checks exactly one radio button. Any other value leaves
    /// all three unchecked.
    /// </summary>
    private void SetSelectedModel(LargeLanguageModel model)
    {
        PrimaryModelButton.IsChecked = model == LargeLanguageModel.MistralSmall;
        BackupModelButton.IsChecked = model == LargeLanguageModel.OpenAiGpt35_Turbo;
        LocalModelButton.IsChecked = model == LargeLanguageModel.Local;
    }

    /// <summary>
    /// The two radio buttons always receive opposite states.
    /// </summary>
    private void SetFritzBoxMonitoring(bool isActive)
    {
        FritzBoxOffButton.IsChecked = !isActive;
        FritzBoxOnButton.IsChecked = isActive;

    }

    private async Task GetMissingPdf()
    {
        await _pdfImportService.GetAllPdfImportsAsync();
    }

    /// <summary>
    /// Passes a fixed string to the main window's `Notific`, and does nothing if the main window is
    /// not a `MainWindow`.
    /// </summary>
    private void GetMissingPdf(object sender, RoutedEventArgs e)
    {
        if (Application.Current.MainWindow is MainWindow mainWindow)
        {
            mainWindow.Notific("0815");
        }
    }

    /// <summary>
    /// Tests the values currently in the text boxes rather than the stored settings, so unsaved
    /// edits can be checked. The button and the cursor are restored in the finally block on every
    /// path, including the early return for empty fields.
    /// </summary>
    private async void FenrotecCheckConnectionButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            FenrotecCheckConnectionButton.IsEnabled = false;
            this.Cursor = Cursors.Wait;

            var serverAddress = FenrotecServerAddressTextBox.Text;
            var email = FenrotecEmailTextBox.Text;
            var password = FenrotecPasswordTextBox.Password;
            var tenant = FenrotecTenantTextBox.Text;

            // All four values are required, and a value made only of whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(serverAddress) ||
                string.IsNullOrWhiteSpace(email) ||
                string.IsNullOrWhiteSpace(password) ||
                string.IsNullOrWhiteSpace(tenant))
            {
                MainSnackbar?.MessageQueue?.Enqueue("Bitte füllen Sie alle Felder aus.", "OK", () => { });
                return;
            }

            // A failed check queues two messages: a general hint first, then the flattened chain
            // of exception messages. The connection is disposed on both the failure path and the
            // success path.
            var conn = new Connection(serverAddress, email, password, tenant);
            try
            {
                await conn.CheckConnectionAsync();
            }
            catch (Exception exConn)
            {
                var exceptionMessage = GetFullExceptionMessage(exConn);
                MainSnackbar?.MessageQueue?.Enqueue("Verbindung nicht möglich. Bitte überprüfen Sie die Einstellungen!", "OK", () => { });
                MainSnackbar?.MessageQueue?.Enqueue(exceptionMessage ?? "", "OK", () => { });
                conn.Dispose();
                return;
            }

            conn?.Dispose();

            MainSnackbar?.MessageQueue?.Enqueue("Verbindung zum Fenrotec Server erfolgreich!", "OK", () => { });
        }
        catch (Exception ex)
        {
            MainSnackbar?.MessageQueue?.Enqueue($"Verbindung fehlgeschlagen: {GetFullExceptionMessage(ex)}", "OK", () => { });
        }
        finally
        {
            FenrotecCheckConnectionButton.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }
    }

    /// <summary>
    /// Joins the message of each nested inner exception with "--&gt;" and turns line breaks into
    /// spaces. Example: outer "A" with inner "B" gives "A --&gt; B".
    /// </summary>
    private string GetFullExceptionMessage(Exception ex)
    {
        if (ex is null)
            return string.Empty;

        string message = ex.Message;

        Exception? inner = ex.InnerException;
        while (inner != null)
        {
            message += $"{Environment.NewLine}--> " + inner.Message;
            inner = inner.InnerException;
        }

        return message.Replace(Environment.NewLine, " ").Replace("\n", " ");
    }

    /// <summary>
    /// Opens Explorer at the application's base directory.
    /// </summary>
    private void OpenInstallPathButton_OnClick(object sender, RoutedEventArgs e)
    {
        var exePath = AppDomain.CurrentDomain.BaseDirectory;
        System.Diagnostics.Process.Start("explorer.exe", exePath);
    }

    /// <summary>
    /// The button shows a checking text while the check runs, and the finally block restores its
    /// original content. An available update opens the update dialog owned by this page's window;
    /// any other outcome is explained in a message box.
    /// </summary>
    private async void SelreTiaUpdateCheckButton_Click(object sender, RoutedEventArgs e)
    {
        SelreTiaUpdateCheckButton.IsEnabled = false;
        var originalContent = SelreTiaUpdateCheckButton.Content;
        SelreTiaUpdateCheckButton.Content = MsixUpdateService.Checking;

        try
        {
            var updateService = new MsixUpdateService();
            var result = await updateService.CheckForUpdatesDetailedAsync();

            if (result.IsUpdateAvailable)
            {
                var updateDialog = new UpdateDialog { Owner = Window.GetWindow(this) };
                updateDialog.ShowDialog();
                return;
            }

            var details = new StringBuilder();
            switch (result.Outcome)
            {
                case UpdateCheckOutcome.NotRunningAsMsix:
                    details.AppendLine("Updates are only available when running the packaged MSIX build. Current session is not packaged.");
                    break;
                case UpdateCheckOutcome.AppInstallerUriMissing:
                    details.AppendLine("Automatic updates are not configured. AppInstaller URI is missing from AppxManifest.xml.");
                    break;
                case UpdateCheckOutcome.InvalidAppInstallerUri:
                    details.AppendLine("The AppInstaller URI in the manifest is invalid.");
                    break;
                case UpdateCheckOutcome.AppInstallerDownloadFailed:
                    details.AppendLine("Failed to download the AppInstaller file. Please check network connectivity or the URI.");
                    break;
                case UpdateCheckOutcome.AppInstallerInvalidXml:
                    details.AppendLine("The downloaded AppInstaller file is not valid XML.");
                    break;
                case UpdateCheckOutcome.MainPackageMissing:
                    details.AppendLine("The AppInstaller file does not contain a MainPackage/MainBundle entry.");
                    break;
                case UpdateCheckOutcome.VersionMissing:
                    details.AppendLine("Version attribute is missing in the AppInstaller file.");
                    break;
                case UpdateCheckOutcome.CurrentVersionUnavailable:
                    details.AppendLine("Could not determine the current application version.");
                    break;
                case UpdateCheckOutcome.VersionParseFailed:
                    details.AppendLine("Could not parse the version numbers from AppInstaller or current build.");
                    break;
                case UpdateCheckOutcome.NoUpdateAvailable:
                    details.AppendLine(MsixUpdateService.NoUpdateAvailableMessage);
                    break;
                default:
                    if (!string.IsNullOrWhiteSpace(result.Message))
                        details.AppendLine(result.Message);
                    break;
            }

            // Adds a version line when at least one version is known, with "unknown" standing in
            // for the missing one.
            if (!string.IsNullOrWhiteSpace(result.CurrentVersion) || !string.IsNullOrWhiteSpace(result.RemoteVersion))
                details.AppendLine($"Local: {result.CurrentVersion ?? "unknown"} | Remote: {result.RemoteVersion ?? "unknown"}");

            if (!string.IsNullOrWhiteSpace(result.AppInstallerUri))
                details.AppendLine($"AppInstaller: {result.AppInstallerUri}");

            // The text is empty only in the default branch when there is no message, no version
            // and no URI; the no-update text is then shown instead.
            MessageBox.Show(
                details.Length > 0 ? details.ToString().Trim() : MsixUpdateService.NoUpdateAvailableMessage,
                MsixUpdateService.NoUpdateAvailable,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            // The full exception goes to trace output, while the user sees only a general failure
            // message.
            System.Diagnostics.Trace.WriteLine($"Update check failed: {ex}");
            MessageBox.Show(MsixUpdateService.UpdateFailedMessage, "Update-Prüfung fehlgeschlagen", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            SelreTiaUpdateCheckButton.Content = originalContent;
            SelreTiaUpdateCheckButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// The dialog gets the configured import path as its base path for PDF files.
    /// </summary>
    private void DbConsolidationCheckButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new DbConsolidationDialog { PdfBasePath = KeyValueHelper.Instance.ImportPath };
        dialog.ShowDialog();
    }

    /// <summary>
    /// Rewrites three exact legacy option strings to their replacement values, both orders of the
    /// combined value included. The affected row counts are added up. Running it again finds no
    /// matches, and the message reports 0 contracts.
    /// </summary>
    private async void MigrateContractOptionsButton_Click(object sender, RoutedEventArgs e)
    {
        // The cast relies on the handler being attached only to a `Button`.
        var button = (Button)sender;
        button.IsEnabled = false;
        var originalContent = button.Content;
        button.Content = "Migration läuft...";

        try
        {
            // A new DbContext comes from the factory for this run only, and `await using` disposes
            // it when the try block ends.
            await using var context = await _serviceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContextAsync();

            var updated = 0;
            // Example: 3 combined rows, 5 rows with the first value and 2 with the second give 10
            // updated contracts in the message.
            updated += await context.Database.ExecuteSqlRawAsync("UPDATE Contract SET ContractOptions = '40;30' WHERE ContractOptions IN ('Onlineschutz;O2TV', 'O2TV;Onlineschutz')");
            updated += await context.Database.ExecuteSqlRawAsync("UPDATE Contract SET ContractOptions = '40' WHERE ContractOptions = 'Onlineschutz'");
            updated += await context.Database.ExecuteSqlRawAsync("UPDATE Contract SET ContractOptions = '30' WHERE ContractOptions = 'O2TV'");

            MessageBox.Show($"Migration abgeschlossen.\n{updated} Verträge aktualisiert.", "Vertragsoptionen migriert", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Fehler bei der Migration:\n" + ex.Message, "Migration fehlgeschlagen", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            button.Content = originalContent;
            button.IsEnabled = true;
        }
    }
}

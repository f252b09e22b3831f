/*
 * Lists the PDF files of an import folder and ties each one to its stored import record by file
 * name. PdfFileInfo is the bindable row for one file, holding its dates and whether and when it
 * was imported. PdfFileInfoViewModel builds those rows in LoadListAsync, which must run before the
 * commands can act on FileInfos. Renaming goes through a dialog, then updates the row, the import
 * record and a contract referring to the old name. Deleting removes the file from disk and the row
 * from the list.
 */
using SelreTia.Common.Helper;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace SelreTia.Models
{
    public class PdfFileInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Set from the import record's identifier in LoadListAsync; files without a matching
        /// record keep Guid.Empty.
        /// </summary>
        public Guid Id { get; set; }

        private string _fileName { get; set; }
        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value; OnPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// LoadListAsync formats both values as yyyy-MM-dd, and that format makes string ordering
        /// match date ordering.
        /// </summary>
        public string CreationTime { get; set; }
        public string LastWriteTime { get; set; }

        public DateTime CreationDateTime { get; set; }


        private bool _imported;
        public bool Imported
        {
            get => _imported;
            set { _imported = value; OnPropertyChanged(nameof(Imported)); }
        }

        private DateTime _importedAt;
        public DateTime ImportedAt
        {
            get => _importedAt;
            set { _importedAt = value; OnPropertyChanged(nameof(ImportedAt)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        private bool _isImporting;
        public bool IsImporting
        {
            get => _isImporting;
            set
            {
                // Only a real change raises notifications. IsNotImporting is announced together
                // with it because it is computed and has no setter of its own.
                if (_isImporting != value)
                {
                    _isImporting = value;
                    OnPropertyChanged(nameof(IsImporting));
                    OnPropertyChanged(nameof(IsNotImporting)); // InvertBoolAndConverter ist es nicht genug
                }
            }
        }

        public bool IsNotImporting => !IsImporting;

    }


    public class PdfFileInfoViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private readonly Common.Interfaces.IPdfImportService _pdfImportService;
        private readonly SelreTia.Common.ViewModels.ContractViewModel _contractViewModel;

        public ObservableCollection<PdfFileInfo> FileInfos { get; set; }

        public ICommand DeletePdfCommand { get; }
        public ICommand RenamePdfCommand { get; }


        private bool _canRenaming;
        public bool CanRenaming
        {
            get => _canRenaming;
            set
            {
                _canRenaming = value; OnPropertyChanged(nameof(CanRenaming));
            }
        }


        /// <summary>
        /// The services come from the App's shared instances. Both commands use the same check to
        /// decide whether they can run.
        /// </summary>
        public PdfFileInfoViewModel(string path, string suffix = "*.pdf")
        {
            _pdfImportService = App.PdfImportService;
            _contractViewModel = App.ContractViewModel;

            DeletePdfCommand = new RelayCommand(DeletePdf, CanEditOrDeletePdf);
            RenamePdfCommand = new RelayCommand(RenamePdf, CanEditOrDeletePdf);
        }


        /// <summary>
        /// Both commands are enabled for any PdfFileInfo parameter. As a side effect, CanRenaming
        /// is set to whether the most recently checked file was imported, so rename availability is
        /// exposed through that property rather than through CanExecute.
        /// </summary>
        private bool CanEditOrDeletePdf(object parameter)
        {
            PdfFileInfo? fileInfo = parameter as PdfFileInfo;
            if (fileInfo is null)
            {
                CanRenaming = false;
                return false;
            }
            CanRenaming = fileInfo.Imported;
            return true;
        }

        /// <summary>
        /// Runs as an async void command handler, so exceptions from the service calls are not
        /// returned to a caller.
        /// </summary>
        private async void RenamePdf(object parameter)
        {
            if (parameter is PdfFileInfo fileInfo)
            {
                // The old name is kept because the row's FileName is overwritten below, and the
                // contract lookup needs the name it was stored under.
                var oldFileName = fileInfo.FileName;
                var importPdf = await _pdfImportService.GetPdfImportByIdAsync(fileInfo.Id);
                // If no import record is found, a message is shown and nothing is renamed.
                if (importPdf is null)
                {
                    System.Windows.MessageBox.Show("Datensatz existiert nicht in der Datenbank.");
                    return;
                }

                var renameDialog = new Dialogs.RenamingPdfDialog(importPdf);
                // The row, the record and the contract are updated only when the dialog returns
                // true and reports that the file itself was renamed.
                if (renameDialog.ShowDialog() == true && renameDialog.RenamedFileSuccessful && FileInfos is not null)
                {
                    var newFileName = renameDialog.NewFileName;
                    // The row is found again by Id in FileInfos, and its FileName setter notifies
                    // the binding.
                    PdfFileInfo? item = FileInfos.FirstOrDefault(x => x.Id.Equals(fileInfo.Id));
                    item?.FileName = newFileName;
                    importPdf.PdfName = newFileName;

                    await _pdfImportService.UpdatePdfImportAsync(importPdf);

                    // Contracts reference the PDF by file name, so the name must be carried over
                    // or the link is lost. The contract list may not be loaded yet.
                    if (_contractViewModel.Contracts is null)
                        await _contractViewModel.LoadDataAsync();
                    var contract = _contractViewModel.GetContractByImportPdfFileName(oldFileName);

                    if (contract is not null)
                    {
                        contract.ImportPdfFileName = newFileName;
                        // Only the single contract returned for the old name is updated.
                        _contractViewModel.UpdateContract(contract.Id, contract);
                    }
                }
            }
        }

        private void DeletePdf(object parameter)
        {
            if (parameter is PdfFileInfo fileInfo)
            {
                var deleteDialog = new Dialogs.DeletePdfDialog();
                // Nothing happens unless the dialog is accepted and confirmed. The path is the
                // configured import folder joined with a backslash and the file name.
                if (deleteDialog.ShowDialog() == true && deleteDialog.IsConfirmed)
                {
                    string fullPath = Common.Helper.KeyValueHelper.Instance.ImportPath + "\\" + fileInfo.FileName;
                    // If the file is already gone, the row stays in the list.
                    if (File.Exists(fullPath))
                    {
                        try
                        {
                            File.Delete(fullPath);
                            // Überprüfung, ob die Datei nicht mehr existiert
                            if (!File.Exists(fullPath))
                            {
                                // The row is removed only after a second existence check shows the
                                // file is gone. Otherwise only a console message is written.
                                FileInfos?.Remove(fileInfo);
                                Console.WriteLine("Datei wurde erfolgreich gelöscht.");
                                OnPropertyChanged(nameof(FileInfos));
                            }
                            else
                            {
                                Console.WriteLine("Datei konnte nicht gelöscht werden.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is reported both on the console and in a message
                            // box, and the row is kept.
                            Console.WriteLine("Fehler beim Löschen der Datei: " + ex.Message);
                            System.Windows.MessageBox.Show("Fehler beim Löschen der Datei: " + ex.Message);
                        }
                    }
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public async Task LoadListAsync(string path, string suffix = "*.pdf")
        {
            // Only the top level of the folder is searched, with suffix as the search pattern. All
            // import records are fetched once and matched to the files in memory.
            string[] pdfFiles = Directory.GetFiles(path, suffix);
            var imports = await _pdfImportService.GetAllPdfImportsAsync();
            var observable = new ObservableCollection<PdfFileInfo>();

            foreach (var file in pdfFiles)
            {
                FileInfo fileInfo = new FileInfo(file);

                PdfFileInfo pdfFileInfo = new PdfFileInfo
                {
                    FileName = fileInfo.Name,
                    CreationTime = fileInfo.CreationTime.ToString("yyyy-MM-dd"),
                    LastWriteTime = fileInfo.LastWriteTime.ToString("yyyy-MM-dd"),
                    CreationDateTime = fileInfo.CreationTime
                };

                // String equality is case-sensitive, so a record whose name differs only in letter
                // case does not mark the file as imported.
                var import = imports.FirstOrDefault(p => p.PdfName == pdfFileInfo.FileName);
                if (import is not null)
                {
                    pdfFileInfo.Id = import.UniqueIdentifier;
                    pdfFileInfo.Imported = true;
                    pdfFileInfo.ImportedAt = import.ImportedAt;
                }

                // In the ordering below, false sorts before true, so unimported files come first.
                // Within each group a later LastWriteTime string comes first, and ties fall back
                // to ImportedAt, which stays DateTime.MinValue for unimported files.
                observable.Add(pdfFileInfo);
            }

            // Nicht importierte Dateien zuerst, danach absteigend nach Änderungsdatum und Importzeitpunkt
            FileInfos = new ObservableCollection<PdfFileInfo>(observable
                .OrderBy(file => file.Imported)
                .ThenByDescending(file => file.LastWriteTime)
                .ThenByDescending(file => file.ImportedAt));
        }

        /// <summary>
        /// Passes the record straight to the import service and returns its result unchanged.
        /// </summary>
        public async Task<Common.Services.ServiceResult<Common.Models.PdfImport>> AddPdfImportAsync(Common.Models.PdfImport pdfImport)
        {
            return await _pdfImportService.AddPdfImportAsync(pdfImport);
        }

    }
}

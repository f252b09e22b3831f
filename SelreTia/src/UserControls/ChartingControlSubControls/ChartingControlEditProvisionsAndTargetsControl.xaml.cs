/*
 * Edits two data sets through services taken from the app's service provider: provisions and bonus
 * targets. Both grids load on Loaded, and each add, edit or delete goes through a modal dialog,
 * writes through the service and then reloads the grid from the service. Provisions can also be
 * exported to a timestamped JSON file in the backup folder and imported again, where each imported
 * provision is merged by start date, contract type and provision type. Bonus targets are stored
 * one record per contract type but shown as one grouped row per period, which the edit handlers
 * split back into per-contract records.
 */
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Converter;
using SelreTia.UI.UserControls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelreTia.UserControls.ChartingControlSubControls;

public partial class ChartingControlEditProvisionsAndTargetsControl : UserControl
{
    /// <summary>
    /// Export and import share these settings, so a file written by export is read back with the
    /// same DateOnly converters.
    /// </summary>
    private static readonly JsonSerializerSettings _jsonSettings = new()
    {
        Formatting = Formatting.Indented,
        Converters = { new DateOnlyNonNullableJsonConverter(), new DateOnlyJsonConverter() }
    };

    /// <summary>
    /// Both services stay null only in designer mode, where the constructor returns before
    /// resolving them.
    /// </summary>
    private readonly IBonusTargetService _bonusTargetService = null!;
    private readonly IProvisionService _provisionService = null!;

    public ChartingControlEditProvisionsAndTargetsControl()
    {
        InitializeComponent();

        if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        _bonusTargetService = App.ServiceProvider.GetRequiredService<IBonusTargetService>();
        _provisionService = App.ServiceProvider.GetRequiredService<IProvisionService>();

        // Loading waits for Loaded; the two loads are awaited one after the other, so provisions
        // appear first.
        Loaded += async (_, _) =>
        {
            await LoadProvisionsAsync();
            await LoadBonusTargetsAsync();
        };
    }

    private async Task LoadProvisionsAsync()
    {
        var provisions = await _provisionService.GetAllProvisionsAsync();
        // The grid gets a fresh list on every call, which is how each handler below shows its
        // changes.
        ProvisionsDataGrid.ItemsSource = provisions;
    }

    private async void AddProvisionButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ProvisionEditDialog
        {
            Owner = Window.GetWindow(this)
        };

        // Both a true dialog result and IsSaved are needed; any other close writes nothing.
        if (dialog.ShowDialog() != true || !dialog.IsSaved)
        {
            return;
        }

        var provision = new Provision
        {
            ProvisionStart = dialog.SelectedProvisionStart,
            ContractType = dialog.SelectedContractType,
            ProvisionType = dialog.SelectedProvisionType,
            BonusAmount = dialog.SelectedBonusAmount,
        };

        await _provisionService.AddProvisionAsync(provision);
        await LoadProvisionsAsync();
    }

    private async void ProvisionsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (ProvisionsDataGrid.SelectedItem is not Provision selectedProvision)
        {
            return;
        }

        var dialog = new ProvisionEditDialog(selectedProvision)
        {
            Owner = Window.GetWindow(this)
        };

        // The dialog calls this hook before saving. The edited provision's own UniqueIdentifier is
        // passed so the check can leave that record out. True comes back only when no other record
        // has the same start, contract type and provision type.
        dialog.ValidateBeforeSaveAsync = async () =>
        {
            var exists = await _provisionService.ExistsDuplicateProvisionAsync(
                dialog.SelectedProvisionStart,
                dialog.SelectedContractType,
                dialog.SelectedProvisionType,
                selectedProvision.UniqueIdentifier);

            if (!exists)
            {
                return true;
            }

            MessageBox.Show(
                "Eine Provision mit dieser Kombination aus Startdatum, Vertragstyp und Provisionstyp existiert bereits.",
                "Duplikat", MessageBoxButton.OK, MessageBoxImage.Warning);

            return false;
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Delete is checked before save, so a dialog reporting both only deletes.
        if (dialog.IsDeleted)
        {
            await _provisionService.DeleteProvisionAsync(selectedProvision.UniqueIdentifier);
        }
        else if (dialog.IsSaved)
        {
            // The selected object is changed in place and then passed to the update, so it keeps
            // its UniqueIdentifier.
            selectedProvision.ProvisionStart = dialog.SelectedProvisionStart;
            selectedProvision.ContractType = dialog.SelectedContractType;
            selectedProvision.ProvisionType = dialog.SelectedProvisionType;
            selectedProvision.BonusAmount = dialog.SelectedBonusAmount;

            await _provisionService.UpdateProvisionAsync(selectedProvision);
        }

        // The reload also runs when the dialog returned true but reported neither delete nor save.
        await LoadProvisionsAsync();
    }

    private async void ExportProvisionButton_Click(object sender, RoutedEventArgs e)
    {
        var provisions = await _provisionService.GetAllProvisionsAsync();

        // With no provisions, nothing is written and the backup folder is left untouched.
        if (provisions.Count == 0)
        {
            MessageBox.Show("Keine Provisionsdaten zum Exportieren vorhanden.", "Export",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var backupPath = KeyValueHelper.Instance.BackupPath;

        if (!Directory.Exists(backupPath))
        {
            Directory.CreateDirectory(backupPath);
        }

        // Names differ only when exports fall in different seconds, and WriteAllTextAsync replaces
        // an existing file of the same name.
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        var fileName = $"Provision_{timestamp}.json";
        var fullPath = Path.Combine(backupPath, fileName);

        var json = JsonConvert.SerializeObject(provisions, _jsonSettings);

        await File.WriteAllTextAsync(fullPath, json);

        MessageBox.Show($"Export erfolgreich!\n{provisions.Count} Provisionen exportiert nach:\n{fullPath}",
            "Export", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private async void ImportProvisionButton_Click(object sender, RoutedEventArgs e)
    {
        // If the backup folder is missing, the picker starts in Documents and the folder is not
        // created.
        var backupPath = KeyValueHelper.Instance.BackupPath;

        if (!Directory.Exists(backupPath))
        {
            backupPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        var openFileDialog = new OpenFileDialog
        {
            InitialDirectory = backupPath,
            Filter = "JSON-Dateien (*.json)|*.json|Alle Dateien (*.*)|*.*",
            Title = "Provisionsdaten importieren"
        };

        if (openFileDialog.ShowDialog() != true)
        {
            return;
        }

        // Read errors and JSON errors are caught separately, and each returns before any stored
        // data is changed.
        string json;
        try
        {
            json = await File.ReadAllTextAsync(openFileDialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Fehler beim Lesen der Datei:\n{ex.Message}", "Import",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        List<Provision>? provisions;
        try
        {
            provisions = JsonConvert.DeserializeObject<List<Provision>>(json, _jsonSettings);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Fehler beim Deserialisieren der JSON-Datei:\n{ex.Message}", "Import",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // A file holding the JSON literal null deserializes to null, and an empty array gives an
        // empty list; both stop here.
        if (provisions == null || provisions.Count == 0)
        {
            MessageBox.Show("Die Datei enthält keine Provisionsdaten.", "Import",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Yes calls DeleteAllDataAsync before the merge, No merges into the stored data, and
        // Cancel leaves everything as it was.
        var deleteResult = MessageBox.Show(
            $"Sollen die bestehenden Provisionsdaten vor dem Import gelöscht werden?\n\nEs werden {provisions.Count} Provisionen importiert.",
            "Import - Bestehende Daten löschen?",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Question);

        if (deleteResult == MessageBoxResult.Cancel)
        {
            return;
        }

        if (deleteResult == MessageBoxResult.Yes)
        {
            await _provisionService.DeleteAllDataAsync();
        }

        var existingProvisions = await _provisionService.GetAllProvisionsAsync();
        // The lookup key is the same triple that the duplicate check uses; ToDictionary throws
        // ArgumentException if two stored provisions share a key.
        var existingLookup = existingProvisions.ToDictionary(p => (p.ProvisionStart, p.ContractType, p.ProvisionType));

        var added = 0;
        var updated = 0;

        foreach (var importedProvision in provisions)
        {
            var key = (importedProvision.ProvisionStart, importedProvision.ContractType, importedProvision.ProvisionType);

            // A match copies only BonusAmount, so the stored record keeps its identifier and other
            // fields. Added provisions are not put into the lookup, so a key repeated within the
            // file adds one record per occurrence, while repeats of a stored key update the same
            // record and the last value wins.
            if (existingLookup.TryGetValue(key, out var existing))
            {
                existing.BonusAmount = importedProvision.BonusAmount;
                await _provisionService.UpdateProvisionAsync(existing);
                updated++;
            }
            else
            {
                // A new identifier and current timestamps replace whatever the file carried for
                // these three fields.
                importedProvision.UniqueIdentifier = Guid.NewGuid();
                importedProvision.CreateDate = DateTime.Now;
                importedProvision.UpdateDate = DateTime.Now;
                await _provisionService.AddProvisionAsync(importedProvision);
                added++;
            }
        }

        // Counts are reported after the reload. For example, three file entries with one matching
        // stored key give 2 added and 1 updated.
        await LoadProvisionsAsync();

        MessageBox.Show($"Import erfolgreich!\n{added} Provisionen hinzugefügt, {updated} aktualisiert.",
            "Import", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private async Task LoadBonusTargetsAsync()
    {
        var bonusTargets = await _bonusTargetService.GetAllBonusTargetsAsync();

        // Records sharing PeriodStart and PeriodType collapse into one row, with rows ordered by
        // newest period start. Each record fills the target and bonus columns of its contract
        // type.
        var grouped = bonusTargets
            .GroupBy(t => new { t.PeriodStart, t.PeriodType })
            .OrderByDescending(g => g.Key.PeriodStart)
            .Select(g =>
            {
                var row = new BonusTargetGroupedRow
                {
                    PeriodStart = g.Key.PeriodStart,
                    PeriodType = g.Key.PeriodType,
                };

                foreach (var entry in g)
                {
                    // A contract type with no case leaves its columns at their defaults, and a
                    // second record of the same type in one group overwrites the first.
                    switch (entry.ContractType)
                    {
                        case ContractType.DSL:
                            row.DslTarget = entry.TargetValue;
                            row.DslBonus = entry.BonusAmount;
                            break;
                        case ContractType.Hardware:
                            row.HardwareTarget = entry.TargetValue;
                            row.HardwareBonus = entry.BonusAmount;
                            break;
                        case ContractType.Versicherung:
                            row.VersicherungTarget = entry.TargetValue;
                            row.VersicherungBonus = entry.BonusAmount;
                            break;
                        case ContractType.O2TV:
                            row.O2TVTarget = entry.TargetValue;
                            row.O2TVBonus = entry.BonusAmount;
                            break;
                        case ContractType.Onlineschutz:
                            row.OnlineschutzTarget = entry.TargetValue;
                            row.OnlineschutzBonus = entry.BonusAmount;
                            break;
                        case ContractType.Mobilfunk:
                            row.MobilfunkTarget = entry.TargetValue;
                            row.MobilfunkBonus = entry.BonusAmount;
                            break;
                        case ContractType.VVL:
                            row.VVLTarget = entry.TargetValue;
                            row.VVLBonus = entry.BonusAmount;
                            break;
                        case ContractType.DSLVVL:
                            row.DSLVVLTarget = entry.TargetValue;
                            row.DSLVVLBonus = entry.BonusAmount;
                            break;
                        case ContractType.OnlineschutzPlus:
                            row.OnlineschutzPlusTarget = entry.TargetValue;
                            row.OnlineschutzPlusBonus = entry.BonusAmount;
                            break;
                        case ContractType.Prepaid:
                            row.PrepaidTarget = entry.TargetValue;
                            row.PrepaidBonus = entry.BonusAmount;
                            break;
                    }
                }

                return row;
            })
            .ToList();

        BonusTargetsDataGrid.ItemsSource = grouped;
    }

    private async void AddBonusTargetButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new BonusTargetEditDialog
        {
            Owner = Window.GetWindow(this)
        };

        if (dialog.ShowDialog() != true || !dialog.IsSaved)
        {
            return;
        }

        // Every active entry becomes its own record under the dialog's single period, and inactive
        // entries are skipped.
        foreach (var entry in dialog.Entries)
        {
            if (!entry.IsActive)
            {
                continue;
            }

            var bonusTarget = new BonusTarget
            {
                PeriodStart = dialog.SelectedPeriodStart,
                PeriodType = dialog.SelectedPeriodType,
                ContractType = entry.ContractType,
                TargetValue = entry.TargetValue,
                BonusAmount = entry.BonusAmount,
            };

            await _bonusTargetService.AddBonusTargetAsync(bonusTarget);
        }

        await LoadBonusTargetsAsync();
    }

    private async void BonusTargetsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (BonusTargetsDataGrid.SelectedItem is not BonusTargetGroupedRow row)
        {
            return;
        }

        var dialog = new BonusTargetEditDialog(row)
        {
            Owner = Window.GetWindow(this)
        };

        if (dialog.ShowDialog() != true || !dialog.IsSaved)
        {
            return;
        }

        // A changed period moves the row: its old entries of the dialog's contract types are
        // removed, and the loop below writes them under the dialog's period.
        if (dialog.SelectedPeriodStart != row.PeriodStart || dialog.SelectedPeriodType != row.PeriodType)
        {
            // Only old records whose contract type appears among the dialog entries are deleted;
            // records of other types stay under the old period.
            var oldTargets = await _bonusTargetService.GetBonusTargetsByPeriodAsync(row.PeriodStart, row.PeriodType);
            foreach (var old in oldTargets.Where(t => dialog.Entries.Any(entry => entry.ContractType == t.ContractType)))
                await _bonusTargetService.DeleteBonusTargetAsync(old.UniqueIdentifier);
        }

        // Records are read for the target period after any deletion, so after a move only records
        // already stored under the new period count as existing.
        var existingTargets = await _bonusTargetService.GetBonusTargetsByPeriodAsync(
            dialog.SelectedPeriodStart,
            dialog.SelectedPeriodType);

        foreach (var entry in dialog.Entries)
        {
            // The first stored record of each contract type is the one that gets updated or
            // deleted.
            var existing = existingTargets.FirstOrDefault(t => t.ContractType == entry.ContractType);

            // An inactive entry with a record deletes it, an active one updates it, an active
            // entry without a record adds one, and an inactive entry without a record changes
            // nothing.
            if (existing != null && !entry.IsActive)
            {
                await _bonusTargetService.DeleteBonusTargetAsync(existing.UniqueIdentifier);
            }
            else if (existing != null && entry.IsActive)
            {
                existing.TargetValue = entry.TargetValue;
                existing.BonusAmount = entry.BonusAmount;
                await _bonusTargetService.UpdateBonusTargetAsync(existing);
            }
            else if (existing == null && entry.IsActive)
            {
                var newTarget = new BonusTarget
                {
                    PeriodStart = dialog.SelectedPeriodStart,
                    PeriodType = dialog.SelectedPeriodType,
                    ContractType = entry.ContractType,
                    TargetValue = entry.TargetValue,
                    BonusAmount = entry.BonusAmount,
                };
                await _bonusTargetService.AddBonusTargetAsync(newTarget);
            }
        }

        // The regrouped grid shows a moved period as its own row, and any types left behind stay
        // under the old period's row.
        await LoadBonusTargetsAsync();
    }
}

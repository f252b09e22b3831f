/*
 * Holds one row of the bonus target table. Only IsActive raises PropertyChanged, so a bound view
 * sees changes to that flag while the other properties stay plain values without notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelreTia.Common.Models;

namespace SelreTia.UI.UserControls.Dialogs;

/// <summary>
/// Parameter-Eintrag für die Zielvereinbarungs-Tabelle
/// </summary>
public class BonusTargetEntry : INotifyPropertyChanged
{
    private bool _isActive;

    public ContractType ContractType { get; set; }
    public string ContractTypeName { get; set; } = "";
    public int TargetValue { get; set; }
    public decimal BonusAmount { get; set; }

    public bool IsActive
    {
        get => _isActive;
        // The equality check stops the event when the same value is assigned again, so listeners
        // react only to real toggles.
        set { if (_isActive != value) { _isActive = value; OnPropertyChanged(); } }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

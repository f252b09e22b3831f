/*
 * Bindable row for choosing a contract, holding its mobile number, tariff, end and extension
 * dates, contract type and a selection flag. Every setter goes through ViewModelBase.SetProperty.
 */
using SelreTia.Common.Models;

namespace SelreTia.Common.ViewModels;

public class ContractSelectionViewModel : ViewModelBase
{
    private string _mobileNumber = "";
    private string _tariff = "";
    /// <summary>
    /// Starts false until the row is selected.
    /// </summary>
    private bool _isSelected;
    /// <summary>
    /// Null means no date is set.
    /// </summary>
    private DateOnly? _endDate;
    private DateOnly? _extensionDate;
    /// <summary>
    /// Nullable, so a row can exist without a contract type.
    /// </summary>
    private ContractType? _contractType;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public string MobileNumber
    {
        get => _mobileNumber;
        set => SetProperty(ref _mobileNumber, value);
    }

    public string Tariff
    {
        get => _tariff;
        set => SetProperty(ref _tariff, value);
    }

    public DateOnly? EndDate
    {
        get => _endDate;
        set => SetProperty(ref _endDate, value);
    }

    public DateOnly? ExtensionDate
    {
        get => _extensionDate;
        set => SetProperty(ref _extensionDate, value);
    }
    
    public ContractType? ContractType
    {
        get => _contractType;
        set => SetProperty(ref _contractType, value);
    }
}

/*
 * Provision entry derived from BaseEntity, made up of a start date, a contract type, a provision
 * type and a bonus amount. Each setter skips notification when the value is unchanged.
 * ProvisionStart also notifies its formatted companion, ProvisionStartDisplay.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace SelreTia.Common.Models;

public class Provision : BaseEntity
{
    private DateOnly _provisionStart;
    public DateOnly ProvisionStart
    {
        get => _provisionStart;
        set
        {
            if (_provisionStart != value)
            {
                _provisionStart = value;
                OnPropertyChanged();
                // ProvisionStartDisplay is computed from ProvisionStart, so without this extra
                // notification bound views would keep showing the old text.
                OnPropertyChanged(nameof(ProvisionStartDisplay));
            }
        }
    }

    /// <summary>
    /// Custom format with literal dots: a two-digit day, a two-digit month and a four-digit year,
    /// so day 5 of month 3 appears as "05.03." followed by the year.
    /// </summary>
    public string ProvisionStartDisplay => ProvisionStart.ToString("dd.MM.yyyy");
    
    private ContractType _contractType;
    public ContractType ContractType
    {
        get => _contractType;
        set
        {
            if (_contractType != value)
            {
                _contractType = value;
                OnPropertyChanged();
            }
        }
    }

    private ProvisionType _provisionType;
    public ProvisionType ProvisionType
    {
        get => _provisionType;
        set
        {
            if (_provisionType != value)
            {
                _provisionType = value;
                OnPropertyChanged();
            }
        }
    }

    private decimal _bonusAmount;
    public decimal BonusAmount
    {
        get => _bonusAmount;
        set
        {
            if (_bonusAmount != value)
            {
                _bonusAmount = value;
                OnPropertyChanged();
            }
        }
    }
}

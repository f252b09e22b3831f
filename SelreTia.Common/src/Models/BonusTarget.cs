/*
 * Holds one bonus target: a period start, a period type, a contract type, an integer target value
 * and a decimal bonus amount. Each setter stores the value and raises PropertyChanged through
 * BaseEntity only when the value differs. Assigning the value a property already holds therefore
 * notifies no binding and leaves any change tracking untouched.
 */
namespace SelreTia.Common.Models;

public class BonusTarget : BaseEntity
{
    private DateOnly _periodStart;

    /// <summary>
    /// DateOnly carries no time of day, so two starts in the same day always compare equal.
    /// </summary>
    public DateOnly PeriodStart
    {
        get => _periodStart;
        set
        {
            // The inequality guard is what suppresses notifications on no-op assignments; the
            // other setters here follow the same pattern.
            if (_periodStart != value)
            {
                _periodStart = value;
                OnPropertyChanged(nameof(PeriodStart));
            }
        }
    }


    private BonusPeriodType _periodType;

    public BonusPeriodType PeriodType
    {
        get => _periodType;
        set
        {
            if (_periodType != value)
            {
                _periodType = value;
                OnPropertyChanged(nameof(PeriodType));
            }
        }
    }

    private ContractType _contractType;

    public ContractType ContractType
    {
        get => _contractType;
        set
        {
            if (_contractType != value)
            {
                _contractType = value;
                OnPropertyChanged(nameof(ContractType));
            }
        }
    }

    private int _targetValue;

    public int TargetValue
    {
        get => _targetValue;
        set
        {
            if (_targetValue != value)
            {
                _targetValue = value;
                OnPropertyChanged(nameof(TargetValue));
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
                OnPropertyChanged(nameof(BonusAmount));
            }
        }
    }
}

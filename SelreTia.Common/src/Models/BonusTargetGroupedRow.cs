/*
 * Flattens the targets of one period into a single row, with a target column and a bonus column
 * per contract category. Unlike BonusTarget it implements no change notification, so later edits
 * to its properties do not reach bindings by themselves.
 */
namespace SelreTia.Common.Models;

public class BonusTargetGroupedRow
{
    public DateOnly PeriodStart { get; set; }
    public BonusPeriodType PeriodType { get; set; }
    /// <summary>
    /// Shows month and year only: month 3 of year 2025 gives 03.2025. The dot is a literal in the
    /// format.
    /// </summary>
    public string PeriodStartDisplay => PeriodStart.ToString("MM.yyyy");

    public int DslTarget { get; set; }
    public decimal DslBonus { get; set; }
    public int HardwareTarget { get; set; }
    public decimal HardwareBonus { get; set; }
    public int VersicherungTarget { get; set; }
    public decimal VersicherungBonus { get; set; }
    public int O2TVTarget { get; set; }
    public decimal O2TVBonus { get; set; }
    public int OnlineschutzTarget { get; set; }
    public decimal OnlineschutzBonus { get; set; }
    public int MobilfunkTarget { get; set; }
    public decimal MobilfunkBonus { get; set; }
    public int VVLTarget { get; set; }
    public decimal VVLBonus { get; set; }
    public int DSLVVLTarget { get; set; }
    public decimal DSLVVLBonus { get; set; }
    public int OnlineschutzPlusTarget { get; set; }
    public decimal OnlineschutzPlusBonus { get; set; }
    public int PrepaidTarget { get; set; }
    public decimal PrepaidBonus { get; set; }
}

/*
 * Bonus periods, each with a display label in a Description attribute.
 */
using System.ComponentModel;

namespace SelreTia.Common.Models;

public enum BonusPeriodType
{
    /// <summary>
    /// Week = -1 makes Month the default value 0.
    /// </summary>
    [Description("Kalenderwoche")]
    Week = -1,
    [Description("Monat")]
    Month,
    [Description("Quartal")]
    Quarter,
    [Description("Halbjahr")]
    HalfYear,
    [Description("Jahr")]
    Year
}

using System.Text.RegularExpressions;

namespace SelreTia.Common.Extensions;

public static class DateOnlyExtensions
{
    /// <summary>
    /// Adds a contract term given as text ("24", "24 Monate") to the date; null when the date is
    /// missing or the text holds no number.
    /// </summary>
    public static DateOnly? AddMonthsFromString(this DateOnly? date, string? months)
    {
        if (date == null || months == null) return null;
        var match = Regex.Match(months, @"\d+");
        return match.Success && int.TryParse(match.Value, out var count) ? date.Value.AddMonths(count) : null;
    }
}

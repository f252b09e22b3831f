using System;
using System.Globalization;
using System.Windows.Data;

namespace SelreTia.UI.Converter;

/// <summary>
/// Lets a DatePicker (DateTime?) edit a DateOnly or DateOnly? property; a cleared picker gives null.
/// </summary>
public class DateOnlyToDateTimeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime dateTime ? DateOnly.FromDateTime(dateTime) : null;
}

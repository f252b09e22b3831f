/*
 * One-way binding converter that shows "+" when the bound value has non-empty text, and an empty
 * string when it is null or empty.
 */
using System.Globalization;
using System.Windows.Data;

namespace SelreTia.Converter;

using System;

public class EmptyStringPlusFormatConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return string.IsNullOrEmpty(value?.ToString()) ? "" : "+";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * One-way binding converter that shows an int count of seconds as minutes and seconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelreTia.Converter;

public class SecondsToTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            // Only the minutes part is printed, so 3725 seconds shows "02:05". Values that are not
            // an int give "00:00".
            return time.ToString(@"mm\:ss");
        }

        return "00:00";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

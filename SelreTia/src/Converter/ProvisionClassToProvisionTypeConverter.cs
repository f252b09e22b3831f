using System;
using System.Globalization;
using System.Windows.Data;
using SelreTia.Common.Models;

namespace SelreTia.Converter;

/// <summary>
/// Shows the contract's numeric ProvisionClass as its ProvisionType in a selection list. An empty
/// selection (the list is refilled when the contract type changes) leaves the stored class as it is.
/// </summary>
public class ProvisionClassToProvisionTypeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int provisionClass ? (ProvisionType)provisionClass : null;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is ProvisionType provisionType ? (int)provisionType : Binding.DoNothing;
}

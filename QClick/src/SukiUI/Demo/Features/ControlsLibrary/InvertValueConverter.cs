using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace SukiUI.Demo.Features.ControlsLibrary;

/// <summary>
/// Gives parameter - value, e.g. 20 - 100 = -80 for the step card's capture offset.
/// </summary>
public class InvertValueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var number = System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture);
        var from = System.Convert.ToDouble(parameter ?? 0, CultureInfo.InvariantCulture);
        return from - number;
    }

    /// <summary>
    /// Subtracting from the parameter is its own inverse: 20 - (-80) = 100, so ConvertBack reuses
    /// Convert.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Convert(value, targetType, parameter, culture);
    }
}

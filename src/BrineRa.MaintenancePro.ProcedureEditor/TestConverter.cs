#nullable disable

using System;
using System.Globalization;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor;

/// <summary>
///     Dummyclass !!!
/// </summary>
public class TestConverter : IValueConverter
{
    /// <summary>
    ///     Converts the specified value.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="targetType">Unused parameter.</param>
    /// <param name="parameter">Unused parameter.</param>
    /// <param name="culture">Unused parameter.</param>
    /// <returns>Always returns <paramref name="value" />.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Passes the value through unchanged, which makes it usable as a placeholder converter in
        // bindings.
        return value;
    }

    /// <summary>
    ///     Converts the value back.
    /// </summary>
    /// <param name="value">Unused parameter.</param>
    /// <param name="targetType">Unused parameter.</param>
    /// <param name="parameter">Unused parameter.</param>
    /// <param name="culture">Unused parameter.</param>
    /// <returns>Always returns null.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns null instead of the value, so a two-way binding through this converter writes
        // null back to the source.
        return null;
    }
}

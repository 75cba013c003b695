#nullable disable

using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using EditorData = BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor;

/// <summary>
///     This class is a <see cref="IValueConverter" /> to transform a <see cref="IProcedureStep" />
///     derivative into a bitmap with icon representing the step type.
/// </summary>
internal class StepIconConverter : IValueConverter
{
    /// <summary>
    ///     Converts the specified value
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="targetType">Unused parameter.</param>
    /// <param name="parameter">Unused parameter.</param>
    /// <param name="culture">Unused parameter</param>
    /// <returns>The icon associated with the step type.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string fileName = null;
        Type sourceType = null;

        if (value == null)
            return null;


        // A Type is accepted as well as an instance, so bindings that hold only the step type,
        // such as toolbox entries, get the same icon.
        if (value is Type)
            sourceType = value as Type;
        else
            sourceType = value.GetType();


        // Matching is on the exact type, not assignability, so a subclass of any of these steps
        // gets no icon and the converter returns null.
        if (sourceType == typeof(EditorData.StartStep))
            fileName = "start";
        else if (sourceType == typeof(EditorData.DecisionStep))
            fileName = "decision";
        else if (sourceType == typeof(EditorData.GroupStep))
            fileName = "group";
        else if (sourceType == typeof(EditorData.TerminateGroupStep))
            fileName = "terminate";
        else if (sourceType == typeof(EditorData.ConfirmStep))
            fileName = "confirm";
        else if (sourceType == typeof(EditorData.InputStep))
            fileName = "input";
        else if (sourceType == typeof(EditorData.LinkStep)) fileName = "link";

        // The pack URI resolves against the application's resources, so each name needs a matching
        // PNG under Images/StepIcons or the image fails to load.
        if (fileName != null)
            return new BitmapImage(new Uri($"pack://application:,,,/Images/StepIcons/{fileName}.png"));

        return null;
    }

    /// <summary>
    ///     Converts the value back.
    /// </summary>
    /// <param name="value">Unused parameter.</param>
    /// <param name="targetType">Unused parameter.</param>
    /// <param name="parameter">Unused parameter.</param>
    /// <param name="culture">Unused parameter.</param>
    /// <returns>Returns a null.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // One-way only; a binding that writes back receives null.
        return null;
    }
}

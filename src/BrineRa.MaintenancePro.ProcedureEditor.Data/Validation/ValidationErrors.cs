/*
 * Looks up a localized validation message by resource name for an explicitly given culture. A null
 * culture throws instead of falling back to the current UI culture.
 */
using System;
using System.Globalization;
using System.Text;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Validation.Resources;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public static class ValidationErrors
    {

        public static string GetString(string name, CultureInfo culture)
        {
            if (culture == null) throw new ArgumentNullException(nameof(culture));
            return ValidationMessages.ResourceManager.GetString(name, culture);
        }
    }
}

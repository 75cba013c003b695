namespace BrineRa.MaintenancePro.ProcedureEditor.Properties;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute]
internal class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

#nullable disable
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance",
        "CA1811:AvoidUncalledPrivateCode")]
    internal Resources()
    {
    }

    /// <summary>
    ///     Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState
        .Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (ReferenceEquals(resourceMan, null))
                resourceMan = new global::System.Resources.ResourceManager(
                    "BrineRa.MaintenancePro.ProcedureEditor.Properties.Resources",
                    typeof(Resources).Assembly);
            return resourceMan;
        }
    }

    /// <summary>
    ///     Overrides the current thread's CurrentUICulture property for all
    ///     resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState
        .Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    /// <summary>
    ///     Looks up a localized string similar to Confirmation step.
    /// </summary>
    internal static string StepDescription_Confirm => ResourceManager.GetString("StepDescription_Confirm", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Decision step.
    /// </summary>
    internal static string StepDescription_Decision => ResourceManager.GetString("StepDescription_Decision", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Group step.
    /// </summary>
    internal static string StepDescription_Group => ResourceManager.GetString("StepDescription_Group", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Input step.
    /// </summary>
    internal static string StepDescription_Input => ResourceManager.GetString("StepDescription_Input", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Link step.
    /// </summary>
    internal static string StepDescription_Link => ResourceManager.GetString("StepDescription_Link", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Start.
    /// </summary>
    internal static string StepDescription_Start => ResourceManager.GetString("StepDescription_Start", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Switch / Goto step.
    /// </summary>
    internal static string StepDescription_Switch => ResourceManager.GetString("StepDescription_Switch", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Terminator step.
    /// </summary>
    internal static string StepDescription_Terminator =>
        ResourceManager.GetString("StepDescription_Terminator", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Blank procedure template.
    /// </summary>
    internal static string TemplateDescription_Blank =>
        ResourceManager.GetString("TemplateDescription_Blank", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Coolant valve on/off procedure template.
    /// </summary>
    internal static string TemplateDescription_Pipe => ResourceManager.GetString("TemplateDescription_Pipe", resourceCulture);

    /// <summary>
    ///     Looks up a localized string similar to Sample procedure template for PM...
    /// </summary>
    internal static string TemplateDescription_Sample => ResourceManager.GetString("TemplateDescription_Sample", resourceCulture);
}

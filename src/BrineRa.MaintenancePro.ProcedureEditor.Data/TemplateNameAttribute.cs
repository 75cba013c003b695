/*
 * Attribute that holds one template name, set by its constructor and changeable afterwards.
 */
using System;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public class TemplateNameAttribute: Attribute
    {
        public TemplateNameAttribute(string templateName)
        {
            this.TemplateName = templateName;
        }


        public string TemplateName { get; set; }
    }
}

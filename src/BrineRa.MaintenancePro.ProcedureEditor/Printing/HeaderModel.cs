/*
 * Page-number models; headers and footers share one PageNumber property.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class PageNumberModel
    {
        public int PageNumber { get; set; }
    }

    public class HeaderModel : PageNumberModel
    {

    }

    public class FooterModel : PageNumberModel
    {

    }
}

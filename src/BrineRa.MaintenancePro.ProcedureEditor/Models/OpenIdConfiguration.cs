/*
 * Holds the service and dashboard base URLs from the discovery document, turning each into a Uri
 * every time it is read.
 */
using System;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    public class OpenIdConfiguration
    {
        public Uri GatewayUri => new Uri(ServiceBase);
        public Uri DashboardUri => new Uri(DashboardBase);

        public string ServiceBase;
        public string DashboardBase;
    }
}

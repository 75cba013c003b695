/*
 * Loads each bundled new-workflow template from the Templates output folder, grants it all
 * capabilities, and requires CalculateHelper.Calculate to report no errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;
using Xunit;

namespace ProcedureEditor.Tests
{
    public class TemplateTests
    {
        [Theory]
        [InlineData("Blank")]
        [InlineData("Pipe")]
        [InlineData("Sample")]
        public async Task EachNewWorkflowTemplateLoadsAndValidates(string name)
        {
            Procedure procedure;
            using (var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Templates", name, "workflow.xml")))
            {
                procedure = Procedure.LoadProcedure(stream);
            }
            // A new workflow gets every capability, as Workspace gives it.
            procedure.Capabilities = Enum.GetValues(typeof(CapabilityType)).Cast<CapabilityType>().ToArray();

            var errors = await CalculateHelper.Calculate(procedure);

            // Mapping each error to its code and friendly name makes a failing run list exactly
            // which checks the template broke.
            Assert.Empty(errors.Select(e => e.ErrorCode + " " + e.FriendlyName));
        }
    }
}

/*
 * Runs CalculateHelper.Calculate over the sample procedure and over small procedures built in
 * code. It checks which errors are reported and in what order, how steps are numbered and sorted,
 * how a branch into a group is handled, which input types and assets need a procedure capability,
 * and when an exported report name is rejected.
 */
using System.Linq;
using System.Threading.Tasks;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;
using Xunit;

namespace ProcedureEditor.Tests
{
    public class ValidationTests
    {
        [Fact]
        public async Task ValidatingAProcedureReportsItsGapsWithTheirMessages()
        {
            var procedure = Sample.Load();

            var errors = await CalculateHelper.Calculate(procedure);

            // Exactly these three errors are expected, in this order: the pressure reading lacks
            // its No exit, and the step that nothing leads to is an orphan. Step?.Title allows for
            // errors that belong to no step.
            Assert.Equal(new[]
            {
                (ErrorCode.NotEnoughConnections, "Read the pressure", "This step has too few connections"),
                (ErrorCode.MissingConnection, "Read the pressure", "The connection 'No' is missing"),
                (ErrorCode.OrphanStep, "Record the reading", "This step cannot be reached from the start step"),
            }, errors.Select(e => (e.ErrorCode.Value, e.Step?.Title, e.ErrorMessage)));
        }

        [Fact]
        public async Task ValidationNumbersTheStepsInTheOrderTheyAreReached()
        {
            var procedure = Sample.Load();

            await CalculateHelper.Calculate(procedure);

            // Calculate sets StepNumber as a side effect, and the unreachable seventh step stays
            // null.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", null }, procedure.ChildSteps.Select(s => s.StepNumber));
            // "Open the drain" is the second child of group step 5, which gives "5/2".
            Assert.Equal("5/2", CalculateHelper.CalculateStepDisplayNumber(procedure.Step("Open the drain")));
            // Reversing the list first shows that StepComparer sorts by step number rather than
            // keeping file order, and that the unnumbered step goes last.
            Assert.Equal(new[] { "Start", "Close the coolant valve", "Read the pressure", "Is the pressure above 2 bar?", "Drain the line", "Finish", "Record the reading" },
                procedure.ChildSteps.Reverse().OrderBy(s => s, new StepComparer()).Select(s => s.Title));
        }

        [Fact]
        public async Task AGroupReachedByABranchIsCheckedOnce()
        {
            var procedure = Sample.Load();
            foreach (var connection in procedure.Step("Is the pressure above 2 bar?").ConnectionList)
                connection.ConnectionType = connection.ConnectionType == "Yes" ? "No" : "Yes";
            // A title inside the group is blanked after the decision's labels are swapped, and the
            // group must still yield only one BlankStepTitle error.
            procedure.Step("Open the drain").Title = "";

            var errors = await CalculateHelper.Calculate(procedure);

            Assert.Single(errors, e => e.ErrorCode == ErrorCode.BlankStepTitle);
        }

        [Fact]
        public async Task StepsNeedingACapabilityAreReportedUntilTheProcedureHasIt()
        {
            var procedure = new Procedure();
            procedure.AddStep(new InputStep(procedure) { InputType = InputType.Signature });
            procedure.AddStep(new InputStep(procedure) { InputType = InputType.File });
            var manual = new ConfirmStep(procedure);
            manual.Assets.Add("Manual.PDF");
            procedure.AddStep(manual);

            var errors = await CalculateHelper.Calculate(procedure);
            // A Signature input needs Freeform, a File input needs FileInput, and a .PDF asset,
            // even in upper case, needs ViewPdf; the errors follow the order in which the steps
            // were added.
            Assert.Equal(new[] { ErrorCode.CapabilityFreeform, ErrorCode.CapabilityFileInput, ErrorCode.CapabilityViewPdf },
                errors.Where(e => e.Errortype == CalculateError.CalculateErrorType.Capability).Select(e => e.ErrorCode.Value));

            procedure.Capabilities = new[] { CapabilityType.Freeform, CapabilityType.FileInput, CapabilityType.PDFAsset };
            errors = await CalculateHelper.Calculate(procedure);
            Assert.DoesNotContain(errors, e => e.Errortype == CalculateError.CalculateErrorType.Capability);
        }

        [Theory]
        [InlineData("R123", false)]
        [InlineData("1abc", true)]
        [InlineData(null, true)]
        public async Task AnExportedReportNeedsAValidName(string reportName, bool reported)
        {
            var procedure = Sample.Load();
            procedure.ExportReport = true;
            procedure.ReportName = reportName;

            var errors = await CalculateHelper.Calculate(procedure);

            // "1abc" and a null name are both reported with a non-empty message, while "R123" is
            // accepted.
            Assert.Equal(reported, errors.Any(e => e.ErrorCode == ErrorCode.InvalidReportName && e.ErrorMessage.Length > 0));
        }
    }
}

/*
 * Exercises loading and saving of procedure XML. It round-trips the sample file, loads a
 * decision's exits from raw XML, and re-reads serialized input steps, including the legacy Bool
 * and Tri input types, which come back as selections.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Xunit;

namespace ProcedureEditor.Tests
{
    public class ProcedureFileTests
    {
        [Fact]
        public void AProcedureFileLoadsAndSavesBackToTheSameXml()
        {
            var procedure = Sample.Load();

            var saved = new MemoryStream();
            procedure.SaveProcedure(saved);
            // Saving leaves the stream at its end, so it is rewound before XDocument.Load reads
            // the whole output.
            saved.Position = 0;

            // Compares the elements and attributes of the file with the saved output, so any node
            // that is dropped or renamed fails the test.
            Assert.True(XNode.DeepEquals(XDocument.Load(Sample.Path), XDocument.Load(saved)));
            var group = (GroupStep)procedure.Step("Drain the line");
            Assert.Equal(new[] { "Start", "Open the drain", "Finish" }, group.ChildSteps.Select(s => s.Title));
            // Extra is filled only because Sample's module initializer turns
            // DesignerData.LoadDesignerData on; Zoom is kept as the string "1".
            Assert.Equal("1", procedure.DesignerData.Extra["Zoom"]);
        }

        [Fact]
        public void DecisionExitsTakeTheirTitlesOnceTheConnectionsAreLoaded()
        {
            var xml = XElement.Parse(
                "<Procedure><Steps>" +
                "<Step Type='DecisionStep'><Base ID='a0000000-0000-0000-0000-000000000004'><Connections>" +
                "<Connection ID='c0000000-0000-0000-0000-000000000004' Sink='a0000000-0000-0000-0000-000000000006' Source='a0000000-0000-0000-0000-000000000004' Type='Yes' />" +
                "<Connection ID='c0000000-0000-0000-0000-000000000005' Sink='a0000000-0000-0000-0000-000000000006' Source='a0000000-0000-0000-0000-000000000004' Type='No' />" +
                "</Connections></Base><YesTitle>Open</YesTitle><NoTitle>Closed</NoTitle></Step>" +
                "<Step Type='TerminateGroupStep'><Base ID='a0000000-0000-0000-0000-000000000006' /></Step>" +
                "</Steps></Procedure>");
            var procedure = new Procedure();

            Procedure.LoadProcedureOrGroup(xml, procedure);

            // The decision's Yes and No connections end up typed with the YesTitle and NoTitle
            // texts, in the order the connections appear in the XML.
            Assert.Equal(new[] { "Open", "Closed" }, procedure.ChildSteps.First().ConnectionList.Select(c => c.ConnectionType));
        }

        [Fact]
        public void ASelectionWithoutAnUpperLimitLoadsBackWithoutOne()
        {
            var step = new InputStep(new Procedure()) { InputType = InputType.Selection };
            ((MultiChoiceParameter)step.Parameter).MaxSelection = null;
            var loaded = new InputStep(new Procedure());

            loaded.Deserialize(step.Serialize());

            Assert.Null(((MultiChoiceParameter)loaded.Parameter).MaxSelection);
            // A selection saved without an upper limit is read back as one that allows several
            // selections.
            Assert.True(((MultiChoiceParameter)loaded.Parameter).MultiSelection);
        }

        [Theory]
        [InlineData("Bool", new[] { "Yes", "No" })]
        [InlineData("Tri", new[] { "Yes", "Maybe", "No" })]
        public void LegacyInputTypesLoadAsSelections(string legacyType, string[] choices)
        {
            var step = new InputStep(new Procedure());

            // Legacy InputType values map to Selection with fixed choices; for example, Tri gives
            // Yes, Maybe and No.
            step.Deserialize(XElement.Parse($"<Step><Base ID='{Guid.NewGuid()}' /><InputType>{legacyType}</InputType></Step>"));

            Assert.Equal(InputType.Selection, step.InputType);
            Assert.Equal(choices, ((MultiChoiceParameter)step.Parameter).Choices);
        }
    }
}

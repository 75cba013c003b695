/*
 * xUnit tests that run the procedure model through its editing operations: importing a group from
 * CSV, duplicating steps, walking connections, handing out connection types, moving connection
 * ends and removing steps. Most start from Sample.Load and find steps by title; the rest build a
 * Procedure with an InputStep wired to a ConfirmStep.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Xunit;

namespace ProcedureEditor.Tests
{
    public class EditingTests
    {
        [Fact]
        public void AGroupIsImportedFromCsvAsAChainOfSteps()
        {
            var procedure = new Procedure();
            // Fields are title, description, note, then input type. The blank line gives no step,
            // and the short second record gets an empty note. "Text" makes the first row an
            // InputStep, while "Bogus" leaves the third a ConfirmStep.
            var csv = "Check oil,Look at the dipstick,Wipe it first,Text\nTop up,Add oil\n\nStart engine,Let it idle,,Bogus\n";

            var group = GroupStep.GroupStepFromCSV(procedure, new MemoryStream(Encoding.UTF8.GetBytes(csv)));

            var steps = group.ChildSteps.ToList();
            Assert.Equal(new[] { typeof(StartStep), typeof(InputStep), typeof(ConfirmStep), typeof(ConfirmStep), typeof(TerminateGroupStep) },
                steps.Select(s => s.GetType()));
            Assert.Equal(InputType.Text, ((InputStep)steps[1]).InputType);
            Assert.Equal(("Top up", "Add oil", ""), (steps[2].Title, steps[2].Description, steps[2].Note));
            // Each step but the last has exactly one connection, to the next step, so the group is
            // a chain from StartStep to TerminateGroupStep.
            for (var i = 0; i < steps.Count - 1; i++)
                Assert.Equal(steps[i + 1].ID, steps[i].ConnectionList.Single().SinkConnection);
        }

        [Fact]
        public void DuplicatedStepsKeepTheConnectionsBetweenThem()
        {
            var procedure = Sample.Load();
            var originals = new[] { procedure.Step("Close the coolant valve"), procedure.Step("Read the pressure") };

            // Copies get new IDs. The connection between the two originals is copied between the
            // copies, while the one leading out of the set is not, so the second copy has none.
            var copies = originals.DuplicateStep(procedure).ToList();

            Assert.Equal(originals.Select(s => s.Title), copies.Select(s => s.Title));
            Assert.Empty(copies.Select(s => s.ID).Intersect(originals.Select(s => s.ID)));
            var connection = copies[0].ConnectionList.Single();
            Assert.Equal((copies[0].ID, copies[1].ID), (connection.SourceConnection, connection.SinkConnection));
            Assert.Empty(copies[1].ConnectionList);
        }

        [Fact]
        public void FollowingTheConnectionsLeadsFromTheStartThroughTheGroupToTheEnd()
        {
            var procedure = Sample.Load();
            var path = new List<string>();
            var hierarchy = new Stack<KeyValuePair<string, string>>();

            // A DecisionStep is left by its "Yes" exit and any other step by its default one; the
            // loop ends when FollowConnection returns null. In the expected path, entering the
            // group adds its own Start and leaving it adds its own Finish, hence the repeats. The
            // hierarchy stack must be empty again at the end.
            for (IProcedureStep step = procedure.StartStep; step != null;
                 step = StepUtilities.FollowConnection(step, step is DecisionStep ? "Yes" : null, hierarchy))
            {
                path.Add(step.Title);
            }

            Assert.Equal(new[] { "Start", "Close the coolant valve", "Read the pressure", "Is the pressure above 2 bar?", "Start", "Open the drain", "Finish", "Finish" }, path);
            Assert.Empty(hierarchy);
        }

        [Fact]
        public void NewConnectionsTakeTheNextFreeTypeUpToTheStepsLimit()
        {
            var procedure = new Procedure();
            var input = new InputStep(procedure) { HasConstraint = true };
            var next = new ConfirmStep(procedure);
            procedure.AddStep(input);
            procedure.AddStep(next);

            // With HasConstraint the step allows two exits, typed "" and then "No". A third throws
            // and leaves the count at 2.
            var first = procedure.AddConnection(input.ID, next.ID, null, System.Guid.NewGuid());
            var second = procedure.AddConnection(input.ID, next.ID, null, System.Guid.NewGuid());

            Assert.Equal(("", "No"), (first.ConnectionType, second.ConnectionType));
            Assert.Throws<MaxConnectionsReachedException>(() => procedure.AddConnection(input.ID, next.ID, null, System.Guid.NewGuid()));
            Assert.Equal(2, input.ConnectionCount);
        }

        [Fact]
        public void ChangingAnInputStepsTypeChangesItsExitsAtOnce()
        {
            var procedure = new Procedure();
            var input = new InputStep(procedure);
            var next = new ConfirmStep(procedure);
            procedure.AddStep(input);
            procedure.AddStep(next);
            procedure.AddConnection(input.ID, next.ID, null, System.Guid.NewGuid());

            // Under Checklist the next free type is "Resolve"; back under Text only one exit,
            // typed "", is expected to remain.
            input.InputType = InputType.Checklist;
            Assert.Equal("Resolve", procedure.AddConnection(input.ID, next.ID, null, System.Guid.NewGuid()).ConnectionType);

            input.InputType = InputType.Text;
            Assert.Equal("", input.ConnectionList.Single().ConnectionType);
        }

        [Fact]
        public void AnArrowEndMovesToAnotherStepUnlessThatStepIsFull()
        {
            var procedure = Sample.Load();
            var start = procedure.StartStep;
            var valve = procedure.Step("Close the coolant valve");
            var record = procedure.Step("Record the reading");
            var connectionId = valve.ConnectionList.Single().ConnectionId;

            // The start step takes no further connection, so the move throws and the connection
            // stays on the valve step.
            Assert.Throws<MaxConnectionsReachedException>(() => procedure.ChangeConnectionSource(connectionId, start.ID));
            Assert.Single(valve.ConnectionList);

            procedure.ChangeConnectionSource(connectionId, record.ID);
            procedure.ChangeConnectionSink(connectionId, valve.ID);

            Assert.Empty(valve.ConnectionList);
            var moved = record.ConnectionList.Single();
            Assert.Equal((record.ID, valve.ID), (moved.SourceConnection, moved.SinkConnection));
        }

        [Fact]
        public void RemovingAStepRemovesTheConnectionsLeadingToIt()
        {
            var procedure = Sample.Load();
            var pressure = procedure.Step("Read the pressure");
            NotifyCollectionChangedEventArgs removed = null;
            // Keeps the last CollectionChanged event raised.
            procedure.CollectionChanged += (s, e) => removed = e;

            procedure.RemoveStep(pressure.ID);

            Assert.Empty(procedure.Step("Close the coolant valve").ConnectionList);
            Assert.Equal(NotifyCollectionChangedAction.Remove, removed.Action);
            Assert.Same(pressure, removed.OldItems[0]);
        }
    }
}

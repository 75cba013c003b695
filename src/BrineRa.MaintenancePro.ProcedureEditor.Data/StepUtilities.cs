/*
 * Duplicates procedure steps and walks a procedure's flow from step to step. DuplicateStep copies
 * steps by serializing them, then recreates the connections that run between the copied steps.
 * FollowConnection resolves the next step to show. It leaves a group through its terminate step,
 * enters a group at its StartStep, and randomly skips some confirm steps. An optional stack of
 * (group ID, unique step ID) pairs is pushed when a group is entered and popped when that group is
 * left. It is cleared when the procedure ends.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.Collections;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public static class StepUtilities
    {
        /// <summary>
        /// Climbs the Parent chain until a Procedure is reached. The result is null if the chain
        /// ends first, or if an ancestor is neither a Procedure nor an IProcedureStep.
        /// </summary>
        public static Procedure RootForStep(IProcedureStep step)
        {
            var parentNode = step.Parent;
            for (; !(parentNode is Procedure) && parentNode != null; parentNode = (parentNode as IProcedureStep)?.Parent);
            return parentNode as Procedure;
        }

        /// <summary>
        /// Copies one step through the collection overload, so a lone step's connections are not
        /// recreated because no other copied step can be their sink.
        /// </summary>
        public static IProcedureStep DuplicateStep(IProcedureStep step, IStepCollection newParent = null)
        {
            return DuplicateStep(new []{step}, newParent).FirstOrDefault();
        }

        /// <summary>
        /// Works in two passes, because a connection can only be rebuilt once both its source and
        /// its sink have copies.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<IProcedureStep> DuplicateStep(this System.Collections.Generic.IEnumerable<IProcedureStep> steps, IStepCollection newParent = null)
        {
            var clonedSteps = new System.Collections.Generic.List<IProcedureStep>();
            var stepIDs = new System.Collections.Generic.Dictionary<Guid, Guid>();

            // iterate through the steps and deep copy the serialized data
            var stepList = steps as System.Collections.Generic.IList<IProcedureStep> ?? steps.ToList();
            // First pass: each copy is a new instance of the same runtime type, built with a fresh
            // Guid. That type needs a (parent, Guid) constructor.
            foreach (var toClone in stepList)
            {
                var serialized = toClone.Serialize();
                // The copy goes under newParent when one is given, otherwise under the original's
                // parent.
                var newStep = (IProcedureStep) Activator.CreateInstance(toClone.GetType(), newParent ?? toClone.Parent, Guid.NewGuid());
                newStep.Deserialize(serialized);
                // The copy is left unnumbered, so StepComparer sorts it after the numbered steps.
                newStep.StepNumber = null;

                (newStep as GroupStep)?.ReissueStepIDs();

                // Records the old ID against the new ID for rewiring. Passing the same step twice
                // throws, because Dictionary.Add rejects a repeated key.
                stepIDs.Add(toClone.ID, newStep.ID);
                clonedSteps.Add(newStep);
            }

            // Second pass: only connections that belong to the copied steps and whose sink is one
            // of them are recreated.
            foreach (var step in stepList)
            {
                // use this to sort out the connections
                var connections = GetConnectionEnumerator(stepList).Where(c => c.SinkConnection == step.ID);
                foreach (var oldConn in connections)
                {
                    var clonedSource = clonedSteps.Where(c => c.ID == stepIDs[oldConn.SourceConnection]).FirstOrDefault();
                    if(clonedSource == null) continue;
                    var newConnectionId = Guid.NewGuid();
                    // The copy's designer data is moved to the new connection ID, so it points at
                    // the connection added below rather than the original.
                    clonedSource.DesignerData.ReassignConnectionID(oldConn.ConnectionId, newConnectionId);

                    var connection = new StepConnection(newConnectionId)
                    {
                        SinkConnection = stepIDs[oldConn.SinkConnection],
                        SourceConnection = stepIDs[oldConn.SourceConnection],
                        ConnectionType = oldConn.ConnectionType
                    };
                    clonedSource.AddConnection(connection);
                }
            }

            return clonedSteps;
        }

        /// <summary>
        /// True only for a TerminateGroupStep whose parent is not itself a step, meaning it closes
        /// the outermost level rather than a group.
        /// </summary>
        public static bool IsEndOfProcedure(IProcedureStep currentStep)
        {
            if (currentStep == null) throw new System.ArgumentNullException(nameof(currentStep));
            if (!(currentStep is TerminateGroupStep)) return false;
            return (currentStep.Parent as IProcedureStep) == null;
        }

        public static IProcedureStep FollowReport(Procedure currentReport, System.Collections.Generic.Stack<System.Collections.Generic.KeyValuePair<string, string>> stepHierarchy = null, string previousUniqueStepId = null)
        {
            // Starts at the first terminate-group step among the procedure's children and passes
            // no connection type, so that step's first connection is used.
            return FollowConnection(currentReport.OfType<ITerminateGroupStep>().FirstOrDefault(), (string)null, stepHierarchy, previousUniqueStepId);
        }

        public static IProcedureStep FollowConnection(IProcedureStep currentStep, string connType = null, System.Collections.Generic.Stack<System.Collections.Generic.KeyValuePair<string, string>> stepHierarchy = null, string previousUniqueStepId = null)
        {
            // A null type becomes the type of the step's first connection, or "" if the step has
            // none. If no connection has the type, nextConnection is null.
            connType = connType ?? currentStep.ConnectionList.FirstOrDefault()?.ConnectionType ?? "";
            var nextConnection = currentStep.ConnectionList.Where(c => c.ConnectionType == connType).FirstOrDefault();
            return FollowConnection(currentStep, nextConnection, stepHierarchy, previousUniqueStepId);
        }

        public static IProcedureStep FollowConnection(IProcedureStep currentStep, StepConnection connection, System.Collections.Generic.Stack<System.Collections.Generic.KeyValuePair<string, string>> stepHierarchy = null, string previousUniqueStepId = null)
        {
            // For a terminate step, the connection argument is ignored. Either the walk ends, or
            // it continues from the enclosing group along the group's connection whose type
            // matches the terminate step's ConnectionType.
            if (currentStep is ITerminateGroupStep tgs)
            {
                if (IsEndOfProcedure(tgs))
                {
                    stepHierarchy?.Clear();
                    return null;
                }

                var cType = tgs.ConnectionType;
                if (tgs.Parent is IProcedureStep group)
                {
                    var groupConnection = group.ConnectionList.Where(c => c.ConnectionType == cType).FirstOrDefault();
                    if (groupConnection == null)
                        throw new ArgumentException(nameof(groupConnection));

                    // The key is formatted the same way as at the push below, because Guid format
                    // specifiers ignore case. The stack is popped only when its top is this group.
                    var groupKey = group.ID.ToString("n");
                    if (stepHierarchy != null && stepHierarchy.Count > 0 && stepHierarchy.Peek().Key == groupKey)
                    {
                        stepHierarchy.Pop();
                    }

                    // Recurses from the group itself, so several nested groups that end together
                    // unwind one level per call.
                    return FollowConnection(group, groupConnection, stepHierarchy);
                }
            }

            // The connection must belong to currentStep, and the sink is then looked up among
            // currentStep's siblings.
            if (!currentStep.ConnectionList.Contains(connection))
            {
                throw new ArgumentException(nameof(connection));
            }
            
            var p = currentStep.Parent.GetStep(connection.SinkConnection);
            if (!(p is IStepCollection))
            {
                // so this is not a group (leaf node) so the connection we got
                // was pretty much a straight step-to-step connection
                // could be a sidestep...

                // special case the confirm step
                if (p is ConfirmStep confirmStep
                    && confirmStep.DisplayPercent < 100)
                {
                    // Next(0, 100) yields 0..99. With DisplayPercent 30, values 0..29 show the
                    // step (30 of 100) and 30..99 skip it along its first connection. Skips can
                    // chain.
                    var random = VirtualSupervisorRandom.Next(0, 100);
                    if (random >= confirmStep.DisplayPercent)
                    {
                        // Skips the confirm step by following its first connection, which may land
                        // on another confirm step and skip again.
                        return FollowConnection(p, (string)null, stepHierarchy);
                    }
                }

                return p;
            }
            else
            {
                // so we are at the start of a group so we gotta work out how
                // to deal with it...

                stepHierarchy?.Push(new System.Collections.Generic.KeyValuePair<string, string>(p.ID.ToString("N"), previousUniqueStepId ?? Guid.NewGuid().ToString("N")));

                // A sub report is returned itself rather than entered, but its stack entry has
                // already been pushed.
                if ((p as Procedure)?.IsReport ?? false) return p;           // this is a sub report so a request is being logged
                // Enters the group at its StartStep. The entry pushed above is removed when the
                // group's terminate step is followed.
                return (p as IStepCollection).StartStep;
            }
        }

        /// <summary>
        /// Flattens the connections owned by every given step into one sequence.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<StepConnection> GetConnectionEnumerator(System.Collections.Generic.IEnumerable<IProcedureStep> steps)
        {
            return steps.SelectMany(item => item.ConnectionList);
        }

        /// <summary>
        /// For baseName "Pump" and an empty Title, this gives "(Pump) (blank)". Without a baseName
        /// it gives only the title or "(blank)".
        /// </summary>
        internal static string GetDisplayName(IProcedureStep procStep, string baseName = null)
        {
            var preamble = string.IsNullOrEmpty(baseName) ? "" : $"({baseName}) ";
            return $"{preamble}{(string.IsNullOrEmpty(procStep.Title) ? "(blank)" : procStep.Title)}";
        }

        /// <summary>
        /// One instance is shared by every FollowConnection call that decides whether to show a
        /// confirm step.
        /// </summary>
        private static readonly Random VirtualSupervisorRandom = new Random();
    }
}

/*
 * Numbers the steps of a procedure and checks it for errors, producing CalculateError records.
 * Calculate runs the lazy CalculateTopLevel chain to completion inside a background task, so every
 * StepNumber assignment happens on that task. CalculateTopLevel first checks the description. It
 * then has InternalCalculate clear and renumber each level by walking from its start step, and
 * reports every step left unnumbered as an orphan. Capability and report-name checks come last.
 * The walk follows primary connections in a loop and queues other branches and nested procedures
 * on a first-in first-out list. Each step is checked by ValidateStep and its input and link
 * helpers when first numbered, so StepNumber doubles as the visited mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public static class CalculateHelper
    {
        /// <summary>
        /// Climbs Parent while it is itself a step, collecting numbers innermost first, then
        /// reverses them. For example, step "3" whose parent step is "2", with a grandparent that
        /// is not a step, gives "2/3". A step whose parent is not a step gives just "3".
        /// </summary>
        public static string CalculateStepDisplayNumber(IProcedureStep currentStep)
        {
            var parent = currentStep.Parent;
            var parentList = new List<string>();

            while (parent is IProcedureStep)
            {
                parentList.Add((parent as IProcedureStep).StepNumber);
                parent = (parent as IProcedureStep).Parent;
            }
            parentList.Reverse();
            var result = string.Join("/", parentList);
            if (result.Length > 0) result += "/";

            return result + currentStep.StepNumber;
        }

        /// <summary>
        /// ToList runs inside the task, so validation and renumbering finish on the worker and any
        /// exception surfaces through the returned task.
        /// </summary>
        public static Task<IEnumerable<CalculateError>> Calculate(Procedure procedure)
        {
            return Task.Factory.StartNew<IEnumerable<CalculateError>>(() => CalculateTopLevel(procedure).ToList());
        }

        private static IEnumerable<CalculateError> CalculateTopLevel(Procedure procedure)
        {
            if (string.IsNullOrEmpty(procedure.Description))
                yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Procedure, true,
                    ErrorCode.MissingWorkflowDescription);
            // This must run before the orphan check. It resets every StepNumber to null and
            // numbers each step it reaches, so a step still null afterwards was never reached from
            // the start step.
            foreach (var item in InternalCalculate(procedure))
            {
                yield return item;
            }

            foreach (var item in procedure.AllSteps.Where(i => i.StepNumber == null))
            {
                yield return new CalculateError(item, CalculateError.CalculateErrorType.Step,
                    ErrorCode.OrphanStep);
            }

            foreach (var item in CapabilityHelper.CalculateCapabilities(procedure))
            {
                yield return item;
            }

            foreach (var calculateError in CalculateExportReportErrors(procedure))
                yield return calculateError;

        }

        private static IEnumerable<CalculateError> CalculateExportReportErrors(Procedure procedure)
        {
            // The name must be a letter followed by 3 to 10 letters or digits, 4 to 11 characters
            // in all. For example, "Rpt1" passes, while "1Rpt" and "abc" fail. A null name is
            // tested as "" and fails.
            if (!procedure.ExportReport) yield break;
            var nameRegex = new Regex("^([a-zA-Z])([a-zA-Z0-9]){3,10}$");
            if (!nameRegex.IsMatch((procedure.ReportName ?? "")))
            {
                yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Report, false
                    , ErrorCode.InvalidReportName);
            }
        }

        /// <summary>
        /// Handles one level: it resets, walks from the start step, drains the deferred list, then
        /// runs the level-wide checks. Nested procedures recurse into this method, so each level is
        /// reset only when it is reached.
        /// </summary>
        private static IEnumerable<CalculateError> InternalCalculate(Procedure procedure)
        {
            // Enumerating the procedure resets only its direct steps. Steps inside nested
            // procedures are reset by the recursive call.
            foreach (var item in procedure)
                item.StepNumber = null;

            var startStep = procedure.StartStep;
            if (startStep == null)
            {
                // Without a start step nothing on this level is numbered or checked by
                // ValidateProcedure, so every step here is later reported as an orphan.
                yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Procedure, false,
                    ErrorCode.NoStartStep);
            }
            else
            {
                var deferredSteps = new List<CalculateInstance>();
                foreach (var item in CalculateStep(startStep, deferredSteps))
                {
                    yield return item;
                }

                while (deferredSteps.Count > 0)
                {
                    // Taking from index 0 handles entries in the order they were queued.
                    var currentStep = deferredSteps[0];
                    deferredSteps.RemoveAt(0);
                    // Entries queued as procedures were already validated when queued. Only their
                    // inner steps remain, and the recursion below handles those. A branch target
                    // that is a procedure is queued as such by CalculateStep, so it is walked into
                    // once, from that entry.
                    if (!currentStep.IsProcedure)
                    {
                        // A queued branch target that is already numbered stops CalculateStep at
                        // once, and a null target (an unresolved sink) yields nothing.
                        foreach (var item in CalculateStep(currentStep.StepToCalculate, deferredSteps))
                        {
                            yield return item;
                        }
                    }

                    if (!currentStep.IsProcedure || !(currentStep.StepToCalculate is Procedure nestedProcedure)) continue;


                    foreach (var item in InternalCalculate(nestedProcedure))
                    {
                        yield return item;
                    }
                }

                // Level-wide checks run only after every reachable step on this level has been
                // numbered.
                foreach (var item in ValidateProcedure(procedure))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// IsProcedure is true only for entries queued when a Procedure step is numbered. Branch
        /// targets keep the default false.
        /// </summary>
        internal class CalculateInstance
        {
            internal IProcedureStep StepToCalculate { get; set; }

            internal bool IsProcedure { get; set; }
        }

        /// <summary>
        /// Walks one chain along primary connections, numbering and checking each unvisited step
        /// and queuing everything else for InternalCalculate.
        /// </summary>
        private static IEnumerable<CalculateError> CalculateStep(IProcedureStep startStep,
            List<CalculateInstance> deferredSteps)
        {
            var step = startStep;

            while (step != null)
            {
                // Stopping at a numbered step numbers each step once and ends loops in the graph.
                // The number is one more than the count of already numbered siblings; for example,
                // with two numbered on the level, this step becomes "3".
                if (step.StepNumber != null)
                {
                    break;
                }

                // Steps are numbered in the order they are reached on their own level
                // (InternalCalculate reset that level to null), which also marks them as visited.
                step.StepNumber = (step.Parent.Count(s => s.StepNumber != null) + 1).ToString();
                foreach (var i in ValidateStep(step))
                {
                    yield return i;
                }

                // The procedure step itself is already numbered and checked. Its inner steps wait
                // for the queued entry, which recurses into it.
                if (step is Procedure)
                {
                    deferredSteps.Add(new CalculateInstance
                    {
                        StepToCalculate = step,
                        IsProcedure = true
                    });
                }

                // Only the first primary-type connection continues the chain.
                var nextStep = step.ConnectionList
                    .Where(s => s.ConnectionType == step.PrimaryConnectionType)
                    .FirstOrDefault();
                // Every non-primary connection is queued, even when its sink is already numbered
                // or GetStep returns null; such entries produce nothing later. Extra primary-type
                // connections are neither followed nor queued.
                deferredSteps.AddRange(step.ConnectionList
                    .Select(s => new {s, stepObj = step.Parent.GetStep(s.SinkConnection)})
                    .Where(a => a.s.ConnectionType != step.PrimaryConnectionType)
                    .Select(a => new CalculateInstance {StepToCalculate = a.stepObj}));

                if (nextStep != null)
                {
                    // A sink that is already numbered, as in a loop back, or that cannot be
                    // resolved ends the chain.
                    step = step.Parent.GetStep(nextStep.SinkConnection);
                    if (step?.StepNumber != null)
                    {
                        step = null;
                    }
                }
                else
                {
                    step = null;
                }
            }
        }

        private static IEnumerable<CalculateError> ValidateProcedure(Procedure procedure)
        {
            // The first start step in enumeration order is kept, and each further one is reported.
            var startSteps = procedure.Where(s => s is StartStep).ToArray();
            var startStep = startSteps.FirstOrDefault();
            foreach (var item in startSteps.Where(item => item != startStep))
            {
                yield return new CalculateError(item, CalculateError.CalculateErrorType.Procedure,
                    ErrorCode.MultipleStartSteps);
            }

            // Only direct children of this level are checked for a terminator.
            var endSteps = procedure.OfType<TerminateGroupStep>();
            if (!endSteps.Any())
            {
                yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Procedure, false,
                    ErrorCode.NoTerminators) {Step = procedure as IProcedureStep};
            }

            foreach (var item in ValidateStep_Report(procedure))
            {
                yield return item;
            }
        }

        private static IEnumerable<CalculateError> ValidateStep(IProcedureStep step)
        {
            // When MaxConnections is null, the lifted comparison is false, so no error is raised.
            // For example, MaxConnections 2 with one connection reports NotEnoughConnections.
            if (step.ConnectionCount < step.MaxConnections)
            {
                yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections,
                    ErrorCode.NotEnoughConnections);
            }

            foreach (var item in ValidateStep_Input(step))
            {
                yield return item;
            }

            foreach (var item in ValidateStep_Link(step))
            {
                yield return item;
            }

            // Procedures skip the title and description checks, and start and terminate steps are
            // also exempt from the description check.
            if (!(step is Procedure))
            {
                if (string.IsNullOrEmpty(step.Title))
                    yield return new CalculateError(step, CalculateError.CalculateErrorType.Step,
                        ErrorCode.BlankStepTitle, true);

                if (string.IsNullOrEmpty(step.Description)
                    && (!(step is StartStep) && !(step is TerminateGroupStep)))
                {
                    yield return new CalculateError(step, CalculateError.CalculateErrorType.Step,
                        ErrorCode.BlankStepDescription, true);
                }
            }

            // A step allowing zero connections ends all checks here. With null, the per-type check
            // below is skipped because null > 0 is false, but the mismatch check still runs.
            if (step.MaxConnections == 0)
            {
                yield break;
            }

            if (step.ConnectionTypeOrder != null && step.MaxConnections > 0)
            {
                foreach (var item in step.ConnectionTypeOrder)
                {
                    // Each listed type must appear exactly once. For example, with order {A, B},
                    // two A connections and no B give MultipleConnections for A and
                    // MissingConnection for B.
                    var conn = step.ConnectionList.Where(i => i.ConnectionType == item).ToArray();
                    if (!conn.Any())
                    {
                        yield return
                            new CalculateError(step, CalculateError.CalculateErrorType.Connections,
                                ErrorCode.MissingConnection) {MessageParameter = item};
                    }
                    else if (conn.Length > 1)
                    {
                        yield return
                            new CalculateError(step, CalculateError.CalculateErrorType.Connections,
                                ErrorCode.MultipleConnections) {MessageParameter = item};
                    }
                }
            }

            var connTypeOrder = step.ConnectionTypeOrder;
            if (connTypeOrder == null) yield break;
            // Converting to an array once avoids enumerating ConnectionTypeOrder again.
            var connectionTypes = connTypeOrder as string[] ?? connTypeOrder.ToArray();
            // A mismatch is reported only when the list is non-empty, lacks the primary type, and
            // the step is not a DecisionStep. The message lists all allowed types joined by
            // commas.
            if (!connectionTypes.Any() || connectionTypes.Contains(step.PrimaryConnectionType)) yield break;
            if (step is DecisionStep) yield break;
            var strings = connectionTypes.Select(n => n.ToString());
            yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections,
                ErrorCode.ConnectionMismatch) {MessageParameter = string.Join(",", strings)};
        }

        private static IEnumerable<CalculateError> ValidateStep_Report(Procedure reportStep)
        {
            // In a report procedure, each direct child is checked separately, and one child can
            // yield several errors.
            if (!reportStep.IsReport)
            {
                yield break;
            }

            foreach (var item in reportStep)
            {
                if (item is IStepCollection) yield return new CalculateError(item, CalculateError.CalculateErrorType.Report, ErrorCode.FormSubgroup);
                if (item is LinkStep) yield return new CalculateError(item, CalculateError.CalculateErrorType.Report, ErrorCode.FormLink);
                // A null MaxConnections compares false and is not reported.
                if (item.MaxConnections > 1) yield return new CalculateError(item, CalculateError.CalculateErrorType.Report, ErrorCode.FormMultipleOutcome);
            }
        }

        private static IEnumerable<CalculateError> ValidateStep_Link(IProcedureStep step)
        {
            if (!(step is LinkStep linkStep)) yield break;
            if (linkStep.WorkflowID == Guid.Empty)
            {
                yield return new CalculateError(step, CalculateError.CalculateErrorType.Step,
                    ErrorCode.LinkNoWorkflow);
            }
        }

        private static IEnumerable<CalculateError> ValidateStep_Input(IProcedureStep step)
        {
            if (!(step is InputStep inputStep)) yield break;
            if (inputStep.InputType == InputType.Annotation)
            {
                if (inputStep.Parameter is AnnotationParameter param)
                {
                    // The name is lower-cased so the extension test is case-insensitive; for
                    // example, "Photo.JPG" becomes "photo.jpg" and matches "jpg". Membership in
                    // Assets is also tested ignoring case.
                    var assetName = param.AssetName?.ToLowerInvariant();
                    if (string.IsNullOrEmpty(assetName))
                    {
                        yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                            ErrorCode.AnnotationNoResource);
                    }
                    else if (!inputStep.Assets.Contains(assetName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                            ErrorCode.AnnotationInvalidResource);
                    }
                    else
                    {
                        var isImage = assetName.EndsWith("png")
                                      || assetName.EndsWith("jpg")
                                      || assetName.EndsWith("jpeg")
                                      || assetName.EndsWith("gif");
                        if (!isImage)
                            yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                                ErrorCode.AnnotationNotImage);
                    }
                }
            }
            else if (inputStep.InputType == InputType.DateTime)
            {
                if (inputStep.Parameter is DateTimeParameter param)
                {
                    // The range check applies only when both bounds are enabled, and equal dates
                    // count as invalid.
                    if (param.EnableMax && param.EnableMin && param.MinimumDate >= param.MaximumDate)
                        yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                            ErrorCode.DateRangeInvalid);
                    if (!param.DisplayDate && !param.DisplayTime)
                        yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                            ErrorCode.DateNotVisible);
                }
            }

            // A constraint on any of the listed input types is reported, with the type name as the
            // message parameter.
            if (inputStep.HasConstraint)
            {
                InputType[] invalidItems =
                {
                    InputType.Annotation, InputType.Audio, InputType.File, InputType.Image, InputType.Photo,
                    InputType.Signature, InputType.Video, InputType.Barcode
                };
                if (invalidItems.Contains(inputStep.InputType))
                {
                    yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                        ErrorCode.InputConstraintUnavailable) { MessageParameter = inputStep.InputType.ToString() };
                }
            }

            if (!string.IsNullOrEmpty(inputStep.DynamicUrl))
            {
                var wellformed = false;
                try
                {
                    wellformed = Uri.IsWellFormedUriString(inputStep.DynamicUrl, UriKind.Absolute);
                }
                catch
                {
                    // ignored
                }

                if (!wellformed)
                    yield return new CalculateError(inputStep, CalculateError.CalculateErrorType.Step,
                        ErrorCode.InvalidDynamicUrl);
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrineRa.MaintenancePro.ProcedureEditor.Controls;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System.Text.RegularExpressions;

namespace BrineRa.MaintenancePro.ProcedureEditor.Publishing
{
	public static class CalculateHelperEx
	{
		public static string CalculateStepDisplayNumber(IProcedureStep currentStep)
		{
			IStepCollection collection = currentStep.Parent;
			List<string> numbers = new List<string>();
			// Walks up through enclosing procedure steps, collecting their numbers from innermost
			// to outermost; a top-level step has no such parent.
			while (collection is IProcedureStep)
			{
				numbers.Add((collection as IProcedureStep).StepNumber);
				collection = (collection as IProcedureStep).Parent;
			}
			// For example, parents numbered 2 and 3 with this step at 4 give "2/3/4"; a step with
			// no numbered parent gives just "4".
			numbers.Reverse();
			string number = string.Join("/", numbers);
			if (number.Length > 0)
			{
				number += "/";
			}
			return number + currentStep.StepNumber;
		}


		/// <summary>
		/// Calculates the step numbers for the procedure
		/// </summary>
		public static Task<IEnumerable<CalculateError>> Calculate(Procedure procedure)
		{
			// Runs on a worker thread; ToList forces the whole lazy chain there, so the
			// step-number changes happen before the task completes.
			return Task.Factory.StartNew<IEnumerable<CalculateError>>(() => CalculateTopLevel(procedure).ToList());
		}

		private static IEnumerable<CalculateError> CalculateTopLevel(Procedure procedure)
		{
			foreach (CalculateError error in InternalCalculate(procedure))
			{
				yield return error;
			}
			//If any steps remain that are not linked validate that they exist as independant steps
			foreach (IProcedureStep step in procedure.AllSteps.Where(i => i.StepNumber == null))
			{
				yield return new CalculateError(step, CalculateError.CalculateErrorType.Step, ErrorCode.OrphanStep);
			}

			foreach (var error in CalculateExportReportErrors(procedure))
			{
				yield return error;
			}
		}

		private static IEnumerable<CalculateError> CalculateExportReportErrors(Procedure procedure)
		{
			if (procedure.ExportReport == false)
			{
				//Not Exporting a report therefor no validation will be done
				yield break;
			}

			// A letter followed by 3 to 10 letters or digits, so names are 4 to 11 characters
			// long.
			Regex reportNameRegex = new Regex(@"^([a-zA-Z])([a-zA-Z0-9]){3,10}$");
			// A null report name is checked as an empty string, which always fails the pattern.
			if (!reportNameRegex.IsMatch(procedure.ReportName ?? ""))
			{
				yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Report,
					false, ErrorCode.InvalidReportName);
			}
		}

		private static IEnumerable<CalculateError> InternalCalculate(Procedure procedure)
		{
			foreach (IProcedureStep step in procedure)
			{
				// Every step is reset to null first, because a null number is the "not reached"
				// mark that the visit check and the later warning both rely on.
				step.StepNumber = null;
			}
			IStartStep procedureStart = procedure.StartStep;
			if (procedureStart == null)
			{
				yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Procedure, false, ErrorCode.NoStartStep);
			}
			else
			{
				List<CalculateInstance> deferredSteps = new List<CalculateInstance>();

				foreach (CalculateError error in CalculateStep(procedureStart, deferredSteps))
				{
					yield return error;
				}

				// The queue is first in, first out, and it grows while draining because
				// CalculateStep keeps adding branches and nested procedures.
				while (deferredSteps.Count > 0)
				{
					CalculateInstance currentStep = deferredSteps[0];
					deferredSteps.RemoveAt(0);
					// Procedure entries were already visited by CalculateStep, so only their inner
					// steps are walked, through the recursive call below.
					if (!currentStep.IsProcedure)
					{
						foreach (CalculateError error in CalculateStep(currentStep.StepToCalculate, deferredSteps))
						{
							yield return error;
						}
					}

					// A plain branch target that is itself a Procedure is walked into only from the
					// procedure entry that CalculateStep queued for it.
					if (currentStep.IsProcedure && (currentStep.StepToCalculate as Procedure) != null)
					{
						foreach (CalculateError error in InternalCalculate(currentStep.StepToCalculate as Procedure))
						{
							yield return error;
						}
					}
				}
				foreach (CalculateError error in ValidateProcedure(procedure))
				{
					yield return error;
				}
			}

		}

		private static IEnumerable<CalculateError> CalculateStep(IProcedureStep startStep, List<CalculateInstance> deferredSteps)
		{
			IProcedureStep step = startStep;
			while (step != null)
			{
				// A step that already has a number was visited through another path, so the walk
				// along this chain ends here.
				if (step.StepNumber != null)
				{
					break;
				}

				//Indicate we have visited this step
				step.StepNumber = "";

				foreach (var validateResult in ValidateStep(step))
				{
					yield return validateResult;
				}

				//check if we have a procedure step.
				//Schedule this procedure step for processing
				//only validate procedures once to avoid recursive looping
				if (step is Procedure)
				{
					deferredSteps.Add(new CalculateInstance()
					{
						StepToCalculate = step,
						IsProcedure = true
					});
				}
				// Only the first connection of the primary type is followed inline; every other
				// connection is queued below so branches are walked after the main chain.
				var primaryLink = step.ConnectionList
					.Where(s => s.ConnectionType == step.PrimaryConnectionType)
					.FirstOrDefault();

				//Add other links to the queue to be processed later
				deferredSteps.AddRange(
					step.ConnectionList
					.Select(s => new { s = s, stepObj = step.Parent.GetStep(s.SinkConnection) })
					.Where(c => c.s.ConnectionType != step.PrimaryConnectionType)
					.Select(c => new CalculateInstance()
					{
						StepToCalculate = c.stepObj
					}));

				//clear the reference to step then reaquire it if we have a link and the number is empty
				if (primaryLink != null)
				{
					// reload stepObj so we can determine if it has been numbered
					step = step.Parent.GetStep(primaryLink.SinkConnection);
					// the link is in another procedure and has been marked
					if (step?.StepNumber != null)
						step = null;
				}
				else
				{
					step = null;
				}
			} //while !=null
		}
		private static IEnumerable<CalculateError> ValidateProcedure(Procedure procedure)
		{
			// Only the first StartStep counts as the entry; each additional StartStep is reported.
			var allItems = procedure.Where(s => s is StartStep).ToArray();
			var startStep = allItems.FirstOrDefault();

			foreach (IProcedureStep item in allItems.Where(item => item != startStep))
			{
				//Not reachable
				yield return new CalculateError(item, CalculateError.CalculateErrorType.Procedure, ErrorCode.MultipleStartSteps);
			}


			//Make sure we have a terminate group step
			if (!procedure.OfType<TerminateGroupStep>().Any())
			{
				yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Procedure, false, ErrorCode.NoTerminators)
				{
					Step = procedure as IProcedureStep
				};
			}

			foreach (CalculateError error in ValidateStep_Report(procedure))
			{
				yield return error;
			}
		}

		private static IEnumerable<CalculateError> ValidateStep(IProcedureStep step)
		{
			//Check Max connections
			if (step.ConnectionCount < (step.MaxConnections ?? 0))
			{
				yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections,
					ErrorCode.NotEnoughConnections);
			}

			foreach (var error in ValidateStep_Input(step))
			{
				yield return error;
			}

			foreach (var error in ValidateStep_Link(step))
			{
				yield return error;
			}

			if (!(step is Procedure) && string.IsNullOrEmpty(step.Title))
			{
				yield return new CalculateError(step, CalculateError.CalculateErrorType.Step, ErrorCode.BlankStepTitle, true);
			}

			// A step that allows no connections has nothing further to check.
			if (step.MaxConnections == 0)
			{
				yield break;
			}

			// Each type in ConnectionTypeOrder must occur exactly once: none gives MissingConnection,
			// more than one gives MultipleConnections.
			if (step.ConnectionTypeOrder != null && step.MaxConnections > 0)
			{
				foreach (string connectionType in step.ConnectionTypeOrder)
				{
					var conns = step.ConnectionList.Where(i => i.ConnectionType == connectionType).ToArray();

					//The connection type should have exactly one instance per connection type
					if (!conns.Any())
					{
						//missing connection type
						yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections, ErrorCode.MissingConnection)
						{
							MessageParameter = connectionType
						};
					}
					else if (conns.Length > 1)
					{
						//too many connections
						yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections, ErrorCode.MultipleConnections)
						{
							MessageParameter = connectionType
						};
					}

				}
			}

			if (step.ConnectionTypeOrder == null)
			{
				yield break;
			}

			string[] connectionTypes = step.ConnectionTypeOrder as string[] ?? step.ConnectionTypeOrder.ToArray();
			if (!connectionTypes.Any())
			{
				yield break;
			}

			// If the primary type appears in the order, the primary connection is valid and
			// nothing is left to report.
			if (connectionTypes.Contains(step.PrimaryConnectionType))
			{
				yield break;
			}

			//If we have a decision step
			//Validate that we have no connections without a ConnectionType
			if (step is DecisionStep)
			{
				// A decision step with a connection lacking a type gets MissingConnection and never
				// ConnectionMismatch.
				if (step.ConnectionList.Any(i => string.IsNullOrEmpty(i.ConnectionType)))
				{
					yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections,
						ErrorCode.MissingConnection);
				}
			}


			//Otherwise we don't have a valid primary connection type
			if (step is DecisionStep)
			{
				yield break;
			}
			var typesString = connectionTypes.Select(n => n.ToString());
			yield return new CalculateError(step, CalculateError.CalculateErrorType.Connections,
				ErrorCode.ConnectionMismatch)
			{
				MessageParameter = string.Join(",", typesString)
			};
		}

		/// <summary>
		/// Reports must be a single linear chain: no nested collections, no links, no branching and
		/// no decision steps.
		/// </summary>
		private static IEnumerable<CalculateError> ValidateStep_Report(Procedure reportStep)
		{
			if (!reportStep.IsReport)
			{
				yield break;
			}

			foreach (var step in reportStep)
			{
				//Report should not have child steps
				if (step is IStepCollection)
				{
					yield return new CalculateError(step, CalculateError.CalculateErrorType.Report, ErrorCode.FormSubgroup);
				}

				//Report should not have links
				if (step is LinkStep)
				{
					yield return new CalculateError(step, CalculateError.CalculateErrorType.Report, ErrorCode.FormLink);
				}

				//This step should not branch
				if (step.MaxConnections > 1)
				{
					yield return new CalculateError(step, CalculateError.CalculateErrorType.Report, ErrorCode.FormMultipleOutcome);
				}

				//Decision step should not be included
				if (step is DecisionStep)
				{
					yield return new CalculateError(step, CalculateError.CalculateErrorType.Report, ErrorCode.FormMultipleOutcome);
				}
			}
		}

		private static IEnumerable<CalculateError> ValidateStep_Link(IProcedureStep step)
		{
			LinkStep linkStep = step as LinkStep;
			if (linkStep == null)
			{
				yield break;
			}

			// A link step whose WorkflowID is Guid.Empty has no target workflow.
			if (linkStep.WorkflowID == Guid.Empty)
			{
				yield return new CalculateError(step, CalculateError.CalculateErrorType.Step, ErrorCode.LinkNoWorkflow);
			}
		}

		private static IEnumerable<CalculateError> ValidateStep_Input(IProcedureStep step)
		{
			InputStep inputStep = step as InputStep;
			if (inputStep == null)
			{
				yield break;
			}

		}

		/// <summary>
		/// A queued visit; IsProcedure marks a Procedure whose own steps still need walking.
		/// </summary>
		internal class CalculateInstance
		{
			internal IProcedureStep StepToCalculate { get; set; }
			internal bool IsProcedure { get; set; }
		}
	}
}

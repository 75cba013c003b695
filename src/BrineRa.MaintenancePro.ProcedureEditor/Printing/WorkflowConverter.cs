/*
 * Turns a Procedure into a FlowDocument. Each child step, in StepComparer order, gets a Section
 * read from the static ResourceDictionary under "Print_Step", with its DataContext set to an
 * anonymous object holding the title, next-step text, description and note. Named blocks for note,
 * description or figures are removed when the step has no such data, and one figure row is added
 * for each asset. A group step is followed at once by its own children, because the method
 * recurses right after adding the group's section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System.Windows;
using System.Windows.Documents;
using System.IO.Compression;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class WorkflowConverter
    {
        /// <summary>
        /// Must be assigned before conversion; GetResource indexes it directly.
        /// </summary>
        public static ResourceDictionary ResourceDictionary { get; set; }

        private static T GetResource<T>(string name)
            where T : DependencyObject
        {
            // A key that maps to another type gives null through the as cast.
            return ResourceDictionary[name] as T;
        }

        public static FlowDocument ConvertToFlowDocument(Procedure procedure)
        {
            if (procedure == null)
            {
                return null;
            }

            var currentDoc = new FlowDocument();
            
            RenderSteps(procedure, currentDoc);

            return currentDoc;
        }

        private static void RenderSteps(Procedure procedure, FlowDocument doc)
        {
            // Group children are rendered depth-first by the recursive call at the end of this
            // loop body, so they follow their group's section.
            foreach (var item in procedure.ChildSteps.OrderBy(i => i, new StepComparer()))
            {
                var sec = GetResource<Section>("Print_Step");

                var stepNumberConverter = new StepNumberConverter();

                // The template's bindings must use these property names. If StepNumberConverter
                // returns 3 for a step titled Pump, Title reads "3) Pump".
                sec.DataContext = new
                {
                    Title = string.Format("{0}) {1}", stepNumberConverter.Convert(item, null, null, null), item.Title),
                    Next = CalculateNextStep(item),
                    Description = item.Description,
                    Note = item.Note
                };

#region Note

                // Blocks are found by Name, so the template must name them Note, Description and
                // Figures.
                if (string.IsNullOrEmpty(item.Note))
                {
                    RemoveSection(sec, "Note");
                }

#endregion

#region Description

                if (string.IsNullOrEmpty(item.Description))
                {
                    RemoveSection(sec, "Description");
                }

#endregion Description

#region Figures

                // Only a BaseStep can carry figures; any other kind of step always loses the
                // Figures block.
                if (item is BaseStep && (item as BaseStep).Assets.Count > 0)
                {
                    // Expects a Section named Figures that contains a Table named FigureTable; the
                    // lookup searches only direct children.
                    var table = (Table)GetSection((Section)GetSection(sec, "Figures"), "FigureTable");

                    var tg = new TableRowGroup();
                    // Figures are numbered from 1 in asset order, and both Name and Link carry the
                    // asset value itself.
                    var figureNumber = 1;

                    foreach (var asset in (item as BaseStep).Assets)
                    {
                        var row = GetResource<TableRow>("FigureRow");
                        row.DataContext = new
                        {
                            Number = figureNumber++,
                            Name = asset,
                            Link = asset
                        };
                        tg.Rows.Add(row);
                    }

                    table.RowGroups.Add(tg);
                }else
                {
                    RemoveSection(sec, "Figures");
                }

#endregion

                doc.Blocks.Add(sec);

                // The recursion reads the group's ChildSteps through a Procedure cast.
                if (item is GroupStep)
                {
                    RenderSteps(item as Procedure, doc);
                }
            }
        }

        /// <summary>
        /// Returns the first direct child block whose Name matches, or null.
        /// </summary>
        public static Block GetSection(Section obj, string name)
        {
            return obj.Blocks.Where(i => i.Name == name).FirstOrDefault();
        }

        private static void RemoveSection(Section obj, string name)
        {
            obj.Blocks.Remove(obj.Blocks.Where(i => i.Name == name).FirstOrDefault());
        }

        /// <summary>
        /// Checks run in order. A collection whose StartStep child is found points to that start
        /// step. Otherwise a terminate step points to the end of the procedure or to the step that
        /// its parent group's matching connection leads to. Otherwise one or two outgoing
        /// connections are described. Any other case gives null.
        /// </summary>
        private static string CalculateNextStep(IProcedureStep item)
        {
            string nextStep = null;

            if (item is IStepCollection && (item as IStepCollection).StepCount > 0)
            {
                // If the StartStep's DisplayName is X, the text is "Start Group X".
                var firstChild = (item as Procedure).OfType<StartStep>().FirstOrDefault();

                if (firstChild != null)
                {
                    nextStep = string.Format("Start Group {0}", firstChild.DisplayName);
                }
            }

            if (nextStep == null)
            {
                if (item is TerminateGroupStep)
                {
                    if (!(item.Parent is GroupStep))
                    {
                        nextStep = "End of Procedure";
                    }
                    else
                    {
                        var tgType = (item as TerminateGroupStep).ConnectionType;

                        var parent = (item.Parent as GroupStep);

                        // Unlike TerminateStepConverter, this lookup does not exclude the group's
                        // primary connection type. When nothing matches, sinkId is the default
                        // value of its type.
                        var sinkId = parent.ConnectionList.Where(i => i.ConnectionType == tgType).Select(i => i.SinkConnection).FirstOrDefault();
                        // Any failure in the lookup is caught and nextStep stays null, so no
                        // next-step text is shown.
                        try
                        {
                            var nextItem = (parent.Parent as Procedure).GetStep(sinkId);
                            if (nextItem != null)
                            {
                                nextStep = string.Format("Go to Step {0}", nextItem.DisplayName);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else if (item.ConnectionCount == 1)
                {
                    // With a single connection, its sink is looked up among the step's siblings
                    // through item.Parent.
                    var nextItem = item.Parent.GetStep(item.ConnectionList.ToList()[0].SinkConnection);
                    nextStep = string.Format("Go to Step {0}",
                        nextItem.DisplayName);
                }
                else if (item.ConnectionCount == 2)
                {
                    var item1 = item.Parent.GetStep(item.ConnectionList.ToList()[0].SinkConnection);
                    var item2 = item.Parent.GetStep(item.ConnectionList.ToList()[1].SinkConnection);

                    // Two connections become two lines, one per ConnectionType; with types Yes and
                    // No the result looks like "If Yes, go to Step 4 \n If No, go to Step 7".
                    nextStep = string.Format("If {0}, go to Step {1} \n If {2}, go to Step {3}",
                        item.ConnectionList.ToList()[0].ConnectionType,
                        item1.DisplayName,
                        item.ConnectionList.ToList()[1].ConnectionType,
                        item2.DisplayName
                        );
                }
            }

            return nextStep;
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace ProcedureEditor.Tests
{
    /// <summary>
    /// The hand-written procedure Data/CoolantLineCheck.mpw: start, instruction, numeric input
    /// with a constraint (its "No" exit left out), yes/no decision, a group with its own start and
    /// finish, finish, and one step that nothing leads to.
    /// </summary>
    internal static class Sample
    {
        public static readonly string Path = System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "CoolantLineCheck.mpw");

        /// <summary>
        /// The editor's start turns the designer data on (DesignerData.LoadDesignerData); so do
        /// the tests.
        /// </summary>
        [ModuleInitializer]
        internal static void LoadDesignerData()
        {
            DesignerData.LoadDesignerData = true;
        }

        public static Procedure Load()
        {
            using (var stream = File.OpenRead(Path))
                return Procedure.LoadProcedure(stream);
        }

        public static IProcedureStep Step(this Procedure procedure, string title)
        {
            return procedure.AllSteps.Single(s => s.Title == title);
        }
    }
}

/*
 * Contract for elements that expose an ID, a replaceable list of error messages and a flag saying
 * whether those entries are only warnings.
 */
using System;
using System.Collections.Generic;

namespace DiagramDesigner
{
    interface IHasErrors
    {
        IList<string> ErrorList { get; set; }
        bool IsOnlyWarnings { get; set; }
        Guid ID { get; }
    }
}

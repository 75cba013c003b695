/*
 * Contract for elements that expose their own ID, a settable parent ID and a flag marking them as
 * a group.
 */
using System;

namespace DiagramDesigner
{
    public interface IGroupable
    {
        Guid ID { get; }

        Guid ParentID { get; set; }

        bool IsGroup { get; set; }


    }
}

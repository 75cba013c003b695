/*
 * Holds the element Type that a drag operation carries.
 */
using System;

namespace DiagramDesigner
{
    public class DragObject
    {
        public Type ElementType { get; set; }
    }
}

using System;

namespace DiagramDesigner
{
    /// <summary>
    /// Files dropped on the designer item with the given ID.
    /// </summary>
    public class DropResourceEventArgs : EventArgs
    {
        public DropResourceEventArgs(Guid id, string[] files)
        {
            ID = id;
            Files = files;
        }

        public Guid ID { get; private set; }

        public string[] Files { get; private set; }
    }
}

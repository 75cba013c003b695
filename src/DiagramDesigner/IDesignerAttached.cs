namespace DiagramDesigner
{
    /// <summary>
    /// An object that is designed to be attached to a Decision Node.
    /// </summary>
    interface IDesignerAttached
    {
        /// <summary>
        /// The decision node item this object is attached to.
        /// </summary>
        DesignerItem Anchor { get; set; }
    }
}

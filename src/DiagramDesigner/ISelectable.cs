namespace DiagramDesigner
{
    /// <summary>
    /// Provides sharable properties and methods for Designer Items and Designer Connections
    /// so that they can be accessed properly by the metadata sidebar.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Indicates if selected/highlighted or not on the Diagram Designer canvas.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// The object representing the metadata that's specific to either type.
        /// </summary>
        object DataContext { get; set; }
    }
}

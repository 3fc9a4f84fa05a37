namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// Defines the behaviors of a node view model that does not allow multiple in anchors.
    /// </summary>
    public interface ILimitedInTransformationViewModel
    {
        /// <summary>
        /// Gets the limited input count.
        /// </summary>
        /// <value>The limited input count.</value>
        int SinkAnchorsCount { get; }
    }
}

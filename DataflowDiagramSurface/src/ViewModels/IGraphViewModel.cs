namespace DataflowDiagramSurface.ViewModels
{
    using Ixvatro.Flow.FlowFramework.Dataflow;

    /// <summary>
    /// Defines the behaviors expected of graph view models.
    /// </summary>
    public interface IGraphViewModel
    {
        /// <summary>
        /// Gets the graph view model.
        /// </summary>
        /// <value>The graph view model.</value>
        GraphViewModel<IDataflowItem> GraphViewModel { get; }
    }
}

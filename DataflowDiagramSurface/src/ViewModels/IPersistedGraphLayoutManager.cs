using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// This contract saves and restores node layout for a graph view model.
    /// </summary>
    public interface IPersistedGraphLayoutManager
    {
        /// <summary>
        /// Loads the graph layout information from persistent storage.
        /// </summary>
        /// <param name="isCompact">The isCompact indicates whether graph layout information should automatically be saved and loaded.</param>
        /// <param name="graphViewModel">The graphViewModel is populated with the layout information read from persistent storage.</param>
        /// <returns>False if the file was not found, true otherwise.</returns>
        bool LoadGraphLayout(bool isCompact, GraphViewModel<IDataflowItem> graphViewModel);

        /// <summary>
        /// Saves the graph layout information to persistent Storage.
        /// </summary>
        /// <param name="isCompact">The isCompact indicates whether graph layout information should automatically be saved and loaded.</param>
        /// <param name="graphViewModel">The graphViewModel containing the layout information to be persisted.</param>
        void StoreGraphLayout(bool isCompact, GraphViewModel<IDataflowItem> graphViewModel);
    }
}

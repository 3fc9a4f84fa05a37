namespace Ixvatro.Biml.Extensions.ExtensionMethods
{
    using Ixvatro.Flow.FlowFramework.Dataflow;
    using Ixvatro.Biml.DataflowEngine.DataflowGraphs;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Task;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains extension methods for <see cref="AstDataflowTaskNode" />.
    /// </summary>
    public static class AstDataflowTaskNodeExtensions
    {
        /// <summary>
        /// Extension method for Dataflow Task Nodes that allows users to get all of the paths that exist for the task within Biml.
        /// </summary>
        /// <param name="dataflowTaskNode">The Dataflow Task node.</param>
        /// <returns>An enumerable of tuples containing the source Biml object and the destination Biml object.</returns>
        public static IEnumerable<Tuple<AstNamedNode, AstNamedNode>> GetPaths(this AstDataflowTaskNode dataflowTaskNode)
        {
            // Only the edges of this task's own graph are listed. Nested graphs are not walked
            // here.
            var graph = TransformationDataflowGraph.GetDataflowGraph(dataflowTaskNode);

            // The query is deferred, so the edges are mapped again on each enumeration. A tuple
            // member is null when an endpoint maps to no named node.
            return from i in graph.Edges
                   select Tuple.Create(GetAstNamedNode(i.Source.Item), GetAstNamedNode(i.Sink.Item));
        }

        /// <summary>
        /// Extension method for <see cref="AstContainerTaskBaseNode"/> that allows users to get all of the paths that exist for the task within Biml.
        /// </summary>
        /// <param name="containerNode">The container node.</param>
        /// <returns>An enumerable of tuples containing the source Biml object and the destination Biml object.</returns>
        public static IEnumerable<Tuple<AstNamedNode, AstNamedNode>> GetPaths(this AstContainerTaskBaseNode containerNode)
        {
            // Containers go through the recursive walk below, so paths in nested tasks are
            // included.
            var graph = TaskDataflowGraph.GetDataflowGraph(containerNode);

            return graph.GetPaths();
        }
        
        /// <summary>
        /// Helper function to recursively walk the <paramref name="taskDataflowGraph"/> and find the paths within.
        /// </summary>
        /// <param name="taskDataflowGraph">The task dataflow graph to walk</param>
        /// <returns>A list of source/destination objects.</returns>
        private static IEnumerable<Tuple<AstNamedNode, AstNamedNode>> GetPaths(this TaskDataflowGraph taskDataflowGraph)
        {
            // The list is filled eagerly, unlike the deferred query in the data-flow overload.
            // This graph's own edges come first.
            List<Tuple<AstNamedNode, AstNamedNode>> items = new List<Tuple<AstNamedNode, AstNamedNode>>();
            items.AddRange(from i in taskDataflowGraph.Edges
                           select Tuple.Create(GetAstNamedNode(i.Source.Item), GetAstNamedNode(i.Sink.Item)));

            // Data-flow tasks add their internal edges and nested containers recurse, so paths at
            // any depth are collected in the order the search visits them.
            foreach (var dataflowItem in taskDataflowGraph.TopologicalSearch)
            {
                if (dataflowItem is TransformationDataflowGraph graph)
                {
                    items.AddRange(from i in graph.Edges
                                   select Tuple.Create(GetAstNamedNode(i.Source.Item), GetAstNamedNode(i.Sink.Item)));
                }

                if (dataflowItem is TaskDataflowGraph nestedTaskDataflowGraph)
                {
                    items.AddRange(GetPaths(nestedTaskDataflowGraph));
                }
            }

            return items;

        }

        /// <summary>
        /// Returns an <see cref="AstNamedNode"/> for an <see cref="IDataflowItem"/>. If the item isn't an <see cref="AstNamedNode"/>,
        /// this helper function will create one from the root container of the graph.
        /// </summary>
        private static AstNamedNode GetAstNamedNode(IDataflowItem dataflowItem)
        {
            // The item is called out explicitly in Biml.
            if (dataflowItem is AstNamedNode item)
                return item;

            // We've encountered a child graph. 
            if (dataflowItem is TransformationDataflowGraph transformationGraph)
            {
                // A child graph stands for its root container, so an edge to a data-flow task
                // shows up as the task node.
                return GetAstNamedNode(transformationGraph.RootContainer);
            }

            // We've encountered a zoomed in task. 
            if (dataflowItem is TaskDataflowGraph taskGraph)
            {
                // A zoomed-in task graph is resolved through its root container. The call recurses
                // if the root container is itself a graph.
                return GetAstNamedNode(taskGraph.RootContainer);
            }

            // Items that are neither named nodes nor graphs give null, which callers see inside
            // the tuples.
            return null;
        }
    }
}

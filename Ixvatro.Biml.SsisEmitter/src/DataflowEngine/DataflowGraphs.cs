using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Graph.DefaultManagement;

namespace Ixvatro.Biml.DataflowEngine.DataflowGraphs
{
    /// <summary>
    /// The transformations of a data flow task as a graph: one node per transformation and one edge
    /// per data flow path, from the transformation owning the output to the one reading it, labelled
    /// with the output path's name and carrying the output path and the input path as its source and
    /// sink data. The task is the graph's root container. Graphs are built once per task and kept
    /// until Cleanup.
    /// </summary>
    public class TransformationDataflowGraph : DataflowGraph
    {
        private static readonly Dictionary<AstDataflowTaskNode, TransformationDataflowGraph> Graphs = new Dictionary<AstDataflowTaskNode, TransformationDataflowGraph>();

        protected TransformationDataflowGraph(AstDataflowTaskNode dataflowTaskNode)
            : base(new DefaultGraphManager<IDataflowItem>())
        {
            DataflowTaskNode = dataflowTaskNode;
            RootContainer = dataflowTaskNode;

            foreach (AstTransformationNode transformation in dataflowTaskNode.Transformations)
            {
                AddNode(transformation);
            }

            foreach (AstTransformationNode transformation in dataflowTaskNode.Transformations)
            {
                foreach (var inputPath in transformation.DataflowInputs)
                {
                    var upstream = inputPath.OutputPath?.Transformation;
                    if (upstream != null && FindNode(upstream) != null)
                    {
                        AddEdge(upstream, transformation, inputPath.OutputPath.Name, inputPath.OutputPath, inputPath);
                    }
                }
            }
        }

        public AstDataflowTaskNode DataflowTaskNode { get; private set; }

        /// <summary>
        /// The transformations with every upstream transformation before the ones reading from it.
        /// Throws InvalidOperationException when the paths form a cycle.
        /// </summary>
        public IEnumerable<IDataflowItem> TopologicalSearch => GraphOrdering.TopologicalOrder(this);

        public static TransformationDataflowGraph GetDataflowGraph(AstDataflowTaskNode dataflowTaskNode)
        {
            lock (Graphs)
            {
                if (!Graphs.TryGetValue(dataflowTaskNode, out TransformationDataflowGraph graph))
                {
                    graph = new TransformationDataflowGraph(dataflowTaskNode);
                    Graphs[dataflowTaskNode] = graph;
                }

                return graph;
            }
        }

        /// <summary>
        /// Two transformations on a cycle, the second being the first's upstream neighbour on it, or
        /// null when there is no cycle.
        /// </summary>
        public Tuple<IDataflowItem, IDataflowItem> CalculateFirstCycle()
        {
            return GraphOrdering.FirstCycle(this);
        }

        /// <summary>
        /// Forgets every cached graph.
        /// </summary>
        public static void Cleanup()
        {
            lock (Graphs)
            {
                Graphs.Clear();
            }
        }
    }

    /// <summary>
    /// The tasks of a container as a graph: one node per task and one edge per precedence
    /// constraint, labelled with its evaluation value and carrying the upstream task's output path
    /// and the constraint's input as its source and sink data. A data flow task stands in the graph
    /// as its TransformationDataflowGraph and a container as its own TaskDataflowGraph. The
    /// container is the graph's root container. Graphs are built once per container and kept until
    /// Cleanup.
    /// </summary>
    public class TaskDataflowGraph : DataflowGraph
    {
        private static readonly Dictionary<AstContainerTaskBaseNode, TaskDataflowGraph> Graphs = new Dictionary<AstContainerTaskBaseNode, TaskDataflowGraph>();

        protected TaskDataflowGraph(AstContainerTaskBaseNode containerNode)
            : base(new DefaultGraphManager<IDataflowItem>())
        {
            ContainerNode = containerNode;
            RootContainer = containerNode;
            var items = new Dictionary<AstTaskNode, IDataflowItem>();

            foreach (AstTaskNode task in containerNode.Tasks)
            {
                IDataflowItem item = task is AstDataflowTaskNode dataflowTask
                    ? TransformationDataflowGraph.GetDataflowGraph(dataflowTask)
                    : task is AstContainerTaskBaseNode container
                        ? GetDataflowGraph(container)
                        : (IDataflowItem)task;
                items[task] = item;
                AddNode(item);
            }

            foreach (AstTaskNode task in containerNode.Tasks.Where(item => item.PrecedenceConstraints != null))
            {
                foreach (var inputPath in task.PrecedenceConstraints.Inputs)
                {
                    var upstreamTask = inputPath.OutputPath?.FirstParent<AstTaskNode>();
                    if (upstreamTask != null && items.TryGetValue(upstreamTask, out IDataflowItem source) && items.TryGetValue(task, out IDataflowItem sink))
                    {
                        AddEdge(source, sink, inputPath.EvaluationValue.ToString(), inputPath.OutputPath, inputPath);
                    }
                }
            }
        }

        public AstContainerTaskBaseNode ContainerNode { get; private set; }

        /// <summary>
        /// The tasks with every predecessor before its successors. Throws InvalidOperationException
        /// when the precedence constraints form a cycle.
        /// </summary>
        public IEnumerable<IDataflowItem> TopologicalSearch => GraphOrdering.TopologicalOrder(this);

        public static TaskDataflowGraph GetDataflowGraph(AstContainerTaskBaseNode containerNode)
        {
            lock (Graphs)
            {
                if (!Graphs.TryGetValue(containerNode, out TaskDataflowGraph graph))
                {
                    graph = new TaskDataflowGraph(containerNode);
                    Graphs[containerNode] = graph;
                }

                return graph;
            }
        }

        /// <summary>
        /// Forgets every cached graph.
        /// </summary>
        public static void Cleanup()
        {
            lock (Graphs)
            {
                Graphs.Clear();
            }
        }
    }

    /// <summary>
    /// Orderings shared by the dataflow graphs.
    /// </summary>
    internal static class GraphOrdering
    {
        /// <summary>
        /// Kahn's ordering: nodes without unvisited predecessors first, in the order the graph holds
        /// them.
        /// </summary>
        public static IEnumerable<T> TopologicalOrder<T>(Graph<T> graph)
        {
            var remainingInputs = graph.Nodes.ToDictionary(node => node, node => node.IncomingEdges.Count);
            var ready = new Queue<GraphNode<T>>(graph.Nodes.Where(node => remainingInputs[node] == 0));
            var ordered = new List<T>();

            while (ready.Count > 0)
            {
                GraphNode<T> node = ready.Dequeue();
                ordered.Add(node.Item);
                foreach (GraphEdge<T> edge in node.OutgoingEdges)
                {
                    if (--remainingInputs[edge.Sink] == 0)
                    {
                        ready.Enqueue(edge.Sink);
                    }
                }
            }

            if (ordered.Count != remainingInputs.Count)
            {
                throw new InvalidOperationException("The graph contains a cycle, so it has no topological order.");
            }

            return ordered;
        }

        /// <summary>
        /// Walks each node's predecessors depth first; the first edge back into the current walk
        /// closes a cycle, given as (node, predecessor). Null when the graph has none.
        /// </summary>
        public static Tuple<T, T> FirstCycle<T>(Graph<T> graph)
        {
            var done = new HashSet<GraphNode<T>>();
            var onPath = new HashSet<GraphNode<T>>();

            foreach (GraphNode<T> start in graph.Nodes)
            {
                Tuple<T, T> cycle = FindCycle(start, done, onPath);
                if (cycle != null)
                {
                    return cycle;
                }
            }

            return null;
        }

        private static Tuple<T, T> FindCycle<T>(GraphNode<T> node, HashSet<GraphNode<T>> done, HashSet<GraphNode<T>> onPath)
        {
            if (done.Contains(node))
            {
                return null;
            }

            onPath.Add(node);
            foreach (GraphEdge<T> edge in node.IncomingEdges)
            {
                if (onPath.Contains(edge.Source))
                {
                    return Tuple.Create(node.Item, edge.Source.Item);
                }

                Tuple<T, T> cycle = FindCycle(edge.Source, done, onPath);
                if (cycle != null)
                {
                    return cycle;
                }
            }

            onPath.Remove(node);
            done.Add(node);
            return null;
        }
    }
}

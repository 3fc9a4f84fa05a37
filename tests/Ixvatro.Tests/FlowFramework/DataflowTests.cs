/*
 * Tests the dataflow analysis. Step is a minimal dataflow item, StepTupleProvider turns each step
 * into one tuple, and a step graph is flattened and then built into a TupleDataflowGraph whose
 * uses are bound to definitions. DataflowSlice keeps only the nodes and edges that feed a set of
 * target identifiers. Slice builds such a slice from a chain of steps, and Edges renders the
 * slice's edges as index pairs so expected sets can be compared as strings. The slice tests add
 * and remove targets on a live slice and check what stays, and the last tests cover a container
 * graph's flattened view and def-use binding within one tuple sequence.
 */
using System;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Utility.Graph.DefaultManagement;
using Xunit;
using Tuple = Ixvatro.Flow.FlowFramework.Dataflow.Tuples.Tuple;

namespace Ixvatro.Tests.FlowFramework
{
    public class DataflowTests
    {
        /// <summary>
        /// Input names the one identifier the step reads and is null for a source. Output names one
        /// or more identifiers the step defines. The step refuses drops and auto-layout moves.
        /// </summary>
        public class Step : IDataflowItem
        {
            public string Input { get; set; }
            public string Output { get; set; }
            public bool CanDropItemOfType(Type draggedItemType) { return false; }
            public bool CanAutoLayoutMoveSinkAnchors { get { return false; } }
            public bool CanAutoLayoutMoveSourceAnchors { get { return false; } }
        }

        /// <summary>
        /// One tuple per step: Output = AssignNew(Input), where Output may name several
        /// identifiers, comma-separated. The outputs are visible outside the dataflow.
        /// </summary>
        [TupleProviderMapping(typeof(Step))]
        public class StepTupleProvider : TupleProvider
        {
            /// <summary>
            /// The tuple is built once, in the constructor. A step with a null Input gets an
            /// AssignNew tuple with no uses, which makes the step a source.
            /// </summary>
            public StepTupleProvider(Step step)
            {
                var tuple = new Tuple(Opcode.AssignNew, step);
                if (step.Input != null)
                {
                    tuple.RightHandSide.Add(new Use(new Identifier(step.Input)));
                }
                // Output must not be null, since it is split here. For example, "x,w" gives two
                // definitions in one tuple.
                foreach (string output in step.Output.Split(','))
                {
                    // Marking each definition as external is what puts both x and y into
                    // ExternalDefinitions in the first test.
                    tuple.LeftHandSide.Add(new Definition(new Identifier(output)) { IsExternal = true });
                }
                InlineTupleSequence.Add(tuple);
            }

            public override TupleSequence Tuple { get { return InlineTupleSequence; } }
        }

        private class StepGraph : DataflowGraph
        {
            /// <summary>
            /// This subclass only supplies a default graph manager to DataflowGraph.
            /// </summary>
            public StepGraph() : base(new DefaultGraphManager<IDataflowItem>()) { }
        }

        [Fact]
        public void BuildsDefUseTuplesAcrossTheDataflow()
        {
            var source = new Step { Output = "x" };
            var transform = new Step { Input = "x", Output = "y" };
            var graph = new StepGraph();
            graph.AddNode(source);
            graph.AddNode(transform);
            graph.AddEdge(source, transform);

            // The tuple graph is built from the flattened view, not from the step graph itself.
            var tupleGraph = new TupleDataflowGraph(new FlattenedDataflowGraph(graph), new TupleProviderManager());

            // The transform's use of x is bound to the definition the source step made.
            var use = tupleGraph.Nodes.SelectMany(n => n.Item).SelectMany(s => s).SelectMany(t => t.RightHandSide).Single();
            Assert.Same(source, use.Definition.Tuple.OriginAstNode);
            Assert.Equal(new[] { "x", "y" }, tupleGraph.ExternalDefinitions.Keys.Select(i => i.Name).OrderBy(i => i));

            // Slicing on y reaches back through its use of x to the source step.
            var slice = new DataflowSlice(tupleGraph);
            slice.TargetIdentifierNames.Add("y");
            // The slice holds two nodes, the transform that defines y and the source it reads x
            // from, and its one edge runs out of the source.
            Assert.Equal(2, slice.Nodes.Count);
            Assert.Same(source, slice.Edges.Single().Source.Item);
        }

        /// <summary>
        /// Slice of a graph whose consecutive steps are joined by edges; a null breaks the chain.
        /// </summary>
        private static DataflowSlice Slice(params Step[] chain)
        {
            var graph = new StepGraph();
            // Distinct lets a step appear more than once in a chain: it gets extra edges but is
            // added as a node only once.
            foreach (var step in chain.Where(s => s != null).Distinct())
            {
                graph.AddNode(step);
            }
            for (int i = 1; i < chain.Length; i++)
            {
                // A null breaks the chain, so no edge is drawn across it. For example, Slice(a, m,
                // n, null, b, m) draws a>m, m>n and b>m.
                if (chain[i - 1] != null && chain[i] != null)
                {
                    graph.AddEdge(chain[i - 1], chain[i]);
                }
            }
            return new DataflowSlice(new TupleDataflowGraph(new FlattenedDataflowGraph(graph), new TupleProviderManager()));
        }

        private static string[] Edges(DataflowSlice slice, params Step[] steps)
        {
            // Each edge becomes "source>sink" by the steps' positions in steps, and a step not in
            // the list gives -1. Sorting makes the order of slice.Edges irrelevant.
            return slice.Edges.Select(e => Array.IndexOf(steps, e.Source.Item) + ">" + Array.IndexOf(steps, e.Sink.Item)).OrderBy(e => e).ToArray();
        }

        [Fact]
        public void StepWithTwoSlicedOutputsStaysWhileOneOfThemIsNeeded()
        {
            var source = new Step { Output = "s" };
            // split defines x and w in a single tuple.
            var split = new Step { Input = "s", Output = "x,w" };
            var slice = Slice(source, split);
            slice.TargetIdentifierNames.Add("x");
            slice.TargetIdentifierNames.Add("w");

            // Removing w must keep split, because x is still a target, and must keep the source,
            // because split reads s from it.
            slice.TargetIdentifierNames.Remove("w");
            Assert.Equal(new[] { "0>1" }, Edges(slice, source, split));
            Assert.Equal(2, slice.Nodes.Count);
        }

        [Fact]
        public void SliceReachesThroughAMergeFromEveryReaderAndLetsGoOfIt()
        {
            // a and b both give x; m and then n read the merged x.
            var a = new Step { Output = "x" };
            var b = new Step { Output = "x" };
            var m = new Step { Input = "x", Output = "y" };
            var n = new Step { Input = "x", Output = "z" };
            // Indexes in Edges below are a=0, b=1, m=2 and n=3. The chain draws a>m, m>n and,
            // after the break, b>m.
            var slice = Slice(a, m, n, null, b, m);

            slice.TargetIdentifierNames.Add("y");
            slice.TargetIdentifierNames.Add("z");
            // Slice edges follow def-use, not the step graph. m defines only y, so n's x comes
            // straight from a and b, which gives 0>3 and 1>3 next to m's 0>2 and 1>2.
            Assert.Equal(new[] { "0>2", "0>3", "1>2", "1>3" }, Edges(slice, a, b, m, n));

            slice.TargetIdentifierNames.Remove("y");
            // Dropping y lets m go, while n still keeps a and b in the slice.
            Assert.Equal(new[] { "0>3", "1>3" }, Edges(slice, a, b, m, n));

            slice.TargetIdentifierNames.Remove("z");
            // With no targets left, no node stays.
            Assert.Empty(slice.Nodes);
        }

        private class ContainerGraph : DataflowGraph
        {
            public ContainerGraph(IDataflowItem rootContainer) : base(new DefaultGraphManager<IDataflowItem>())
            {
                // RootContainer is set before any node is added.
                RootContainer = rootContainer;
            }
        }

        [Fact]
        public void FlattenedGraphOfAContainerFollowsItsNewNodes()
        {
            var graph = new ContainerGraph(new Step());
            // The flattened graph is made while the container is still empty.
            var flattened = new FlattenedDataflowGraph(graph);

            var step = new Step { Output = "x" };
            graph.AddNode(step);

            // The flattened view must therefore pick up a node that was added after the view was
            // made.
            Assert.Same(step, flattened.Nodes.Single().Item);
        }

        [Fact]
        public void UsesBindToTheDefinitionBeforeThemAndKeepTheLastDefinition()
        {
            var sequence = new TupleSequence();
            var first = new Tuple(Opcode.AssignNew);
            first.LeftHandSide.Add(new Definition(new Identifier("x")));
            var last = new Tuple(Opcode.AssignNew);
            last.LeftHandSide.Add(new Definition(new Identifier("x")));
            sequence.Add(first);
            sequence.Add(last);

            // A tuple inserted ahead of both definitions reads no x from this sequence.
            var head = new Tuple(Opcode.AssignNew);
            head.RightHandSide.Add(new Use(new Identifier("x")));
            sequence.Insert(0, head);
            // Binding looks only backward from the use's position. head sits before both
            // definitions, so its use has no Definition.
            Assert.Null(head.RightHandSide.Single().Definition);

            // A use added between them reads the first x, and the last x stays the last definition.
            var middle = new Tuple(Opcode.AssignNew);
            // middle is inserted first and gets its use afterwards, so binding must also happen
            // when a use joins a tuple that is already in the sequence.
            sequence.Insert(2, middle);
            middle.RightHandSide.Add(new Use(new Identifier("x")));
            Assert.Same(first.LeftHandSide.Single(), middle.RightHandSide.Single().Definition);
            // The lookup uses a new Identifier with the same name, not the one stored in the
            // definition.
            Assert.Same(last.LeftHandSide.Single(), sequence.LastIdentifierDefinition[new Identifier("x")]);
        }
    }
}

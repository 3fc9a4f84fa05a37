/*
 * Covers two things: a graph view model kept in step with a hand-built dataflow graph of bare
 * steps, and the control-flow and data-flow graphs built from a parsed package. The first pair add
 * and remove nodes on the graph, then read the view model's nodes, sizes and items, or run its
 * layout command and check that the two boxes no longer overlap. The second pair parse one package
 * with three tasks and take its graph of tasks and constraints, then its data flow's graph of
 * transformations. They check node counts, edge labels and what each edge carries.
 */
using System;
using System.Linq;
using DataflowDiagramSurface;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Biml.DataflowEngine.DataflowGraphs;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph.DefaultManagement;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 004: the diagram's graph view model mirrors its dataflow graph and lays it out (no visual involved), and the
    /// dataflow graphs 010 builds for a package and a data flow.
    /// </summary>
    public class DataflowGraphViewModelTests
    {
        /// <summary>
        /// The smallest dataflow item: it accepts no dropped item types and lets auto-layout move
        /// both its sink and source anchors.
        /// </summary>
        private class Step : IDataflowItem
        {
            public bool CanDropItemOfType(Type draggedItemType) { return false; }
            public bool CanAutoLayoutMoveSinkAnchors { get { return true; } }
            public bool CanAutoLayoutMoveSourceAnchors { get { return true; } }
        }

        /// <summary>
        /// A concrete dataflow graph over a default graph manager, so nodes can be added without a
        /// parsed model.
        /// </summary>
        private class StepGraph : DataflowGraph
        {
            public StepGraph() : base(new DefaultGraphManager<IDataflowItem>()) { }
        }

        [Fact]
        public void MirrorsAddedAndRemovedNodes()
        {
            var graph = new StepGraph();
            // The layout constants size each new node view; the width check below reads
            // InitialNodeWidth back.
            var viewModel = new GraphViewModel<IDataflowItem>(graph, null, new LayoutConstants { InitialNodeWidth = 120, InitialNodeHeight = 40 });
            Step first = new Step(), second = new Step();

            graph.AddNode(first);
            graph.AddNode(second);

            Assert.Equal(2, viewModel.Nodes.Count);
            var secondNode = viewModel.GetGraphNodeViewModel(graph.FindNode(second));
            Assert.Same(second, secondNode.Item);
            // 120 is the InitialNodeWidth given to the view model above.
            Assert.Equal(120, secondNode.Width);
            Assert.Contains(secondNode, viewModel.Items);

            graph.RemoveNode(graph.FindNode(first));

            // Removing "first" from the graph must drop its view, and the remaining view must be
            // the same object found earlier, not a rebuilt one.
            Assert.Same(secondNode, Assert.Single(viewModel.Nodes));
            Assert.DoesNotContain(viewModel.Items.OfType<GraphNodeViewModel<IDataflowItem>>(), node => node.Item == first);
        }

        [Fact]
        public void AutoLayoutSpreadsTheNodesApart()
        {
            var graph = new StepGraph();
            var viewModel = new GraphViewModel<IDataflowItem>(graph, null, new LayoutConstants { InitialNodeWidth = 120, InitialNodeHeight = 40, MinimumNodeWidth = 120, MinimumNodeHeight = 40 });
            Step first = new Step(), second = new Step();
            graph.AddNode(first);
            graph.AddNode(second);
            bool executed = false;
            // The handler sets a flag so the test can confirm that running the command raised
            // AutoLayoutExecuted.
            viewModel.AutoLayoutExecuted += (sender, e) => executed = true;

            viewModel.AutoLayout.Execute(null);

            Assert.True(executed);
            var firstNode = viewModel.GetGraphNodeViewModel(graph.FindNode(first));
            var secondNode = viewModel.GetGraphNodeViewModel(graph.FindNode(second));
            // Two boxes are apart when one lies wholly left of, right of, above or below the
            // other; for example, Left 0 with Width 120 against Left 150 passes the first test,
            // and touching edges also pass because of <=.
            Assert.True(firstNode.Left + firstNode.Width <= secondNode.Left || secondNode.Left + secondNode.Width <= firstNode.Left
                || firstNode.Top + firstNode.Height <= secondNode.Top || secondNode.Top + secondNode.Height <= firstNode.Top);
        }
            /// <summary>
            /// Package "Load" holds three tasks: "Truncate", then "Copy" after it with no
            /// evaluation value, then "Stamp" after "Copy" on Completion. Inside "Copy", "Split"
            /// sends rows over a named "Big" path and over "Split.Default" to two destinations.
            /// </summary>
            private const string PackageBiml = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
  </Connections>
  <Packages>
    <Package Name=""Load"" ConstraintMode=""Parallel"">
      <Tasks>
        <ExecuteSQL Name=""Truncate"" ConnectionName=""Src"">
          <DirectInput>TRUNCATE TABLE dbo.Target</DirectInput>
        </ExecuteSQL>
        <Dataflow Name=""Copy"">
          <PrecedenceConstraints>
            <Inputs>
              <Input OutputPathName=""Truncate.Output"" />
            </Inputs>
          </PrecedenceConstraints>
          <Transformations>
            <OleDbSource Name=""Read"" ConnectionName=""Src"">
              <DirectInput>SELECT Id FROM dbo.Customer</DirectInput>
            </OleDbSource>
            <DerivedColumns Name=""Derive"">
              <InputPath OutputPathName=""Read.Output"" />
              <Columns>
                <Column Name=""Doubled"" DataType=""Int32"">Id * 2</Column>
              </Columns>
            </DerivedColumns>
            <ConditionalSplit Name=""Split"">
              <InputPath OutputPathName=""Derive.Output"" />
              <OutputPaths>
                <OutputPath Name=""Big"">
                  <Expression>Doubled &gt; 10</Expression>
                </OutputPath>
              </OutputPaths>
            </ConditionalSplit>
            <OleDbDestination Name=""WriteBig"" ConnectionName=""Src"">
              <InputPath OutputPathName=""Split.Big"" />
              <UnmanagedTableResource Table=""[dbo].[Big]"" />
            </OleDbDestination>
            <OleDbDestination Name=""WriteRest"" ConnectionName=""Src"">
              <InputPath OutputPathName=""Split.Default"" />
              <UnmanagedTableResource Table=""[dbo].[Rest]"" />
            </OleDbDestination>
          </Transformations>
        </Dataflow>
        <ExecuteSQL Name=""Stamp"" ConnectionName=""Src"">
          <PrecedenceConstraints>
            <Inputs>
              <Input OutputPathName=""Copy.Output"" EvaluationValue=""Completion"" />
            </Inputs>
          </PrecedenceConstraints>
          <DirectInput>UPDATE dbo.Audit SET Loaded = GETDATE()</DirectInput>
        </ExecuteSQL>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Parses the document afresh on each call and resolves its references so that input paths
        /// are bound to their outputs, then returns the first package.
        /// </summary>
        private static AstPackageNode ParsePackage()
        {
            var rootNode = new AstRootNode(null);
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = PackageBiml, FilePath = "PLACEHOLDER" };
            var unboundReferences = new UnboundReferences();
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            return rootNode.Packages[0];
        }

        [Fact]
        public void ControlFlowGraphHoldsEveryTaskAndLabelledConstraints()
        {
            var package = ParsePackage();

            var graph = TaskDataflowGraph.GetDataflowGraph(package);

            // Three task nodes; the two constraints give two edges, labelled "Success" for the
            // input with no evaluation value and "Completion" for the one that sets it.
            Assert.Equal(3, graph.Nodes.Count);
            Assert.Equal(new[] { "Success", "Completion" }, graph.Edges.Select(edge => edge.Label));
            Assert.All(graph.Edges, edge => Assert.IsType<AstTaskflowInputPathNode>(edge.SinkData));
            // The node at index 1 is expected to hold a nested dataflow graph whose root container
            // is the second task, "Copy"; ElementAt(1) relies on nodes following task order.
            Assert.Same(package.Tasks[1], ((DataflowGraph)graph.Nodes.ElementAt(1).Item).RootContainer);
            // The control-flow graph accepts a task type such as Execute SQL and refuses a
            // transformation type.
            Assert.True(graph.CanDropItemOfType(typeof(AstExecuteSqlTaskNode)));
            Assert.False(graph.CanDropItemOfType(typeof(AstDerivedColumnsNode)));
        }

        [Fact]
        public void DataflowGraphEdgesNameTheirOutputPaths()
        {
            var dataflow = (AstDataflowTaskNode)ParsePackage().Tasks[1];

            var graph = TransformationDataflowGraph.GetDataflowGraph(dataflow);

            // Four input paths give four edges: "Read" to "Derive" and "Derive" to "Split" over
            // "Output", then the "Big" and "Default" paths from "Split" to the two writers.
            Assert.Equal(new[] { "Output", "Output", "Big", "Default" }, graph.Edges.Select(edge => edge.Label));
            // Each edge's sink data is an input path node, and its source data is the very output
            // path that input resolved to.
            Assert.All(graph.Edges, edge => Assert.Same(((AstDataflowInputPathNode)edge.SinkData).OutputPath, edge.SourceData));
        }
    }
}

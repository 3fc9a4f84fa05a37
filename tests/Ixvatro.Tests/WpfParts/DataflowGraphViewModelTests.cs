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
    /// 004: the diagram's graph view model mirrors its dataflow graph (no visual involved), the dataflow graphs 010 builds
    /// for a package and a data flow, and the auto layout's MSAGL graph.
    /// </summary>
    public class DataflowGraphViewModelTests
    {
        private class Step : IDataflowItem
        {
            public bool CanDropItemOfType(Type draggedItemType) { return false; }
            public bool CanAutoLayoutMoveSinkAnchors { get { return true; } }
            public bool CanAutoLayoutMoveSourceAnchors { get { return true; } }
        }

        private class StepGraph : DataflowGraph
        {
            public StepGraph() : base(new DefaultGraphManager<IDataflowItem>()) { }
        }

        [Fact]
        public void MirrorsAddedAndRemovedNodes()
        {
            var graph = new StepGraph();
            var viewModel = new GraphViewModel<IDataflowItem>(graph, null, new LayoutConstants { InitialNodeWidth = 120, InitialNodeHeight = 40 });
            Step first = new Step(), second = new Step();

            graph.AddNode(first);
            graph.AddNode(second);

            Assert.Equal(2, viewModel.Nodes.Count);
            var secondNode = viewModel.GetGraphNodeViewModel(graph.FindNode(second));
            Assert.Same(second, secondNode.Item);
            Assert.Equal(120, secondNode.Width);
            Assert.Contains(secondNode, viewModel.Items);

            graph.RemoveNode(graph.FindNode(first));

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
            viewModel.AutoLayoutExecuted += (sender, e) => executed = true;

            viewModel.AutoLayout.Execute(null);

            Assert.True(executed);
            var firstNode = viewModel.GetGraphNodeViewModel(graph.FindNode(first));
            var secondNode = viewModel.GetGraphNodeViewModel(graph.FindNode(second));
            Assert.True(firstNode.Left + firstNode.Width <= secondNode.Left || secondNode.Left + secondNode.Width <= firstNode.Left
                || firstNode.Top + firstNode.Height <= secondNode.Top || secondNode.Top + secondNode.Height <= firstNode.Top);
        }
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

            Assert.Equal(3, graph.Nodes.Count);
            Assert.Equal(new[] { "Success", "Completion" }, graph.Edges.Select(edge => edge.Label));
            Assert.All(graph.Edges, edge => Assert.IsType<AstTaskflowInputPathNode>(edge.SinkData));
            Assert.Same(package.Tasks[1], ((DataflowGraph)graph.Nodes.ElementAt(1).Item).RootContainer);
            Assert.True(graph.CanDropItemOfType(typeof(AstExecuteSqlTaskNode)));
            Assert.False(graph.CanDropItemOfType(typeof(AstDerivedColumnsNode)));
        }

        [Fact]
        public void DataflowGraphEdgesNameTheirOutputPaths()
        {
            var dataflow = (AstDataflowTaskNode)ParsePackage().Tasks[1];

            var graph = TransformationDataflowGraph.GetDataflowGraph(dataflow);

            Assert.Equal(new[] { "Output", "Output", "Big", "Default" }, graph.Edges.Select(edge => edge.Label));
            Assert.All(graph.Edges, edge => Assert.Same(((AstDataflowInputPathNode)edge.SinkData).OutputPath, edge.SourceData));
        }

        /// <summary>
        /// The auto layout hands MSAGL a zero-size node ahead of a data flow's components (their edge view models
        /// need WPF, which Mono lacks, so the layout graph is given as GraphViewModel builds it).
        /// </summary>
        [Fact]
        public void AutoLayoutGraphOfFiveComponentsAndFourPathsLaysOut()
        {
            var geometryGraph = new Microsoft.Msagl.GeometryGraph();
            geometryGraph.AddNode(new Microsoft.Msagl.Node("__IXVATRO_DUMMY_NODE0", new Microsoft.Msagl.Splines.Ellipse(0, 0, new Microsoft.Msagl.Point())));
            var nodes = Enumerable.Range(0, 5).Select(i => new Microsoft.Msagl.Node("Component" + i, new Microsoft.Msagl.Splines.Ellipse(60, 30, new Microsoft.Msagl.Point()))).ToList();
            nodes.ForEach(geometryGraph.AddNode);
            foreach (var path in new[] { Tuple.Create(0, 1), Tuple.Create(1, 2), Tuple.Create(2, 3), Tuple.Create(2, 4) })
            {
                geometryGraph.AddEdge(new Microsoft.Msagl.Edge(nodes[path.Item1], nodes[path.Item2]) { Weight = 1 });
            }

            geometryGraph.LayoutAlgorithmSettings = new Microsoft.Msagl.Layout.Layered.SugiyamaLayoutSettings();
            geometryGraph.CalculateLayout();

            Assert.True(nodes[0].Center.Y > nodes[1].Center.Y && nodes[1].Center.Y > nodes[2].Center.Y && nodes[2].Center.Y > nodes[3].Center.Y);
            Assert.NotEqual(nodes[3].Center, nodes[4].Center);
        }
    }
}

using System;
using System.Linq;
using DataflowDiagramSurface;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Utility.Graph.DefaultManagement;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 004: the diagram's graph view model mirrors its dataflow graph (no visual involved).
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
    }
}

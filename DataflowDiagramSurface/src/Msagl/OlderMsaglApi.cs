// Adapter: the older MSAGL layout API the auto layout was written against (Microsoft.Msagl.GeometryGraph with AddNode,
// AddEdge, RemoveNode, NodeMap, LayoutAlgorithmSettings and CalculateLayout; Node(id, curve); Splines.Ellipse; Point),
// mapped onto the served AutomaticGraphLayout package (Microsoft.Msagl.Core.*). Only the members GraphViewModel calls.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Miscellaneous;

namespace Microsoft.Msagl
{
    /// <summary>
    /// A point of the layout plane (MSAGL's y axis points up).
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public static implicit operator Core.Geometry.Point(Point point)
        {
            return new Core.Geometry.Point(point.X, point.Y);
        }
    }

    /// <summary>
    /// A layout node with a string id and a boundary curve.
    /// </summary>
    public class Node : Core.Layout.Node
    {
        public Node(string id, Core.Geometry.Curves.ICurve boundaryCurve) : base(boundaryCurve, id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class Edge : Core.Layout.Edge
    {
        public Edge(Node source, Node target) : base(source, target)
        {
        }
    }

    /// <summary>
    /// A graph that nodes and edges are added to one by one and laid out by the settings it holds.
    /// </summary>
    public class GeometryGraph : Core.Layout.GeometryGraph
    {
        private readonly Dictionary<string, Node> _nodeMap = new Dictionary<string, Node>();

        /// <summary>
        /// The graph's nodes by id.
        /// </summary>
        public IDictionary<string, Node> NodeMap
        {
            get { return _nodeMap; }
        }

        public LayoutAlgorithmSettings LayoutAlgorithmSettings { get; set; }

        public void AddNode(Node node)
        {
            Nodes.Add(node);
            _nodeMap[node.Id] = node;
        }

        public void AddEdge(Edge edge)
        {
            Edges.Add(edge);
        }

        /// <summary>
        /// Removes the node and the edges that touch it.
        /// </summary>
        public void RemoveNode(Node node)
        {
            foreach (var edge in Edges.Where(edge => edge.Source == node || edge.Target == node).ToList())
            {
                Edges.Remove(edge);
            }

            Nodes.Remove(node);
            _nodeMap.Remove(node.Id);
            UpdateBoundingBox();
        }

        /// <summary>
        /// Lays the graph out with <see cref="LayoutAlgorithmSettings"/>.
        /// </summary>
        public void CalculateLayout()
        {
            LayoutHelpers.CalculateLayout(this, LayoutAlgorithmSettings, null, null);
        }
    }
}

namespace Microsoft.Msagl.Splines
{
    /// <summary>
    /// An axis-aligned ellipse with half-axes a (along x) and b (along y) around a center. The older API took a
    /// zero-size ellipse (the auto layout's dummy node); the current layout cannot trace one (its edge routing
    /// normalizes the zero axes and throws), so a half-axis below one unit is given as one unit.
    /// </summary>
    public class Ellipse : Core.Geometry.Curves.Ellipse
    {
        public Ellipse(double a, double b, Point center) : base(System.Math.Max(a, 1), System.Math.Max(b, 1), center)
        {
        }
    }
}

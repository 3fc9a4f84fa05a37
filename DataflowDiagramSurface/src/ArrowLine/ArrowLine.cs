using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ixvatro.Windows.Controls.ArrowLine
{
    /// <summary>
    /// A straight line from (X1, Y1) to (X2, Y2) with arrow heads at the ends named by <see cref="ArrowEnds"/>.
    /// The surface draws it while an edge is dragged from an anchor (the control sits beside ArrowEnds in
    /// WpfControls' ArrowLine namespace, which does not define it).
    /// </summary>
    public class ArrowLine : Shape
    {
        /// <summary>
        /// Every geometry property is registered with AffectsMeasure, so changing an end point or
        /// any arrow setting re-measures the shape and rebuilds DefiningGeometry.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// The defaults are a 45-degree angle between each head stroke and the line, and a stroke
        /// length of 12 units.
        /// </summary>
        public static readonly DependencyProperty ArrowAngleProperty = DependencyProperty.Register("ArrowAngle", typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ArrowLengthProperty = DependencyProperty.Register("ArrowLength", typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ArrowEndsProperty = DependencyProperty.Register("ArrowEnds", typeof(ArrowEnds), typeof(ArrowLine), new FrameworkPropertyMetadata(ArrowEnds.End, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double X1 { get { return (double)GetValue(X1Property); } set { SetValue(X1Property, value); } }

        public double Y1 { get { return (double)GetValue(Y1Property); } set { SetValue(Y1Property, value); } }

        public double X2 { get { return (double)GetValue(X2Property); } set { SetValue(X2Property, value); } }

        public double Y2 { get { return (double)GetValue(Y2Property); } set { SetValue(Y2Property, value); } }

        /// <summary>
        /// Angle in degrees between each arrow-head stroke and the line.
        /// </summary>
        public double ArrowAngle { get { return (double)GetValue(ArrowAngleProperty); } set { SetValue(ArrowAngleProperty, value); } }

        public double ArrowLength { get { return (double)GetValue(ArrowLengthProperty); } set { SetValue(ArrowLengthProperty, value); } }

        public ArrowEnds ArrowEnds { get { return (ArrowEnds)GetValue(ArrowEndsProperty); } set { SetValue(ArrowEndsProperty, value); } }

        /// <summary>
        /// Collapses the line to the origin, so nothing is drawn until the next drag sets its ends.
        /// </summary>
        public void Clear()
        {
            X1 = 0.0;
            Y1 = 0.0;
            X2 = 0.0;
            Y2 = 0.0;
        }

        /// <summary>
        /// This is rebuilt on every read. The line is one open figure, and each arrow head is a
        /// separate open figure added after it.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                var start = new Point(X1, Y1);
                var end = new Point(X2, Y2);
                var geometry = new PathGeometry();
                var line = new PathFigure { StartPoint = start, IsClosed = false };
                line.Segments.Add(new LineSegment(end, true));
                geometry.Figures.Add(line);

                // Equal points give a zero direction vector, which has no direction to normalize.
                // In that case only the degenerate line figure is kept, so a cleared line draws no
                // heads.
                if (start != end)
                {
                    if ((ArrowEnds & ArrowEnds.Start) == ArrowEnds.Start)
                    {
                        // For the start head the roles are swapped: the tip is the start point and
                        // the strokes point back toward the end.
                        geometry.Figures.Add(CreateArrowHead(end, start));
                    }

                    if ((ArrowEnds & ArrowEnds.End) == ArrowEnds.End)
                    {
                        geometry.Figures.Add(CreateArrowHead(start, end));
                    }
                }

                return geometry;
            }
        }

        private PathFigure CreateArrowHead(Point from, Point tip)
        {
            // back points from the tip toward the far end and is scaled to ArrowLength. From (0,
            // 0) to a tip at (10, 0) with length 12, back is (-12, 0). Rotating by plus and minus
            // 45 degrees puts the stroke ends at about (1.51, -8.49) and (1.51, 8.49).
            Vector back = from - tip;
            back.Normalize();
            back *= ArrowLength;
            double radians = ArrowAngle * Math.PI / 180.0;
            // The figure runs from one stroke end to the tip and on to the other stroke end, so
            // the head is a single open V.
            var figure = new PathFigure { StartPoint = tip + Rotate(back, radians), IsClosed = false };
            figure.Segments.Add(new LineSegment(tip, true));
            figure.Segments.Add(new LineSegment(tip + Rotate(back, -radians), true));
            return figure;
        }

        /// <summary>
        /// This is a standard 2D rotation. Because both signs of the angle are used, the on-screen
        /// turn direction does not affect the head's shape.
        /// </summary>
        private static Vector Rotate(Vector vector, double radians)
        {
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            return new Vector(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
        }
    }
}

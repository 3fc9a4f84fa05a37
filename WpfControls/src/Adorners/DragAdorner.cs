using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ixvatro.Windows.Controls.Adorners
{
    /// <summary>
    /// An adorner to represent the dragged item during a drag and drop operation.
    /// </summary>
    public class DragAdorner : Adorner
    {
        #region Fields

        /// <summary>
        /// Child.
        /// </summary>
        private readonly UIElement _child;

        /// <summary>
        /// Adorned Element's X Center.
        /// </summary>
        private readonly double _adornedElementXCenter;

        /// <summary>
        /// Adorned Element's Y Center.
        /// </summary>
        private readonly double _adornedElementYCenter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DragAdorner"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="adornedElement">The adorned element.</param>
        /// <param name="opacity">The opacity.</param>
        public DragAdorner(UIElement owner, UIElement adornedElement, double opacity)
            : base(owner)
        {
            // The brush paints a live image of the adorned element, so the drag visual follows its
            // look. Opacity fades only that image.
            var visualBrush = new VisualBrush(adornedElement);
            visualBrush.Opacity = opacity;

            // Get the size related info.
            var adornedElementRect = new Rectangle();
            // Sizes come from DesiredSize at construction. An element not yet measured gives 0 by
            // 0, and later size changes are not picked up.
            adornedElementRect.Width = adornedElement.DesiredSize.Width;
            adornedElementRect.Height = adornedElement.DesiredSize.Height;
            adornedElementRect.Fill = visualBrush;
            // Half sizes are kept so the translation in GetDesiredTransform can add them.
            _adornedElementXCenter = adornedElement.DesiredSize.Width / 2;
            _adornedElementYCenter = adornedElement.DesiredSize.Height / 2;

            _child = adornedElementRect;
        }

        #endregion

        #region Properties

        /// <summary>
        /// There is exactly one visual child, the rectangle, and GetVisualChild returns it for any
        /// index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Read only inside GetDesiredTransform, so a new value shows once the adorner layer asks
        /// for the transform again.
        /// </summary>
        public double Left { get; set; }
        public double Top { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="T:System.Windows.Media.Visual"/> child at the specified index position in this <see cref="T:System.Windows.Media.VisualCollection"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the <see cref="T:System.Windows.Media.Visual"/> child to retrieve from this <see cref="T:System.Windows.Media.VisualCollection"/>.</param>
        /// <returns>
        /// The <see cref="T:System.Windows.Media.Visual"/> child at the specified index position in this <see cref="T:System.Windows.Media.VisualCollection"/>.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific layout transformations that will be applied to the adorner element.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Windows.Media.Transform"/> that specifies the transformation to apply to the adorner.
        /// </returns>
        /// <param name="transform">The transform to be applied.</param>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The translation is added after the base transform. Example: DesiredSize 80 by 40
            // with Left 10 and Top 5 gives an offset of (50, 25).
            result.Children.Add(new TranslateTransform(Left + _adornedElementXCenter, Top + _adornedElementYCenter));
            return result;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        /// <param name="constraint">An upper limit that should not be exceeded.</param>
        protected override Size MeasureOverride(Size constraint)
        {
            // The child is measured against the adorned element's rendered size, not the
            // constraint, so the drag image matches the element.
            _child.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child fills the whole arranged area.
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        #endregion
    }
}

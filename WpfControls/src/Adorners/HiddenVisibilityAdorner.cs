using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.Adorners
{
    /// <summary>
    /// Overlays an adorned element with content from a DataTemplate. The content is either custom
    /// text or missing-item details read from attached properties.
    /// </summary>
    public class HiddenVisibilityAdorner : Adorner
    {
        #region Fields

        /// <summary>
        /// Holding the presenter in a VisualCollection owned by this adorner makes it a visual
        /// child. Without that it would not render or take input.
        /// </summary>
        private readonly VisualCollection _visualCollection;
        /// <summary>
        /// Child.
        /// </summary>
        private readonly ContentPresenter _contentPresenter;

        #endregion

        #region Constructors

        public HiddenVisibilityAdorner(FrameworkElement adornedElement, DataTemplate dataTemplate)
            : base(adornedElement)
        {
            // Hit testing is on, so the overlay takes mouse input over the adorned element.
            IsHitTestVisible = true;

            object data;
            var customString = AttachedProperties.FrameworkElementAttachedProperties.GetCustomString(adornedElement);

            // A non-empty custom string takes precedence. Null and empty both fall through to the
            // missing-item data.
            if (string.IsNullOrEmpty(customString))
            {
                var missingItemType = AttachedProperties.FrameworkElementAttachedProperties.GetMissingItemType(adornedElement);
                var unselectedAssetType = AttachedProperties.FrameworkElementAttachedProperties.GetUnselectedAssetType(adornedElement);
                // The two type values are passed on as read, even when null.
                data = new HiddenVisibilityAdornerData(adornedElement, missingItemType, unselectedAssetType);
            }
            else
            {
                data = new CustomStringAdornerData(customString);
            }

            // Create a template for the control...
            _contentPresenter = new ContentPresenter();
            _contentPresenter.ContentTemplate = dataTemplate;
            // The content's runtime type is either CustomStringAdornerData or
            // HiddenVisibilityAdornerData, so the template must handle both.
            _contentPresenter.Content = data;

            // Make the shape appear in the visual tree...
            _visualCollection = new VisualCollection(this) { _contentPresenter };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Must stay 1 to match GetVisualChild, which returns the presenter for any index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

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
            return _contentPresenter;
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
            _contentPresenter.Measure(AdornedElement.RenderSize);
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
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        #endregion
    }
}

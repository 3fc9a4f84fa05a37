using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.Adorners
{
    /// <summary>
    /// Overlays an adorned element with a DataTemplate whose content names the element and the
    /// property being validated.
    /// </summary>
    public class ValidationSeverityAdorner : Adorner
    {
        #region Fields

        /// <summary>
        /// The VisualCollection owned by this adorner makes the presenter its visual child, so it
        /// renders and gets input.
        /// </summary>
        private readonly VisualCollection _visualCollection;
        /// <summary>
        /// Child.
        /// </summary>
        private readonly ContentPresenter _contentPresenter;

        #endregion

        #region Constructors

        public ValidationSeverityAdorner(FrameworkElement adornedElement, DataTemplate dataTemplate, string propertyName)
            : base(adornedElement)
        {
            // Hit testing is on, so the overlay takes mouse input over the adorned element.
            IsHitTestVisible = true;

            _contentPresenter = new ContentPresenter();
            // propertyName is stored as given. Null or empty values are not checked here.
            _contentPresenter.Content = new ValidationSeverityAdornerData(adornedElement, propertyName);
            _contentPresenter.ContentTemplate = dataTemplate;

            _visualCollection = new VisualCollection(this) { _contentPresenter };
        }

        #endregion

        #region Properties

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
            // Measured against the adorned element's rendered size, not the constraint, so the
            // overlay matches the element exactly.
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

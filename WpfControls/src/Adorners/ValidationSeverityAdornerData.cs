/*
 * Pairs an adorned element with a property name; ValidationSeverityAdorner sets one as its
 * ContentPresenter content, so its DataTemplate binds to both.
 */
namespace Ixvatro.Windows.Controls.Adorners
{
    public class ValidationSeverityAdornerData
    {
        public ValidationSeverityAdornerData(object adornedElement, string propertyName)
        {
            AdornedElement = adornedElement;
            PropertyName = propertyName;
        }

        public object AdornedElement { get; private set; }

        public string PropertyName { get; private set; }
    }
}

/*
 * Carries the adorned element and its two type strings for HiddenVisibilityAdorner, which builds
 * one when the element's custom string is null or empty. The adorner sets it as its
 * ContentPresenter content, so the supplied DataTemplate binds to these properties.
 */
namespace Ixvatro.Windows.Controls.Adorners
{
    public class HiddenVisibilityAdornerData
    {
        public HiddenVisibilityAdornerData(object adornedElement, string missingItemType, string unselectedAssetType)
        {
            AdornedElement = adornedElement;
            MissingItemType = missingItemType;
            UnselectedAssetType = unselectedAssetType;
        }

        public object AdornedElement { get; private set; }

        public string MissingItemType { get; private set; }

        public string UnselectedAssetType { get; private set; }
    }
}

/*
 * Holds a fixed text that HiddenVisibilityAdorner shows instead of its usual data when the adorned
 * element's custom string is set.
 */
namespace Ixvatro.Windows.Controls.Adorners
{
    public class CustomStringAdornerData
    {
        public CustomStringAdornerData(string customValue)
        {
            CustomString = customValue;
        }

        public string CustomString { get; private set; }
    }
}

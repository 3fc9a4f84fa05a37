using System.Collections.Specialized;
using System.ComponentModel;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// An owner that a wrapped item tells about changes to its singleton and collection properties.
    /// </summary>
    public interface IPropertyChangeNotificationTarget
    {
        void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e);

        void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e);
    }
}

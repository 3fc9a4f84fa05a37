using System;
using System.ComponentModel;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Property change notification that carries the old and new values of a singleton property,
    /// and a separate notification for changes to the contents of a collection property.
    /// </summary>
    public interface IVulcanNotifyPropertyChanged : INotifyPropertyChanged
    {
        event EventHandler<VulcanPropertyChangedEventArgs> SingletonPropertyChanged;

        event EventHandler<VulcanCollectionPropertyChangedEventArgs> CollectionPropertyChanged;
    }
}

using System.Collections.Specialized;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// The owner of a <see cref="VulcanCollection{T}"/> property: it decides whether the collection
    /// may be edited and hears about every change to it.
    /// </summary>
    public interface IVulcanCollectionParent
    {
        bool IsAstNodeReadOnly { get; }

        void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e);
    }
}

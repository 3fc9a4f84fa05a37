using System;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Raised by an item just before it is deleted.
    /// </summary>
    public interface INotifyItemDeleting
    {
        event EventHandler<DeletingEventArgs> ItemDeleting;
    }
}

#region using directives

using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

#endregion

namespace Ixvatro.Windows.Controls.Biml.Dialogs
{
    /// <summary>
    ///     An Observable collection that incorporates the necessary collection change notification logic to
    ///     be able to add and/or remove objects from any thread while it is bound, without any
    ///     additional threading logic
    /// </summary>
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        ///     An event that lets us know when the collection has changed
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// A handler whose target is a DispatcherObject owned by another thread is queued to that
        /// dispatcher at DataBind priority. It gets a Reset instead of e, so when it runs later it
        /// rereads the whole collection and does not apply an index that may be stale. Other
        /// handlers run at once on the calling thread with the original args.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The delegate is copied once, so a handler removed during the loop cannot turn it
            // null between the check and its use.
            var collectionChanged = CollectionChanged;

            {
                if (collectionChanged != null)
                {
                    var delegates = collectionChanged.GetInvocationList();

                    // Walk thru invocation list
                    foreach (NotifyCollectionChangedEventHandler handler in delegates)
                    {
                        // Static handlers (null Target) and non-dispatcher targets fall through to
                        // a direct call.
                        var dispatcherObject = handler.Target as DispatcherObject;

                        // If the subscriber is a DispatcherObject and different thread
                        if (dispatcherObject != null &&
                            dispatcherObject.Dispatcher != null &&
                            !dispatcherObject.Dispatcher.CheckAccess())
                        {
                            // Invoke handler in the target dispatcher's thread 
                            dispatcherObject.Dispatcher.BeginInvoke(
                                DispatcherPriority.DataBind,
                                (Action)(() => handler(this,
                                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))));
                        }
                        else // Else invoke handler
                        {
                            handler(this, e);
                        }
                    }
                }
            }
        }
    }
}

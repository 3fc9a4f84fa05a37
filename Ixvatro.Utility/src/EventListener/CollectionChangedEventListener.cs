using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Acts as an intermediary for using a weak event manager for
    /// <see cref="INotifyCollectionChanged"/>.  This allows
    /// the handler to be removed when requested, or garbage collected.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Disposal of fields is handled by the Detach method.")]
    public class CollectionChangedEventListener : IWeakEventListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionChangedEventListener"/> class.
        /// </summary>
        /// <param name="source">The source - the raiser of the <see cref="INotifyCollectionChanged.CollectionChanged"/> event.</param>
        /// <param name="handler">The handler.</param>
        public CollectionChangedEventListener(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            // Both arguments are required, because ReceiveWeakEvent calls Handler unconditionally.
            if (source == null)
                throw new ArgumentNullException("source");
            if (handler == null)
                throw new ArgumentNullException("handler");

            // This listener holds source and handler strongly. The manager holds the listener only
            // weakly, so the caller must keep this instance alive, or events stop once it is
            // collected.
            Source = source;
            Handler = handler;
        }

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public NotifyCollectionChangedEventHandler Handler
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source - the raiser of the <see cref="INotifyCollectionChanged.CollectionChanged"/> event.
        /// </summary>
        /// <value>The source.</value>
        public INotifyCollectionChanged Source
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the weak event.
        /// </summary>
        /// <param name="managerType">Type of the manager.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <returns>true always.</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if this listener is registered with a manager
            // whose events carry other argument types.
            Handler(sender, (NotifyCollectionChangedEventArgs)e);
            // Returning true tells the manager that the event was handled.
            return true;
        }
    }
}

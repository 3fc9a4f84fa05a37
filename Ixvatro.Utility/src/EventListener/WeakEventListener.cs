using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Acts as an intermediary for using the
    /// <see cref="INotifyVulcanPropertyChangedEventManager"/>.  This allows
    /// the handler to be removed when requested, or garbage collected.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Disposal of fields is handled by the Detach method.")]
    public class WeakEventListener<TIChanged> : IWeakEventListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WeakEventListener&lt;TIChanged&gt;"/> class.
        /// </summary>
        /// <param name="source">The source - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="handler">The handler.</param>
        public WeakEventListener(TIChanged source, EventHandler handler)
        {
            // handler is checked first, so when both are null the exception names handler.
            if (handler == null)
                throw new ArgumentNullException("handler");
            // For a non-nullable value type TIChanged this comparison is always false, so only
            // reference and nullable types are checked.
            if (source == null)
                throw new ArgumentNullException("source");

            // Source and handler are held strongly, and the manager references this listener only
            // weakly. Keep the instance alive as long as events are wanted.
            Handler = handler;
            Source = source;
        }

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public EventHandler Handler
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source - the receiver of the <see cref="INotifyPropertyChangedEventManager.PropertyChanged"/> event.
        /// </summary>
        /// <value>The source.</value>
        public TIChanged Source
        {
            get;
            private set;
        }
        /// <summary>
        /// Receives the weak event.
        /// </summary>
        /// <param name="managerType">Type of the manager.</param>
        /// <param name="sender">The sender - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <returns>true always.</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // The event's own arguments are dropped; the handler always receives null for e.
            Handler(sender, null);
            return true;
        }
    }

    /// <summary>
    /// Typed variant that passes the event's arguments on to the handler as TEventArgs.
    /// </summary>
    public class WeakEventListener<TIChanged, TEventArgs> : IWeakEventListener
        where TEventArgs : EventArgs        
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WeakEventListener&lt;TIChanged&gt;"/> class.
        /// </summary>
        /// <param name="source">The source - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="handler">The handler.</param>
        public WeakEventListener(TIChanged source, EventHandler<TEventArgs> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            // For a non-nullable value type TIChanged this check never fails.
            if (source == null)
                throw new ArgumentNullException("source");

            // Held strongly here. The manager keeps only a weak reference to this listener, so the
            // caller must keep it reachable.
            Handler = handler;
            Source = source;
        }

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public EventHandler<TEventArgs> Handler
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source - the receiver of the <see cref="INotifyPropertyChangedEventManager.PropertyChanged"/> event.
        /// </summary>
        /// <value>The source.</value>
        public TIChanged Source
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the weak event.
        /// </summary>
        /// <param name="managerType">Type of the manager.</param>
        /// <param name="sender">The sender - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <returns>true always.</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // A null e casts without error; any argument type other than TEventArgs throws
            // InvalidCastException.
            var typedArgs = (TEventArgs)e;
            Handler(sender, typedArgs);
            // Returning true tells the manager that the event was handled.
            return true;
        }
    }
}

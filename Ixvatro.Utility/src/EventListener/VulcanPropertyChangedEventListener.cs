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
    public class VulcanPropertyChangedEventListener : IWeakEventListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VulcanPropertyChangedEventListener"/> class.
        /// </summary>
        /// <param name="source">The source - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="handler">The handler.</param>
        public VulcanPropertyChangedEventListener(IVulcanNotifyPropertyChanged source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            // Both arguments are required, because ReceiveWeakEvent calls Handler without a null
            // check.
            if (source == null)
                throw new ArgumentNullException("source");
            if (handler == null)
                throw new ArgumentNullException("handler");

            // Source and handler are held strongly, but the manager references this listener only
            // weakly. Keep this instance reachable, or it may be collected and events will stop
            // arriving.
            Source = source;
            Handler = handler;
        }

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public EventHandler<VulcanPropertyChangedEventArgs> Handler
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.
        /// </summary>
        /// <value>The source.</value>
        public IVulcanNotifyPropertyChanged Source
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
            // The cast throws InvalidCastException if the delivering manager sends arguments other
            // than VulcanPropertyChangedEventArgs.
            Handler(sender, (VulcanPropertyChangedEventArgs)e);
            // Returning true tells the manager that the event was handled.
            return true;
        }
    }
}

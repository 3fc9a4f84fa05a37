using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventListener
{
    /// <summary>
    /// Acts as an intermediary for using the
    /// <see cref="INotifyPropertyChangedEventManager"/>.  This allows
    /// the handler to be removed when requested, or garbage collected.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Disposal of fields is handled by the Detach method.")]
    public class PropertyChangedEventListener : IWeakEventListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangedEventListener"/> class.
        /// </summary>
        /// <param name="source">The source - the receiver of the <see cref="INotifyVulcanPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="handler">The handler.</param>
        public PropertyChangedEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            // Both arguments are required, because ReceiveWeakEvent calls Handler without a null
            // check.
            if (source == null)
                throw new ArgumentNullException("source");
            if (handler == null)
                throw new ArgumentNullException("handler");

            // Source and handler are held strongly here, while the manager references this
            // listener only weakly. The caller must keep this instance alive for as long as events
            // are wanted.
            Source = source;
            Handler = handler;
        }

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public PropertyChangedEventHandler Handler
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source - the receiver of the <see cref="INotifyPropertyChangedEventManager.PropertyChanged"/> event.
        /// </summary>
        /// <value>The source.</value>
        public INotifyPropertyChanged Source
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the weak event.
        /// </summary>
        /// <param name="managerType">Type of the manager.</param>
        /// <param name="sender">The sender - the receiver of the <see cref="INotifyPropertyChangedEventManager.PropertyChanged"/> event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <returns>true always.</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if the delivering manager sends arguments other
            // than PropertyChangedEventArgs.
            Handler(sender, (PropertyChangedEventArgs)e);
            // Returning true tells the manager that the event was handled.
            return true;
        }
    }
}

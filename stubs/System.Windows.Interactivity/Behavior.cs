// Stand-in for System.Windows.Interactivity's Behavior<T> (Blend behaviours), which no served package provides for
// WPF. Written from its callers in 011 (SelectFileBehavior, SelectFolderBehavior): a dependency object that is
// attached to one element, exposes it as AssociatedObject and is told when it is attached and detached.
using System;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to an element of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// The element this behaviour is attached to, or null while detached.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behaviour to <paramref name="associatedObject"/>.
        /// </summary>
        public void Attach(DependencyObject associatedObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }

            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        /// <summary>
        /// Detaches the behaviour from its element.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}

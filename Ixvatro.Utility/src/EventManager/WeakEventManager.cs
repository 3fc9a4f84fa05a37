using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ixvatro.Utility.EventManager
{
    /// <summary>
    /// Base of the weak event managers, with the members of System.Windows.WeakEventManager that they
    /// use. Mono's WindowsBase declares that class but implements none of it, so the managers derive
    /// from this one. Sources are held weakly, and so are their listeners; one manager of each type
    /// is kept per thread, as WPF keeps one per dispatcher.
    /// </summary>
    public abstract class WeakEventManager
    {
        [ThreadStatic]
        private static Dictionary<Type, WeakEventManager> _currentManagers;

        private readonly ConditionalWeakTable<object, List<WeakReference>> _listenersBySource = new ConditionalWeakTable<object, List<WeakReference>>();

        protected static WeakEventManager GetCurrentManager(Type managerType)
        {
            WeakEventManager manager = null;
            if (_currentManagers != null)
            {
                _currentManagers.TryGetValue(managerType, out manager);
            }

            return manager;
        }

        protected static void SetCurrentManager(Type managerType, WeakEventManager manager)
        {
            if (_currentManagers == null)
            {
                _currentManagers = new Dictionary<Type, WeakEventManager>();
            }

            _currentManagers[managerType] = manager;
        }

        protected abstract void StartListening(object source);

        protected abstract void StopListening(object source);

        protected void ProtectedAddListener(object source, IWeakEventListener listener)
        {
            List<WeakReference> listeners;
            if (!_listenersBySource.TryGetValue(source, out listeners))
            {
                listeners = new List<WeakReference>();
                _listenersBySource.Add(source, listeners);
                StartListening(source);
            }

            listeners.Add(new WeakReference(listener));
        }

        protected void ProtectedRemoveListener(object source, IWeakEventListener listener)
        {
            List<WeakReference> listeners;
            if (!_listenersBySource.TryGetValue(source, out listeners))
            {
                return;
            }

            listeners.RemoveAll(reference => !reference.IsAlive || ReferenceEquals(reference.Target, listener));
            if (listeners.Count == 0)
            {
                _listenersBySource.Remove(source);
                StopListening(source);
            }
        }

        protected void DeliverEvent(object sender, EventArgs args)
        {
            List<WeakReference> listeners;
            if (sender == null || !_listenersBySource.TryGetValue(sender, out listeners))
            {
                return;
            }

            // A listener may add or remove listeners while it handles the event.
            foreach (var reference in listeners.ToArray())
            {
                var listener = reference.Target as IWeakEventListener;
                if (listener != null)
                {
                    listener.ReceiveWeakEvent(GetType(), sender, args);
                }
            }

            listeners.RemoveAll(reference => !reference.IsAlive);
        }
    }
}

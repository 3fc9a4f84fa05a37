/*
 * Delivers the CollectionPropertyChanged event of individual IVulcanNotifyPropertyChanged sources
 * to weakly held listeners through WPF's WeakEventManager. AddListener and RemoveListener go
 * through CurrentManager, which creates the manager for this type on first use and stores it. When
 * a source gets its first listener, the base class calls StartListening, which subscribes
 * OnHandler to that source's own event; StopListening undoes this when the last listener goes. The
 * source then holds a reference only to the manager, not to the listeners, and OnHandler passes
 * each event to DeliverEvent for that source's listeners.
 */
using System.Windows;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventManager
{
    public class CollectionPropertyChangedEventManager : WeakEventManager
    {
        #region Methods

        public static void AddListener(IVulcanNotifyPropertyChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IVulcanNotifyPropertyChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }


        #endregion

        #region Private Methods
        private void OnHandler(object sender, VulcanCollectionPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        #region WeakEventManager implementation
        protected override void StartListening(object source)
        {
            // Properly cast the source and attach
            var c = (IVulcanNotifyPropertyChanged)source;
            c.CollectionPropertyChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Properly cast the source and detach
            var c = (IVulcanNotifyPropertyChanged)source;
            c.CollectionPropertyChanged -= OnHandler;
        }

        // Gets the manager instance, or creates one if none is found.
        private static CollectionPropertyChangedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(CollectionPropertyChangedEventManager);
                var manager = (CollectionPropertyChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new CollectionPropertyChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}

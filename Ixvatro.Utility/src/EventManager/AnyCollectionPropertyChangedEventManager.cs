/*
 * Forwards the static VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged event, carrying
 * VulcanCollectionPropertyChangedEventArgs, to weakly held listeners via WPF's WeakEventManager.
 * The static AddListener and RemoveListener go through CurrentManager, which creates and stores
 * the manager on first use. The base class then calls StartListening and StopListening as sources
 * gain their first listener or lose their last. Because the event is static, one subscription
 * serves every source, and _listeningSourceCount decides when to attach and detach.
 */
using System.Windows;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using System.Linq;

namespace Ixvatro.Utility.EventManager
{
    public class AnyCollectionPropertyChangedEventManager : WeakEventManager
    {
        #region Methods

        public static void AddListener(VulcanNotifyPropertyChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(VulcanNotifyPropertyChanged source, IWeakEventListener listener)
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
        /// <summary>
        /// Starts at 0. The post-increment in StartListening attaches only on the step from 0 to 1,
        /// and StopListening detaches only on the step from 1 to 0, never going below zero.
        /// </summary>
        private int _listeningSourceCount;

        protected override void StartListening(object source)
        {
            // Attach to the static event
            if (_listeningSourceCount++ == 0)
                VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Detach from the static event
            if (_listeningSourceCount > 0 && --_listeningSourceCount == 0)
                VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged -= OnHandler;
        }

        // Gets the manager instance, or creates one if none is found.
        private static AnyCollectionPropertyChangedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(AnyCollectionPropertyChangedEventManager);
                var manager = (AnyCollectionPropertyChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new AnyCollectionPropertyChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}

/*
 * Forwards the static VulcanNotifyPropertyChanged.AnyAllPropertyChanged event to weakly held
 * listeners through WPF's WeakEventManager. AddListener and RemoveListener reach the manager
 * stored for this type via CurrentManager. The base class then calls StartListening and
 * StopListening per source, and a counter makes the manager subscribe to the static event once,
 * however many sources are registered. OnHandler passes each raised event to DeliverEvent, which
 * reaches the listeners registered under the sender.
 */
using System.Windows;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using System.Linq;

namespace Ixvatro.Utility.EventManager
{
    public class AnyAllPropertyChangedEventManager : WeakEventManager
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
        /// <summary>
        /// Number of sources being listened on. With sources A and B added it is 2, and the static
        /// event is dropped only when the count returns to 0.
        /// </summary>
        private int _activeSourceCount;

        private void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        #region WeakEventManager implementation
        protected override void StartListening(object source)
        {
            // Attach to the static event
            if (_activeSourceCount++ == 0)
                VulcanNotifyPropertyChanged.AnyAllPropertyChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Detach from the static event
            if (_activeSourceCount > 0 && --_activeSourceCount == 0)
                VulcanNotifyPropertyChanged.AnyAllPropertyChanged -= OnHandler;
        }

        // Gets the manager instance, or creates one if none is found.
        private static AnyAllPropertyChangedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(AnyAllPropertyChangedEventManager);
                var manager = (AnyAllPropertyChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new AnyAllPropertyChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}

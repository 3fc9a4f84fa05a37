/*
 * Forwards the static VulcanNotifyPropertyChanged.AnySingletonPropertyChanged event to weakly held
 * listeners through WPF's WeakEventManager. Callers register per source with AddListener and
 * RemoveListener, which use the manager that CurrentManager stores for this type. The base class
 * calls StartListening and StopListening per source, and a shared counter turns those calls into a
 * single subscription to the static event. OnHandler hands each event, with its
 * VulcanPropertyChangedEventArgs, to DeliverEvent for the sender's listeners.
 */
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventManager
{
    public class AnySingletonPropertyChangedEventManager : WeakEventManager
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
        private int _listeningSourceCount;

        private void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        #region WeakEventManager implementation
        /// <summary>
        /// Example: three registered sources give three calls here. Only the first call sees 0
        /// before the increment, so only it attaches OnHandler.
        /// </summary>
        protected override void StartListening(object source)
        {
            // Attach to the static event
            if (_listeningSourceCount++ == 0)
                VulcanNotifyPropertyChanged.AnySingletonPropertyChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Detach from the static event
            if (_listeningSourceCount > 0 && --_listeningSourceCount == 0)
                VulcanNotifyPropertyChanged.AnySingletonPropertyChanged -= OnHandler;
        }

        // Get the manager instance; if one isn't found, create a new one.
        private static AnySingletonPropertyChangedEventManager CurrentManager
        {
            // Looks up the stored manager first, so repeated calls reuse it.
            get
            {
                var managerType = typeof(AnySingletonPropertyChangedEventManager);
                var manager = (AnySingletonPropertyChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new AnySingletonPropertyChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}

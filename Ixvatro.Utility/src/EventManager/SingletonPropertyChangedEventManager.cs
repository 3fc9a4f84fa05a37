/*
 * Delivers the SingletonPropertyChanged event of individual IVulcanNotifyPropertyChanged sources
 * to weakly held listeners through WPF's WeakEventManager. AddListener and RemoveListener use the
 * manager that CurrentManager finds, or creates and stores. The base class calls StartListening
 * when a source receives its first listener, subscribing OnHandler to that source's event, and
 * calls StopListening when its last listener is removed. Each event is passed with its
 * VulcanPropertyChangedEventArgs to DeliverEvent, which reaches only the listeners registered for
 * that sender.
 */
using System.Windows;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventManager
{
    public class SingletonPropertyChangedEventManager : WeakEventManager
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
        private void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        #region WeakEventManager implementation
        protected override void StartListening(object source)
        {
            // Properly cast the source and attach
            var c = (IVulcanNotifyPropertyChanged)source;
            c.SingletonPropertyChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Properly cast the source and detach
            var c = (IVulcanNotifyPropertyChanged)source;
            c.SingletonPropertyChanged -= OnHandler;
        }

        // Gets the manager instance, or creates one if none is found.
        private static SingletonPropertyChangedEventManager CurrentManager
        {
            // Returns the stored manager when there is one, so AddListener and RemoveListener
            // calls work on the same stored instance.
            get
            {
                var managerType = typeof(SingletonPropertyChangedEventManager);
                var manager = (SingletonPropertyChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new SingletonPropertyChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}

/*
 * Delivers the ItemDeleting event of INotifyItemDeleting sources to weakly held listeners through
 * WPF's WeakEventManager. AddListener and RemoveListener work through CurrentManager, which
 * creates and stores the manager for this type when none is stored. The base class calls
 * StartListening for a source's first listener, attaching OnHandler to that source, and calls
 * StopListening after its last listener, detaching it. OnHandler gives each DeletingEventArgs to
 * DeliverEvent, which calls the listeners registered for the sender.
 */
using System.Windows;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Utility.EventManager
{
    public class ItemDeletingEventManager : WeakEventManager
    {
        #region Methods

        public static void AddListener(INotifyItemDeleting source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(INotifyItemDeleting source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }


        #endregion

        #region Private Methods
        private void OnHandler(object sender, DeletingEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        #region WeakEventManager implementation
        protected override void StartListening(object source)
        {
            // Properly cast the source and attach
            var c = (INotifyItemDeleting)source;
            c.ItemDeleting += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Properly cast the source and detach
            var c = (INotifyItemDeleting)source;
            // This must detach the same OnHandler delegate that StartListening attached; otherwise
            // the source keeps the manager subscribed.
            c.ItemDeleting -= OnHandler;
        }

        // Gets the manager instance, or creates one if none is found.
        private static ItemDeletingEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(ItemDeletingEventManager);
                var manager = (ItemDeletingEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new ItemDeletingEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}

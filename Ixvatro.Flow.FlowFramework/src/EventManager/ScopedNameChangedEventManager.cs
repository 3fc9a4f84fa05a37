/*
 * Relays the ScopedNameChanged event of referenceable items to listeners through a weak event
 * manager, so listeners register with the manager instead of on the item. AddListener and
 * RemoveListener go through one manager instance that CurrentManager creates on first use and
 * stores with the base class under this type. StartListening and StopListening attach and detach
 * OnHandler, which passes each raised event to DeliverEvent.
 */
using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using WeakEventManager = Ixvatro.Utility.EventManager.WeakEventManager;

namespace Ixvatro.Flow.FlowFramework.EventManager
{
    /// <summary>
    /// Custom event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IReferenceableItem.ScopedNameChanged"/> event.
    /// </summary>
    public class ScopedNameChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// This follows the same weak-listener pattern as ItemLabelChangedEventManager, relaying
        /// ScopedNameChanged.
        /// </summary>
        public static void AddListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Every source shares this one handler, and sender tells which item raised the change.
        /// </summary>
        void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            // The cast throws when the source is not an IReferenceableItem.
            IReferenceableItem s = (IReferenceableItem)source;
            s.ScopedNameChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            s.ScopedNameChanged -= OnHandler;
        }

        static ScopedNameChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(ScopedNameChangedEventManager);
                ScopedNameChangedEventManager manager = (ScopedNameChangedEventManager)GetCurrentManager(managerType);

                // On first use no manager is stored for this type, so one is created and stored,
                // and later calls get that same instance.
                if (manager == null)
                {
                    manager = new ScopedNameChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }
}

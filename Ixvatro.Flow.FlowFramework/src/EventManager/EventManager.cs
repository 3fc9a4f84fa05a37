/*
 * Routes seven model events through weak-event manager subclasses, one per event. Listeners are
 * registered with a manager, and only the manager's own handler is attached to the item's event.
 * Each static AddListener or RemoveListener gets the single instance of its class from
 * CurrentManager and passes the source and listener to the base class. The base class invokes
 * StartListening and StopListening to hook or unhook OnHandler on a source, and OnHandler hands
 * each raised event to DeliverEvent. Four managers watch IReferenceableItem or IFrameworkItem
 * events that carry VulcanPropertyChangedEventArgs; three watch IFlowFileChanged events that carry
 * plain EventArgs.
 */
using System;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using WeakEventManager = Ixvatro.Utility.EventManager.WeakEventManager;

namespace Ixvatro.Flow.FlowFramework.EventManager
{
    /// <summary>
    /// Custom event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IReferenceableItem.ItemLabelChanged"/> event.
    /// </summary>
    public class ItemLabelChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Typing the source as IReferenceableItem is what the hard casts in StartListening and
        /// StopListening depend on. A source of any other type reaching them would throw
        /// InvalidCastException.
        /// </summary>
        public static void AddListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Removal goes through the same CurrentManager as AddListener, so calling it before any
        /// listener was added still creates and registers a manager.
        /// </summary>
        public static void RemoveListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Forwards sender and args unchanged. Because this is an instance method, the delegate
        /// attached to each source points at this manager and not at any listener.
        /// </summary>
        void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        /// <summary>
        /// Attaches this manager's OnHandler to ItemLabelChanged on the given source.
        /// </summary>
        protected override void StartListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            s.ItemLabelChanged += OnHandler;
        }

        /// <summary>
        /// The -= succeeds only because it names the same instance method on the same manager that
        /// StartListening added. Changing either side alone would leave the handler attached.
        /// </summary>
        protected override void StopListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            s.ItemLabelChanged -= OnHandler;
        }

        /// <summary>
        /// Lazily creates the manager. The lookup is keyed by typeof(ItemLabelChangedEventManager),
        /// so each subclass in this file keeps its own instance, and the cast assumes whatever is
        /// registered under that key is this type.
        /// </summary>
        static ItemLabelChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(ItemLabelChangedEventManager);
                ItemLabelChangedEventManager manager = (ItemLabelChangedEventManager)GetCurrentManager(managerType);

                // Null means no manager has been registered under this type yet; this happens on
                // the first AddListener or RemoveListener call.
                if (manager == null)
                {
                    manager = new ItemLabelChangedEventManager();
                    // Registering the new instance makes every later CurrentManager call return it
                    // instead of building another one.
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }

    /// <summary>
    /// Custom event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IReferenceableItem.NameChanging"/> event.
    /// </summary>
    public class NameChangingEventManager : WeakEventManager
    {
        /// <summary>
        /// Same path as the label manager, but the static methods reach a separate
        /// NameChangingEventManager instance.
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
        /// Takes VulcanPropertyChangedEventArgs, matching the delegate type of NameChanging. If
        /// that event's signature changes, this handler must change with it.
        /// </summary>
        void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            // NameChanging has its own manager apart from NameChanged, so subscribing to one never
            // attaches a handler to the other event.
            s.NameChanging += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            s.NameChanging -= OnHandler;
        }

        static NameChangingEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(NameChangingEventManager);
                // The key is this class's own type; copying this block into a new manager without
                // changing typeof would hand out the wrong instance and fail the cast.
                NameChangingEventManager manager = (NameChangingEventManager)GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new NameChangingEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }

    /// <summary>
    /// Custom event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IReferenceableItem.NameChanged"/> event.
    /// </summary>
    public class NameChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Listeners added here are tied to NameChanged only, not to NameChanging.
        /// </summary>
        public static void AddListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IReferenceableItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            // Hooks NameChanged on the source with the handler that StopListening later removes.
            s.NameChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IReferenceableItem s = (IReferenceableItem)source;
            s.NameChanged -= OnHandler;
        }

        static NameChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(NameChangedEventManager);
                NameChangedEventManager manager = (NameChangedEventManager)GetCurrentManager(managerType);

                // A null lookup result triggers creation once; after that, the registered instance
                // is reused.
                if (manager == null)
                {
                    manager = new NameChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }

    /// <summary>
    /// Custom weak event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IFlowFileChanged.FromTemplateChanged"/> event.
    /// </summary>
    public class FromTemplateChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Sources here are IFlowFileChanged rather than IReferenceableItem, so the casts below
        /// expect that interface.
        /// </summary>
        public static void AddListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Plain EventArgs matches the delegate type of FromTemplateChanged, and DeliverEvent
        /// passes it on as received.
        /// </summary>
        void OnHandler(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            IFlowFileChanged s = (IFlowFileChanged)source;
            s.FromTemplateChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IFlowFileChanged s = (IFlowFileChanged)source;
            s.FromTemplateChanged -= OnHandler;
        }

        static FromTemplateChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(FromTemplateChangedEventManager);
                // WeakEventManager is the alias for Ixvatro.Utility.EventManager.WeakEventManager,
                // so this qualified call is the same inherited static that the first three
                // managers call unqualified.
                FromTemplateChangedEventManager manager = (FromTemplateChangedEventManager)WeakEventManager.GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new FromTemplateChangedEventManager();
                    WeakEventManager.SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }

    /// <summary>
    /// Custom weak event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IFlowFileChanged.ParsePendingChanged"/> event.
    /// </summary>
    public class ParsePendingChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Registers a listener for ParsePendingChanged on an IFlowFileChanged source through this
        /// class's own instance.
        /// </summary>
        public static void AddListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        void OnHandler(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            IFlowFileChanged s = (IFlowFileChanged)source;
            // Attaches to ParsePendingChanged; a source that does not implement IFlowFileChanged
            // throws at the cast.
            s.ParsePendingChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IFlowFileChanged s = (IFlowFileChanged)source;
            s.ParsePendingChanged -= OnHandler;
        }

        static ParsePendingChangedEventManager CurrentManager
        {
            get
            {
                // Keyed by ParsePendingChangedEventManager, kept apart from the neighbouring
                // ParseableChanged manager.
                Type managerType = typeof(ParsePendingChangedEventManager);
                ParsePendingChangedEventManager manager = (ParsePendingChangedEventManager)WeakEventManager.GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new ParsePendingChangedEventManager();
                    WeakEventManager.SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }

    /// <summary>
    /// Custom weak event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IFlowFileChanged.ParseableChanged"/> event.
    /// </summary>
    public class ParseableChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Registers a listener for ParseableChanged; this is a separate registration from
        /// ParsePendingChanged, even on the same source.
        /// </summary>
        public static void AddListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFlowFileChanged source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        void OnHandler(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            IFlowFileChanged s = (IFlowFileChanged)source;
            // Hooks ParseableChanged with this manager's OnHandler, which StopListening removes
            // with the matching -=.
            s.ParseableChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IFlowFileChanged s = (IFlowFileChanged)source;
            s.ParseableChanged -= OnHandler;
        }

        static ParseableChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(ParseableChangedEventManager);
                ParseableChangedEventManager manager = (ParseableChangedEventManager)WeakEventManager.GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new ParseableChangedEventManager();
                    // Stores the instance so later calls reuse it rather than creating a new
                    // manager each time.
                    WeakEventManager.SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }

    /// <summary>
    /// Custom weak event manager that will allow listeners to subscribe and unsubscribe to the <see cref="IFrameworkItem.ScopeBoundaryChanged"/>.
    /// </summary>
    public class ScopeBoundaryChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// The source type is IFrameworkItem, the only manager in this file built on that
        /// interface.
        /// </summary>
        public static void AddListener(IFrameworkItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IFrameworkItem source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Takes VulcanPropertyChangedEventArgs like the three item managers above, so
        /// ScopeBoundaryChanged uses that argument type.
        /// </summary>
        void OnHandler(object sender, VulcanPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }

        protected override void StartListening(object source)
        {
            IFrameworkItem s = (IFrameworkItem)source;
            // Subscribes to ScopeBoundaryChanged; the cast requires the source to implement
            // IFrameworkItem.
            s.ScopeBoundaryChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            IFrameworkItem s = (IFrameworkItem)source;
            s.ScopeBoundaryChanged -= OnHandler;
        }

        static ScopeBoundaryChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(ScopeBoundaryChangedEventManager);
                // Keyed by ScopeBoundaryChangedEventManager; a null result leads to creating and
                // registering the instance below.
                ScopeBoundaryChangedEventManager manager = (ScopeBoundaryChangedEventManager)WeakEventManager.GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new ScopeBoundaryChangedEventManager();
                    WeakEventManager.SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.EventManager;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Base class of the observable object model. A change to a singleton property is raised on the
    /// instance (SingletonPropertyChanged and PropertyChanged) and on the static AnySingletonPropertyChanged
    /// and AnyAllPropertyChanged events; a change to a collection property likewise on
    /// CollectionPropertyChanged, AnyCollectionPropertyChanged and AnyAllPropertyChanged. The static
    /// switches are process wide.
    /// </summary>
    public abstract class VulcanNotifyPropertyChanged : MarshalByRefObject, IVulcanNotifyPropertyChanged
    {
        #region Static Switches

        private static bool _disableLogicalDisplayFolderSorting;

        /// <summary>
        /// When set, property setters change read-only items as well.
        /// </summary>
        public static bool OverrideReadOnlyFrameworkItems { get; set; }

        /// <summary>
        /// When set, property setters only store values and raise no change events.
        /// </summary>
        public static bool DisableAllChangedEventInfrastructure { get; set; }

        /// <summary>
        /// Set while an object graph is first being built from its files.
        /// </summary>
        public static bool IsInitialConstruction { get; set; }

        /// <summary>
        /// Set while many items change at once, so that views defer sorting by logical display
        /// folder. Each change of the value raises DisableLogicalDisplayFolderSortingChanged.
        /// </summary>
        public static bool DisableLogicalDisplayFolderSorting
        {
            get
            {
                return _disableLogicalDisplayFolderSorting;
            }
            set
            {
                if (_disableLogicalDisplayFolderSorting != value)
                {
                    _disableLogicalDisplayFolderSorting = value;
                    DisableLogicalDisplayFolderSortingChanged?.Invoke(null, value);
                }
            }
        }

        public static event EventHandler<bool> DisableLogicalDisplayFolderSortingChanged;

        #endregion

        #region Events

        /// <summary>
        /// Raised for every singleton and collection property change of any instance.
        /// </summary>
        public static event EventHandler<VulcanPropertyChangedEventArgs> AnyAllPropertyChanged;

        /// <summary>
        /// Raised for every singleton property change of any instance.
        /// </summary>
        public static event EventHandler<VulcanPropertyChangedEventArgs> AnySingletonPropertyChanged;

        /// <summary>
        /// Raised for every collection property change of any instance.
        /// </summary>
        public static event EventHandler<VulcanCollectionPropertyChangedEventArgs> AnyCollectionPropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<VulcanPropertyChangedEventArgs> SingletonPropertyChanged;

        public event EventHandler<VulcanCollectionPropertyChangedEventArgs> CollectionPropertyChanged;

        #endregion

        private List<WeakEventListener<IVulcanNotifyPropertyChanged, VulcanCollectionPropertyChangedEventArgs>> _collectionPropertyChangedListeners;

        /// <summary>
        /// False unless a derived class says otherwise.
        /// </summary>
        public virtual bool IsAstNodeReadOnly
        {
            get { return false; }
        }

        #region Raising Changes

        /// <summary>
        /// Raises the change of a singleton property. Nothing is raised while
        /// DisableAllChangedEventInfrastructure is set.
        /// </summary>
        protected void VulcanOnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if (DisableAllChangedEventInfrastructure)
            {
                return;
            }

            RaisePropertyChanged(new VulcanPropertyChangedEventArgs(propertyName, oldValue, newValue));
        }

        /// <summary>
        /// Raises the change of the contents of a collection property. Nothing is raised while
        /// DisableAllChangedEventInfrastructure is set.
        /// </summary>
        protected void VulcanOnCollectionPropertyChanged(string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (DisableAllChangedEventInfrastructure)
            {
                return;
            }

            var args = ToVulcanCollectionPropertyChangedEventArgs(propertyName, e);
            CollectionPropertyChanged?.Invoke(this, args);
            AnyCollectionPropertyChanged?.Invoke(this, args);
            AnyAllPropertyChanged?.Invoke(this, new VulcanPropertyChangedEventArgs(propertyName, null, null));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises a change of the property whether or not its value changed, with no old or new
        /// value.
        /// </summary>
        public void ForceNotifyPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new VulcanPropertyChangedEventArgs(propertyName, null, null));
        }

        private void RaisePropertyChanged(VulcanPropertyChangedEventArgs args)
        {
            SingletonPropertyChanged?.Invoke(this, args);
            AnySingletonPropertyChanged?.Invoke(this, args);
            AnyAllPropertyChanged?.Invoke(this, args);
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Applies a change of one collection to a composite collection that gathers the items of
        /// several: removed items leave it and added items join it.
        /// </summary>
        public static void VulcanCompositeCollectionChanged(IList compositeCollection, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    compositeCollection.Remove(item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    compositeCollection.Add(item);
                }
            }
        }

        private static VulcanCollectionPropertyChangedEventArgs ToVulcanCollectionPropertyChangedEventArgs(string propertyName, NotifyCollectionChangedEventArgs e)
        {
            var vulcanArgs = e as VulcanCollectionPropertyChangedEventArgs;
            if (vulcanArgs != null && vulcanArgs.PropertyName == propertyName)
            {
                return vulcanArgs;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    return new VulcanCollectionPropertyChangedEventArgs(propertyName, e.Action, e.NewItems, e.NewStartingIndex);
                case NotifyCollectionChangedAction.Remove:
                    return new VulcanCollectionPropertyChangedEventArgs(propertyName, e.Action, e.OldItems, e.OldStartingIndex);
                case NotifyCollectionChangedAction.Replace:
                    return new VulcanCollectionPropertyChangedEventArgs(propertyName, e.Action, e.NewItems, e.OldItems, e.NewStartingIndex);
                case NotifyCollectionChangedAction.Move:
                    return new VulcanCollectionPropertyChangedEventArgs(propertyName, e.Action, e.NewItems, e.NewStartingIndex, e.OldStartingIndex);
                default:
                    return new VulcanCollectionPropertyChangedEventArgs(propertyName, NotifyCollectionChangedAction.Reset);
            }
        }

        #endregion

        #region Weak Event Listeners

        /// <summary>
        /// Listens weakly to the collection property changes of source. The listener is held here,
        /// so it lives as long as this instance.
        /// </summary>
        protected void AddWeakEventListener(IVulcanNotifyPropertyChanged source, EventHandler<VulcanCollectionPropertyChangedEventArgs> handler)
        {
            if (_collectionPropertyChangedListeners == null)
            {
                _collectionPropertyChangedListeners = new List<WeakEventListener<IVulcanNotifyPropertyChanged, VulcanCollectionPropertyChangedEventArgs>>();
            }

            var listener = new WeakEventListener<IVulcanNotifyPropertyChanged, VulcanCollectionPropertyChangedEventArgs>(source, handler);
            _collectionPropertyChangedListeners.Add(listener);
            CollectionPropertyChangedEventManager.AddListener(source, listener);
        }

        /// <summary>
        /// Reverses the most recent AddWeakEventListener for the same source and handler.
        /// </summary>
        protected void RemoveWeakEventListener(IVulcanNotifyPropertyChanged source, EventHandler<VulcanCollectionPropertyChangedEventArgs> handler)
        {
            if (_collectionPropertyChangedListeners == null)
            {
                return;
            }

            var listener = _collectionPropertyChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
            if (listener != null)
            {
                _collectionPropertyChangedListeners.Remove(listener);
                CollectionPropertyChangedEventManager.RemoveListener(source, listener);
            }
        }

        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.DragAndDrop;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Windows.Controls.ViewModel
{
    /// <summary>
    /// Base class for the view models of the explorer trees, property grids and diagrams. It keeps the tree parent, the
    /// selection and tri-state check state, raises property changes and forwards change notifications of the wrapped
    /// framework item.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IPropertyChangeNotificationTarget
    {
        #region Private fields

        private readonly List<WeakEventListener> _weakEventListeners = new List<WeakEventListener>();
        private bool _isSelected;
        private bool _isExpanded;

        // Typed object so that loading this class does not load the group class and the presentation assemblies its
        // fields need (Mono, where the tests run, has no PresentationFramework).
        private object _logicalDisplayFolderGroupViewModel;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        /// <param name="parent">The parent in the tree, or null for a root.</param>
        protected ViewModelBase(ViewModelBase parent)
        {
            this.TreeParent = parent;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the parent of this item in the tree.
        /// </summary>
        [Browsable(false)]
        public ViewModelBase TreeParent { get; private set; }

        /// <summary>
        /// Gets the framework item this view model shows, if any.
        /// </summary>
        [Browsable(false)]
        public virtual IFrameworkItem FrameworkItem
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the tool tip of the item.
        /// </summary>
        [Browsable(false)]
        public virtual string ToolTip
        {
            get { return this.DisplayLabel; }
        }

        /// <summary>
        /// Gets the label shown for the item.
        /// </summary>
        [Browsable(false)]
        public virtual string DisplayLabel
        {
            get { return this.ToString(); }
        }

        /// <summary>
        /// Gets or sets whether the item is selected.
        /// </summary>
        [Browsable(false)]
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the item is expanded in a tree.
        /// </summary>
        [Browsable(false)]
        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }
            set
            {
                if (this._isExpanded != value)
                {
                    this._isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Gets or sets the key of the application resource holding the item's context menu.
        /// </summary>
        [Browsable(false)]
        public string ContextMenuName { get; set; }

        /// <summary>
        /// Gets the item's context menu: the application resource named by ContextMenuName, or null. Not virtual, and
        /// the class declares no virtual member of a presentation type, so that Mono (no PresentationFramework) can
        /// set up derived classes.
        /// </summary>
        [Browsable(false)]
        public ContextMenu ContextMenu
        {
            get
            {
                if (string.IsNullOrEmpty(this.ContextMenuName) || Application.Current == null)
                {
                    return null;
                }

                return Application.Current.TryFindResource(this.ContextMenuName) as ContextMenu;
            }
        }

        /// <summary>
        /// Gets or sets the logical display folder group the item is shown in.
        /// </summary>
        [Browsable(false)]
        public LogicalDisplayFolderGroupViewModel LogicalDisplayFolderGroupViewModel
        {
            get { return (LogicalDisplayFolderGroupViewModel)this._logicalDisplayFolderGroupViewModel; }
            set { this._logicalDisplayFolderGroupViewModel = value; }
        }

        /// <summary>
        /// Gets the logical display folder path of the item ("A/B"), or null for none.
        /// </summary>
        [Browsable(false)]
        public virtual string LogicalDisplayFolder
        {
            get { return null; }
        }

        /// <summary>
        /// Gets or sets the tri-state check state. Setting it updates the children and the parent.
        /// </summary>
        [Browsable(false)]
        public bool? IsTriSelected
        {
            get { return this.IsTriSelectedBackingField; }
            set { this.SetIsSelected(value, true, true); }
        }

        /// <summary>
        /// Gets or sets whether a change of the check state raises PropertyChanged for IsTriSelected.
        /// </summary>
        [Browsable(false)]
        public bool FireIsTriSelectedPropertyChanged { get; set; } = true;

        /// <summary>
        /// The stored check state.
        /// </summary>
        protected bool? IsTriSelectedBackingField { get; set; } = false;

        /// <summary>
        /// Sets the check state.
        /// </summary>
        /// <param name="value">New state value.</param>
        /// <param name="updateChildren">Whether or not child items are updated.</param>
        /// <param name="updateParent">Whether or not the parent is updated.</param>
        public virtual void SetIsSelected(bool? value, bool updateChildren, bool updateParent)
        {
            if (this.IsTriSelectedBackingField != value)
            {
                this.IsTriSelectedBackingField = value;

                if (updateParent && this.TreeParent != null)
                {
                    this.TreeParent.VerifyCheckState();
                }

                if (this.FireIsTriSelectedPropertyChanged)
                {
                    this.OnPropertyChanged("IsTriSelected");
                }
            }
        }

        /// <summary>
        /// Recomputes the check state from the children. An item without children keeps its state.
        /// </summary>
        public virtual void VerifyCheckState()
        {
        }

        /// <summary>
        /// Raises PropertyChanged for IsTriSelected so the view shows the current state.
        /// </summary>
        public void UpdateIsTriSelected()
        {
            this.OnPropertyChanged("IsTriSelected");
        }

        /// <summary>
        /// Returns whether the item may be deleted.
        /// </summary>
        public virtual bool CanDelete()
        {
            return true;
        }

        /// <summary>
        /// Deletes the item. The base class stops listening to the objects it was listening to.
        /// </summary>
        /// <param name="confirm">Whether the user is asked first.</param>
        public virtual void Delete(bool confirm)
        {
            foreach (WeakEventListener listener in this._weakEventListeners)
            {
                listener.Remove();
            }

            this._weakEventListeners.Clear();
        }

        /// <summary>
        /// Tears the view model down when the item it shows has already been removed: stops listening to the objects
        /// it was listening to, and deletes nothing.
        /// </summary>
        public virtual void Deleting()
        {
            foreach (WeakEventListener listener in this._weakEventListeners)
            {
                listener.Remove();
            }

            this._weakEventListeners.Clear();
        }

        /// <summary>
        /// Deletes every view model in <paramref name="items"/> that can be deleted; other items are skipped.
        /// </summary>
        public static void DeleteItemList(IEnumerable items)
        {
            foreach (ViewModelBase viewModel in items.OfType<ViewModelBase>().ToList())
            {
                if (viewModel.CanDelete())
                {
                    viewModel.Delete(true);
                }
            }
        }

        /// <summary>
        /// Removes the selected items of a grid: deletes those that are view models.
        /// </summary>
        public static void OnRemoveAll(IList selectedItems)
        {
            DeleteItemList(selectedItems);
        }

        /// <summary>
        /// Handles data dropped on the item. The base class accepts nothing.
        /// </summary>
        /// <param name="dataObject">The dropped data.</param>
        /// <param name="parentItem">The item the drop lands in, or null for this item.</param>
        /// <param name="performDrop">False to only ask which effect a drop would have.</param>
        public virtual DragDropEffects DropDataObject(IDataObject dataObject, object parentItem, bool performDrop)
        {
            return DragDropEffects.None;
        }

        /// <summary>
        /// Returns the dragged object of type <typeparamref name="T"/> carried by a drag started with
        /// ViewModelDragAndDropHelper, or null.
        /// </summary>
        protected static T GetDraggedObject<T>(IDataObject dataObject) where T : class
        {
            if (dataObject == null || !dataObject.GetDataPresent(typeof(DraggedDataWrapper)))
            {
                return null;
            }

            var wrapper = dataObject.GetData(typeof(DraggedDataWrapper)) as DraggedDataWrapper;
            if (wrapper == null)
            {
                return null;
            }

            return wrapper.Data as T ?? (wrapper.Data as IEnumerable)?.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Called when a singleton property of the wrapped item changed; raises the same change on this view model.
        /// </summary>
        public virtual void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Called when a collection property of the wrapped item changed; raises a change of that property.
        /// </summary>
        public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Listens to property changes of <paramref name="source"/> without the source keeping this view model alive.
        /// </summary>
        protected void AddWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (source == null)
            {
                return;
            }

            var listener = new WeakEventListener(source, handler);
            PropertyChangedEventHandler forward = (sender, e) => listener.Deliver(sender, e);
            listener.Remove = () => source.PropertyChanged -= forward;
            source.PropertyChanged += forward;
            this._weakEventListeners.Add(listener);
        }

        /// <summary>
        /// Stops listening to property changes of <paramref name="source"/> through <paramref name="handler"/>.
        /// </summary>
        protected void RemoveWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            this.RemoveListener(source, handler);
        }

        /// <summary>
        /// Listens to collection changes of <paramref name="source"/> without the source keeping this view model alive.
        /// </summary>
        protected void AddWeakEventListener(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            if (source == null)
            {
                return;
            }

            var listener = new WeakEventListener(source, handler);
            NotifyCollectionChangedEventHandler forward = (sender, e) => listener.Deliver(sender, e);
            listener.Remove = () => source.CollectionChanged -= forward;
            source.CollectionChanged += forward;
            this._weakEventListeners.Add(listener);
        }

        /// <summary>
        /// Stops listening to collection changes of <paramref name="source"/> through <paramref name="handler"/>.
        /// </summary>
        protected void RemoveWeakEventListener(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            this.RemoveListener(source, handler);
        }

        private void RemoveListener(object source, Delegate handler)
        {
            WeakEventListener listener = this._weakEventListeners.FirstOrDefault(item => item.Matches(source, handler));
            if (listener != null)
            {
                listener.Remove();
                this._weakEventListeners.Remove(listener);
            }
        }

        /// <summary>
        /// One registration made by AddWeakEventListener. The source's event holds this object, and this object holds the
        /// handler's target only weakly, so the source does not keep the listening view model alive; once the target
        /// is collected, the next event unsubscribes the registration.
        /// </summary>
        private sealed class WeakEventListener
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public WeakEventListener(object source, Delegate handler)
            {
                this.Source = source;
                this._target = handler.Target == null ? null : new WeakReference(handler.Target);
                this._method = handler.Method;
            }

            public object Source { get; private set; }

            public Action Remove { get; set; }

            public bool Matches(object source, Delegate handler)
            {
                return ReferenceEquals(this.Source, source) && this._method == handler.Method && ReferenceEquals(this._target == null ? null : this._target.Target, handler.Target);
            }

            public void Deliver(object sender, EventArgs e)
            {
                object target = this._target == null ? null : this._target.Target;
                if (this._target != null && target == null)
                {
                    this.Remove();
                    return;
                }

                this._method.Invoke(target, new[] { sender, e });
            }
        }
    }
}

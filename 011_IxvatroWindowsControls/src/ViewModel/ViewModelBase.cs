using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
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

        private readonly List<Action> _weakEventListenerRemovals = new List<Action>();
        private bool _isSelected;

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
        /// Gets the 16 pixel icon of the item.
        /// </summary>
        [Browsable(false)]
        public virtual ImageSource Icon16
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the icon of the item.
        /// </summary>
        [Browsable(false)]
        public virtual ImageSource Icon
        {
            get { return this.Icon16; }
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
        /// Deletes the item. The base class stops listening to the objects it was listening to.
        /// </summary>
        /// <param name="confirm">Whether the user is asked first.</param>
        public virtual void Delete(bool confirm)
        {
            foreach (Action removal in this._weakEventListenerRemovals)
            {
                removal();
            }

            this._weakEventListenerRemovals.Clear();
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

            PropertyChangedEventManager.AddHandler(source, handler, string.Empty);
            this._weakEventListenerRemovals.Add(() => PropertyChangedEventManager.RemoveHandler(source, handler, string.Empty));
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

            CollectionChangedEventManager.AddHandler(source, handler);
            this._weakEventListenerRemovals.Add(() => CollectionChangedEventManager.RemoveHandler(source, handler));
        }
    }
}

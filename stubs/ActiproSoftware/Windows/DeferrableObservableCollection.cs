// Stand-in for ActiproSoftware.Windows.DeferrableObservableCollection<T> of the editor controls library, written from
// its callers in 011 (the file-system browsing data: drives and directories).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// An observable collection whose change notifications can be held back while many items change, and are then
    /// replaced by one reset notification.
    /// </summary>
    public class DeferrableObservableCollection<T> : ObservableCollection<T>
    {
        private int _deferLevel;
        private bool _changedWhileDeferred;

        /// <summary>
        /// Holds notifications back until the returned object is disposed.
        /// </summary>
        public IDisposable DeferNotifications()
        {
            _deferLevel++;
            return new Deferral(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_deferLevel > 0)
            {
                _changedWhileDeferred = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_deferLevel > 0)
            {
                _changedWhileDeferred = true;
                return;
            }

            base.OnPropertyChanged(e);
        }

        private void EndDeferral()
        {
            if (--_deferLevel == 0 && _changedWhileDeferred)
            {
                _changedWhileDeferred = false;
                base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private sealed class Deferral : IDisposable
        {
            private DeferrableObservableCollection<T> _owner;

            public Deferral(DeferrableObservableCollection<T> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner != null)
                {
                    _owner.EndDeferral();
                    _owner = null;
                }
            }
        }
    }
}

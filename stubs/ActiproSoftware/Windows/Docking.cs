// Stand-in for the docking windows of the editor controls library (ActiproSoftware.Windows.Controls.Docking), written
// from its callers in 011 (the dock site behaviours: first-in-first-out window order and the custom context menu).
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Hosts docking windows in a tab control. Registering a window raises WindowRegistered; right-clicking a window
    /// raises WindowContextMenu, whose handlers may supply the menu to show.
    /// </summary>
    public class DockSite : ContentControl
    {
        private readonly TabControl _tabControl = new TabControl();

        public DockSite()
        {
            Windows = new ObservableCollection<DockingWindow>();
            _tabControl.ItemsSource = Windows;
            Content = _tabControl;
        }

        public event EventHandler<DockingWindowEventArgs> WindowRegistered;

        public event EventHandler<DockingWindowContextMenuEventArgs> WindowContextMenu;

        /// <summary>
        /// Gets the registered windows, in tab order.
        /// </summary>
        public ObservableCollection<DockingWindow> Windows { get; private set; }

        /// <summary>
        /// Adds a window as the last tab and raises WindowRegistered.
        /// </summary>
        public void RegisterWindow(DockingWindow window)
        {
            window.DockSite = this;
            Windows.Add(window);
            window.MouseRightButtonUp += OnWindowMouseRightButtonUp;
            WindowRegistered?.Invoke(this, new DockingWindowEventArgs(window));
        }

        /// <summary>
        /// The document window showing <paramref name="item"/> (as its content or data context), or null.
        /// </summary>
        public DocumentWindow ContainerFromDocumentItem(object item)
        {
            return Windows.OfType<DocumentWindow>().FirstOrDefault(window => window.Content == item || window.DataContext == item);
        }

        private void OnWindowMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var args = new DockingWindowContextMenuEventArgs((DockingWindow)sender);
            WindowContextMenu?.Invoke(this, args);
            if (args.ContextMenu != null)
            {
                args.ContextMenu.PlacementTarget = (UIElement)sender;
                args.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A window hosted by a dock site.
    /// </summary>
    public class DockingWindow : TabItem
    {
        /// <summary>
        /// Gets the dock site the window is registered with.
        /// </summary>
        public DockSite DockSite { get; internal set; }

        /// <summary>
        /// Gets or sets whether the window was generated as the container of a bound item.
        /// </summary>
        public bool IsContainerForItem { get; set; }

        /// <summary>
        /// Moves the window to the first tab of its dock site.
        /// </summary>
        public void MoveToFirst()
        {
            if (DockSite != null)
            {
                int index = DockSite.Windows.IndexOf(this);
                if (index > 0)
                {
                    DockSite.Windows.Move(index, 0);
                }
            }
        }
    }

    /// <summary>
    /// A docking window that shows a document.
    /// </summary>
    public class DocumentWindow : DockingWindow
    {
    }

    /// <summary>
    /// A tool docking window.
    /// </summary>
    public class ToolWindow : DockingWindow
    {
    }

    public class DockingWindowEventArgs : EventArgs
    {
        public DockingWindowEventArgs(DockingWindow window)
        {
            Window = window;
        }

        public DockingWindow Window { get; private set; }
    }

    public class DockingWindowContextMenuEventArgs : DockingWindowEventArgs
    {
        public DockingWindowContextMenuEventArgs(DockingWindow window)
            : base(window)
        {
        }

        /// <summary>
        /// Gets or sets the context menu to show; null shows none.
        /// </summary>
        public ContextMenu ContextMenu { get; set; }
    }
}

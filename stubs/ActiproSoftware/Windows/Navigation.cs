// Stand-in for the breadcrumb of the editor controls library (ActiproSoftware.Windows.Controls.Navigation), written
// from its callers in 011 (FileSystemBreadcrumb and its behaviours, which convert between paths and item trails).
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Navigation
{
    /// <summary>
    /// What a ConvertItem handler is asked to produce.
    /// </summary>
    public enum BreadcrumbConvertItemTargetType
    {
        /// <summary>The path text of an item (or of the last item of a trail).</summary>
        Path,

        /// <summary>The trail of items from the root item to a path or item.</summary>
        Trail
    }

    public class BreadcrumbConvertItemEventArgs : EventArgs
    {
        public BreadcrumbConvertItemEventArgs(BreadcrumbConvertItemTargetType targetType, object rootItem)
        {
            TargetType = targetType;
            RootItem = rootItem;
        }

        public BreadcrumbConvertItemTargetType TargetType { get; private set; }

        public object RootItem { get; private set; }

        public object Item { get; set; }

        public IList Trail { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// Shows the trail of items leading to the selected path. Paths and trails are converted by the ConvertItem
    /// handlers.
    /// </summary>
    public class Breadcrumb : ItemsControl
    {
        public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register("RootItem", typeof(object), typeof(Breadcrumb), new FrameworkPropertyMetadata(null, OnSelectedPathChanged));
        public static readonly DependencyProperty SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(string), typeof(Breadcrumb), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedPathChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Breadcrumb), new FrameworkPropertyMetadata(null, OnSelectedItemChanged));

        private bool _updating;

        public Breadcrumb()
        {
            var panelFactory = new FrameworkElementFactory(typeof(StackPanel));
            panelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panelFactory);
        }

        public event EventHandler<BreadcrumbConvertItemEventArgs> ConvertItem;

        public object RootItem
        {
            get { return GetValue(RootItemProperty); }
            set { SetValue(RootItemProperty, value); }
        }

        public string SelectedPath
        {
            get { return (string)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnSelectedPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var breadcrumb = (Breadcrumb)d;
            if (breadcrumb._updating || breadcrumb.SelectedPath == null)
            {
                return;
            }

            var args = new BreadcrumbConvertItemEventArgs(BreadcrumbConvertItemTargetType.Trail, breadcrumb.RootItem) { Path = breadcrumb.SelectedPath };
            breadcrumb.ConvertItem?.Invoke(breadcrumb, args);
            if (args.Trail != null && args.Trail.Count > 0)
            {
                breadcrumb.ShowTrail(args.Trail);
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var breadcrumb = (Breadcrumb)d;
            if (breadcrumb._updating || e.NewValue == null)
            {
                return;
            }

            var args = new BreadcrumbConvertItemEventArgs(BreadcrumbConvertItemTargetType.Path, breadcrumb.RootItem) { Item = e.NewValue };
            breadcrumb.ConvertItem?.Invoke(breadcrumb, args);
            if (args.Path != null)
            {
                breadcrumb._updating = true;
                breadcrumb.SetCurrentValue(SelectedPathProperty, args.Path);
                breadcrumb._updating = false;
                breadcrumb.OnSelectedPathChangedByItem();
            }
        }

        private void OnSelectedPathChangedByItem()
        {
            var args = new BreadcrumbConvertItemEventArgs(BreadcrumbConvertItemTargetType.Trail, RootItem) { Item = SelectedItem };
            ConvertItem?.Invoke(this, args);
            if (args.Trail != null && args.Trail.Count > 0)
            {
                ShowTrail(args.Trail);
            }
        }

        private void ShowTrail(IList trail)
        {
            _updating = true;
            ItemsSource = trail;
            SetCurrentValue(SelectedItemProperty, trail[trail.Count - 1]);
            _updating = false;
        }
    }
}

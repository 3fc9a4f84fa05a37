/*
 * Attached IsEnabled property that lets the user zoom a FrameworkElement. Ctrl with the mouse
 * wheel raises or lowers the ZoomLevel attached value in steps of 0.1 within 0.1 to 4, and Ctrl
 * with a middle click resets it to 1. A value-changed watcher on ZoomLevel turns each new value
 * into a uniform ScaleTransform used as the element's LayoutTransform, but only when
 * ScaleWithZoomLevel is true on that element. Static commands expose the same increase, decrease
 * and reset steps, taking the element as parameter. Loaded and Unloaded add and drop the watcher
 * so it lives only while the element is loaded.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.Command;
using System.ComponentModel;
using System;

namespace Ixvatro.Windows.Controls.Behaviors.FrameworkElementBehaviors
{
    public static class ZoomBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ZoomBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = obj as FrameworkElement;
            if (frameworkElement == null)
                return;

            if (!(e.NewValue is bool))
                return;

            // The value-changed registration lasts until RemoveValueChanged is called with the
            // same element and handler, so it ends when the element is unloaded or IsEnabled is
            // set back to false, and is made again when the element is loaded.
            var descriptor = DependencyPropertyDescriptor.FromProperty(FrameworkElementAttachedProperties.ZoomLevelProperty, typeof(FrameworkElement));

            // Each handler is static and shared by all elements; the sender tells it which element
            // to act on.
            if ((bool)e.NewValue)
            {
                frameworkElement.PreviewMouseWheel += OnPreviewMouseWheel;
                frameworkElement.PreviewMouseDown += OnPreviewMouseDown;
                frameworkElement.Loaded += OnLoaded;
                frameworkElement.Unloaded += OnUnloaded;
                descriptor.AddValueChanged(frameworkElement, OnZoomLevelChanged);
                return;
            }

            frameworkElement.PreviewMouseWheel -= OnPreviewMouseWheel;
            frameworkElement.PreviewMouseDown -= OnPreviewMouseDown;
            frameworkElement.Loaded -= OnLoaded;
            frameworkElement.Unloaded -= OnUnloaded;
            descriptor.RemoveValueChanged(frameworkElement, OnZoomLevelChanged);
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(FrameworkElementAttachedProperties.ZoomLevelProperty, typeof(FrameworkElement));
            // Removing before adding keeps at most one registration per element, even though the
            // one made when IsEnabled turned true may still be active when Loaded first fires.
            descriptor.RemoveValueChanged(sender, OnZoomLevelChanged);
            descriptor.AddValueChanged(sender, OnZoomLevelChanged);
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(FrameworkElementAttachedProperties.ZoomLevelProperty, typeof(FrameworkElement));
            descriptor.RemoveValueChanged(sender, OnZoomLevelChanged);
        }

        private static void OnZoomLevelChanged(object sender, EventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            // With ScaleWithZoomLevel false, ZoomLevel still changes but the existing
            // LayoutTransform is left as it is.
            if (frameworkElement != null && FrameworkElementAttachedProperties.GetScaleWithZoomLevel(frameworkElement))
            {
                double scale = FrameworkElementAttachedProperties.GetZoomLevel(frameworkElement);
                // LayoutTransform is applied before layout, so a ZoomLevel of 1.5 makes the
                // element measure and arrange at 150 percent on both axes and its parent gives it
                // the larger space. Any LayoutTransform set elsewhere is replaced.
                frameworkElement.LayoutTransform = new ScaleTransform(scale, scale);
            }
        }

        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Either Ctrl key is accepted; without one the click passes through untouched.
            if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                return;

            if (e.ChangedButton == MouseButton.Middle && e.MiddleButton == MouseButtonState.Pressed)
            {
                if (sender is FrameworkElement)
                    OnResetZoomLevel(sender as FrameworkElement);
            }
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                return;

            var frameworkElement = sender as FrameworkElement;

            // Any positive Delta counts as one step up, and zero or negative as one step down,
            // whatever its size; a wheel Delta of 240 still changes the zoom by only 0.1.
            if (e.Delta > 0)
                OnIncreaseZoomLevel(frameworkElement);
            else
                OnDecreaseZoomLevel(frameworkElement);
        }

        #region IncreaseZoomLevel

        /// <summary>
        /// The command's execute delegate receives the element as a FrameworkElement parameter, and
        /// a null parameter makes the step do nothing.
        /// </summary>
        private static readonly ICommand _increaseZoomLevel = new DelegateCommand<FrameworkElement>(OnIncreaseZoomLevel);

        public static ICommand IncreaseZoomLevel
        {
            get { return _increaseZoomLevel; }
        }

        private static void OnIncreaseZoomLevel(FrameworkElement frameworkElement)
        {
            const double scale = 0.1;

            OnChangeZoomLevel(frameworkElement, scale);
        }

        #endregion

        #region DecreaseZoomLevel

        private static readonly ICommand _decreaseZoomLevel = new DelegateCommand<FrameworkElement>(OnDecreaseZoomLevel);

        public static ICommand DecreaseZoomLevel
        {
            get { return _decreaseZoomLevel; }
        }

        private static void OnDecreaseZoomLevel(FrameworkElement frameworkElement)
        {
            const double scale = -0.1;

            OnChangeZoomLevel(frameworkElement, scale);
        }

        #endregion

        #region ResetZoomLevel

        private static readonly ICommand _resetZoomLevel = new DelegateCommand<FrameworkElement>(OnResetZoomLevel);

        public static ICommand ResetZoomLevel
        {
            get { return _resetZoomLevel; }
        }

        /// <summary>
        /// Resetting sets 1.0 without going through the clamp; the value-changed watcher then
        /// applies a 1:1 scale if scaling is enabled.
        /// </summary>
        private static void OnResetZoomLevel(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
                return;

            FrameworkElementAttachedProperties.SetZoomLevel(frameworkElement, 1.0);
        }

        private static void OnChangeZoomLevel(FrameworkElement frameworkElement, double amount)
        {
            if (frameworkElement == null)
                return;

            // Clamping happens after adding: 3.95 + 0.1 = 4.05 becomes 4, and 0.15 - 0.1 = 0.05
            // becomes 0.1. A value already at a bound stays there.
            double newZoomLevel = FrameworkElementAttachedProperties.GetZoomLevel(frameworkElement) + amount;

            const double minScale = 0.1;
            const double maxScale = 4;

            if (newZoomLevel < minScale)
                newZoomLevel = minScale;

            if (newZoomLevel > maxScale)
                newZoomLevel = maxScale;

            FrameworkElementAttachedProperties.SetZoomLevel(frameworkElement, newZoomLevel);
        }

        #endregion
    }
}

/*
 * Attached IsEnabled property that hides a FrameworkElement's own rendering and shows a
 * HiddenVisibilityAdorner in its place. The adorner is built from the DataTemplate attached
 * through FrameworkElementAttachedProperties. Enabling makes the element transparent but visible
 * and adds the adorner; disabling removes every HiddenVisibilityAdorner on the element and clears
 * the local opacity. The adorner is added only if an AdornerLayer exists above the element at the
 * moment IsEnabled turns true.
 */
using System.Windows;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.Adorners;
using System.Windows.Documents;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Windows.Controls.Behaviors.FrameworkElementBehaviors
{
    public static class DisplayAdornerOverHiddenControlBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DisplayAdornerOverHiddenControlBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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

            if ((bool)e.NewValue)
            {
                // SetCurrentValue sets opacity to 0 without replacing an existing binding or value
                // source. Forcing Visible keeps the element laid out and hit-testable while it
                // draws nothing itself, so the adorner has an arranged element to cover.
                frameworkElement.SetCurrentValue(UIElement.OpacityProperty, 0.0);
                frameworkElement.Visibility = Visibility.Visible;
                AddAdorner(frameworkElement);
                return;
            }

            RemoveAdorner(frameworkElement);
            // ClearValue removes any local opacity, so the value falls back to style, inheritance
            // or the default of 1.
            frameworkElement.ClearValue(UIElement.OpacityProperty);
        }

        private static void AddAdorner(FrameworkElement frameworkElement)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            if (adornerLayer != null)
            {
                DataTemplate templateDataTemplate = FrameworkElementAttachedProperties.GetDataTemplate(frameworkElement);
                adornerLayer.Add(new HiddenVisibilityAdorner(frameworkElement, templateDataTemplate));
            }
        }

        private static void RemoveAdorner(FrameworkElement frameworkElement)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            if (adornerLayer != null)
            {
                var adorners = adornerLayer.GetAdorners(frameworkElement);
                if (adorners != null)
                {
                    // GetAdorners returns an array, and walking it from the end removes each
                    // HiddenVisibilityAdorner while leaving other adorners on the element in
                    // place.
                    for (int i = adorners.Length - 1; i >= 0; i--)
                    {
                        if (adorners[i] is HiddenVisibilityAdorner)
                            adornerLayer.Remove(adorners[i]);
                    }
                }
            }
        }
    }
}

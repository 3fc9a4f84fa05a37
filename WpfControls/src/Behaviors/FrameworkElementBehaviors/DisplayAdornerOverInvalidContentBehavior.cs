/*
 * Attached IsEnabled property that places a ValidationSeverityAdorner over a FrameworkElement. It
 * is configured by two more attached properties on the same element: a DataTemplate and a
 * PropertyName string. Both are read only when IsEnabled becomes true and are handed to the
 * adorner's constructor, so they must be set beforehand; later changes do not reach an existing
 * adorner. Setting IsEnabled to false removes one such adorner.
 */
using System.Windows;
using Ixvatro.Windows.Controls.AttachedProperties;
using System.Windows.Documents;
using System.Linq;
using Ixvatro.Windows.Controls.Adorners;

namespace Ixvatro.Windows.Controls.Behaviors.FrameworkElementBehaviors
{
    public static class DisplayAdornerOverInvalidContentBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DisplayAdornerOverInvalidContentBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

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
                AddAdorner(frameworkElement);
                return;
            }

            RemoveAdorner(frameworkElement);
        }

        /// <summary>
        /// Plain attached property with no change callback, so setting it alone neither adds nor
        /// refreshes an adorner.
        /// </summary>
        public static readonly DependencyProperty DataTemplateProperty = DependencyProperty.RegisterAttached("DataTemplate", typeof(DataTemplate), typeof(DisplayAdornerOverInvalidContentBehavior));

        public static void SetDataTemplate(UIElement uiElement, DataTemplate dataTemplate)
        {
            uiElement.SetValue(DataTemplateProperty, dataTemplate);
        }

        public static DataTemplate GetDataTemplate(UIElement uiElement)
        {
            return (DataTemplate)uiElement.GetValue(DataTemplateProperty);
        }

        /// <summary>
        /// Also has no callback; it is null when unset, and that null is passed to the adorner as
        /// is.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(DisplayAdornerOverInvalidContentBehavior));

        public static void SetPropertyName(UIElement uiElement, string propertyName)
        {
            uiElement.SetValue(PropertyNameProperty, propertyName);
        }

        public static string GetPropertyName(UIElement uiElement)
        {
            return (string)uiElement.GetValue(PropertyNameProperty);
        }

        private static void AddAdorner(FrameworkElement frameworkElement)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            // GetAdornerLayer returns null when no adorner decorator sits above the element, for
            // example before the element is in a window's visual tree. In that case no adorner is
            // added, and nothing here tries again later.
            if (adornerLayer != null)
            {
                DataTemplate templateDataTemplate = GetDataTemplate(frameworkElement);
                string propertyName = GetPropertyName(frameworkElement);
                adornerLayer.Add(new ValidationSeverityAdorner(frameworkElement, templateDataTemplate, propertyName));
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
                    // LastOrDefault picks the last ValidationSeverityAdorner in the layer's list
                    // for this element. All other adorners, including any other
                    // ValidationSeverityAdorner, stay.
                    var adorner = adorners.LastOrDefault(item => item is ValidationSeverityAdorner);
                    if (adorner != null)
                        adornerLayer.Remove(adorner);
                }
            }
        }
    }
}

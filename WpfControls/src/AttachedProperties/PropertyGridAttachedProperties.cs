/*
 * An attached IsReadOnly switch that forces PropertyGrid.IsReadOnlyProperty to true on the element
 * it is set on. It follows the same save-and-restore pattern as
 * DependencyObjectAttachedProperties.IsDisabled and uses that class's CachedBindingExpression
 * slot.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Data;
    using Ixvatro.Windows.Controls.PropertyGrid;

    public static class PropertyGridAttachedProperties
    {
        #region IsReadOnly attached DependencyProperty

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(PropertyGridAttachedProperties), new PropertyMetadata(false, OnIsReadOnlyChanged));

        /// <summary>
        /// The value must be a bool; the property is registered as bool, so SetValue throws for any
        /// other type even though the parameter is object.
        /// </summary>
        public static void SetIsReadOnly(DependencyObject element, object value)
        {
            element.SetValue(IsReadOnlyProperty, value);
        }

        public static object GetIsReadOnly(DependencyObject element)
        {
            return element.GetValue(IsReadOnlyProperty);
        }

        /// <summary>
        /// Setting true first saves any binding on PropertyGrid.IsReadOnlyProperty, then sets a
        /// local true, which replaces a one-way binding. Setting false clears the local value and,
        /// if a binding was saved, rebinds from its ParentBindingBase. The cache is shared with
        /// IsDisabled, so switching one of them to true overwrites the binding the other saved.
        /// </summary>
        private static void OnIsReadOnlyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool)
            {
                BindingExpressionBase bindingExpressionBase;

                if ((bool)e.NewValue)
                {
                    bindingExpressionBase = BindingOperations.GetBindingExpressionBase(element, PropertyGrid.IsReadOnlyProperty);
                    DependencyObjectAttachedProperties.SetCachedBindingExpression(element, bindingExpressionBase);
                    // PropertyGrid.IsReadOnlyProperty can be set on any DependencyObject, so the
                    // element does not have to be a PropertyGrid.
                    element.SetValue(PropertyGrid.IsReadOnlyProperty, true);
                    return;
                }

                element.ClearValue(PropertyGrid.IsReadOnlyProperty);
                bindingExpressionBase = DependencyObjectAttachedProperties.GetCachedBindingExpression(element);

                if (bindingExpressionBase != null)
                {
                    BindingOperations.SetBinding(element, PropertyGrid.IsReadOnlyProperty, bindingExpressionBase.ParentBindingBase);
                }
            }
        }

        #endregion
    }
}

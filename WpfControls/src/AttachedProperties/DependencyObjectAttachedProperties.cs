/*
 * Attached properties for any DependencyObject. The key one is IsDisabled: setting it true saves
 * the element's current IsEnabled binding into CachedBindingExpression and forces IsEnabled to
 * false. Setting it false clears that local value and rebinds IsEnabled from the saved binding.
 * PropertyGridAttachedProperties uses the same cache slot for its read-only switch, so both
 * features read and write one CachedBindingExpression per element. IsDisabledTag and
 * IsReadOnlyDataContext only store values.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Data;

    public static class DependencyObjectAttachedProperties
    {
        #region CachedBindingExpression attached DependencyProperty

        /// <summary>
        /// A single slot per element. Each true transition of IsDisabled, or of the property grid
        /// IsReadOnly, overwrites it. Nothing clears it after the binding is restored, so it keeps
        /// pointing at the last saved expression.
        /// </summary>
        public static readonly DependencyProperty CachedBindingExpressionProperty = DependencyProperty.RegisterAttached("CachedBindingExpression", typeof(BindingExpressionBase), typeof(DependencyObjectAttachedProperties));

        public static void SetCachedBindingExpression(DependencyObject element, BindingExpressionBase value)
        {
            element.SetValue(CachedBindingExpressionProperty, value);
        }

        public static BindingExpressionBase GetCachedBindingExpression(DependencyObject element)
        {
            return element.GetValue(CachedBindingExpressionProperty) as BindingExpressionBase;
        }

        #endregion

        #region IsDisabled attached DependencyProperty

        public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.RegisterAttached("IsDisabled", typeof(bool), typeof(DependencyObjectAttachedProperties), new PropertyMetadata(false, OnIsDisabledChanged));

        /// <summary>
        /// The parameter is object, but the property is registered as bool, so SetValue throws for
        /// any value that is not a bool.
        /// </summary>
        public static void SetIsDisabled(DependencyObject element, object value)
        {
            element.SetValue(IsDisabledProperty, value);
        }

        public static object GetIsDisabled(DependencyObject element)
        {
            return element.GetValue(IsDisabledProperty);
        }

        /// <summary>
        /// Runs only when the value actually changes. For example, setting true twice in a row does
        /// not capture the binding a second time. The order matters on the true path: the binding
        /// expression must be read before SetValue, because a local SetValue replaces a one-way
        /// binding and leaves nothing to capture.
        /// </summary>
        private static void OnIsDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool)
            {
                BindingExpressionBase bindingExpressionBase;

                if ((bool)e.NewValue)
                {
                    // Returns null if IsEnabled has no binding. In that case null is cached, and
                    // the later false path only clears the forced value.
                    bindingExpressionBase = BindingOperations.GetBindingExpressionBase(d, UIElement.IsEnabledProperty);
                    SetCachedBindingExpression(d, bindingExpressionBase);
                    d.SetValue(UIElement.IsEnabledProperty, false);
                    return;
                }

                // Removing the local false lets IsEnabled fall back to its style, inherited or
                // default value before any binding is reapplied.
                d.ClearValue(UIElement.IsEnabledProperty);
                bindingExpressionBase = GetCachedBindingExpression(d);

                if (bindingExpressionBase != null)
                {
                    // Reapplies the original Binding description, not the old expression object.
                    // WPF builds a new expression against the element's current data context.
                    BindingOperations.SetBinding(d, UIElement.IsEnabledProperty, bindingExpressionBase.ParentBindingBase);
                }
            }
        }

        #endregion

		#region IsDisabledTag attached DependencyProperty

        /// <summary>
        /// A plain bool with a default of false and no change callback. Unlike IsDisabled, setting
        /// it never touches IsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsDisabledTagProperty = DependencyProperty.RegisterAttached("IsDisabledTag", typeof(bool), typeof(DependencyObjectAttachedProperties), new PropertyMetadata(false));

        public static void SetIsDisabledTag(DependencyObject element, object value)
        {
            element.SetValue(IsDisabledTagProperty, value);
        }

        public static object GetIsDisabledTag(DependencyObject element)
        {
            return element.GetValue(IsDisabledTagProperty);
        }

        #endregion
		
		#region IsReadOnlyDataContext attached DependencyProperty

        /// <summary>
        /// Typed as object despite its name, so any value, including null, is stored as given.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyDataContextProperty = DependencyProperty.RegisterAttached("IsReadOnlyDataContext", typeof(object), typeof(DependencyObjectAttachedProperties));

        public static void SetIsReadOnlyDataContext(DependencyObject element, object value)
        {
            element.SetValue(IsReadOnlyDataContextProperty, value);
        }

        public static object GetIsReadOnlyDataContext(DependencyObject element)
        {
            return element.GetValue(IsReadOnlyDataContextProperty);
        }

        #endregion
    }
}

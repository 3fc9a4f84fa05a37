/*
 * Turns a Border-typed style on or off for any FrameworkElement through an attached IsEnabled
 * flag. Setting the flag to true builds a new Style with two data triggers and assigns it; setting
 * it to false sets the element's Style to null. Both triggers use the same multi-binding recipe,
 * built from the element's DataContext when that is a ValidationSeverityAdornerData. The recipe
 * feeds the adorned element's data context and one named property into a converter taken from
 * application resources. The trigger whose expected string matches the converter's result sets the
 * border brush to the error or the warning brush resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ixvatro.Windows.Controls.Adorners;

namespace Ixvatro.Windows.Controls.Behaviors.BorderBehaviors
{
    public static class CreateBorderValidationStyleBehavior
    {
        /// <summary>
        /// The default is false, so the callback first runs when the flag is set to true, and a
        /// later false removes the style again.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CreateBorderValidationStyleBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Style exists only on FrameworkElement, so any other target is ignored without error.
            if (obj is not FrameworkElement element)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // A fresh Style is built on every enable, so any style the element had before is
                // replaced, not merged, and disabling later sets null rather than restoring it.
                Style validationStyle = new(typeof(Border));

                // A binding yields one value and the two triggers compare it with different
                // strings, so at most one of them can match at a time.
                AddErrorTrigger(element, validationStyle);
                AddWarningTrigger(element, validationStyle);

                element.Style = validationStyle;
            }
            else
            {
                element.Style = null;
            }
        }

        private static void AddErrorTrigger(FrameworkElement frameworkElement, Style validationStyle)
        {
            // TryFindResource returns null rather than throwing when the key is absent from the
            // application's resources.
            object validationErrorBorderBrush = Application.Current.TryFindResource(@"ValidationErrorBorderBrush");
            Setter borderBrushSetter = new(Border.BorderBrushProperty, validationErrorBorderBrush);

            // Setup the data trigger
            DataTrigger dataTrigger = new()
            {
                Binding = CreateMultiBinding(frameworkElement),
                Value = Flow.FlowFramework.Severity.Error.ToString()
            };

            dataTrigger.Setters.Add(borderBrushSetter);

            validationStyle.Triggers.Add(dataTrigger);
        }

        private static void AddWarningTrigger(FrameworkElement frameworkElement, Style validationStyle)
        {
            // Same shape as AddErrorTrigger, but it looks up the warning brush resource and
            // matches the Warning member name.
            object validationErrorBorderBrush = Application.Current.TryFindResource(@"ValidationWarningBorderBrush");
            Setter borderBrushSetter = new(Border.BorderBrushProperty, validationErrorBorderBrush);

            // Setup the data trigger
            DataTrigger dataTrigger = new()
            {
                Binding = CreateMultiBinding(frameworkElement),
                Value = Flow.FlowFramework.Severity.Warning.ToString()
            };

            dataTrigger.Setters.Add(borderBrushSetter);

            validationStyle.Triggers.Add(dataTrigger);
        }

        /// <summary>
        /// Builds a separate MultiBinding for each trigger, because one binding instance is given
        /// to each DataTrigger.
        /// </summary>
        private static MultiBinding CreateMultiBinding(FrameworkElement frameworkElement)
        {
            // The DataContext is read only once, when the style is built, so assigning a new
            // DataContext later does not rebuild these bindings.
            ValidationSeverityAdornerData validationSeverityAdornerData = frameworkElement.DataContext as ValidationSeverityAdornerData;
            IMultiValueConverter objectToValidationSeverityConverter = Application.Current.TryFindResource(@"objectToValidationSeverityConverter") as IMultiValueConverter;

            // Setup the data binding
            MultiBinding multiBinding = new();

            // If either the adorner data or the converter is missing, the multi-binding is
            // returned with no converter and no child bindings.
            if (validationSeverityAdornerData != null && objectToValidationSeverityConverter != null)
            {
                multiBinding.Converter = objectToValidationSeverityConverter;
                // The property name is passed as the converter parameter, so the converter
                // receives both the object and the name of the property being checked.
                multiBinding.ConverterParameter = validationSeverityAdornerData.PropertyName;

                // Paths are resolved against the styled element's DataContext, which is the
                // adorner data, and lead through its AdornedElement to that element's own data
                // context. OneTime reads this object once.
                Binding dataContextBinding = new(@"AdornedElement.DataContext")
                {
                    Mode = BindingMode.OneTime
                };

                // For example, a PropertyName of "Name" gives the path
                // AdornedElement.DataContext.Name. OneWay makes the trigger re-evaluate whenever
                // that property raises a change notification.
                Binding severityBinding = new($@"AdornedElement.DataContext.{validationSeverityAdornerData.PropertyName}")
                {
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                // The order in which bindings are added fixes the order of the values the
                // converter receives: the data context object first, then the property value.
                multiBinding.Bindings.Add(dataContextBinding);
                multiBinding.Bindings.Add(severityBinding);
            }

            return multiBinding;
        }
    }
}

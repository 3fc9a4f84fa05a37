/*
 * Adds an attached IsEnabled property that makes an element run its own command when a mouse
 * button is released over it. Setting the property to true subscribes one shared static handler to
 * the element's MouseUp event, and setting it to false removes that handler. The handler acts only
 * when the element implements ICommandSource, as buttons do.
 */
namespace Ixvatro.Windows.Controls.LocalBehaviors
{
    using System.Windows;
    using System.Windows.Input;

    public static class ExecuteCommandOnMouseUpBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(ExecuteCommandOnMouseUpBehavior),
            new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Targets that are not UIElements are ignored, so the property has no effect when set on
        /// them.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var element = obj as UIElement;
            if (element == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                element.MouseUp += OnMouseUp;
            }
            else
            {
                element.MouseUp -= OnMouseUp;
            }
        }

        /// <summary>
        /// A routed command runs against the source's CommandTarget; any other command gets only
        /// the parameter. Either kind runs only when CanExecute returns true, and a null command
        /// does nothing.
        /// </summary>
        private static void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var source = sender as ICommandSource;
            if (source != null)
            {
                var command = source.Command as RoutedCommand;
                if (command != null)
                {
                    if (command.CanExecute(source.CommandParameter, source.CommandTarget))
                    {
                        command.Execute(source.CommandParameter, source.CommandTarget);
                    }
                }
                else if (source.Command != null && source.Command.CanExecute(source.CommandParameter))
                {
                    source.Command.Execute(source.CommandParameter);
                }
            }
        }
    }
}

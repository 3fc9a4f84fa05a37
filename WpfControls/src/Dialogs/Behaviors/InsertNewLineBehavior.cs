/*
 * An attached bool property that asks a ProcessOutputTextBox to insert a new line. The change
 * callback runs the box's InsertNewLine command on every change of value, from false to true and
 * from true to false alike. So each toggle adds one line, while assigning the value it already
 * holds adds none.
 */
namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    /// <summary>
    /// Insert New Line Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class InsertNewLineBehavior
    {
        /// <summary>
        /// InsertNewLine Property.
        /// </summary>
        public static readonly DependencyProperty InsertNewLineProperty =
            DependencyProperty.RegisterAttached("InsertNewLine", typeof(bool), typeof(InsertNewLineBehavior), new UIPropertyMetadata(false, OnInsertNewLine));

        public static void SetInsertNewLine(DependencyObject element, bool value)
        {
            element.SetValue(InsertNewLineProperty, value);
        }

        public static bool GetInsertNewLine(DependencyObject element)
        {
            return (bool)element.GetValue(InsertNewLineProperty);
        }

        /// <summary>
        /// The new value is not checked, so setting true and then false runs the command twice. Any
        /// element that is not a ProcessOutputTextBox is ignored.
        /// </summary>
        static void OnInsertNewLine(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ProcessOutputTextBox textbox)
                textbox.InsertNewLine.Execute(null);
        }
    }
}

namespace Ixvatro.Tests.WindowsControls
{
    using System;
    using System.Windows;

    /// <summary>
    /// Mono's DependencyObject stores values but does not call the property's change callback; on Mono the registered
    /// callback is called here the way WPF's SetValue calls it.
    /// </summary>
    internal static class DependencyPropertyHelper
    {
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public static void SetValue(DependencyObject target, DependencyProperty property, object value)
        {
            object oldValue = target.GetValue(property);
            target.SetValue(property, value);

            PropertyMetadata metadata = property.GetMetadata(target.GetType()) ?? property.DefaultMetadata;
            PropertyChangedCallback callback = metadata == null ? null : metadata.PropertyChangedCallback;
            if (IsMono && callback != null && !Equals(oldValue, value))
            {
                callback(target, new DependencyPropertyChangedEventArgs(property, oldValue, value));
            }
        }
    }
}

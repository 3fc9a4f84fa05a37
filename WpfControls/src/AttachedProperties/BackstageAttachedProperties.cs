/*
 * Registers five attached properties that any DependencyObject can carry: an int submenu width, an
 * optional header ImageSource, two switches for showing the submenu header image and text, and a
 * reversed-colour flag. Each property is a pair of static Get and Set wrappers around GetValue and
 * SetValue on the target. Values therefore live in the WPF property system of that object, not in
 * this class, and reading an element that never had a value set returns the registered default.
 */
using System.Windows;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class BackstageAttachedProperties
    {
        /// <summary>
        /// Unset elements read 300. The registered type is int, so WPF rejects a double or any
        /// other type passed to SetValue, which keeps the unboxing cast in GetSubmenuWidth valid.
        /// </summary>
        public static readonly DependencyProperty SubmenuWidthProperty = DependencyProperty.RegisterAttached("SubmenuWidth", typeof(int), typeof(BackstageAttachedProperties), new PropertyMetadata(300));

        public static void SetSubmenuWidth(DependencyObject tabItem, int obj)
        {
            tabItem.SetValue(SubmenuWidthProperty, obj);
        }

        public static int GetSubmenuWidth(DependencyObject tabItem)
        {
            return (int)tabItem.GetValue(SubmenuWidthProperty);
        }

        /// <summary>
        /// No metadata is given, so an unset value reads back as null, and callers of the getter
        /// must allow for that.
        /// </summary>
        public static readonly DependencyProperty SubmenuItemHeaderImageSourceProperty = DependencyProperty.RegisterAttached("SubmenuItemHeaderImageSource", typeof(ImageSource), typeof(BackstageAttachedProperties));

        public static void SetSubmenuItemHeaderImageSource(DependencyObject tabItem, ImageSource obj)
        {
            tabItem.SetValue(SubmenuItemHeaderImageSourceProperty, obj);
        }

        public static ImageSource GetSubmenuItemHeaderImageSource(DependencyObject tabItem)
        {
            return (ImageSource)tabItem.GetValue(SubmenuItemHeaderImageSourceProperty);
        }

        /// <summary>
        /// Both header switches default to true, so the image and text count as shown unless one is
        /// turned off explicitly.
        /// </summary>
        public static readonly DependencyProperty ShowSubmenuItemHeaderImageProperty = DependencyProperty.RegisterAttached("ShowSubmenuItemHeaderImage", typeof(bool), typeof(BackstageAttachedProperties), new PropertyMetadata(true));

        public static void SetShowSubmenuItemHeaderImage(DependencyObject tabItem, bool obj)
        {
            tabItem.SetValue(ShowSubmenuItemHeaderImageProperty, obj);
        }

        public static bool GetShowSubmenuItemHeaderImage(DependencyObject tabItem)
        {
            return (bool)tabItem.GetValue(ShowSubmenuItemHeaderImageProperty);
        }

        public static readonly DependencyProperty ShowSubmenuItemHeaderTextProperty = DependencyProperty.RegisterAttached("ShowSubmenuItemHeaderText", typeof(bool), typeof(BackstageAttachedProperties), new PropertyMetadata(true));

        public static void SetShowSubmenuItemHeaderText(DependencyObject tabItem, bool obj)
        {
            tabItem.SetValue(ShowSubmenuItemHeaderTextProperty, obj);
        }

        public static bool GetShowSubmenuItemHeaderText(DependencyObject tabItem)
        {
            return (bool)tabItem.GetValue(ShowSubmenuItemHeaderTextProperty);
        }

        public static readonly DependencyProperty IsReversedColorProperty = DependencyProperty.RegisterAttached("IsReversedColor", typeof(bool), typeof(BackstageAttachedProperties), new PropertyMetadata(false));

        public static void SetIsReversedColor(DependencyObject dependencyObject, bool obj)
        {
            dependencyObject.SetValue(IsReversedColorProperty, obj);
        }

        public static bool GetIsReversedColor(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(IsReversedColorProperty);
        }
    }
}

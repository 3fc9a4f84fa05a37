/*
 * A ContextMenu reference attached to a MenuItem. The default is null, and the property is
 * distinct from FrameworkElement.ContextMenu.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class MenuItemAttachedProperties
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached(
                "ContextMenu",
                typeof(ContextMenu),
                typeof(MenuItemAttachedProperties));

        /// <summary>
        /// Because the owner is MenuItemAttachedProperties, this writes a different property from
        /// menuItem.ContextMenu and does not change which menu the item itself opens.
        /// </summary>
        public static void SetContextMenu(MenuItem menuItem, ContextMenu value)
        {
            menuItem.SetValue(ContextMenuProperty, value);
        }

        public static ContextMenu GetContextMenu(MenuItem menuItem)
        {
            return (ContextMenu)menuItem.GetValue(ContextMenuProperty);
        }
    }
}

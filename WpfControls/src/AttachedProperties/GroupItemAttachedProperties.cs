/*
 * An attached IsSelected flag for GroupItem containers, which have no built-in selection state. It
 * defaults to false through UIPropertyMetadata, and no callback is registered, so setting it only
 * stores the value and notifies bindings and triggers.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Controls;

    public static class GroupItemAttachedProperties
    {
        #region IsSelected attached DependencyProperty

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(GroupItemAttachedProperties), new UIPropertyMetadata(false));

        public static void SetIsSelected(GroupItem groupItem, bool value)
        {
            groupItem.SetValue(IsSelectedProperty, value);
        }

        public static bool GetIsSelected(GroupItem groupItem)
        {
            return (bool)groupItem.GetValue(IsSelectedProperty);
        }

        #endregion
    }
}

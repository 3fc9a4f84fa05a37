/*
 * The ListBox counterparts of the DataGrid editable-object, editing-flag and default-context-menu
 * properties. They are registered under this class as owner, so each is a separate
 * DependencyProperty from its DataGrid namesake, and a value set through one class is not visible
 * through the other. No change callbacks are registered, so each only stores its value.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    public static class ListBoxAttachedProperties
	{
		#region EditableObject Attached DependencyProperty

        public static readonly DependencyProperty EditableObjectProperty = DependencyProperty.RegisterAttached("EditableObject", typeof(IEditableObject), typeof(ListBoxAttachedProperties));

        public static void SetEditableObject(ListBox listBox, IEditableObject obj)
		{
			listBox.SetValue(EditableObjectProperty, obj);
		}

        public static IEditableObject GetEditableObject(ListBox listBox)
		{
			return (IEditableObject)listBox.GetValue(EditableObjectProperty);
		}

        #endregion

		#region IsEditingObject Attached DependencyProperty

        /// <summary>
        /// Registered with no metadata, so the default for this bool is false.
        /// </summary>
        public static readonly DependencyProperty IsEditingObjectProperty = DependencyProperty.RegisterAttached("IsEditingObject", typeof(bool), typeof(ListBoxAttachedProperties));

        public static void SetIsEditingObject(ListBox listBox, bool value)
		{
			listBox.SetValue(IsEditingObjectProperty, value);
		}

        public static bool GetIsEditingObject(ListBox listBox)
		{
			return (bool)listBox.GetValue(IsEditingObjectProperty);
		}

        #endregion

		#region DefaultContextMenu Attached DependencyProperty

        /// <summary>
        /// A separate slot from ListBox.ContextMenu; storing a menu here does not show it on
        /// right-click by itself. The default is null.
        /// </summary>
        public static readonly DependencyProperty DefaultContextMenuProperty = DependencyProperty.RegisterAttached("DefaultContextMenu", typeof(ContextMenu), typeof(ListBoxAttachedProperties));

        public static void SetDefaultContextMenu(ListBox element, ContextMenu value)
        {
            element.SetValue(DefaultContextMenuProperty, value);
        }

        public static ContextMenu GetDefaultContextMenu(ListBox element)
        {
            return (ContextMenu)element.GetValue(DefaultContextMenuProperty);
        }

        #endregion
	}
}

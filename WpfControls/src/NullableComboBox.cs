using System.Windows.Controls;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// A combo box whose selection can be cleared: its template's inner combo box lists a NullPlaceholder, and picking
    /// it sets SelectedItem to null (see RaiseSelectionChangedEventOnSelectionChangedBehavior).
    /// </summary>
    public class NullableComboBox : ComboBox
    {
    }

    /// <summary>
    /// The entry that stands for "no selection" in a NullableComboBox.
    /// </summary>
    public sealed class NullPlaceholder
    {
        public override string ToString()
        {
            return string.Empty;
        }
    }
}

using System.Windows.Input;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Commands that edit, commit, cancel or delete the selected item of a list, grid or tree.
    /// </summary>
    public static class TransactionCommands
    {
        public static readonly RoutedUICommand Edit = new RoutedUICommand("Edit", "Edit", typeof(TransactionCommands));
        public static readonly RoutedUICommand Commit = new RoutedUICommand("Commit", "Commit", typeof(TransactionCommands));
        public static readonly RoutedUICommand Cancel = new RoutedUICommand("Cancel", "Cancel", typeof(TransactionCommands));
        public static readonly RoutedUICommand Delete = new RoutedUICommand("Delete", "Delete", typeof(TransactionCommands));
    }
}

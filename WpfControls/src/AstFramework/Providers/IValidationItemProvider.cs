/*
 * Exposes a live collection of validation items along with separate error, warning and message
 * counts.
 */
using System.Collections.ObjectModel;
using Ixvatro.Windows.Controls.AstFramework.ViewModels;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    public interface IValidationItemProvider
    {
        ObservableCollection<ValidationItemViewModel> ValidationItems { get; }

        int ErrorCount { get; }

        int WarningCount { get; }

        int MessageCount { get; }
    }
}

/*
 * Navigation target that accepts a framework item, a view model or a validation item.
 */
using Ixvatro.Windows.Controls.AstFramework.ViewModels;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    public interface INavigationProvider
    {
        void Navigate(IFrameworkItem frameworkItem);
        void Navigate(ViewModelBase viewModelBase);
        void Navigate(ValidationItemViewModel validationItemViewModel);
    }
}

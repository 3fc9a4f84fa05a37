/*
 * Gives settings a group type in the view-model tree, relying wholly on GroupViewModelBase
 * behaviour.
 */
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Settings
{
    public class SettingGroupViewModel : GroupViewModelBase
    {
        public SettingGroupViewModel(ViewModelBase parent)
            : base(parent)
        {
        }
    }
}

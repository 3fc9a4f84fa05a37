/*
 * Labelled group node in a logical tree with a lazily loaded 16-pixel icon. The icon comes from an
 * application resource key given at construction.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.LogicalView
{
    public class NamedPlaceholderViewModelGroup : GroupViewModelBase
    {
        private readonly string _icon16ResourceKey;
        private ImageSource _icon16;

        public NamedPlaceholderViewModelGroup(string name, ViewModelBase treeParent, string icon16ResourceKey)
            : base(treeParent)
        {
            Name = name;
            _icon16ResourceKey = icon16ResourceKey;
        }

        [Browsable(false)]
        public ImageSource Icon16
        {
            // The resource is looked up on the first read and cached after that.
            get { return _icon16 ?? (_icon16 = Application.Current.FindResource(_icon16ResourceKey) as ImageSource); }
        }
    }
}

/*
 * Wraps a Biml named node as a tree item that shows the node's name and an icon. The node is kept
 * in Proxy, so a selected item can be mapped back to the node it stands for.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.Languages.Biml;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.Dialogs.ImportPackages
{
    public class NamedPlaceholderProxyViewModel : NamedPlaceholderViewModel
    {
        private AstNamedNode _proxy;
        private readonly string _iconResourceKey;
        private ImageSource _icon16;

        public AstNamedNode Proxy
        {
            get { return _proxy; }
            set
            {
                if (_proxy != value)
                {
                    _proxy = value;
                    OnPropertyChanged("Proxy");
                }
            }
        }

        public NamedPlaceholderProxyViewModel(string name, AstNamedNode proxy, ViewModelBase treeParent, string iconResourceKey)
            : base(name, treeParent)
        {
            _iconResourceKey = iconResourceKey;

            // Set through the field rather than the property, so construction raises no change
            // notification.
            _proxy = proxy;
        }

        [Browsable(false)]
        public new ImageSource Icon16
        {
            // The first read looks up the resource and caches it. If the resource is not an
            // ImageSource, null is not cached and each read looks it up again.
            get { return _icon16 ?? (_icon16 = Application.Current.FindResource(_iconResourceKey) as ImageSource); }
        }
    }
}

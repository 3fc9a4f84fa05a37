/*
 * Tree node that holds only a name and its parent, serving as a named item in a tree.
 */
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Utility.Naming;

namespace Ixvatro.BimlStudio.ViewModels
{
    public class NamedPlaceholderViewModel : ViewModelBase, INamedObject
    {
        public NamedPlaceholderViewModel(string name, ViewModelBase treeParent)
            : base(treeParent)
        {
            Name = name;
        }

        /// <summary>
        /// Hidden from property browsing; the name still serves as the node's name.
        /// </summary>
        [Browsable(false)]
        public string Name { get; set; }
    }
}

using System.ComponentModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// A ViewModel representing a Biml element - <see cref="AstAdfWebActivityKeyValueNode"/>.
    /// </summary>
    public class AstAdfWebActivityKeyValueViewModel : AstNodeViewModel
    {
        public AstAdfWebActivityKeyValueViewModel(AstAdfWebActivityKeyValueNode astAdfWebActivityKeyValueNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfWebActivityKeyValueNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfWebActivityKeyValueNode, logicalParent);
        }

        /// <summary>
        /// Allows safe creation of view models through a static constructor. Never call the constructors
        /// directly from other view models, always use the map.
        /// </summary>
        public static AstAdfWebActivityKeyValueViewModel CreateViewModel(AstAdfWebActivityKeyValueNode astAdfWebActivityKeyValueNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfWebActivityKeyValueNode.PropertyChangeNotificationTarget != null)
                return (AstAdfWebActivityKeyValueViewModel)astAdfWebActivityKeyValueNode.PropertyChangeNotificationTarget;

            return new AstAdfWebActivityKeyValueViewModel(astAdfWebActivityKeyValueNode, logicalParent, treeParent);
        }

        private void InitializeViewModel(AstAdfWebActivityKeyValueNode astAdfWebActivityKeyValueNode, ViewModelBase logicalParent)
        {
            AstAdfWebActivityKeyValueNode = astAdfWebActivityKeyValueNode;
        }

        /// <summary>
        /// The <see cref="AstAdfWebActivityKeyValueNode"/> associated with this <see cref="AstAdfWebActivityKeyValueViewModel"/>.
        /// </summary>
        [Browsable(false)]
        public AstAdfWebActivityKeyValueNode AstAdfWebActivityKeyValueNode { get; private set; }
    }
}

/*
 * Wraps a Magneto linked service node for the designer, exposing its Host for editing in a
 * property grid. CreateViewModel returns the view model already attached to the node as its
 * PropertyChangeNotificationTarget when there is one, and otherwise constructs a new one. The
 * constructor runs the base constructor with the node first, then stores the typed node that Host
 * reads and writes. A change to Host therefore lands straight on the model node, with no separate
 * state in the view model. The icon is fetched from application resources once and shared across
 * instances.
 */
using Ixvatro.Languages.Biml.DataFactory;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// ViewModel class for Adf MagnetoLinkedService
    /// </summary>
    public class AstAdfMagnetoLinkedServiceViewModel : AstAdfAccessTokenRetailLinkedServiceBaseViewModel
    {
        #region std

        #region fields
        /// <summary>
        /// Shared cache for the icon, filled lazily by Icon16.
        /// </summary>
        private static ImageSource _icon16;

        #endregion fields

        #region constructors
        public AstAdfMagnetoLinkedServiceViewModel( AstAdfMagnetoLinkedServiceNode astAdfMagnetoLinkedServiceNode,
            ViewModelBase logicalParent,
            ViewModelBase treeParent )
            : base( astAdfMagnetoLinkedServiceNode, logicalParent, treeParent )
        {
            // Runs after the base constructor, so the typed node property is only set once base
            // initialisation has finished.
            InitializeViewModel( astAdfMagnetoLinkedServiceNode, logicalParent );
        }

        public static AstAdfMagnetoLinkedServiceViewModel CreateViewModel( AstAdfMagnetoLinkedServiceNode astAdfMagnetoLinkedServiceNode,
            ViewModelBase logicalParent,
            ViewModelBase treeParent )
        {
            // A non-null target is taken to be this view model type; the cast throws
            // InvalidCastException if it is not.
            if (astAdfMagnetoLinkedServiceNode.PropertyChangeNotificationTarget != null)
                return (AstAdfMagnetoLinkedServiceViewModel)astAdfMagnetoLinkedServiceNode.PropertyChangeNotificationTarget;

            return new AstAdfMagnetoLinkedServiceViewModel( astAdfMagnetoLinkedServiceNode, logicalParent, treeParent );
        }

        void InitializeViewModel(
            AstAdfMagnetoLinkedServiceNode astAdfMagnetoLinkedServiceNode,
            ViewModelBase logicalParent )
        {
            AstAdfMagnetoLinkedServiceNode = astAdfMagnetoLinkedServiceNode;
        }

        #endregion constructors

        #region properties

        [Browsable( false )]
        public AstAdfMagnetoLinkedServiceNode AstAdfMagnetoLinkedServiceNode { get; private set; }

        #region Host

        [Category( "Required" )]
        [Description( "Specifies the desired Magneto instance url." )]
        [Browsable( true )]
        [DisplayName( "Host" )]
        public string Host
        {
            // Pass-through to the node: whatever the grid shows or writes is the node's own Host
            // value.
            get { return AstAdfMagnetoLinkedServiceNode.Host; }
            set { AstAdfMagnetoLinkedServiceNode.Host = value; }
        }

        #endregion Host

        #endregion properties

        #region methods

        #region icons

        [Browsable( false )]
        public override ImageSource Icon16
        {
            // FindResource throws if the key is missing; a found resource that is not an
            // ImageSource leaves the cache null, so the lookup repeats.
            get { return _icon16 ?? (_icon16 = Application.Current.FindResource( "icon16_AstAdfMagnetoLinkedServiceNode" ) as ImageSource); }
        }
        #endregion icons

        #endregion methods

        #endregion std
    }
}

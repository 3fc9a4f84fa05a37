/*
 * Wraps a Magneto source node so its Dataset reference can be edited in a property grid.
 * CreateViewModel hands back the view model already registered on the node as its
 * PropertyChangeNotificationTarget, and constructs a new one only when the node has none. After
 * the base constructor runs, the typed node is stored, and Dataset reads and writes the node
 * through it, so the node remains the only holder of the value.
 */
using Ixvatro.Languages.Biml.DataFactory;
using System.Windows;
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
	/// <summary>
	/// ViewModel class for an AST Magneto AdfSource
	/// </summary>
	public class AstAdfMagnetoSourceViewModel : AstAdfQueryableSourceBaseViewModel
	{
		#region std

		#region constructors
		public AstAdfMagnetoSourceViewModel( AstAdfMagnetoSourceNode astAdfMagnetoSourceNode,
			ViewModelBase logicalParent,
			ViewModelBase treeParent )
			: base( astAdfMagnetoSourceNode, logicalParent, treeParent )
		{
			InitializeViewModel( astAdfMagnetoSourceNode, logicalParent );
		}

		public static AstAdfMagnetoSourceViewModel CreateViewModel( AstAdfMagnetoSourceNode astAdfMagnetoSourceNode,
			ViewModelBase logicalParent,
			ViewModelBase treeParent )
		{
			// Reusing the attached target keeps one view model per node; the cast throws if that
			// target is of another type.
			if ( astAdfMagnetoSourceNode.PropertyChangeNotificationTarget != null )
				return (AstAdfMagnetoSourceViewModel)astAdfMagnetoSourceNode.PropertyChangeNotificationTarget;

			return new AstAdfMagnetoSourceViewModel( astAdfMagnetoSourceNode, logicalParent, treeParent );
		}

		void InitializeViewModel(
			AstAdfMagnetoSourceNode astAdfMagnetoSourceNode,
			ViewModelBase logicalParent )
		{
			AstAdfMagnetoSourceNode = astAdfMagnetoSourceNode;
		}

		#endregion constructors

		#region properties

		[Browsable( false )]
		public AstAdfMagnetoSourceNode AstAdfMagnetoSourceNode { get; private set; }

		#region Dataset

		[Category( "Required" )]
		[Description( "Specifies a reference to the Magneto dataset that will supply the data." )]
		[Browsable( true )]
		[DisplayName( "Dataset" )]
		public AstAdfMagnetoDatasetNode Dataset
		{
			// Hidden from the grid itself, the typed node property backs this visible Dataset
			// entry under the Required category.
			get { return AstAdfMagnetoSourceNode.Dataset; }
			set { AstAdfMagnetoSourceNode.Dataset = value; }
		}

		#endregion Dataset

		#endregion properties

		#endregion std
	}
}

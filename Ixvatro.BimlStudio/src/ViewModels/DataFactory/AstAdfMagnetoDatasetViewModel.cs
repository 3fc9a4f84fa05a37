/*
 * Wraps a Magneto dataset node from the Biml data factory model so it can be shown in a tree and
 * edited in a property grid. Callers get instances through CreateViewModel, which reuses a view
 * model already attached to the node as its PropertyChangeNotificationTarget and builds a new one
 * only when none is attached. The constructor passes the node to the base class and then keeps a
 * typed reference to it. The Linked Service property reads and writes through that reference, so
 * the view model holds no copy of the value.
 */
using System.Windows;
using System.Windows.Media;

using Ixvatro.Languages.Biml.DataFactory;
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
	/// <summary>
	/// ViewModel class for Adf MagnetoDataset
	/// </summary>
	public class AstAdfMagnetoDatasetViewModel : AstAdfRelationalDatasetBaseViewModel
	{
		#region std

		#region fields
		/// <summary>
		/// Static, so one icon is cached for every instance of this type rather than one per view
		/// model.
		/// </summary>
		private static ImageSource _icon16;

		#endregion fields

		#region constructors
		public AstAdfMagnetoDatasetViewModel( AstAdfMagnetoDatasetNode astAdfMagnetoDatasetNode,
			ViewModelBase logicalParent,
			ViewModelBase treeParent )
			: base( astAdfMagnetoDatasetNode, logicalParent, treeParent )
		{
			InitializeViewModel( astAdfMagnetoDatasetNode, logicalParent );
		}

		public static AstAdfMagnetoDatasetViewModel CreateViewModel( AstAdfMagnetoDatasetNode astAdfMagnetoDatasetNode,
			ViewModelBase logicalParent,
			ViewModelBase treeParent )
		{
			// Returning the attached target keeps a single view model per node; the cast throws if
			// that target is of another type.
			if ( astAdfMagnetoDatasetNode.PropertyChangeNotificationTarget != null )
				return (AstAdfMagnetoDatasetViewModel)astAdfMagnetoDatasetNode.PropertyChangeNotificationTarget;

			return new AstAdfMagnetoDatasetViewModel( astAdfMagnetoDatasetNode, logicalParent, treeParent );
		}

		void InitializeViewModel(
			AstAdfMagnetoDatasetNode astAdfMagnetoDatasetNode,
			ViewModelBase logicalParent )
		{
			AstAdfMagnetoDatasetNode = astAdfMagnetoDatasetNode;
		}

		#endregion constructors

		#region properties

		[Browsable( false )]
		public AstAdfMagnetoDatasetNode AstAdfMagnetoDatasetNode { get; private set; }

		#region LinkedService

		[Category( "Required" )]
		[Description( "Specifies a reference to the Magneto linked service that will supply the data." )]
		[Browsable( true )]
		[DisplayName( "Linked Service" )]
		public AstAdfMagnetoLinkedServiceNode LinkedService
		{
			get { return AstAdfMagnetoDatasetNode.LinkedService; }
			set { AstAdfMagnetoDatasetNode.LinkedService = value; }
		}

		#endregion LinkedService

		#endregion properties

		#region methods

		#region icons

		[Browsable( false )]
		public override ImageSource Icon16
		{
			// Loaded on first access; if the resource is not an ImageSource, `as` yields null and
			// the lookup runs again on the next call.
			get { return _icon16 ?? (_icon16 = Application.Current.FindResource( "icon16_AstAdfMagnetoDatasetNode" ) as ImageSource); }
		}

		#endregion icons

		#endregion methods

		#endregion std
	}
}

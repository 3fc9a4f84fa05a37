/*
 * Wraps a Snowflake legacy linked service node as a view model for the property grid and tree. The
 * connection string and password pass straight through to the node. The two key vault secret
 * references are held as child view models. These are rebuilt whenever the node reports a
 * ConnectionStringKVS or PasswordKVS change, and built once at construction. CreateViewModel
 * reuses the object already set as the node's PropertyChangeNotificationTarget instead of making a
 * second view model.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfSnowflakeLegacyLinkedServiceViewModel : AstAdfSnowflakeLinkedServiceBaseViewModel
    {
		public AstAdfSnowflakeLegacyLinkedServiceViewModel(AstAdfSnowflakeLegacyLinkedServiceNode astAdfSnowflakeLegacyLinkedServiceNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base (astAdfSnowflakeLegacyLinkedServiceNode, logicalParent, treeParent)
        {
			// Runs after the base constructor. The node property below stays null until this call
			// sets it.
			InitializeViewModel(astAdfSnowflakeLegacyLinkedServiceNode, logicalParent);
		}
		
		/// <summary>
		/// Returns the view model already attached to the node so that each node keeps one view
		/// model. The cast throws InvalidCastException if that target is of another type.
		/// </summary>
		public static AstAdfSnowflakeLegacyLinkedServiceViewModel CreateViewModel(AstAdfSnowflakeLegacyLinkedServiceNode astAdfSnowflakeLegacyLinkedServiceNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
			if (astAdfSnowflakeLegacyLinkedServiceNode.PropertyChangeNotificationTarget != null)
			{
				return (AstAdfSnowflakeLegacyLinkedServiceViewModel)astAdfSnowflakeLegacyLinkedServiceNode.PropertyChangeNotificationTarget;
			}
			
			return new AstAdfSnowflakeLegacyLinkedServiceViewModel(astAdfSnowflakeLegacyLinkedServiceNode, logicalParent, treeParent);
		}

        public override void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two secret references hold a cached child view model that must be rebuilt.
            // Every other name, such as ConnectionString, needs no local work. All events,
            // including these two, still reach the base class.
            switch (e.PropertyName)
            {
                case "ConnectionStringKVS":
                    OnConnectionStringKVSChanged();
                    break;
                case "PasswordKVS":
                    OnPasswordKVSChanged();
                    break;
            }

            base.NotifySingletonPropertyChanged(sender, e);
        }
		
		protected void OnConnectionStringKVSChanged()
        {
			// A node with no secret clears the child view model, so no stale secret stays visible.
			// The private setter raises PropertyChanged only when the reference actually changes.
			if (AstAdfSnowflakeLegacyLinkedServiceNode.ConnectionStringKVS == null)
			{
				ConnectionStringKVS = null;
				return;
			}
			
			// This view model serves as both the logical and the tree parent of the secret view
			// model.
			ConnectionStringKVS = AstAdfKeyVaultSecretViewModel.CreateViewModel(AstAdfSnowflakeLegacyLinkedServiceNode.ConnectionStringKVS, this, this);
		}
		
		protected void OnPasswordKVSChanged()
        {
			if (AstAdfSnowflakeLegacyLinkedServiceNode.PasswordKVS == null)
			{
				PasswordKVS = null;
				return;
			}
			
			PasswordKVS = AstAdfKeyVaultSecretViewModel.CreateViewModel(AstAdfSnowflakeLegacyLinkedServiceNode.PasswordKVS, this, this);
		}
		private void InitializeViewModel(AstAdfSnowflakeLegacyLinkedServiceNode astAdfSnowflakeLegacyLinkedServiceNode, ViewModelBase logicalParent)
		{
			// Must come before the two calls below. Both dereference this property and would throw
			// NullReferenceException if it were still null.
			AstAdfSnowflakeLegacyLinkedServiceNode = astAdfSnowflakeLegacyLinkedServiceNode;
			OnConnectionStringKVSChanged();
			OnPasswordKVSChanged();
		}
        /// <summary>
        /// Hidden from the grid because it is the wrapped model itself, not an editable value.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
		public AstAdfSnowflakeLegacyLinkedServiceNode AstAdfSnowflakeLegacyLinkedServiceNode
        {
            get;
            private set;
        }
		/// <summary> Specifies the connection string that contains information necessary to connect to the linked service. </summary>
		[System.ComponentModel.Category("Optional")]
		[System.ComponentModel.Description("Specifies the connection string that contains information necessary to connect to the linked service.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Connection String")]
		public string ConnectionString
		{
			get
			{
				// Holds no local copy, so each read reflects the node's current value. The setter
				// writes directly to the node and raises nothing here.
				return AstAdfSnowflakeLegacyLinkedServiceNode.ConnectionString;
			}
			set
			{
				AstAdfSnowflakeLegacyLinkedServiceNode.ConnectionString = value;
			}
		}

		private AstAdfKeyVaultSecretViewModel _connectionStringKVS;
		/// <summary> Specifies the key vault secret that references the connectionstring value. Must either supply this or the ConnectionString property. </summary>
		[System.ComponentModel.Category("Optional")]
		[System.ComponentModel.Description("Specifies the key vault secret that references the connectionstring value. Must either supply this or the ConnectionString property.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DisplayName("Connection String KVS")]
		public AstAdfKeyVaultSecretViewModel ConnectionStringKVS
		{
			get
			{
				return _connectionStringKVS;
			}
			private set
			{
				// Compares references, so assigning the same child view model again raises no
				// duplicate notification. That happens when CreateViewModel returns the instance
				// already attached to the secret node.
				if (_connectionStringKVS != value)
				{
					_connectionStringKVS = value;
					OnPropertyChanged("ConnectionStringKVS");
				}
			}
		}
		/// <summary> Specifies the password that the linked service will use connect to the server. </summary>
		[System.ComponentModel.Category("Optional")]
		[System.ComponentModel.Description("Specifies the password that the linked service will use connect to the server.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Password")]
		public string Password
		{
			get
			{
				// Like ConnectionString, reads and writes go straight to the node.
				return AstAdfSnowflakeLegacyLinkedServiceNode.Password;
			}
			set
			{
				AstAdfSnowflakeLegacyLinkedServiceNode.Password = value;
			}
		}

		private AstAdfKeyVaultSecretViewModel _passwordKVS;
		/// <summary> Specifies a Key vault secret node that contains the password to connect to the linked service. </summary>
		[System.ComponentModel.Category("Optional")]
		[System.ComponentModel.Description("Specifies a Key vault secret node that contains the password to connect to the linked service.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DisplayName("Password KVS")]
		public AstAdfKeyVaultSecretViewModel PasswordKVS
		{
			get
			{
				return _passwordKVS;
			}
			private set
			{
				if (_passwordKVS != value)
				{
					_passwordKVS = value;
					OnPropertyChanged("PasswordKVS");
				}
			}
		}

		/// <summary>
		/// Static, so one icon is shared by every instance of this view model.
		/// </summary>
		private static ImageSource _icon16;
        [System.ComponentModel.Browsable(false)]
		public override ImageSource Icon16 
		{
			get
			{
				// Resolved lazily on the first get. FindResource throws if the key is missing. The
				// `as` cast yields null for a non-ImageSource resource, which makes the lookup
				// repeat on every later get.
				if (_icon16 == null)
				{
					_icon16 = global::System.Windows.Application.Current.FindResource("icon16_AstAdfSnowflakeLegacyLinkedServiceNode") as ImageSource;
				}

				return _icon16;
			}
		}
    }
}

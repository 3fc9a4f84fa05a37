/*
 * Code-behind for a dialog that edits the BimlFlex and BimlCatalog connection strings and starts
 * database configuration. Five popups open when the pointer enters their target, and each enter
 * handler closes the other four so the tooltips do not stack. Leaving a target closes its own
 * popup. Both connection builder buttons share one click handler, which branches on the button's
 * Name and opens a ConnectionStringConfigurationDialog seeded with the current text box value. On
 * OK it writes the built string back and runs the matching update button's command. The configure
 * handler passes the request on to the injected provider.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Ixvatro.Windows.Controls.Biml.BimlFlexUtility.Controls;
using Ixvatro.Windows.Controls.Biml.BimlFlexUtility.Interfaces;
using Ixvatro.Windows.Controls.Biml.BimlFlexUtility.ViewModels;
using Ixvatro.Windows.Controls.Biml.Dialogs;
using Ixvatro.Windows.Controls.Dialogs;

namespace Ixvatro.Windows.Controls.Biml.Dialogs
{
	/// <summary>
	/// Interaction logic for UpgradeAssets.xaml
	/// </summary>
	public partial class UpgradeAssets : ModernDialog
	{
		/// <summary>
		/// Set only in the constructor and may be null, in which case ConfigureBimlFlexDatabases
		/// does nothing.
		/// </summary>
		private readonly IBimlFlexDatabaseConfigurationProvider _bimlFlexDatabaseConfigurationProvider;

		#region ToolTips

		private void CatalogTooltip_OnMouseLeave(object sender, MouseEventArgs e)
		{
			this.catalogToolTip.IsOpen = false;
		}

		private void CatalogTooltip_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.catalogToolTip.IsOpen = true;
			this.flexTooltip.IsOpen = false;
			this.catalogInfoToolTip.IsOpen = false;
			this.flexInfoTooltip.IsOpen = false;
			this.onlineBundleTypeToolTip.IsOpen = false;
		}

		private void FlexTooltip_OnMouseLeave(object sender, MouseEventArgs e)
		{
			this.flexTooltip.IsOpen = false;
		}

		private void FlexTooltip_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.flexTooltip.IsOpen = true;
			this.catalogToolTip.IsOpen = false;
			this.catalogInfoToolTip.IsOpen = false;
			this.flexInfoTooltip.IsOpen = false;
			this.onlineBundleTypeToolTip.IsOpen = false;
		}

		private void CatalogInfoTooltip_OnMouseLeave(object sender, MouseEventArgs e)
		{
			this.catalogInfoToolTip.IsOpen = false;
		}

		private void CatalogInfoTooltip_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.catalogInfoToolTip.IsOpen = true;
			this.catalogToolTip.IsOpen = false;
			this.flexTooltip.IsOpen = false;
			this.flexInfoTooltip.IsOpen = false;
			this.onlineBundleTypeToolTip.IsOpen = false;
		}

		private void FlexInfoTooltip_OnMouseLeave(object sender, MouseEventArgs e)
		{
			this.flexInfoTooltip.IsOpen = false;
		}

		private void FlexInfoTooltip_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.flexInfoTooltip.IsOpen = true;
			this.catalogToolTip.IsOpen = false;
			this.flexTooltip.IsOpen = false;
			this.catalogInfoToolTip.IsOpen = false;
			this.onlineBundleTypeToolTip.IsOpen = false;
		}

		private void OnlineBundleTypeToolTip_OnMouseLeave(object sender, MouseEventArgs e)
		{
			this.onlineBundleTypeToolTip.IsOpen = false;
		}

		private void OnlineBundleTypeToolTip_OnMouseEnter(object sender, MouseEventArgs e)
		{
			this.onlineBundleTypeToolTip.IsOpen = true;
			this.flexInfoTooltip.IsOpen = false;
			this.catalogToolTip.IsOpen = false;
			this.flexTooltip.IsOpen = false;
			this.catalogInfoToolTip.IsOpen = false;
		}

		#endregion

		public UpgradeAssets(IBimlFlexDatabaseConfigurationProvider bimlFlexDatabaseConfigurationProvider)
		{
			this._bimlFlexDatabaseConfigurationProvider = bimlFlexDatabaseConfigurationProvider;

			// Creates the named controls from the XAML, such as the popups and connection string
			// text boxes, that every handler below reads or sets.
			this.InitializeComponent();
		}

		private void ConfigureConnectionStringButton_Click(object sender, RoutedEventArgs e)
		{
			// A sender that is not a Button, or a Button whose Name matches neither branch, is
			// ignored.
			var btn = sender as Button;
			if(btn != null)
			{
				// These strings must match x:Name values in the XAML; if a button is renamed
				// there, its click silently does nothing.
				if(btn.Name == "flexConnectionBuilder")
				{
					var connectionStringConfigurationDialogWindow = new ConnectionStringConfigurationDialog();

					// Seeding the view model with the current text makes the dialog open on the
					// existing connection string, not a blank one.
					var vm = new ConnectionBuilderViewModel(this.bimlFlexConnectionString.Text);

					connectionStringConfigurationDialogWindow.DataContext = vm;

					var dgResults = connectionStringConfigurationDialogWindow.ShowDialog();
					// ShowDialog returns bool?, so comparing to true treats both false and null as
					// cancel and leaves the text unchanged.
					if(dgResults == true)
					{
						this.bimlFlexConnectionString.Text = vm.ConnectionString;
						// Runs the update command directly so the new string is applied without a
						// second click; ?. skips it when no command is bound.
						this.flexUpdateBtn.Command?.Execute(null);
					}
				}
				else if(btn.Name == "catalogConnectionBuilder")
				{
					var connectionStringConfigurationDialogWindow = new ConnectionStringConfigurationDialog();

					var vm = new ConnectionBuilderViewModel(this.bimlCatalogConnectionString.Text);

					connectionStringConfigurationDialogWindow.DataContext = vm;
					// Unlike the BimlFlex branch, this one sets the two authentication radio
					// buttons from vm.IsSqlAuth before the dialog is shown.
					connectionStringConfigurationDialogWindow.rbUseSqlAuth.IsChecked = vm.IsSqlAuth;
					connectionStringConfigurationDialogWindow.rbUseWindowsAuth.IsChecked = !vm.IsSqlAuth;

					var dgResults = connectionStringConfigurationDialogWindow.ShowDialog();
					if(dgResults == true)
					{
						this.bimlCatalogConnectionString.Text = vm.ConnectionString;
						this.catalogUpdateBtn.Command?.Execute(null);
					}
				}
			}
		}

		private void ConfigureBimlFlexDatabases(object sender, RoutedEventArgs e)
		{
			// Without a provider the click has no effect.
			if(this._bimlFlexDatabaseConfigurationProvider != null)
			{
				this._bimlFlexDatabaseConfigurationProvider.ConfigureBimlFlexDatabases();
			}
		}
	}
}

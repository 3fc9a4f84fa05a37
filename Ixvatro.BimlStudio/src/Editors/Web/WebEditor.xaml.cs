/*
 * Puts a browser control from a shared factory into this editor's grid, and gives the browser's
 * event listener host to any view model set as its data context. The constructor gets the listener
 * host and its browser, subscribes to data context changes, builds the XAML, and then adds the
 * control to mainGrid. A BrowseBack binding on the control marks the command handled without
 * navigating.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ixvatro.BimlStudio.ViewModels.Documentation;
using Ixvatro.WebComponentHost.Server;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;

namespace Ixvatro.BimlStudio.Editors.Web
{
    /// <summary>
    /// Interaction logic for WebEditor.xaml
    /// </summary>
    public partial class WebEditor
    {
        private readonly WpfBrowserHost _browserHost;
        private readonly EventListenerHost _eventListenerHost;

        public WebEditor()
        {
            this._eventListenerHost = BrowserHostFactory.Instance.GetEventListenerHost();
            // The cast throws if the listener host's browser is not a WpfBrowserHost.
            this._browserHost = (WpfBrowserHost)this._eventListenerHost.Browser;

            this.DataContextChanged += this.OnDataContextChanged;

            this.InitializeComponent();

            // mainGrid exists only after InitializeComponent, so this step must follow it.
            this.mainGrid.Children.Add(this._browserHost.BrowserControl);

            CommandBinding backCommandBinding = new CommandBinding(NavigationCommands.BrowseBack, this.ExecuteBrowseBack, this.CanExecutedBrowseBack);
            this._browserHost.BrowserControl.CommandBindings.Add(backCommandBinding);
        }        

        private void CanExecutedBrowseBack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.ContinueRouting = false;
            e.Handled = true;
        }

        private void ExecuteBrowseBack(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

#region DataContextChange Event
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that does not implement the interface, null included, is ignored.
            var newViewModel = this.DataContext as IWebBrowserUserInterfaceViewModel;   
         
            if (newViewModel != null)
            {
                newViewModel.InitializeForWebBrowser(this._eventListenerHost);
            }
        }
#endregion
    }
}

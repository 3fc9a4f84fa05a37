/*
 * View models implement this to receive an editor's event listener host and to send a browser its
 * initial data.
 */
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;

namespace Ixvatro.BimlStudio.ViewModels.Documentation
{
    public interface IWebBrowserUserInterfaceViewModel
    {
        void InitializeForWebBrowser(EventListenerHost webBrowser);

        void SetupWebBrowserInitialData(IBrowserHost webBrowser);
    }
}

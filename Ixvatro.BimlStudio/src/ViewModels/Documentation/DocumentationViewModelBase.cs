/*
 * Base class for documentation pages shown in a web browser. It holds a Name and a Json string,
 * and each raises property-changed only when its value actually changes. The editor title is built
 * from Name plus a dirty marker. IsDirty is false unless a derived class overrides it.
 * InitializeForWebBrowser is an empty hook, and live sync setup is not supported.
 */
using System;
using System.ComponentModel;
using Ixvatro.BimlStudio.Visualization;
using Ixvatro.BimlStudio.Visualization.Styling;
using Ixvatro.WebComponentHost.Server.InterfaceModels;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.Documentation
{
    public abstract class DocumentationViewModelBase : ViewModelBase, IWebBrowserUserInterfaceViewModel
    {
        private string _name;
        private string _json;
        protected DocumentationViewModelBase(ViewModelBase treeParent)
            : base(treeParent)
        {     
        }

        [Browsable(false)]
        public virtual string EditorTitle
        {
            get
            {
                // For example, "Schema Preview" becomes "Schema Preview*" when IsDirty is true.
                return Name + (IsDirty ? "*" : string.Empty);
            }
        }

        [Browsable(false)]
        public virtual bool IsDirty
        {
            get
            {
                return false;
            }
        }   
     
        [Browsable(false)]
        public string Name
        {
            get { return _name; }
            set
            {
                // Setting the same value again raises no PropertyChanged.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(@"Name");
                }
            }
        }

        [Browsable(false)]
        public string Json
        {
            get { return _json; }
            set
            {
                if (_json != value)
                {
                    _json = value;
                    OnPropertyChanged(@"Json");
                }
            }
        }

        public virtual void InitializeForWebBrowser(EventListenerHost webBrowser)
        {            
        }

        public void SetupWebBrowserInitialData(IBrowserHost webBrowser)
        {
            // Always throws. The method is not virtual, so derived classes cannot override it.
            throw new NotSupportedException("This viewmodel does not support live sync.");
        }
    }
}

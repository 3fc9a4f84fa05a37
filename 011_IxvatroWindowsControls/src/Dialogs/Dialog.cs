using System.ComponentModel;
using System.Windows;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Base window for these dialogs; it sets the owner at construction.
    /// </summary>
    public class Dialog : Window, INotifyPropertyChanged
    {
        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Event Handlers

        #region Constructor(s)

        public Dialog()
		{
            WpfHelper.SafeSetWindowOwner(this);
            // Only this overload centres on the owner. The other keeps the WPF default placement
            // of Manual.
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        public Dialog(Window ownerWindow)
        {
            WpfHelper.SafeSetWindowOwner(this, ownerWindow);
		}
		
        #endregion // Constructor(s)

        #region Methods

        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // Methods
    }
}

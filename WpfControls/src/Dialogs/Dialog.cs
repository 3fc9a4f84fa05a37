/*
 * Base window for the library's dialogs. It adds two dependency properties that dialog styles read
 * for the header and the button area, and a PropertyChanged event that subclasses raise through
 * OnPropertyChanged for their plain properties. The parameterless constructor hands the window to
 * WpfHelper.SafeSetWindowOwner and centres it on its owner. The overload passes an explicit owner
 * and leaves the startup location at its default.
 */
using System.ComponentModel;
using System.Windows;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public class Dialog : Window, INotifyPropertyChanged
    {
        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Event Handlers

        #region Constructor(s)

        public Dialog()
		{
            WpfHelper.SafeSetWindowOwner(this);
            // CenterOwner only places the window relative to an Owner, so it relies on the call
            // above having set one.
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        public Dialog(Window ownerWindow)
        {
            WpfHelper.SafeSetWindowOwner(this, ownerWindow);
		}
		
        #endregion // Constructor(s)

        #region Dependency Properties

        /// <summary>
        /// The heading the dialog style shows above the content.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(Dialog));

        /// <summary>
        /// The height the dialog style gives the button area at the bottom.
        /// </summary>
        public static readonly DependencyProperty ButtonAreaHeightProperty = DependencyProperty.Register("ButtonAreaHeight", typeof(double), typeof(Dialog), new PropertyMetadata(double.NaN));

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        /// <summary>
        /// Defaults to NaN, which a Height binding treats as Auto, so the button area sizes to its
        /// content until a value is set.
        /// </summary>
        public double ButtonAreaHeight
        {
            get { return (double)GetValue(ButtonAreaHeightProperty); }
            set { SetValue(ButtonAreaHeightProperty, value); }
        }

        #endregion // Dependency Properties

        #region Methods

        /// <summary>
        /// Lets subclasses notify bindings about plain CLR properties. Dependency properties notify
        /// on their own and need no call here.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // Methods
    }
}

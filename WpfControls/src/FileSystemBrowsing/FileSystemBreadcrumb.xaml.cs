using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing 
{
    /// <summary>
    /// Interaction logic for FileSystemBreadcrumb.xaml
    /// </summary>    
    public partial class FileSystemBreadcrumb : UserControl
    {
        #region Fields

        /// <summary>
        /// Identifies the <see cref="Path"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register(
                "Path",
                typeof(string),
                typeof(FileSystemBreadcrumb),
                new FrameworkPropertyMetadata(null, OnPathChanged)
        );
        #endregion

        ///<summary>
        /// Initializes a new instance of the <see cref="FileSystemBreadcrumb"/> class.
        ///</summary>
        public FileSystemBreadcrumb()
        {
            // MyComputer is a plain property with no change notification. It is set before
            // InitializeComponent so the bindings created there find it.
            this.MyComputer = new MyComputerData();
            InitializeComponent();
        }
        #region Public Properties

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        public string Path
        {
            get { return (string) this.GetValue(PathProperty); }
            set { this.SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <value>The root folder.</value>
        public MyComputerData MyComputer
        {
            get;
            private set;
        }
        #endregion
        #region Private Methods
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            FileSystemBreadcrumb curObject = o as FileSystemBreadcrumb;

            if( curObject != null ) {
                // SetCurrentValue keeps any binding on SelectedPath.
                // SetPathOnBreadcrumbPathChangedBehavior copies the value back to Path, and the
                // echo stops because the callbacks run only on a real change.
                curObject.breadcrumb.SetCurrentValue(ActiproSoftware.Windows.Controls.Navigation.Breadcrumb.SelectedPathProperty, curObject.Path);    
            }
        }

        #endregion
    }
}

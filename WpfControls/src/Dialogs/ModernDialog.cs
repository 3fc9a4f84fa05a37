/*
 * A base dialog that applies the "ModernDialogStyle" resource in both constructors. The style is
 * looked up in the application's resources, or in OverrideOwnerWindow's resources when no WPF
 * Application object exists. Once loaded, the dialog finds the PART_Title element in its content
 * template and lets the user drag the window by it. ShowCloseButton and TitleImage are dependency
 * properties for that template to bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public class ModernDialog : Dialog
    {
        /// <summary>
        /// This static is shared by every ModernDialog and is read only when Application.Current is
        /// null; if both are null, no style is applied.
        /// </summary>
        public static Window OverrideOwnerWindow { get; set; }

        public ModernDialog()
        {
            // Application resources take priority. FindResource throws when the key is missing
            // instead of returning null.
            if (Application.Current != null)
                Style = (Style)Application.Current.FindResource("ModernDialogStyle");
            else if (null != OverrideOwnerWindow)
            {
                Style = (Style)OverrideOwnerWindow.FindResource("ModernDialogStyle");
            }
            Loaded += OnLoaded;
        }

        public ModernDialog(Window ownerWindow)
            : base(ownerWindow)
        {
            if (Application.Current != null)
                Style = (Style)Application.Current.FindResource("ModernDialogStyle");
            else if (null != OverrideOwnerWindow)
            {
                Style = (Style)OverrideOwnerWindow.FindResource("ModernDialogStyle");
            }
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Set on Loaded; it stays null if the template has no PART_Title.
        /// </summary>
        private FrameworkElement _title;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The template part is looked up relative to the first ContentPresenter in the visual
            // tree. FindName returns null when the part is absent, and then no drag handler is
            // attached.
            ContentPresenter templatedParent = WpfHelper.GetVisualChild<ContentPresenter>(this);
            _title = (FrameworkElement) ContentTemplate.FindName("PART_Title", templatedParent);

            if (null != _title)
            {
                _title.MouseLeftButtonDown += Title_MouseLeftButtonDown;
            }
        }

        private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is pressed, and running inside the
            // MouseLeftButtonDown handler meets that requirement.
            DragMove();
        }

        #region Dependency Properties

        /// <summary>
        /// ShowCloseButton defaults to true; ModernConfirmationDialog's Show helpers set it per
        /// dialog type.
        /// </summary>
        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(ModernDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty TitleImageProperty = DependencyProperty.Register("TitleImage", typeof(ImageSource), typeof(ModernDialog));

        #endregion

        #region Public Methods

        #region Accessor methods
        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public ImageSource TitleImage
        {
            get { return (ImageSource)GetValue(TitleImageProperty); }
            set { SetValue(TitleImageProperty, value); }
        }
        #endregion

        #endregion

    }
}

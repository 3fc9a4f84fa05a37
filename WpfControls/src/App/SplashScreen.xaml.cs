/*
 * Code-behind for a splash window that shows an image and two lines of status text. ImageUri,
 * Status and SubStatus are dependency properties, so the window's XAML can bind to them and picks
 * up new status text as the caller sets it during startup.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Ixvatro.Windows.Controls.Messages;

namespace Ixvatro.Windows.Controls.App
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public static readonly DependencyProperty ImageUriProperty = DependencyProperty.Register("ImageUri", typeof(Uri), typeof(SplashScreen));
        public Uri ImageUri
        {
            get { return (Uri)GetValue(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(SplashScreen));
        public string Status
        {
            get { return (string)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public static readonly DependencyProperty SubStatusProperty = DependencyProperty.Register("SubStatus", typeof(string), typeof(SplashScreen));
        public string SubStatus
        {
            get { return (string)GetValue(SubStatusProperty); }
            set { SetValue(SubStatusProperty, value); }
        }

        public SplashScreen(Uri imageUri)
        {
            // A null argument leaves ImageUri at its registered default rather than storing null
            // as a local value.
            if (imageUri != null)
            {
                ImageUri = imageUri;
            }

            // ImageUri is assigned before the XAML is loaded, so bindings set up by
            // InitializeComponent already see it.
            InitializeComponent();
        }
    }
}

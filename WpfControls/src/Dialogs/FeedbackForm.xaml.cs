/*
 * Feedback window whose bindings all resolve against the form itself, because it makes itself its
 * DataContext before loading its XAML. Most inputs are dependency properties. Three read-only
 * values are computed from them: two titles from ProductName, and a page address built from
 * FeedbackPageUri plus a query string of the license key and source product. The setters of the
 * inputs these values depend on raise PropertyChanged for the computed names, so bindings to them
 * refresh.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Utility.Http;
using Ixvatro.Windows.Controls.Command;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public partial class FeedbackForm : Window, INotifyPropertyChanged
    {
        #region Constructor(s)

        public FeedbackForm()
        {
            // Set before InitializeComponent so that bindings created while the XAML loads already
            // find the form as their source.
            DataContext = this;
#pragma warning disable WPF0041
            InitializeComponent();
#pragma warning restore WPF0041
        }

        #endregion // Constructor(s)

        #region Target Property Definitions

        public static readonly DependencyProperty FeedbackPageUriProperty =
            DependencyProperty.Register(nameof(FeedbackPageUri), typeof(string), typeof(FeedbackForm), new PropertyMetadata("http://www.feedback.example"));

        public static readonly DependencyProperty FeedbackServiceUriProperty =
            DependencyProperty.Register(nameof(FeedbackServiceUri), typeof(string), typeof(FeedbackForm), new PropertyMetadata("http://www.feedback.example"));

        public static readonly DependencyProperty FeedbackTextProperty =
            DependencyProperty.Register(nameof(FeedbackText), typeof(string), typeof(FeedbackForm));

        public static readonly DependencyProperty LicenseKeyProperty =
            DependencyProperty.Register(nameof(LicenseKey), typeof(string), typeof(FeedbackForm));

        public static readonly DependencyProperty NotSubmittedProperty =
            DependencyProperty.Register(nameof(NotSubmitted), typeof(bool), typeof(FeedbackForm));

        public static readonly DependencyProperty ProductNameProperty =
            DependencyProperty.Register(nameof(ProductName), typeof(string), typeof(FeedbackForm));

        public static readonly DependencyProperty SourceProductProperty =
            DependencyProperty.Register(nameof(SourceProduct), typeof(string), typeof(FeedbackForm));

        public static readonly DependencyProperty TextBlurbProperty =
            DependencyProperty.Register(nameof(TextBlurb), typeof(string), typeof(FeedbackForm));

        #endregion // Target Property Definitions

        #region Properties

        public string FeedbackPageUri
        {
            get { return (string)GetValue(FeedbackPageUriProperty); }
            set { SetValue(FeedbackPageUriProperty, value); }
        }

        public string FeedbackServiceUri
        {
            get { return (string)GetValue(FeedbackServiceUriProperty); }
            set { SetValue(FeedbackServiceUriProperty, value); }
        }

        public string FeedbackText
        {
            get { return (string)GetValue(FeedbackTextProperty); }
            set { SetValue(FeedbackTextProperty, value); }
        }
        /// <summary>
        /// Assigning through this setter also refreshes FirewallPageUri. WPF bindings and styles
        /// write through SetValue directly, so they skip that notification.
        /// </summary>
        public string LicenseKey
        {
            get { return (string)GetValue(LicenseKeyProperty); }
            set { SetValue(LicenseKeyProperty, value); OnPropertyChanged("FirewallPageUri"); }
        }

        public bool NotSubmitted
        {
            get { return (bool)GetValue(NotSubmittedProperty); }
            set { SetValue(NotSubmittedProperty, value); }
        }

        /// <summary>
        /// Both titles are formatted from this value, so the setter raises a change for each of
        /// them.
        /// </summary>
        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); OnPropertyChanged("WindowTitle"); OnPropertyChanged("FeedbackTitle"); }
        }

        public string SourceProduct
        {
            get { return (string)GetValue(SourceProductProperty); }
            set { SetValue(SourceProductProperty, value); OnPropertyChanged("FirewallPageUri"); }
        }

        public string TextBlurb
        {
            get { return (string)GetValue(TextBlurbProperty); }
            set { SetValue(TextBlurbProperty, value); }
        }

        #endregion // Properties

        #region Read-Only Properties

        /// <summary>
        /// Formatted on every read. A null ProductName formats as empty, so "X" gives "X Feedback:"
        /// and null gives " Feedback:".
        /// </summary>
        public string FeedbackTitle { get { return string.Format("{0} Feedback:", ProductName); } }

        /// <summary>
        /// Rebuilt on every read from FeedbackPageUri followed by the query string that
        /// HttpPostRequest.ToQueryString produces for option, licenseKey and source. The Uri
        /// constructor throws UriFormatException unless the combined text forms a valid absolute
        /// address, so FeedbackPageUri must hold one.
        /// </summary>
        public Uri FirewallPageUri
        {
            get
            {
                NameValueCollection nameValueCollection = new NameValueCollection();
                nameValueCollection.Add("option", "com_accountmanager");
                nameValueCollection.Add("licenseKey", LicenseKey);
                nameValueCollection.Add("source", SourceProduct);

                return new Uri(FeedbackPageUri + HttpPostRequest.ToQueryString(nameValueCollection));
            }
        }

        public string WindowTitle { get { return string.Format("{0} Feedback Request Form", ProductName); } }

        #endregion // Read-Only Properties

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used by the setters above to announce the computed read-only properties, which have no
        /// dependency property of their own to notify for them.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // Event Handlers
    }
}

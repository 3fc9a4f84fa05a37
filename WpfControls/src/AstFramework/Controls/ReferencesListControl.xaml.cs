/*
 * Code-behind for a user control that lists references. It declares three dependency properties,
 * SelectedItem, NavigationProvider and NameProvider, that the control's XAML or its host can bind,
 * and does nothing beyond loading its XAML. None of the properties is given a default, so each
 * starts as null until a binding or caller sets it.
 */
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.AstFramework.Providers;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Providers;

namespace Ixvatro.Windows.Controls.AstFramework.Controls
{
    /// <summary>
    /// Interaction logic for ReferencesListControl.xaml
    /// </summary>
    public partial class ReferencesListControl : UserControl
    {
        /// <summary>
        /// Typed as object, so any item can be bound here without a cast.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(ReferencesListControl));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The field name differs from the registered name; bindings and XAML use the registered
        /// name "NavigationProvider", matching the wrapper property below.
        /// </summary>
        public static readonly DependencyProperty AstFrameworkNavigatorProperty = DependencyProperty.Register("NavigationProvider", typeof(INavigationProvider), typeof(ReferencesListControl));

        public INavigationProvider NavigationProvider
        {
            get { return (INavigationProvider)GetValue(AstFrameworkNavigatorProperty); }
            set { SetValue(AstFrameworkNavigatorProperty, value); }
        }

        public static readonly DependencyProperty NameProviderProperty = DependencyProperty.Register("NameProvider", typeof(INameProvider), typeof(ReferencesListControl));

        public INameProvider NameProvider
        {
            get { return (INameProvider)GetValue(NameProviderProperty); }
            set { SetValue(NameProviderProperty, value); }
        }

        public ReferencesListControl()
        {
            InitializeComponent();
        }
    }
}

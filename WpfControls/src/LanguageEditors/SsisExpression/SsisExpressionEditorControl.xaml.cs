/*
 * Hosts an SSIS expression editor whose controls come from the paired XAML, and exposes two
 * dependency properties for binding: the edited Expression text and a SingleLineOnly flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.LLParser;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Addons.DotNet.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Windows.Controls.WindowsShell;

namespace Ixvatro.Windows.Controls.LanguageEditors.SsisExpression
{
    public partial class SsisExpressionEditorControl : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so SingleLineOnly defaults to false and binds one-way
        /// unless the binding itself asks for two-way.
        /// </summary>
        public static readonly DependencyProperty SingleLineOnlyProperty = DependencyProperty.Register("SingleLineOnly", typeof(bool), typeof(SsisExpressionEditorControl));
        public bool SingleLineOnly
        {
            get { return (bool)GetValue(SingleLineOnlyProperty); }
            set { SetValue(SingleLineOnlyProperty, value); }
        }


        /// <summary>
        /// Expression defaults to null and binds two-way by default, so edits flow back to a bound
        /// source without setting the binding mode.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register("Expression", typeof(string), typeof(SsisExpressionEditorControl), new FrameworkPropertyMetadata { DefaultValue = null, BindsTwoWayByDefault = true});
        public string Expression
        {
            get { return (string)GetValue(ExpressionProperty); }
            set { SetValue(ExpressionProperty, value); }
        }
        #endregion
        
        public SsisExpressionEditorControl()
        {
            this.InitializeComponent();
        }
    }
}

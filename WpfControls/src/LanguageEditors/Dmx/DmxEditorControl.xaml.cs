/*
 * Hosts a DMX language editor whose controls are loaded from the paired XAML, and exposes the
 * edited text as the bindable Expression dependency property.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.LLParser;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Windows.Controls.WindowsShell;

namespace Ixvatro.Windows.Controls.LanguageEditors.Dmx
{
    public partial class DmxEditorControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Expression defaults to null and binds two-way by default, so a plain binding in markup
        /// writes the user's edits back to its source without specifying Mode.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register("Expression", typeof(string), typeof(DmxEditorControl), new FrameworkPropertyMetadata { DefaultValue = null, BindsTwoWayByDefault = true });
        public string Expression
        {
            get { return (string)GetValue(ExpressionProperty); }
            set { SetValue(ExpressionProperty, value); }
        }
        #endregion
        
        public DmxEditorControl()
        {
            this.InitializeComponent();
        }
    }
}

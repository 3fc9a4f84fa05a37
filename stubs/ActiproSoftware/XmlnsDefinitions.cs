// Stand-in for the XAML namespace mappings of the editor controls library that 011's XAML names
// (http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor and .../navigation).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/navigation", "ActiproSoftware.Windows.Controls.Navigation")]

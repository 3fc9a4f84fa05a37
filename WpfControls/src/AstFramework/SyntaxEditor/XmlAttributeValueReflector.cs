/*
 * Delegate that maps an input string to an ICustomAttributeProvider.
 */
using ActiproSoftware.Text.Reflection.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public delegate System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePathDelegate(string input);
}

/*
 * Lets an implementer refresh its root item from the given IntelliPrompt enhancer.
 */
using ActiproSoftware.Text;
using Ixvatro.Windows.Controls.AstFramework.Providers;
using Ixvatro.Flow.FlowFramework.Model.Directives;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public interface IRootItemUpdateable
    {
        void UpdateRootItem(IIntellipromptEnhancer intellipromptEnhancer);
    }
}

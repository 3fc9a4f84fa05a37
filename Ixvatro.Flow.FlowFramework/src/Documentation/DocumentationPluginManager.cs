/*
 * A documentation plugin manager with only an empty constructor and no state.
 */
namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public class DocumentationPluginManager
    {
        public DocumentationPluginManager()
        {
        }
    }
}

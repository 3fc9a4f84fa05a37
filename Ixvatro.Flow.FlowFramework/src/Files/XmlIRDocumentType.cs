/*
 * Lists the kinds of XML IR document, from Source through Configuration.
 */
namespace Ixvatro.Flow.FlowFramework.Files
{
    public enum XmlIRDocumentType
    {
        Source,
        Include,
        Template,
        Exclude,
        Model, Diagram, Xaml, Configuration
    }
}

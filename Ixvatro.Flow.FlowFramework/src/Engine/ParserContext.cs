using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// What one parse step needs: the element being read, the item it is read into, the owning file,
    /// the references still to bind, and the language's settings.
    /// </summary>
    public class ParserContext
    {
        public XElement XElement { get; private set; }

        public IFrameworkItem FrameworkItem { get; private set; }

        public BimlFile BimlFile { get; private set; }

        public UnboundReferences UnboundReferences { get; private set; }

        public LanguageSettings LanguageSettings { get; private set; }

        public bool DisableXObjectRebinding { get; private set; }

        public object ContextParameter { get; private set; }

        public ParserContext(XElement xElement, IFrameworkItem frameworkItem, BimlFile bimlFile, UnboundReferences unboundReferences, LanguageSettings languageSettings, bool disableXObjectRebinding, object contextParameter)
        {
            XElement = xElement;
            FrameworkItem = frameworkItem;
            BimlFile = bimlFile;
            UnboundReferences = unboundReferences;
            LanguageSettings = languageSettings;
            DisableXObjectRebinding = disableXObjectRebinding;
            ContextParameter = contextParameter;
        }

        /// <summary>
        /// The child context shares everything but the element and the item it is read into.
        /// </summary>
        public ParserContext CreateSubContext(XElement xElement, IFrameworkItem frameworkItem)
        {
            return new ParserContext(xElement, frameworkItem, BimlFile, UnboundReferences, LanguageSettings, DisableXObjectRebinding, ContextParameter);
        }
    }
}

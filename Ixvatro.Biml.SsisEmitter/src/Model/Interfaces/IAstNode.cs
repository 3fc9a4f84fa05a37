using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces;

/// <summary>
/// A node of the DTSX model. Translators return it, and the factory-made nodes (event handlers,
/// package variables, variable mappings) are stamped, parsed and written through it.
/// </summary>
public interface IAstNode : IFrameworkItem
{
    BimlFile BimlFile { get; set; }
    XmlMapping XmlMapping { get; set; }
    bool ForceDisableIncrementalChangeTracking { get; set; }
    void ParseInto(ParserContext context);
    void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace);
}

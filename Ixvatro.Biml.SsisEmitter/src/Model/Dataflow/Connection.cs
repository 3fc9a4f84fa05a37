/*
 * Models a component's link to a connection manager in the pipeline. It carries two optional ids,
 * written as attributes, and a ref id built from its parent. RefId nests the connection's name
 * under the parent's ref id, so connections on different components stay distinct. Duplication
 * maps this item to a copy through the symbol table and fills it with DuplicateInto. DuplicateHusk
 * supplies an empty Connection with only the XmlMapping names set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    /// <summary>
    /// A component's use of a connection manager (DTSX connection). ConnectionManagerId names the
    /// connection manager (its DTSID before 2012, its ref id or DTSID:external from 2012 on), and
    /// from 2012 on ConnectionManagerRefId holds its ref id as well.
    /// </summary>
    public class Connection : PipelinePropertyProvider
    {
        public Connection(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
        }

        public Connection(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        public override string RefId
        {
            get
            {
                if (ParentItem is PipelinePropertyProvider parent)
                {
                    // With a parent whose RefId is "Src" and a Name of "Conn", this gives
                    // "Src.Connections[Conn]".
                    return string.Format(CultureInfo.CurrentCulture, "{0}.Connections[{1}]", parent.RefId, Name);
                }

                // Without a pipeline parent, the bare name is the ref id.
                return Name;
            }
        }

        public string ConnectionManagerId { get; set; }

        public string ConnectionManagerRefId { get; set; }

        public override string GetSchemaLocalName()
        {
            return "connection";
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The mapping must hold an entry for this item after the symbol table call, or the
            // indexer below throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk copies only the XmlMapping property and element names; ids and name are not
            // carried over here.
            return new Connection(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each id is left out when null; an empty string is still written as an empty
            // attribute.
            if (ConnectionManagerId != null)
            {
                builder.Append(" connectionManagerID=\"{0}\"", UnencodedXml.EscapeXmlAttribute(ConnectionManagerId));
            }

            // This attribute is written after connectionManagerID, so the two appear in that order
            // whenever both are set.
            if (ConnectionManagerRefId != null)
            {
                builder.Append(" connectionManagerRefId=\"{0}\"", UnencodedXml.EscapeXmlAttribute(ConnectionManagerRefId));
            }
        }
    }
}

/*
 * A data flow path that links an output to an input is modelled here. Its ref id is derived from
 * the parent's ref id and its own name. Duplication goes through the symbol table mapping as for
 * columns. When written, it adds the start and end ids to the inherited attributes.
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
    /// A data flow path from an output (startId) to an input (endId). The ids are the numeric ids
    /// before 2012 and the ref ids from 2012 on; the path's own ref id is the pipeline's followed by
    /// .Paths[name].
    /// </summary>
    public class Path : PipelinePropertyProvider
    {
        public Path(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
        }

        public Path(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        public override string RefId
        {
            get
            {
                // The parent only has to be an ISsisReferenceItem, a looser test than the
                // PipelinePropertyProvider one the columns use.
                if (ParentItem is ISsisReferenceItem parent)
                {
                    // Example: parent ref id "Package\Flow" and Name "P1" give
                    // "Package\Flow.Paths[P1]".
                    return string.Format(CultureInfo.CurrentCulture, "{0}.Paths[{1}]", parent.RefId, Name);
                }

                return Name;
            }
        }

        public string StartId { get; set; }

        public string EndId { get; set; }

        public override string GetSchemaLocalName()
        {
            return "path";
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Relies on the previous call having entered this path's counterpart in
            // duplicateMapping.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk is made without a context, so it follows the ref-id rules.
            return new Path(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Unlike most attributes, startId and endId are written in every format; a null id
            // becomes an empty value.
            builder.Append(" startId=\"{0}\"", UnencodedXml.EscapeXmlAttribute(StartId ?? string.Empty));
            builder.Append(" endId=\"{0}\"", UnencodedXml.EscapeXmlAttribute(EndId ?? string.Empty));
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    /// <summary>
    /// A column of the external source or destination as the component last saw it (DTSX
    /// externalMetadataColumn). It sits in the ExternalMetadataColumns node of an input or output;
    /// its ref id is that input's or output's ref id followed by .ExternalColumns[name].
    /// </summary>
    public class ExternalMetadataColumn : ColumnBase
    {
        public ExternalMetadataColumn(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
        }

        public ExternalMetadataColumn(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        public override string RefId
        {
            get
            {
                var owner = (ParentItem as ExternalMetadataColumns)?.ParentItem as PipelinePropertyProvider ?? ParentItem as PipelinePropertyProvider;
                if (owner != null)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0}.ExternalColumns[{1}]", owner.RefId, Name);
                }

                return Name;
            }
        }

        /// <summary>
        /// Set when the column is only known externally and gets no output column of its own.
        /// </summary>
        public bool DoNotEmitOutputColumn { get; set; }

        public override string GetSchemaLocalName()
        {
            return "externalMetadataColumn";
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new ExternalMetadataColumn(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }
    }
}

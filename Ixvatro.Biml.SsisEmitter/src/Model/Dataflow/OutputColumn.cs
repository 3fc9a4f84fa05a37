/*
 * An output column is modelled here. Its ref id is built from the parent's ref id and its own
 * name, and it adds three numeric attributes to the inherited ones. Duplication asks the symbol
 * table for the mapping and then copies into the counterpart. DuplicateHusk supplies an empty
 * column that keeps only the XML mapping names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    /// <summary>
    /// A column an output adds to the data flow (DTSX outputColumn). Its ref id, which from 2012 on is
    /// also its lineage id, is the output's ref id followed by .Columns[name].
    /// </summary>
    public class OutputColumn : InputOutputColumnBase
    {
        public OutputColumn(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
        }

        public OutputColumn(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        #region Properties

        public override string RefId
        {
            get
            {
                if (ParentItem is PipelinePropertyProvider parent)
                {
                    // Example: parent ref id "P.Outputs[Out]" and Name "Col" give
                    // "P.Outputs[Out].Columns[Col]".
                    return string.Format(CultureInfo.CurrentCulture, "{0}.Columns[{1}]", parent.RefId, Name);
                }

                // Without a PipelinePropertyProvider parent the bare name is the ref id.
                return Name;
            }
        }

        public int SortKeyPosition { get; set; }

        public int ComparisonFlags { get; set; }

        /// <summary>
        /// 1 marks the ErrorCode column of an error output, 2 its ErrorColumn column.
        /// </summary>
        public int SpecialFlags { get; set; }

        #endregion

        public override string GetSchemaLocalName()
        {
            return "outputColumn";
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The next line indexes duplicateMapping[this], so this call must put the counterpart
            // of this column into the mapping.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Built without a context, so the husk has no target version and EmitsNumericId is
            // false for it.
            return new OutputColumn(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // These follow the inherited lineage, external metadata and disposition attributes.
            AppendNumber(builder, "sortKeyPosition", SortKeyPosition);
            AppendNumber(builder, "comparisonFlags", ComparisonFlags);
            AppendNumber(builder, "specialFlags", SpecialFlags);
        }
    }
}

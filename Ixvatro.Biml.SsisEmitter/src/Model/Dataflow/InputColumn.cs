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
    /// A column an input reads (DTSX inputColumn), tied to an upstream output column by its lineage
    /// id. From 2012 on it also carries cached copies of the upstream column's name and type.
    /// </summary>
    public class InputColumn : InputOutputColumnBase
    {
        public InputColumn(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
            // An input column without an alias has an empty name, which is not written from 2012 on.
            if (!EmitsNumericId)
            {
                DefaultValues["Name"] = string.Empty;
            }
        }

        public InputColumn(IFrameworkItem parentItem) : this(parentItem, null)
        {
        }

        #region Properties

        /// <summary>
        /// The input's ref id followed by .Columns[name]. A column without an alias is named after
        /// the upstream column its lineage id points to.
        /// </summary>
        public override string RefId
        {
            get
            {
                string name = string.IsNullOrEmpty(Name) ? GetLineageColumnName() : Name;
                if (ParentItem is PipelinePropertyProvider parent)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0}.Columns[{1}]", parent.RefId, name);
                }

                return name;
            }
        }

        public SsisUsageType UsageType { get; set; }

        public string CachedName { get; set; }

        public string CachedDataType { get; set; }

        public int CachedLength { get; set; }

        public int CachedCodePage { get; set; }

        public int CachedComparisonFlags { get; set; }

        public int CachedPrecision { get; set; }

        public int CachedScale { get; set; }

        public int CachedSortKeyPosition { get; set; }

        #endregion

        /// <summary>
        /// The column name at the end of a ref id lineage such as "...Outputs[Out].Columns[Col]".
        /// </summary>
        private string GetLineageColumnName()
        {
            const string marker = ".Columns[";
            int start = LineageId == null ? -1 : LineageId.LastIndexOf(marker, System.StringComparison.Ordinal);
            if (start < 0 || !LineageId.EndsWith("]", System.StringComparison.Ordinal))
            {
                return LineageId;
            }

            start += marker.Length;
            return LineageId.Substring(start, LineageId.Length - start - 1);
        }

        /// <summary>
        /// From 2012 on the emitted ref id follows the column's name; call this after renaming it.
        /// </summary>
        public void UpdateEmitRefId(Context context)
        {
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                EmitRefId = RefId;
            }
        }

        public override string GetSchemaLocalName()
        {
            return "inputColumn";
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
            return new InputColumn(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The usage type is written before 2012 always and from 2012 on only when it is not
        /// readOnly; the cached upstream values are written from 2012 on.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            if (EmitsNumericId || UsageType != SsisUsageType.readOnly)
            {
                builder.Append(" usageType=\"{0}\"", UsageType.ToString());
            }

            if (!EmitsNumericId)
            {
                AppendText(builder, "cachedName", CachedName);
                AppendText(builder, "cachedDataType", CachedDataType);
                AppendNumber(builder, "cachedLength", CachedLength);
                AppendNumber(builder, "cachedCodepage", CachedCodePage);
                AppendNumber(builder, "cachedComparisonFlags", CachedComparisonFlags);
                AppendNumber(builder, "cachedPrecision", CachedPrecision);
                AppendNumber(builder, "cachedScale", CachedScale);
                AppendNumber(builder, "cachedSortKeyPosition", CachedSortKeyPosition);
            }
        }
    }
}

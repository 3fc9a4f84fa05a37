using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Properties;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
    /// <summary>
    /// Joins the columns a component sees (external columns of a source, upstream lineage columns
    /// of a transformation or destination) with the column mappings declared in Biml and with the
    /// component's external metadata columns. Names are compared ignoring case.
    /// </summary>
    internal class MappedColumnManager<TMapping> where TMapping : AstDataflowColumnMappingNode
    {
        private readonly AstTransformationNode _node;
        private readonly InputOutputBase _inputOrOutput;
        private readonly bool _externalMetadataColumnNeeded;
        private readonly bool _sortKeysSpecified;
        private readonly MappingMode _mappingMode;
        private readonly List<TMapping> _mappings;
        private readonly Context _context;

        public MappedColumnManager(AstTransformationNode node, InputOutputBase inputOrOutput, bool externalMetadataColumnNeeded, bool sortKeysSpecified, IEnumerable<TMapping> mappings, Context context)
            : this(node, inputOrOutput, externalMetadataColumnNeeded, sortKeysSpecified, MappingMode.AutoMap, mappings, context)
        {
        }

        /// <summary>
        /// AutoMap and ExplicitInclude pass every column through, mapped or not; MapOnlySpecific and
        /// ExplicitCreate only the columns a mapping names.
        /// </summary>
        public MappedColumnManager(AstTransformationNode node, InputOutputBase inputOrOutput, bool externalMetadataColumnNeeded, bool sortKeysSpecified, MappingMode mappingMode, IEnumerable<TMapping> mappings, Context context)
        {
            _node = node;
            _inputOrOutput = inputOrOutput;
            _externalMetadataColumnNeeded = externalMetadataColumnNeeded;
            _sortKeysSpecified = sortKeysSpecified;
            _mappingMode = mappingMode;
            _mappings = mappings == null ? new List<TMapping>() : mappings.ToList();
            _context = context;
            MappingComparer = StringComparer.OrdinalIgnoreCase;
            ExternalMetadataColumns = new Dictionary<string, ExternalMetadataColumn>(MappingComparer);
        }

        #region Properties

        public StringComparer MappingComparer { get; private set; }

        /// <summary>
        /// The external metadata columns created so far, by name.
        /// </summary>
        public IDictionary<string, ExternalMetadataColumn> ExternalMetadataColumns { get; private set; }

        #endregion

        #region External columns

        /// <summary>
        /// Creates the external metadata columns of a queried source or destination. With
        /// addToInputOrOutput set they also become the input's or output's external metadata.
        /// </summary>
        public void CreateExternalColumns(Context context, IEnumerable<ExternalColumnInfo> columns, bool addToInputOrOutput = true)
        {
            foreach (ExternalColumnInfo column in columns)
            {
                CreateExternalColumn(context, column, addToInputOrOutput);
            }
        }

        /// <summary>
        /// Creates the external metadata columns declared in Biml (file formats, column lists).
        /// </summary>
        public void CreateExternalColumns(Context context, IEnumerable<AstDataflowExternalColumnNode> columns, bool addToInputOrOutput = true)
        {
            foreach (AstDataflowExternalColumnNode column in columns)
            {
                SsisDataType dataType = column.SsisDataTypeOverride == SsisDataType.None ? Utility.ConvertToSsisDataType(column.DataType) : column.SsisDataTypeOverride;
                CreateExternalColumn(context, column.Name, column.Precision, column.Scale, column.Length, dataType, column.CodePage, addToInputOrOutput, false, false);
            }
        }

        /// <summary>
        /// Creates the external metadata columns of a cache or raw file format.
        /// </summary>
        public void CreateExternalColumns(Context context, IEnumerable<AstCacheColumnNode> columns, bool addToInputOrOutput = true)
        {
            foreach (AstCacheColumnNode column in columns)
            {
                SsisDataType dataType = column.SsisDataTypeOverride == SsisDataType.None ? Utility.ConvertToSsisDataType(column.DataType) : column.SsisDataTypeOverride;
                CreateExternalColumn(context, column.Name, column.Precision, column.Scale, column.Length, dataType, column.CodePage, addToInputOrOutput, false, false);
            }
        }

        public ExternalMetadataColumn CreateExternalColumn(Context context, ExternalColumnInfo column, bool addToInputOrOutput = true)
        {
            AstDataflowExternalColumnNode columnNode = column.ExternalColumnNode;
            bool doNotEmitOutputColumn = column.ColumnTypeSpecification != null && column.ColumnTypeSpecification.DoNotEmitOutputColumn;
            return CreateExternalColumn(context, columnNode.Name, columnNode.Precision, columnNode.Scale, columnNode.Length, column.SsisDataType, columnNode.CodePage, addToInputOrOutput, doNotEmitOutputColumn, false);
        }

        /// <summary>
        /// Creates one external metadata column and registers it by name (a later column of the
        /// same name replaces the earlier registration).
        /// </summary>
        public ExternalMetadataColumn CreateExternalColumn(Context context, string name, int precision, int scale, int length, SsisDataType dataType, int codePage, bool addToInputOrOutput, bool doNotEmitOutputColumn, bool useAllDataTypeModifiers)
        {
            var externalMetadataColumn = ComponentTranslator.CreateExternalColumn(_inputOrOutput.ExternalMetadataColumns, name, string.Empty, precision, scale, length, dataType, codePage, 0, context, doNotEmitOutputColumn, useAllDataTypeModifiers);

            if (addToInputOrOutput)
            {
                _inputOrOutput.ExternalMetadataColumns.Columns.Add(externalMetadataColumn);
                _inputOrOutput.ExternalMetadataColumns.IsUsed = bool.TrueString;
            }

            ExternalMetadataColumns[name] = externalMetadataColumn;
            return externalMetadataColumn;
        }

        #endregion

        #region Mapping

        /// <summary>
        /// Pairs each column with its mapping (matched on SourceColumn), its target name (the
        /// mapping's TargetColumn, or the column's own name) and the external metadata column: the
        /// column itself when it is one, otherwise the external column named like the target.
        /// Columns mapped with IsUsed false are left out. A mapping whose source column is not among
        /// the columns, and an external column that two columns map onto, are reported as errors
        /// (processOutputMappings does not change that). Without
        /// shouldHandleProperties the mappings' IsUsed and TargetColumn are not applied.
        /// </summary>
        public IEnumerable<ProcessedMapping<TColumn, TMapping>> ProcessMappedColumns<TColumn>(IEnumerable<TColumn> columns, bool shouldHandleProperties = true, bool processOutputMappings = true)
        {
            var result = new List<ProcessedMapping<TColumn, TMapping>>();
            var matchedMappings = new HashSet<TMapping>();
            var onlyMapped = _mappingMode == MappingMode.MapOnlySpecific || _mappingMode == MappingMode.ExplicitCreate;

            foreach (TColumn column in columns)
            {
                string columnName = GetColumnName(column);
                List<TMapping> columnMappings = _mappings.Where(item => MappingComparer.Equals(item.SourceColumn, columnName)).ToList();
                matchedMappings.UnionWith(columnMappings);

                if (columnMappings.Count == 0)
                {
                    if (!onlyMapped)
                    {
                        result.Add(CreateProcessedMapping(column, columnName, null, shouldHandleProperties));
                    }

                    continue;
                }

                // A column may be mapped more than once, each mapping giving its own target.
                foreach (TMapping mapping in columnMappings)
                {
                    if (shouldHandleProperties && !mapping.IsUsed)
                    {
                        continue;
                    }

                    result.Add(CreateProcessedMapping(column, columnName, mapping, shouldHandleProperties));
                }
            }

            foreach (TMapping mapping in _mappings.Where(item => !matchedMappings.Contains(item) && item.IsUsed))
            {
                ComponentTranslator.AddLineageColumnNotFoundError(_context, _node, mapping);
            }

            // Two columns (e.g. two upstream columns of one name) mapped onto one external column.
            foreach (var group in result.Where(item => item.ExternalMetadataColumn != null && !(item.Column is ExternalMetadataColumn)).GroupBy(item => item.ExternalMetadataColumn).Where(group => group.Count() > 1))
            {
                _context.RunnableContext.ValidationReporter.Report(_node, "Columns", Severity.Error, ValidationCode.BimlCompiler, string.Format(CultureInfo.InvariantCulture, Resources.ErrorExternalColumnMappedTwice, group.Key.Name, _node.Name, _node.GetType()), Resources.ErrorExternalColumnMappedTwiceRecommendation);
            }

            return result;
        }

        private ProcessedMapping<TColumn, TMapping> CreateProcessedMapping<TColumn>(TColumn column, string columnName, TMapping mapping, bool shouldHandleProperties)
        {
            string target = shouldHandleProperties && mapping != null && !string.IsNullOrEmpty(mapping.TargetColumn) ? mapping.TargetColumn : columnName;

            ExternalMetadataColumn externalMetadataColumn = column as ExternalMetadataColumn;
            if (externalMetadataColumn == null)
            {
                string externalName = column is OutputColumn ? target : columnName;
                ExternalMetadataColumns.TryGetValue(externalName ?? string.Empty, out externalMetadataColumn);
            }

            return new ProcessedMapping<TColumn, TMapping>(column, mapping, target, externalMetadataColumn);
        }

        /// <summary>
        /// The name of a model column or of a Biml column node.
        /// </summary>
        private static string GetColumnName(object column)
        {
            switch (column)
            {
                case NamedItem namedItem:
                    return namedItem.Name;
                case AstNamedNode namedNode:
                    return namedNode.Name;
                default:
                    return column?.ToString();
            }
        }

        #endregion
    }

    /// <summary>
    /// One column as the mapping pass saw it: the column, the mapping that named it (null when none
    /// did), the name it gets downstream and its external metadata column (null when none matches).
    /// </summary>
    internal class ProcessedMapping<TColumn, TMapping>
    {
        public ProcessedMapping(TColumn column, TMapping mapping, string target, ExternalMetadataColumn externalMetadataColumn)
        {
            Column = column;
            Mapping = mapping;
            Target = target;
            ExternalMetadataColumn = externalMetadataColumn;
        }

        public TColumn Column { get; private set; }

        public TMapping Mapping { get; private set; }

        public string Target { get; private set; }

        public ExternalMetadataColumn ExternalMetadataColumn { get; private set; }
    }

    /// <summary>
    /// The result of one SimpleMapper lookup: the source, the target it found (default when none)
    /// and whether one was found.
    /// </summary>
    internal class MappedItem<TSource, TTarget>
    {
        public MappedItem(TSource source, TTarget target, bool found)
        {
            Source = source;
            Target = target;
            Found = found;
        }

        public TSource Source { get; private set; }

        public TTarget Target { get; private set; }

        public bool Found { get; private set; }
    }
}

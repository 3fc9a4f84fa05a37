/*
 * Checks the data flow transformation nodes of a Biml model and reports problems as warnings or
 * info messages through a ValidationReporter; it never throws and never changes a node. Validate
 * is the entry point: it checks the component name for characters SSIS rejects, then hands the
 * node to ValidateTransform and to the check that each output feeds at most one input. The other
 * private methods each inspect one kind of transformation, such as OLE DB and Excel sources,
 * aggregates, raw file destinations, slowly changing dimensions, lookups, row counts and character
 * maps. The only shared state is the static name pattern.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Biml.Validator.Validators.Task
{
    static partial class AstTransformNodeValidator
    {
        /// <summary>
        /// The character class starts with a literal closing bracket, so it matches any single one
        /// of ] \ / : [ . or = anywhere in the name; for example "Sort.Rows" matches at the dot.
        /// </summary>
        private static readonly Regex RegExTaskName = new Regex(@"[]\\/:[.=]");

        /// <summary>
        /// Reports name problems first, then delegates; each later check runs whatever the name
        /// check found.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstTransformationNode astTransformationNode)
        {
            // A null name is skipped rather than matched, and one bad character is enough to
            // report.
            if (astTransformationNode.Name != null && RegExTaskName.IsMatch(astTransformationNode.Name))
            {
                // The message names the component together with its enclosing data flow and
                // package, which are found by walking up the node's ancestors.
                string message =
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        "The name for component {0} in data flow {1} in package {2} includes invalid characters (/\\:[].=) for SSIS. The invalid characters will be replaced with underscores (_) when the package is emitted for SSIS. This may cause duplicate names in SSIS if the invalid characters were making the name unique.",
                        astTransformationNode.Name,
                        astTransformationNode.FirstParent<AstDataflowTaskNode>().Name,
                        astTransformationNode.FirstParent<AstPackageNode>().Name);
                // The report is Info rather than Warning because the name is rewritten at emit
                // time instead of being rejected.
                validationReporter.Report(astTransformationNode, "Name", Flow.FlowFramework.Severity.Info, ValidationCode.NoCode,
                    message,
                    "Please use a name that does not include invalid characters for SSIS.");
            }
            // Runs even when the name was reported, so a single pass collects every finding for
            // the node.
            ValidateTransform(validationReporter, astTransformationNode);
            ValidateOutputIsReferencedOnlyOnce(validationReporter, astTransformationNode);
        }

        private static void ValidateOleDbSource(ValidationReporter validationReporter, AstOleDbSourceNode oleDbSource)
        {
            // An Excel connection is reported only on a plain OLE DB source; Excel source nodes,
            // which legitimately use that connection, are excluded by the second test.
            if (oleDbSource.Connection is AstExcelOleDbConnectionNode &&
                !(oleDbSource is AstExcelSourceNode))
            {
                // The data flow and package ancestors are looked up only to build the message
                // text.
                var etl = oleDbSource.FirstParent<AstDataflowTaskNode>();

                var package = oleDbSource.FirstParent<AstPackageNode>();

                validationReporter.Report(
                    oleDbSource,
                    "Connection",
                    Flow.FlowFramework.Severity.Warning,
                    ValidationCode.NoCode,
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        "OleDbSource {0} in data flow {1} in package {2} cannot have an Excel connection.",
                        oleDbSource.Name,
                        etl.Name,
                        package.Name),
                    "Please specify an OleDbConnection.");
            }
        }

        private static void ValidateAggregate(ValidationReporter validationReporter, AstAggregateNode aggregate)
        {
            // Each output path is checked on its own, so a CountAll problem on one path does not
            // hide a problem on another.
            foreach (AstAggregateOutputPath astAggregateColumnMappingNode in aggregate.OutputPaths)
            {
                // Where is lazy, so the filter runs again for Count and again for First below.
                var copyAllColumns = astAggregateColumnMappingNode.Columns.Where(
                    column => column.Operation == AggregateTransformOperation.CountAll);

                if (copyAllColumns != null)
                {
                    // With two CountAll columns one warning is raised on the path; with exactly
                    // one, only its TargetColumn is checked; with none, nothing is reported.
                    int count = copyAllColumns.Count();
                    if (count > 1)
                    {
                        validationReporter.Report(astAggregateColumnMappingNode, "TargetColumn",
                            Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                            "Aggregate Column Mapping contains multiple columns with Operation=\"CountAll\"",
                            "Please specify only a single column mapping with Operation=\"CountAll\"");
                    }
                    else if (count == 1)
                    {
                        var copyAllColumn = copyAllColumns.First();

                        // The CountAll column needs a target name because that name labels the
                        // produced column.
                        if (copyAllColumn.TargetColumn.IsNullOrWhiteSpace())
                        {
                            validationReporter.Report(copyAllColumn, "TargetColumn",
                                Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                                "Aggregate Column Mapping for CopyAll does not specify TargetColumn",
                                "Please specify a TargetColumn which will be used to name the the CopyAll Column");
                        }
                    }
                }
            }
        }

        private static void ValidateRawFileDestination(ValidationReporter validationReporter,
            AstRawFileDestinationNode node)
        {
            // Append and TruncateAppend write into an existing file, so they need a raw file
            // format to describe its metadata; the other write options do not.
            bool mustSpecifyRawFileFormat = node.WriteOption == RawFileDestinationWriteOption.Append ||
                                            node.WriteOption == RawFileDestinationWriteOption.TruncateAppend;

            bool hasRawFileFormat = node.RawFileFormat != null;

            if (mustSpecifyRawFileFormat && !hasRawFileFormat)
            {
                // The enum value is formatted by name, so the message reads, for example, "set to
                // Append".
                string message = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "RawFileDestination WriteOption is set to {0} but RawFileFormatName was not specified.",
                    node.WriteOption);

                validationReporter.Report(node, "WriteOption", Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                    message,
                    "Please specify a RawFileFormat to assist in creating metadata or change WriteOption to CreateOnce or CreateAlways.");
            }
        }

        private static void ValidateSlowlyChangingDimension(ValidationReporter validationReporter,
            AstSlowlyChangingDimensionNode node)
        {
            // Only a missing CurrentRowWhere together with at least one Historical column is
            // reported; without Historical columns a null clause is accepted.
            if (node.Columns.Any(item => item.MappingType == ScdColumnMappingType.Historical) &&
                node.CurrentRowWhere == null)
            {
                validationReporter.Report(
                    node,
                    "CurrentRowWhere",
                    Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                    "SlowlyChangingDimension requires the CurrentRowWhere property to be specified if any mapping uses the Historical Attribute mapping type.",
                    "Specify a Current Row Where clause.");
            }

            // The enclosing data flow is fetched once and shared by the three output checks and
            // the inferred member check.
            AstDataflowTaskNode etl = node.FirstParent<AstDataflowTaskNode>();

            // Each SCD output is paired with the mapping type that supplies its rows, so a wired
            // output with no matching columns is flagged.
            ValdateOutput(node, validationReporter, etl, node.HistoricalAttributePath,
                ScdColumnMappingType.Historical);
            ValdateOutput(node, validationReporter, etl, node.ChangingAttributePath,
                ScdColumnMappingType.ChangingAttribute);
            ValdateOutput(node, validationReporter, etl, node.FixedAttributePath,
                ScdColumnMappingType.FixedAttribute);

            // Every transformation's inputs in the same data flow are scanned; a single input
            // consuming InferredMemberPath is enough to require EnableInferredMember.
            if (etl.Transformations.Any(item => item.DataflowInputs.Any(input => input.OutputPath == node.InferredMemberPath)) &&
                !node.EnableInferredMember)
            {
                validationReporter.Report(
                    node,
                    "InferredMemberPath",
                    Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                    "The InferredMember output is referenced, but EnableInferredMember is not set.",
                    "Set EnableInferredMember to true or remove references to the InferredMember output.");
            }
        }

        /// <summary>
        /// Warns when an output of the slowly changing dimension is consumed downstream but no
        /// column uses the mapping type that would send rows to it; for example,
        /// ChangingAttributePath wired to a later input while every column is Historical.
        /// </summary>
        private static void ValdateOutput(AstSlowlyChangingDimensionNode node, ValidationReporter validationReporter,
            AstDataflowTaskNode etl,
            AstDataflowOutputPathNode astDataflowOutputPathNode,
            ScdColumnMappingType scdColumnMappingType)
        {
            if (etl.Transformations.Any(item => item.DataflowInputs.Any(input => input.OutputPath == astDataflowOutputPathNode)) &&
                !node.Columns.Any(column => column.MappingType == scdColumnMappingType))
            {
                // The enum name doubles as the reported property name and the word shown in the
                // message, such as "ChangingAttribute".
                string mappingType = Enum.GetName(typeof(ScdColumnMappingType), scdColumnMappingType);

                validationReporter.Report(
                    node,
                    mappingType,
                    Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                    string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "The {0} output is referenced, but no columns are configured for {0} tracking.", mappingType),
                    "Specify a historical attribute or remove references to the HistoricalAttribute output.");
            }
        }

        private static void ValidateLookup(ValidationReporter validationReporter, AstLookupNode lookupNode)
        {
            // Either connection kind satisfies the lookup; a null Connection means neither name
            // was specified.
            if (lookupNode.Connection == null)
            {
                validationReporter.Report(
                    lookupNode,
                    "Connection",
                    Flow.FlowFramework.Severity.Warning, ValidationCode.NoCode,
                    "Lookup requires either the OleDbConnectionName or CacheConnectionName property to be specified.",
                    "Specify an OleDbConnectionName or CacheConnectionName");
            }
        }

        private static void ValidateOutputIsReferencedOnlyOnce(ValidationReporter validationReporter,
            AstTransformationNode transformationNode)
        {
            // Every output of the transformation is checked, whatever its kind.
            foreach (AstDataflowOutputPathNode outputPathNode in transformationNode.DataflowOutputs)
            {
                // The total reference count acts as a quick filter; only references made by input
                // paths decide the warning.
                if (outputPathNode.References.Count > 1)
                {
                    // For example, one input path reference plus one reference of another kind
                    // passes the filter above but counts as 1 here, so nothing is reported.
                    int inputReferences = outputPathNode.References.Count(reference => reference.ReferencingItem is AstDataflowInputPathNode);

                    if (inputReferences > 1)
                    {
                        // This overload takes a format string and its arguments instead of a
                        // property name and validation code.
                        validationReporter.Report(
                            transformationNode,
                            Flow.FlowFramework.Severity.Warning,
                            "Dataflow output {0} is referenced more than once on transformation {1}",
                            outputPathNode.Name,
                            transformationNode.ScopedName);
                    }
                }
            }
        }

        private static void ValidateOracleClientInstalled(ValidationReporter validationReporter,
            AstTransformationNode node)
        {
            // A null connection type is taken to mean the Oracle client is not available on the
            // machine running validation.
            if (AstOracleConnectionNode.GetOracleConnectionType() == null)
            {
                validationReporter.Report(
                       node,
                       Flow.FlowFramework.Severity.Warning,
                       "Oracle Client Access not detected",
                       "Install the 32-bit or 64-bit version of Oracle Client Access that matches your version of Biml/BimlStudio.");
            }
        }

        /// <summary>
        /// Warns when the Excel source's connection is not an Excel OLE DB connection; the message
        /// and recommendation come from the resource strings.
        /// </summary>
        private static void ValidateExcelDestination(ValidationReporter validationReporter, AstExcelSourceNode node)
        {
            if (!(node.Connection is AstExcelOleDbConnectionNode))
            {
                validationReporter.Report(
                    node,
                    "ConnectionName",
                    Flow.FlowFramework.Severity.Warning,
                    ValidationCode.NoCode,
                    Properties.Resources.Transformation_ExcelSource_ExcelConnection_Error,
                    Properties.Resources.Transformation_ExcelSource_ExcelConnection_Recommendation);
            }
        }

        /// <summary>
        /// Verify the row count variable has an integer data type
        /// </summary>
        private static void ValidateRowCount(ValidationReporter validationReporter, AstRowCountNode node)
        {
            // A row count with no variable assigned is skipped here rather than reported.
            if (node.Variable != null)
            {
                // Only Int32, Int64, UInt32 and UInt64 are accepted; a variable typed Int16,
                // Double or String is reported.
                if (node.Variable.DataType != System.TypeCode.Int32 &&
                    node.Variable.DataType != System.TypeCode.Int64 &&
                    node.Variable.DataType != System.TypeCode.UInt32 &&
                    node.Variable.DataType != System.TypeCode.UInt64)
                {
                    // The report is filed under the "Transformations" property, and the resource
                    // message is filled with the variable name and then the component name.
                    validationReporter.Report(
                        node,
                        "Transformations",
                        Flow.FlowFramework.Severity.Warning,
                        ValidationCode.InvalidVariableDataType,
                        string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Ixvatro.Biml.Validator.Properties.Resources.TransformRowCount_InvalidVariableType_error,
                            node.Variable.Name, node.Name),
                        Ixvatro.Biml.Validator.Properties.Resources.TransformRowCount_InvalidVariableType_recommendation
                    );
                }
            }
        }

        /// <summary>
        /// Check for inconsistencies with character map column definitions
        /// </summary>
        private static void ValidateCharacterMap(ValidationReporter validationReporter, AstCharacterMapNode node)
        {
            // Each column is checked independently and can raise both reports.
            foreach (AstCharacterMapColumnNode column in node.Columns)
            {
                // MappingOptions is a collection; any column whose options include None is
                // reported as Info because it is left out of the generated transformation rather
                // than failing.
                if (column.MappingOptions.Contains(CharacterMappingOptions.None))
                {
                    validationReporter.Report(
                        node,
                        "Transformations",
                        Flow.FlowFramework.Severity.Info,
                        ValidationCode.BothInputAndOutputSpecified,
                        string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            "The column \"{0}\" in Character Map \"{1}\" has Character Mapping Option \"None\" assigned. It will not be included in the generated transformation.",
                            column.SourceColumn, node.Name),
                        "Change the Character Mapping Option to a valid value if you want the column to be included in the transformation.");
                }
                // For example, SourceColumn "Name" with TargetColumn null or "Name" and
                // ReplaceExisting false is reported, while TargetColumn "NameUpper" or
                // ReplaceExisting true is not.
                if (!column.ReplaceExisting &&
                    (string.IsNullOrEmpty(column.TargetColumn) || column.TargetColumn == column.SourceColumn))
                {
                    validationReporter.Report(
                        node,
                        "Transformations",
                        Flow.FlowFramework.Severity.Warning,
                        ValidationCode.BothInputAndOutputSpecified,
                        string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            "The column \"{0}\" in Character Map \"{1}\" either doesn't specify an output name, or has the same output name. This is only supported with ReplaceExisting set to true.",
                            column.SourceColumn, node.Name),
                        "Change the Replace Existing value to true.");
                }
            }
        }
    }
}

/*
 * Translates an XML source node into an SSIS dataflow component whose outputs come from an XSD
 * schema. ProcessXmlSource works out where the XML data comes from (file, file name in a variable,
 * or variable) and returns the access mode plus the path or variable name. The schema must be a
 * file resource; otherwise an error is reported and the bare component is returned. ProcessOutputs
 * loads the schema's DataSet and creates one output for each dataflow output path, matching each
 * path to a DataTable by name. Every table column becomes an external column and an output column,
 * typed by GetDataTypeInfo.
 */
using System;
using System.Globalization;
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Providers;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Sources
{
    internal static class XmlSourceTranslator
    {
        /// <summary>
        /// Entry point registered for AstXmlSourceNode; any other node type yields null.
        /// </summary>
        [AstToSsisTranslator(typeof(AstXmlSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            AstXmlSourceNode typedNode = node as AstXmlSourceNode;
            if (typedNode != null)
            {
                return Translate(typedNode, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Builds and returns the XML source component. The log event is ended in the finally
        /// block, on both the early-return path and the normal path.
        /// </summary>
        public static Component Translate(AstXmlSourceNode node, IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstXmlSourceNode", node.ScopedName);
                Component component = ComponentTranslator.CreateComponent(parentItem, node, "XmlSource", context);
                // The tuple holds the access mode, the XML file path and the variable name, in
                // that order; whichever of the last two does not apply is an empty string.
                Tuple<int, string, string> xmlSources = ProcessXmlSource(node.XmlDataSource);
                AstFileResourceNode xmlSchemaDefinition = node.XmlSchemaDefinition as AstFileResourceNode;

                // When the schema is not a file resource, an error is reported and the component
                // is returned with no properties or outputs. The message includes the actual
                // resource type, or an empty string when there is no schema.
                if (xmlSchemaDefinition == null)
                {
                    context.RunnableContext.ValidationReporter.Report(node, Severity.Error, "Internal Compiler Error: Please contact support@vendor.example. Could not load XSD Task Resource was not properly transformed to a FileTaskResource node. ResourceType = {0}", node.XmlSchemaDefinition == null ? string.Empty : node.XmlSchemaDefinition.GetType().ToString());
                    return component;
                }

                // The XSD file path is written as the XMLSchemaDefinition property and also
                // appears in the error reported when the schema cannot be loaded.
                string xsdPath = xmlSchemaDefinition.FileConnection.FilePath;
                ComponentTranslator.AddPropertyNode(component, "UserComponentTypeName", TypeCode.String, false, context.VersionResource.GetString("XmlSourceTypeName"), string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "XMLData", TypeCode.String, false, xmlSources.Item2, "The XML data used by the XML source adapter.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "XMLDataVariable", TypeCode.String, false, xmlSources.Item3, "The variable used by the XML source adapter to specify XML data.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "AccessMode", TypeCode.Int32, false, xmlSources.Item1, "Defines how the XML source adapter gets XML data.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "XMLSchemaDefinition", TypeCode.String, false, xsdPath, "The XML schema definition used by the XML source adapter.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "UseInlineSchema", TypeCode.Boolean, false, node.XmlSchemaDefinition == null, "Identifies whether or not to use inline schema.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                // XMLIntegerMapping is emitted only for Sql11 and later targets.
                if (context.SsisVersion >= SsisTargetVersion.Sql11)
                {
                    ComponentTranslator.AddPropertyNode(component, "XMLIntegerMapping", TypeCode.Int32, false, (int)node.XmlIntegerMapping, "Defines how XML integer types are mapped.", "Microsoft.SqlServer.Dts.Pipeline.XmlSourceAdapter+XMLIntegerMappingConverter, Microsoft.SqlServer.XmlSrc, Version=11.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                }

                // Outputs are created only after the properties are in place; ProcessOutputs may
                // report an error and add no outputs if the schema DataSet cannot be loaded.
                ProcessOutputs(node, component, context, xsdPath);
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);
                return component;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Creates one output for each dataflow output path on the node. Each output has one
        /// external and one output column for every column of the schema table with the same name.
        /// </summary>
        private static void ProcessOutputs(AstXmlSourceNode node, Component component, IR.Context context, string path)
        {
            // Error output names are the table name plus the suffix "Error"; this length is cut
            // off to find the table.
            const int ErrorSuffixLength = 5; // "Error".Length
            System.Data.DataSet xmlSchemaDataSet = node.XmlSchemaDataSet;

            // The schema DataSet is loaded lazily; if it is still null after loading, an error is
            // reported and no outputs are added.
            if (xmlSchemaDataSet == null)
            {
                node.LoadXmlSchemaDefinitions();
                xmlSchemaDataSet = node.XmlSchemaDataSet;
                if (xmlSchemaDataSet == null)
                {
                    context.RunnableContext.ValidationReporter.Report(node, Severity.Error, "Could not load XSD File {0} to calculate dataflow output columns during package creation.", path);
                    return;
                }
            }

            foreach (AstDataflowOutputPathNode outputPath in node.DataflowOutputs)
            {
                // For example, an error output named "OrderError" has 5 characters removed and
                // maps to table "Order", while a normal output uses its own name.
                string tableName = outputPath.IsErrorOutput ? outputPath.Name.Substring(0, outputPath.Name.Length - ErrorSuffixLength) : outputPath.Name;
                Output output = ComponentTranslator.TranslateOutput(outputPath, component, context, outputPath.IsErrorOutput);
                component.outputs.Add(output);
                // A DataTable is looked up by name for every output, so the error output gets the
                // same columns as its normal output.
                System.Data.DataTable table = xmlSchemaDataSet.Tables[tableName];
                output.ExternalMetadataColumns.IsUsed = "True";

                // Error outputs first get the default error columns, then the table's columns as
                // well.
                if (outputPath.IsErrorOutput)
                {
                    ComponentTranslator.AddDefaultErrorOutputColumns(node, outputPath, output, context);
                }

                // RowsetID ties the output to the table it reads, so the normal output and its
                // error output carry the same value.
                ComponentTranslator.AddPropertyNode(output, "RowsetID", TypeCode.String, tableName, "Identifies the rowset associated with the output.", false, SsisCustomPropertyExpressionType.None, context);

                foreach (System.Data.DataColumn column in table.Columns)
                {
                    int precision, scale, length;
                    SsisDataType ssisDataType;
                    GetDataTypeInfo(column, out ssisDataType, out precision, out scale, out length, outputPath.IsErrorOutput);

                    // DT_NTEXT columns have length 0; this covers every error output column, since
                    // GetDataTypeInfo types them all as DT_NTEXT.
                    if (ssisDataType == SsisDataType.DT_NTEXT)
                    {
                        length = 0;
                    }

                    ExternalMetadataColumn externalColumn = ComponentTranslator.CreateExternalColumn(output.ExternalMetadataColumns, column.ColumnName, string.Empty, precision, scale, length, ssisDataType, 0, 0, context, false, false);
                    // Only normal outputs record the column's CLR type name on the external
                    // column.
                    if (!outputPath.IsErrorOutput)
                    {
                        ComponentTranslator.AddPropertyNode(externalColumn, "CLRType", TypeCode.String, column.DataType.FullName, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    }

                    output.ExternalMetadataColumns.Columns.Add(externalColumn);
                    // Normal output columns fail the component on error or truncation, while error
                    // output columns use NotUsed for both. The external column reference is RefId
                    // from Sql11 on, otherwise the numeric ID as an invariant-culture string.
                    output.outputColumns.Add(ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, outputPath, column.ColumnName), output, column.ColumnName, string.Empty, precision, scale, length, ssisDataType, 0, 0, 0, 0, outputPath.IsErrorOutput ? string.Empty : "Conversion", outputPath.IsErrorOutput ? SsisRowDisposition.NotUsed : SsisRowDisposition.FailComponent, outputPath.IsErrorOutput ? SsisRowDisposition.NotUsed : SsisRowDisposition.FailComponent, context.SsisVersion >= SsisTargetVersion.Sql11 ? externalColumn.RefId : externalColumn.ID.ToString(CultureInfo.InvariantCulture), 0, context));
                }
            }
        }

        /// <summary>
        /// Starts with precision 0, scale 0 and length 1. Error outputs are always DT_NTEXT; other
        /// columns convert their CLR type to a DbType and then to an SSIS type, which is then
        /// adjusted as below.
        /// </summary>
        private static void GetDataTypeInfo(System.Data.DataColumn column, out SsisDataType ssisDataType, out int precision, out int scale, out int length, bool isErrorOutput)
        {
            Type type = column.DataType;
            System.Data.DbType dbType = DataTypeConversion.ToDbType(type);
            precision = 0;
            scale = 0;
            length = 1;

            if (isErrorOutput)
            {
                ssisDataType = SsisDataType.DT_NTEXT;
            }
            else
            {
                ssisDataType = DatabaseProvider.ProviderAgnosticConvertToSsisDataType(dbType, ref length, ref precision, ref scale, false, false, null);
                // Object-typed columns have no specific SSIS type and are emitted as DT_WSTR.
                if (dbType == System.Data.DbType.Object)
                {
                    ssisDataType = SsisDataType.DT_WSTR;
                }

                // NUMERIC is converted to DECIMAL before the switch below runs.
                if (ssisDataType == SsisDataType.DT_NUMERIC)
                {
                    ssisDataType = SsisDataType.DT_DECIMAL;
                }

                // TimeSpan columns are emitted as DT_I8, overriding whatever the conversion
                // returned.
                if (typeof(System.TimeSpan).IsAssignableFrom(type))
                {
                    ssisDataType = SsisDataType.DT_I8;
                }

                // Set the scale to the max for date/time types
                switch (ssisDataType)
                {
                    // Time types that take a fractional-seconds scale get 7, the largest scale.
                    case SsisDataType.DT_DBTIME2:
                    case SsisDataType.DT_DBTIMESTAMPOFFSET:
                    case SsisDataType.DT_DBTIMESTAMP2:
                        scale = 7;
                        break;
                    // Decimals get a fixed scale of 10.
                    case SsisDataType.DT_DECIMAL:
                        scale = 10;
                        break;
                    case SsisDataType.DT_NUMERIC:
                        precision = 18;
                        break;
                    // Variable-length string and byte types default to length 255.
                    case SsisDataType.DT_BYTES:
                    case SsisDataType.DT_WSTR:
                    case SsisDataType.DT_STR:
                        length = 255;
                        break;

                }

                // A positive XsdMaxLength from the schema replaces the length for any type; 0 or
                // less keeps the default. For example, 40 turns a DT_WSTR length of 255 into 40.
                if (column.ExtendedProperties.ContainsKey("XsdMaxLength"))
                {
                    int xsdMaxLength = (int)column.ExtendedProperties["XsdMaxLength"];
                    length = xsdMaxLength > 0 ? xsdMaxLength : length;
                }
            }
        }

        /// <summary>
        /// Chooses the access mode from the resource type: a variable resource gives mode 2 with
        /// the variable name, a file resource gives mode 0 with the file path, and a file name held
        /// in a variable gives mode 1 with the variable name.
        /// </summary>
        private static Tuple<int, string, string> ProcessXmlSource(AstTaskResourceNode taskResourceNode)
        {
            // 0 - XmlFile
            // 1 - XmlFileFromVariable
            // 2 - XmlData
            Tuple<int, string, string> retVal = null;

            AstVariableResourceNode direct = taskResourceNode as AstVariableResourceNode;
            AstFileResourceNode fileNode = taskResourceNode as AstFileResourceNode;
            AstFileNameFromVariableResourceNode variableNode = taskResourceNode as AstFileNameFromVariableResourceNode;
                
            // The checks run one after another without else, so a later match overwrites an
            // earlier one.
            if (direct != null)
            {
                retVal = new Tuple<int, string, string>(2, string.Empty, direct.Variable.QualifiedName);
            }

            if (fileNode != null)
            {
                retVal = new Tuple<int, string, string>(0, fileNode.FileConnection.FilePath, string.Empty);
            }

            if (variableNode != null)
            {
                retVal = new Tuple<int, string, string>(1, string.Empty, variableNode.Variable.QualifiedName);
            }

            // Returns null when the resource is none of the three types.
            return retVal;
        }
    }
}

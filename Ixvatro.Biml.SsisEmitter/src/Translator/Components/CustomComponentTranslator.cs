/*
 * Converts a Biml custom component node into the emitter's SSIS Component model. The typed
 * Translate creates the component, adds its custom properties and a type-name property, then
 * handles connections, inputs, outputs and error handling in that order. Inputs must come before
 * outputs: ProcessInputs fills a dictionary from each input's Biml identifier to its emitted
 * reference (RefId from SSIS 2012 on, numeric ID before), and ProcessOutputs reads it to link
 * synchronous outputs. ProcessProperties is shared by components, inputs, outputs and their
 * columns, and can rewrite column names in property values into lineage references when it is
 * given an input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Flow.FlowFramework;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
    /// <summary>
    /// Provides methods to convert Biml CustomComponent declarations into the associated SSIS custom component
    /// structure.
    /// </summary>
    internal static class CustomComponentTranslator
    {
        /// <summary>
        /// Main entry point for translating custom components.
        /// </summary>
        /// <param name="node">The node to translate.</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="context">The compiler context</param>
        /// <returns>The translated component, or null if the node is not a custom component.</returns>
        [AstToSsisTranslator(typeof(AstCustomComponentNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Only AstCustomComponentNode instances are translated here; any other node type
            // yields null.
            if (node is AstCustomComponentNode componentNode)
            {
                return Translate(componentNode, parentItem, context);
            }

            return null;
        }

        public static Component Translate(AstCustomComponentNode node, IFrameworkItem parentItem, Context context)
        {
            // Written by ProcessInputs and read by ProcessOutputs; the key is the input's Biml
            // Identifier and the value is the input's RefId or numeric ID, depending on the SSIS
            // version.
            Dictionary<string, string> inputIdentifiers = new Dictionary<string, string>();

            Component customComponent = ComponentTranslator.CreateComponent(parentItem, node, "CustomComponentId", node.Version, node.ContactInfo, LanguageTranslator.ToEmitterModel(node.LocaleId), node.UsesDispositions, context);

            // Component-level properties get no input, so none of them is turned into lineage IDs,
            // even when TranslateValueToLineageId is set.
            ProcessProperties(node.CustomProperties, context, customComponent, null);

            // The declared ComponentTypeName is stored as a non-array string custom property named
            // UserComponentTypeName.
            ComponentTranslator.AddPropertyNode(customComponent, "UserComponentTypeName", TypeCode.String, false, node.ComponentTypeName, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);

            // An empty Guid leaves the class ID set by CreateComponent; otherwise the "B" format
            // writes the 32 hex digits with hyphens, enclosed in braces.
            if (node.ComponentClassId != Guid.Empty)
            {
                customComponent.ComponentClassId = node.ComponentClassId.ToString("B");
            }

            ProcessConnections(node.Connections, context, customComponent);
            // Must run before ProcessOutputs, which resolves each SynchronousInput through
            // inputIdentifiers.
            ProcessInputs(node.InputPaths, context, customComponent, inputIdentifiers);
            ProcessOutputs(node, node.OutputPaths, context, customComponent, inputIdentifiers);

            ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, customComponent, context);

            return customComponent;
        }

        private static void ProcessInputs(IEnumerable<AstComponentInputPathNode> inputPaths, Context context, Component component, IDictionary<string, string> inputIdentifiers)
        {
            foreach (AstComponentInputPathNode inputNode in inputPaths)
            {
                Input input = ComponentTranslator.TranslateInput(inputNode, inputNode.Name, component, inputNode.ErrorOrTruncationOperation ?? string.Empty, context);
                // IsUsed is a string flag: "True" only when at least one external column is
                // declared.
                input.ExternalMetadataColumns.IsUsed = inputNode.ExternalColumns.Count > 0 ? "True" : "False";
                input.ErrorRowDisposition = EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(inputNode.ErrorRowDisposition);
                input.TruncationRowDisposition = EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(inputNode.TruncationRowDisposition);
                input.HasSideEffects = inputNode.HasSideEffects;

                // The input is both the property owner and the lineage context, so its properties
                // can name its own columns and have them turned into lineage IDs.
                ProcessProperties(inputNode.CustomProperties, context, input, input);

                // External columns are added before the input columns so that
                // GetExternalMetadataColumn in the loop below can find them by name.
                ProcessExternalColumns(inputNode.ExternalColumns, context, input, input, false);

                foreach (AstComponentInputColumnNode columnNode in inputNode.InputColumns)
                {
                    // The link to an external metadata column becomes "0" when the column node
                    // names no external column or when no column of that name was added above.
                    InputColumn column = ComponentTranslator.CreateInputColumnWithLineageLookup(input, columnNode.Name ?? string.Empty, columnNode.CombineAnnotations(AnnotationType.Inner), columnNode.SourceColumn, EnumTranslator.Convert<ScriptProjectInputBufferColumnUsageType, SsisUsageType>(columnNode.UsageType), columnNode.ErrorOrTruncationOperation ?? string.Empty, EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(columnNode.ErrorRowDisposition), EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(columnNode.TruncationRowDisposition), GetExternalMetadataColumn(context, columnNode.ExternalMetadataColumn, input.ExternalMetadataColumns.Columns), 0, context);
                    ProcessProperties(columnNode.CustomProperties, context, column, input);
                    input.inputColumns.Add(column);
                }

                component.inputs.Add(input);
                // Dictionary.Add throws ArgumentException if two inputs share an Identifier, and
                // that exception is not caught here.
                if (context.SsisVersion >= SsisVersion.V2012)
                {
                    inputIdentifiers.Add(inputNode.Identifier, input.RefId);
                }
                else
                {
                    inputIdentifiers.Add(inputNode.Identifier, input.ID.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public static void ProcessConnections(IEnumerable<AstComponentConnectionReferenceNode> connectionReferenceNodes, Context context, Component component)
        {
            foreach (AstComponentConnectionReferenceNode connectionNode in connectionReferenceNodes)
            {
                // Each connection reference becomes one connection entry on the component, in
                // declaration order.
                component.connections.Add(ComponentTranslator.CreateConnection(connectionNode.Connection, connectionNode.Name, connectionNode.CombineAnnotations(AnnotationType.Inner), component, context));
            }
        }

        public static void ProcessOutputs(AstTransformationNode node, IEnumerable<AstComponentOutputPathNode> outputPathNodes, Context context, Component component, Dictionary<string, string> inputIdentifiers)
        {
            // Null when ProcessOutputs is called with another kind of transformation node; the
            // type-name prefix check below is then skipped.
            var customCompNode = node as AstCustomComponentNode;
            foreach (AstComponentOutputPathNode outputNode in outputPathNodes)
            {
                // Find the existing Input node to link this output's synchronousInputID
                string inputId = "0";
                Input input = null;
                // An output without SynchronousInput keeps inputId "0" and a null input, so none
                // of its properties or its columns' properties are turned into lineage IDs.
                if (!string.IsNullOrEmpty(outputNode.SynchronousInput))
                {
                    // If the name is not a key in the dictionary, TryGetValue sets inputId to null
                    // rather than leaving "0".
                    inputIdentifiers.TryGetValue(outputNode.SynchronousInput, out inputId);
                    // The resolved Input object is only used as the lineage context for this
                    // output's property translation.
                    input = context.DataflowManager.GetInputFromLineageId(inputId);
                }

                Output output = ComponentTranslator.TranslateOutput(outputNode, outputNode.CombineAnnotations(AnnotationType.Inner), component, context, outputNode.IsErrorOutput, outputNode.ExclusionGroup, inputId);

                if (outputNode.IsErrorOutput)
                {
                    // Error outputs get default error columns first; the declared output columns
                    // are appended after them.
                    ComponentTranslator.AddDefaultErrorOutputColumns(node, outputNode, output, context);
                }

                // A null operation leaves the value TranslateOutput set.
                if (outputNode.ErrorOrTruncationOperation != null)
                {
                    output.ErrorOrTruncationOperation = outputNode.ErrorOrTruncationOperation;
                }

                output.ErrorRowDisposition = EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(outputNode.ErrorRowDisposition);
                output.TruncationRowDisposition = EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(outputNode.TruncationRowDisposition);

                ProcessProperties(outputNode.CustomProperties, context, output, input);
                output.ExternalMetadataColumns.IsUsed = outputNode.ExternalColumns.Count > 0 ? "True" : "False";
                var isCozyRocSalesforce = false;
                // For component type names that start with this prefix, Date external columns are
                // emitted as DbDate in ProcessExternalColumns.
                if (customCompNode != null && customCompNode.ComponentTypeName.StartsWith("CozyRoc.Sforce"))
                {
                    isCozyRocSalesforce = true;
                }
                ProcessExternalColumns(outputNode.ExternalColumns, context, output, input, isCozyRocSalesforce);

                foreach (AstDataflowOutputColumnNode columnNode in outputNode.OutputColumns)
                {
                    // The SSIS type, with its length, code page, precision and scale, is derived
                    // from the column's DbType.
                    SsisDataTypeInformation dataTypeInformation = SsisDataTypeInformation.ConvertFromDbType(columnNode.DataType, columnNode.Length, columnNode.CodePage, columnNode.Precision, columnNode.Scale);

                    // An override replaces only the SSIS data type; length, code page, precision
                    // and scale keep their derived values.
                    if (columnNode.SsisDataTypeOverride != Ixvatro.Utility.DataType.SsisDataType.None)
                    {
                        dataTypeInformation.SsisDataType = columnNode.SsisDataTypeOverride;
                    }

                    AstDataflowColumnOverrideNode dataflowColumnOverrideNode = Utility.GetDataflowColumnOverrideNode(node, outputNode, columnNode.Name);

                    // The sort key position is SortPosition when SortOrder is None and its
                    // negation otherwise: SortPosition 2 with a set order gives -2.
                    // ComparisonFlags are ORed from 0 into one integer, so flags with values 1 and
                    // 4 give 5, and no flags give 0.
                    OutputColumn column = ComponentTranslator.CreateOutputColumn(dataflowColumnOverrideNode, output, columnNode.Name, columnNode.CombineAnnotations(AnnotationType.Inner), dataTypeInformation, columnNode.SortOrder == Ixvatro.Languages.Biml.Table.SortOrder.None ? columnNode.SortPosition : columnNode.SortPosition * -1, columnNode.ComparisonFlags.Aggregate(0, (current, currentFlag) => current | (int)currentFlag), 0, columnNode.ErrorOrTruncationOperation ?? string.Empty, EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(columnNode.ErrorRowDisposition), EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(columnNode.TruncationRowDisposition), GetExternalMetadataColumn(context, columnNode.ExternalMetadataColumn, output.ExternalMetadataColumns.Columns), 0, context);
                    ProcessProperties(columnNode.CustomProperties, context, column, input);

                    output.outputColumns.Add(column);
                }

                // Any nonzero position, positive or negative, marks the output as sorted; nothing
                // here sets IsSorted back to false.
                if (output.outputColumns.Any(item => item.SortKeyPosition != 0))
                {
                    output.IsSorted = true;
                }

                component.outputs.Add(output);
            }
        }

        /// <summary>
        /// Used for both inputs and outputs through InputOutputBase; the Input argument only serves
        /// lineage translation of the external columns' properties.
        /// </summary>
        private static void ProcessExternalColumns(IEnumerable<AstDataflowExternalColumnNode> externalColumns, Context context, InputOutputBase output, Input input, bool isCozyRocSalesforce)
        {
            foreach (AstDataflowExternalColumnNode externalColumnNode in externalColumns)
            {
                // A set SsisDataTypeOverride wins; otherwise the SSIS type is converted from the
                // column's DataType.
                var externalMetadataColumn = ComponentTranslator.CreateExternalColumn(
                    output.ExternalMetadataColumns,
                    externalColumnNode.Name,
                    externalColumnNode.CombineAnnotations(AnnotationType.Inner),
                    externalColumnNode.Precision,
                    externalColumnNode.Scale,
                    externalColumnNode.Length,
                    externalColumnNode.SsisDataTypeOverride == Ixvatro.Utility.DataType.SsisDataType.None ? Utility.ConvertToSsisDataType(externalColumnNode.DataType) : externalColumnNode.SsisDataTypeOverride,
                    externalColumnNode.CodePage,
                    0,
                    context,
                    false,
                    false);
                // Only for the type-name prefix checked in ProcessOutputs: Date becomes DbDate
                // after the column is created, and other types are left as they are.
                if (isCozyRocSalesforce && externalMetadataColumn.SsisDataType == Ixvatro.Utility.DataType.SsisDataType.Date)
                {
                    externalMetadataColumn.SsisDataType = Ixvatro.Utility.DataType.SsisDataType.DbDate;
                }

                ProcessProperties(externalColumnNode.CustomProperties, context, externalMetadataColumn, input);

                // Columns are added in declaration order, which GetExternalMetadataColumn later
                // searches by name.
                output.ExternalMetadataColumns.Columns.Add(externalMetadataColumn);
            }
        }
        
        /// <summary>
        /// Returns "0" when no external column is named or none matches; otherwise it returns the
        /// first column whose name is equal under case-sensitive string equality, as a RefId from
        /// 2012 on or as an invariant-culture numeric ID before that.
        /// </summary>
        private static string GetExternalMetadataColumn(Context context, AstDataflowExternalColumnNode externalColumnNode, IEnumerable<ExternalMetadataColumn> externalMetadataColumns)
        {
            var externalMetadataColumnID = "0";
            if (externalColumnNode != null)
            {
                var metadataColumn = externalMetadataColumns.FirstOrDefault(item => item.Name == externalColumnNode.Name);
                if (metadataColumn != null)
                {
                    if (context.SsisVersion >= SsisVersion.V2012)
                    {
                        externalMetadataColumnID = metadataColumn.RefId;
                    }
                    else
                    {
                        externalMetadataColumnID = metadataColumn.ID.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            
            return externalMetadataColumnID;
        }

        /// <summary>
        /// Called for components, inputs, outputs and columns of each kind; a non-null input turns
        /// on lineage translation for properties that ask for it.
        /// </summary>
        public static void ProcessProperties(IEnumerable<AstDataflowPropertyNode> propertyNodes, Context context, PipelinePropertyProvider propertyProvider, Input input)
        {
            foreach (AstDataflowPropertyNode propertyNode in propertyNodes)
            {
                try
                {
                    // Records whether the value was rewritten, so that the ID-reference flag
                    // passed below is only set for IDs that were not translated.
                    var translated = false;

                    var propertyValue = propertyNode.Value;

                    if (input != null && propertyNode.TranslateValueToLineageId)
                    {
                        var lineageIds = new List<string>();

                        // With no separator, the whole value is one column name and yields one
                        // lineage ID.
                        if (string.IsNullOrEmpty(propertyNode.LineageIdListSeparator))
                        {
                            lineageIds.Add(context.DataflowManager.GetLineageId(propertyNode.Value, input));
                        }
                        else
                        {
                            // Empty entries are dropped: "A;;B" split on ";" gives A and B.
                            foreach (var lineageItem in propertyNode.Value.Split(new[] { propertyNode.LineageIdListSeparator }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                lineageIds.Add(context.DataflowManager.GetLineageId(lineageItem, input));
                            }
                        }

                        if (context.SsisVersion >= SsisVersion.V2012)
                        {
                            // From 2012 on, each ID is wrapped as #{id}: IDs X and Y joined by ";"
                            // give "#{X};#{Y}". A null separator joins with nothing between the
                            // IDs.
                            propertyValue = string.Join(propertyNode.LineageIdListSeparator, lineageIds.Select(i => $"#{{{i}}}").ToArray());
                        }
                        else
                        {
                            propertyValue = string.Join(propertyNode.LineageIdListSeparator, lineageIds.ToArray());
                        }
                        translated = true;
                    }

                    // A null value is emitted as an empty string, and an empty Description falls
                    // back to the node's combined inner annotations.
                    var property = ComponentTranslator.CreatePropertyNode(propertyProvider, 
                        propertyNode.Name, 
                        propertyNode.DataType.ToString(), 
                        "default", 
                        propertyNode.IsArray, 
                        propertyValue ?? string.Empty,
                        string.IsNullOrEmpty(propertyNode.Description) ? propertyNode.CombineAnnotations(AnnotationType.Inner): propertyNode.Description,
                        propertyNode.TypeConverter,
                        propertyNode.UITypeEditor,
                        propertyNode.ContainsId,
                        propertyNode.SupportsExpression ? SsisCustomPropertyExpressionType.Notify : SsisCustomPropertyExpressionType.None,
                        propertyNode.IsArray,
                        propertyNode.ContainsId && !translated,
                        context);

                    propertyProvider.properties.Add(property);
                }
                catch (Exception exceptionMessage)
                {
                    // A property whose construction throws is not added; the error is reported
                    // against the property node, naming the nearest enclosing Component, and the
                    // loop goes on to the next property.
                    context.RunnableContext.ValidationReporter.Report(propertyNode, Severity.Error, "Property {0} of component {1} could not be emitted due to the following issue: {2}", propertyNode.Name, propertyProvider.FirstThisOrParent<Component>().Name, exceptionMessage.Message);
                }
            }
        }
    }
}

/*
 * Builds the emitter's model objects for a dataflow component from Biml AST nodes: the component,
 * its connections, inputs, outputs, input, output and external metadata columns, and custom
 * properties, and afterwards applies error-handling dispositions to them. Most public overloads
 * only fill in defaults and forward to one full overload, which does the work. Every factory
 * branches on context.SsisVersion: from Denali on, an object emits its RefId and lineage is keyed
 * by ref id; before Denali it takes a numeric ID from context.DataflowManager.NextId. The
 * DataflowManager is the shared state: outputs, inputs and output columns are registered with it,
 * and input columns later resolve their lineage ids and cached metadata through it. So an output
 * column must exist and be registered before any input column that reads it is created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Properties;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
    /// <summary>
    /// Stateless factory and helper methods. Ids, ref ids and lineage lookups all come through the
    /// context passed to each call. The only static data is the read-only _defaultLengths table
    /// used by CreateExternalColumn.
    /// </summary>
    public static class ComponentTranslator
    {
        /// <summary>
        /// Treats className as a resource key prefix. For example, "Foo" becomes the keys "FooId",
        /// "FooVersion" and "FooContactInfo", which the final overload looks up in
        /// context.VersionResource. usesDispositions defaults to true.
        /// </summary>
        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateComponent(parentItem, node, className + "Id", className + "Version", className + "ContactInfo", true, context);
        }

        /// <summary>
        /// Same key derivation as the overload above, but the caller chooses usesDispositions.
        /// </summary>
        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, bool usesDispositions, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateComponent(parentItem, node, className + "Id", className + "Version", className + "ContactInfo", usesDispositions, context);
        }

        /// <summary>
        /// The caller supplies all three resource keys. usesDispositions is fixed to true.
        /// </summary>
        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, string versionName, string contactName, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateComponent(parentItem, node, className, versionName, contactName, true, context);
        }

        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, string versionName, string contactName, bool usesDispositions, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // The locale comes from the AST node and is converted to the emitter's integer form
            // before the locale-taking overload is reached.
            var localeId = LanguageTranslator.ToEmitterModel(node.LocaleId);
            return CreateComponent(parentItem, node, className, versionName, contactName, localeId, usesDispositions, context);
        }
        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, string versionName, string contactName, int localeId, bool usesDispositions, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // The version resource is text and is parsed with the invariant culture. Non-numeric
            // text throws FormatException, while a null string makes Convert.ToInt32 return 0.
            var version = Convert.ToInt32(context.VersionResource.GetString(versionName), CultureInfo.InvariantCulture);
            return CreateComponent(parentItem, node, className, version, contactName, localeId, usesDispositions, context);
        }

        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, int version, string contactName, bool usesDispositions, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // Used when the caller already has a numeric version. Only the locale still has to be
            // derived from the node.
            var localeId = LanguageTranslator.ToEmitterModel(node.LocaleId);
            return CreateComponent(parentItem, node, className, version, contactName, localeId, usesDispositions, context);
        }

        /// <summary>
        /// The final overload that every CreateComponent variant reaches. It resolves the class id
        /// and contact info from resources and assigns the version-dependent identity.
        /// </summary>
        public static Component CreateComponent(IFrameworkItem parentItem, AstTransformationNode node, string className, int version, string contactName, int localeId, bool usesDispositions, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // A null contactName looks up the empty key rather than passing null to GetString.
            var contactInfo = context.VersionResource.GetString(contactName ?? string.Empty);

            // ContactInfo falls back from the resource text to the raw contactName and then to an
            // empty string. So a key with no resource entry is emitted as the key text itself.
            // PipelineVersion is always 0 here.
            var toReturn = new Component(parentItem, context)
            {
                Name = node.SsisSafeName,
                ComponentClassId = context.VersionResource.GetString(className),
                Description = node.CombineAnnotations(AnnotationType.Description),
                LocaleId = localeId,
                UsesDispositions = usesDispositions,
                ValidateExternalMetadata = node.ValidateExternalMetadata.ToString(CultureInfo.InvariantCulture),
                Version = version,
                PipelineVersion = 0,
                ContactInfo = contactInfo ?? contactName ?? string.Empty,
            };

            // Denali and later write the component's RefId. Earlier versions instead use a numeric
            // ID drawn from the DataflowManager counter shared by every object built in this
            // class.
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.EmitRefId = toReturn.RefId;
            }
            else
            {
                toReturn.ID = context.DataflowManager.NextId;
            }

            return toReturn;
        }

        /// <summary>
        /// Builds a component's reference to a connection manager. The connection manager is looked
        /// up by the AST node's name on the nearest package found from parentItem, so parentItem
        /// must sit inside an IPackage.
        /// </summary>
        public static Connection CreateConnection(AstNamedNode connectionNode, string name, string description, IFrameworkItem parentItem, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            var package = parentItem.FirstThisOrParent<IPackage>();
            var toReturn = new Connection(parentItem, context)
            {
                Name = name,
                Description = description,
            };

            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.EmitRefId = toReturn.RefId;
                // For a project connection on Denali and later, the id gets an ":external" suffix,
                // so id X becomes "X:external". A package connection uses the connection manager's
                // ref id instead. ConnectionManagerRefId holds the ref id in both cases.
                if (context.SsisDeploymentModel != SsisDeploymentModel.Package && !package.ConnectionManagers.Any(cm => cm.Name == connectionNode.Name))
                {
                    // The ":external" branch is taken only when both conditions hold: the
                    // deployment model is not Package, and the package declares no connection
                    // manager with this exact name. A same-named package-level manager therefore
                    // wins even in project deployment.
                    toReturn.ConnectionManagerId = package.GetConnectionManagerId(context, connectionNode.Name) + ":external";
                }
                else
                {
                    toReturn.ConnectionManagerId = package.GetConnectionManagerRefId(context, connectionNode.Name);
                }
                toReturn.ConnectionManagerRefId = package.GetConnectionManagerRefId(context, connectionNode.Name);
            }
            else
            {
                // Before Denali there is no ref id at all. The reference carries a fresh numeric
                // ID and the connection manager's plain id.
                toReturn.ID = context.DataflowManager.NextId;
                toReturn.ConnectionManagerId = package.GetConnectionManagerId(context, connectionNode.Name);
            }


            return toReturn;
        }

        /// <summary>
        /// The input's name defaults to the AST path node's own name.
        /// </summary>
        public static Input TranslateInput(AstDataflowInputPathNode inputPathNode, IFrameworkItem parentItem, string errorOrTruncationOperation, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return TranslateInput(inputPathNode, inputPathNode.Name, parentItem, errorOrTruncationOperation, context);
        }

        public static Input TranslateInput(AstDataflowInputPathNode inputPathNode, string name, IFrameworkItem parentItem, string errorOrTruncationOperation, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // Error and truncation dispositions start as NotUsed, not NotSet. This lets
            // ProcessErrorHandling overwrite them later, because it leaves only NotSet values
            // alone.
            var toReturn = new Input(parentItem, context)
            {
                AstDataflowInputPathNode = inputPathNode,

                Name = name,

                Description = String.Empty,

                // Most source / destination/ transforms use inputs that have side effects....
                HasSideEffects = true,
                Dangling = false,

                ErrorOrTruncationOperation = errorOrTruncationOperation,
                ErrorRowDisposition = SsisRowDisposition.NotUsed,
                TruncationRowDisposition = SsisRowDisposition.NotUsed,

            };

            // Every input starts with an empty external metadata collection marked IsUsed "False".
            // Callers that need external columns fill or replace it afterwards.
            toReturn.ExternalMetadataColumns = new ExternalMetadataColumns(toReturn, context)
            {
                IsUsed = "False",
            };

            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.EmitRefId = toReturn.RefId;
            }
            else
            {
                toReturn.ID = context.DataflowManager.NextId;
            }

            // The input is recorded against its AST path node in the shared DataflowManager, keyed
            // together with the SSIS version. This happens after the ID or ref id has been
            // assigned.
            context.DataflowManager.RegisterMapping(context.SsisVersion, toReturn, inputPathNode);
            return toReturn;
        }

        /// <summary>
        /// Short form for a plain, non-error output with exclusion group 0 and no synchronous
        /// input.
        /// </summary>
        public static Output TranslateOutput(AstDataflowOutputPathNode outputPathNode, IFrameworkItem parentItem, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return TranslateOutput(outputPathNode, parentItem, context, false, 0, null);
        }

        public static Output TranslateOutput(AstDataflowOutputPathNode outputPathNode, IFrameworkItem parentItem, Ixvatro.Biml.SsisEmitter.IR.Context context, bool isErrorOutput)
        {
            return TranslateOutput(outputPathNode, parentItem, context, isErrorOutput, 0, null);
        }

        /// <summary>
        /// snyId stays "0", the value written when the output has no synchronous input. With an
        /// input, Denali uses its RefId and earlier versions use its numeric ID; for example, ID 57
        /// becomes "57". The description comes from the node's combined Description annotations.
        /// </summary>
        public static Output TranslateOutput(AstDataflowOutputPathNode outputPathNode, IFrameworkItem parentItem, Ixvatro.Biml.SsisEmitter.IR.Context context, bool isErrorOutput, int exclusionGroup, Input input = null)
        {
            var snyId = "0";

            if (input != null)
            {
                snyId = context.SsisVersion >= ModelIteration.Denali ? input.RefId : input.ID.ToString(CultureInfo.InvariantCulture);
            }

            return TranslateOutput(outputPathNode, outputPathNode.CombineAnnotations(AnnotationType.Description), parentItem, context, isErrorOutput, exclusionGroup, snyId);
        }

        /// <summary>
        /// Resolves the synchronous input id the same way as the overload above, but takes the
        /// description from the caller.
        /// </summary>
        public static Output TranslateOutput(AstDataflowOutputPathNode outputPathNode, string description, IFrameworkItem parentItem, Ixvatro.Biml.SsisEmitter.IR.Context context, bool isErrorOutput, int exclusionGroup, Input synchronousInput)
        {
            var syncInputId = "0";

            if (synchronousInput != null)
            {
                syncInputId = context.SsisVersion >= ModelIteration.Denali ? synchronousInput.RefId : synchronousInput.ID.ToString(CultureInfo.InvariantCulture);
            }

            return TranslateOutput(outputPathNode, description, parentItem, context, isErrorOutput, exclusionGroup, syncInputId);
        }

        /// <summary>
        /// The final TranslateOutput overload. The name is the node's SsisSafeName. Error outputs
        /// are only flagged by IsErrorOut, and ProcessErrorHandling later skips outputs flagged
        /// this way.
        /// </summary>
        public static Output TranslateOutput(AstDataflowOutputPathNode outputPathNode, string description, IFrameworkItem parentItem, Ixvatro.Biml.SsisEmitter.IR.Context context, bool isErrorOutput, int exclusionGroup, string synchronousInputId)
        {
            var toReturn = new Output(parentItem, context)
            {
                Name = outputPathNode.SsisSafeName,
                AstDataflowOutputPathNode = outputPathNode,

                Description = description,

                ErrorOrTruncationOperation = String.Empty,

                IsErrorOut = isErrorOutput,

                ExclusionGroup = exclusionGroup,
                SynchronousInputId = synchronousInputId,

                Dangling = false,
            };

            // Add ref ids for denali
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.EmitRefId = toReturn.RefId;
            }
            else
            {
                toReturn.ID = context.DataflowManager.NextId;
            }

            // As with inputs, the external metadata collection starts empty and unused.
            toReturn.ExternalMetadataColumns = new ExternalMetadataColumns(toReturn, context)
            {
                IsUsed = "False",
            };

            // Unlike inputs, outputs are registered without the SSIS version.
            context.DataflowManager.RegisterMapping(toReturn, outputPathNode);

            return toReturn;
        }

        /// <summary>
        /// The lookup string is used both as the lineage key and as the column name.
        /// CreateInputColumnWithLineageLookup then clears the name when it equals the resolved
        /// column's name, so a plain pass-through column gets no name of its own.
        /// </summary>
        public static InputColumn CreateReadOnlyInputColumnWithLineageLookup(Input input, string lineageIdLookup, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateInputColumnWithLineageLookup(input, lineageIdLookup, string.Empty, lineageIdLookup, SsisUsageType.readOnly, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, "0", 0, context);
        }

        /// <summary>
        /// Takes an already resolved lineage id. The column has an empty name and description,
        /// external metadata id "0" and mapped column id 0.
        /// </summary>
        public static InputColumn CreateReadOnlyInputColumn(IFrameworkItem input, string lineageId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateInputColumn(input, string.Empty, string.Empty, lineageId, SsisUsageType.readOnly, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, "0", 0, context);
        }

        /// <summary>
        /// The lineage id is the column's RefId on Denali and later, and its numeric ID as
        /// invariant text before that; for example, ID 42 gives "42". Several overloads below
        /// repeat this choice.
        /// </summary>
        public static InputColumn CreateReadOnlyInputColumn(IFrameworkItem input, ColumnBase columnBase, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            var lineageId = context.SsisVersion >= ModelIteration.Denali ? columnBase.RefId : columnBase.ID.ToString(CultureInfo.InvariantCulture);
            return CreateInputColumn(input, string.Empty, string.Empty, lineageId, SsisUsageType.readOnly, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, "0", 0, context);
        }

        /// <summary>
        /// Read-only column with an explicit name and external metadata id. The lineage id must
        /// already be resolved.
        /// </summary>
        public static InputColumn CreateReadOnlyInputColumn(Input input, string name, string lineageId, string externalMetadataColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateInputColumn(input, name, string.Empty, lineageId, SsisUsageType.readOnly, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, externalMetadataColumnId, 0, context);
        }

        /// <summary>
        /// Like the ColumnBase overload above, but it links the column to an external metadata
        /// column id.
        /// </summary>
        public static InputColumn CreateReadOnlyInputColumn(Input input, ColumnBase columnBase, string externalMetadataColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            var lineageId = context.SsisVersion >= ModelIteration.Denali ? columnBase.RefId : columnBase.ID.ToString(CultureInfo.InvariantCulture);
            return CreateInputColumn(input, string.Empty, string.Empty, lineageId, SsisUsageType.readOnly, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, externalMetadataColumnId, 0, context);
        }

        /// <summary>
        /// Read-write counterpart of CreateReadOnlyInputColumnWithLineageLookup. It keeps the
        /// caller's error and truncation settings instead of NotUsed.
        /// </summary>
        public static InputColumn CreateReadWriteInputColumnWithLineageLookup(Input input, string lineageIdLookup, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateInputColumnWithLineageLookup(input, lineageIdLookup, string.Empty, lineageIdLookup, SsisUsageType.readWrite, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, "0", 0, context);
        }

        /// <summary>
        /// Read-write column whose lineage id comes from a ColumnBase, using the same version rule
        /// as the read-only overloads.
        /// </summary>
        public static InputColumn CreateReadWriteInputColumn(Input input, ColumnBase columnBase, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            var lineageId = context.SsisVersion >= ModelIteration.Denali ? columnBase.RefId : columnBase.ID.ToString(CultureInfo.InvariantCulture);
            return CreateInputColumn(input, string.Empty, string.Empty, lineageId, SsisUsageType.readWrite, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, "0", 0, context);
        }

        /// <summary>
        /// Read-write column for a lineage id that is already resolved.
        /// </summary>
        public static InputColumn CreateReadWriteInputColumn(Input input, string lineageId, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateInputColumn(input, string.Empty, string.Empty, lineageId, SsisUsageType.readWrite, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, "0", 0, context);
        }

        /// <summary>
        /// Resolves a column name or lookup string to a lineage id in the context of the given
        /// input, then fetches the matching output column to compare names.
        /// </summary>
        public static InputColumn CreateInputColumnWithLineageLookup(Input input, string name, string description, string lineageIdLookup, SsisUsageType usageType, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, string externalMetadataColumnId, int mappedColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            try
            {
                var lineageId = context.DataflowManager.GetLineageId(lineageIdLookup, input);
                var lineageColumn = context.DataflowManager.GetOutputColumn(lineageId);

                // The comparison is ordinal and case-sensitive. For example, lookup "CustomerId"
                // resolving to a column named "CustomerId" gives the name "", whereas "customerid"
                // would keep its own name.
                if (lineageColumn != null && lineageColumn.Name == name)
                {
                    name = string.Empty;
                }

                return CreateInputColumn(input, name, description, lineageId, usageType, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, externalMetadataColumnId, mappedColumnId, context);
            }
            catch (Exception)
            {
                // Any exception from the lookup or from column creation is first reported as a
                // validation error naming the column, the input and the owning component, and is
                // then rethrown unchanged. The input therefore needs a Component ancestor.
                context.RunnableContext.ValidationReporter.Report(input, Severity.Error, "Column '{0}' in input {1} for component {2} could not be located in the available lineage columns.", name, input.Name, input.FirstParent<Component>().Name);
                throw;
            }
        }

        /// <summary>
        /// ColumnBase form of CreateInputColumn. It derives the lineage id by the same RefId-or-ID
        /// rule.
        /// </summary>
        public static InputColumn CreateInputColumn(IFrameworkItem input, string name, string description, ColumnBase columnBase, SsisUsageType usageType, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, string externalMetadataColumnId, int mappedColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            var lineageId = context.SsisVersion >= ModelIteration.Denali ? columnBase.RefId : columnBase.ID.ToString(CultureInfo.InvariantCulture);
            return CreateInputColumn(input, name, description, lineageId, usageType, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, externalMetadataColumnId, mappedColumnId, context);
        }

        /// <summary>
        /// The final InputColumn factory. Every input column overload ends here.
        /// </summary>
        public static InputColumn CreateInputColumn(IFrameworkItem input, string name, string description, string lineageId, SsisUsageType usageType, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, string externalMetadataColumnId, int mappedColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            var toReturn = new InputColumn(input, context)
            {
                Name = name,

                Description = description,

                LineageId = lineageId,
                UsageType = usageType,

                ErrorOrTruncationOperation = errorOrTruncationOperation,
                ErrorRowDisposition = errorRowDisposition,
                TruncationRowDisposition = truncationRowDisposition,

                ExternalMetadataColumnId = externalMetadataColumnId,
                MappedColumnId = mappedColumnId,
            };

            // On Denali and later, the input column copies the name, type, length, code page,
            // flags, precision, scale and sort position of the output column behind lineageId.
            // GetOutputColumn must find that column, so it has to be registered first.
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                var lineageColumn = context.DataflowManager.GetOutputColumn(lineageId);
                toReturn.EmitRefId = toReturn.RefId;
                toReturn.CachedName = lineageColumn.Name;
                toReturn.CachedDataType = lineageColumn.DataType;
                toReturn.CachedLength = lineageColumn.Length;
                toReturn.CachedCodePage = lineageColumn.CodePage;
                toReturn.CachedComparisonFlags = lineageColumn.ComparisonFlags;

                toReturn.CachedPrecision = lineageColumn.Precision;
                toReturn.CachedScale = lineageColumn.Scale;
                toReturn.CachedSortKeyPosition = lineageColumn.SortKeyPosition;
            }
            else
            {
                // Before Denali, the column gets only a numeric ID, and none of the cached
                // metadata is filled in.
                toReturn.ID = context.DataflowManager.NextId;
            }

            return toReturn;
        }

        /// <summary>
        /// Short form with an empty description, zero comparison and special flags, external
        /// metadata id "0" and mapped column id 0.
        /// </summary>
        public static OutputColumn CreateOutputColumn(AstDataflowColumnOverrideNode overrideNode, Output parentItem, string name, int precision, int scale, int length, SsisDataType dataType, int codePage, int sortKeyPosition, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateOutputColumn(overrideNode, parentItem, name, string.Empty, precision, scale, length, dataType, codePage, sortKeyPosition, 0, 0, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, "0", 0, context);
        }

        /// <summary>
        /// Unpacks precision, scale, length, type and code page from the data type information
        /// object.
        /// </summary>
        public static OutputColumn CreateOutputColumn(AstDataflowColumnOverrideNode overrideNode, Output parentItem, string name, string description, Ixvatro.Biml.SsisEmitter.IR.SsisDataTypeInformation dataType, int sortKeyPosition, int comparisonFlags, int specialFlags, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition, SsisRowDisposition truncationRowDisposition, string externalMetadataColumnId, int mappedColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            return CreateOutputColumn(overrideNode, parentItem, name, description, dataType.Precision, dataType.Scale, dataType.Length, dataType.SsisDataType, dataType.CodePage, sortKeyPosition, comparisonFlags, specialFlags, errorOrTruncationOperation, errorRowDisposition, truncationRowDisposition, externalMetadataColumnId, mappedColumnId, context);
        }

        /// <summary>
        /// The main OutputColumn factory. Order matters: downgrade the type, build the column,
        /// assign identity, apply AST overrides, register, then mark the output as sorted.
        /// </summary>
        public static OutputColumn CreateOutputColumn(AstDataflowColumnOverrideNode astDataflowColumnOverrideNode, Output parentItem, string name,
            string description, int precision, int scale, int length, SsisDataType dataType, int codePage, int sortKeyPosition,
            int comparisonFlags, int specialFlags, string errorOrTruncationOperation, SsisRowDisposition errorRowDisposition,
            SsisRowDisposition truncationRowDisposition, string externalMetadataColumnId, int mappedColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            if (context.SsisVersion < ModelIteration.Katmai)
            {
                // precision and scale are passed by ref, so any values the downgrade resets are
                // the ones stored on the column below.
                dataType = DowngradeDataType(dataType, name, context, ref precision, ref scale);
            }

            var toReturn = new OutputColumn(parentItem, context)
            {
                Name = name,

                Description = description,

                Precision = precision,
                Scale = scale,
                Length = length,
                SsisDataType = dataType,
                CodePage = codePage,

                SortKeyPosition = sortKeyPosition,

                ComparisonFlags = comparisonFlags,
                SpecialFlags = specialFlags,

                ErrorOrTruncationOperation = errorOrTruncationOperation,
                ErrorRowDisposition = errorRowDisposition,
                TruncationRowDisposition = truncationRowDisposition,

                ExternalMetadataColumnId = externalMetadataColumnId,
                MappedColumnId = mappedColumnId,
            };

            // On Denali and later the column is its own lineage, so LineageId equals RefId. Before
            // Denali, one counter value serves as both: for example, NextId 17 gives ID 17 and
            // LineageId "17".
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.LineageId = toReturn.RefId;
                toReturn.EmitRefId = toReturn.RefId;
            }
            else
            {
                var id = context.DataflowManager.NextId;
                toReturn.ID = id;
                toReturn.LineageId = id.ToString(CultureInfo.InvariantCulture);
            }

            // Overrides are applied after identity is assigned and before registration with the
            // DataflowManager.
            ApplyPropertyOverrides(toReturn, astDataflowColumnOverrideNode);

            context.DataflowManager.RegisterMapping(toReturn);

            // This check reads the sortKeyPosition argument, not the column's property. A
            // SortKeyPosition set only through an override node therefore does not mark the output
            // as sorted. IsSorted is never reset to false here.
            if (sortKeyPosition > 0)
            {
                // If we are adding a column with a non-zero sort position we need it to indicate
                // that the output the column is associated with is sorted.
                parentItem.IsSorted = true;
            }

            return toReturn;
        }

        /// <summary>
        /// Copies explicit AST overrides onto an output column; a null override node changes
        /// nothing. Numeric fields use -1 to mean "not overridden", so 0 is a real override value.
        /// The type uses DT_EMPTY as its marker, strings use empty, and dispositions apply only
        /// when flagged as explicitly set.
        /// </summary>
        private static void ApplyPropertyOverrides(OutputColumn outputColumn, AstDataflowColumnOverrideNode overrideNode)
        {
            if (overrideNode != null)
            {
                if (!String.IsNullOrEmpty(overrideNode.OutputAlias))
                {
                    outputColumn.Name = overrideNode.OutputAlias;
                }
                if (!String.IsNullOrEmpty(overrideNode.Description))
                {
                    outputColumn.Description = overrideNode.Description;
                }

                if (overrideNode.SsisDataTypeOverride != SsisDataType.DT_EMPTY)
                {
                    outputColumn.SsisDataType = overrideNode.SsisDataTypeOverride;
                }
                if (overrideNode.Length > -1)
                {
                    outputColumn.Length = overrideNode.Length;
                }
                if (overrideNode.Precision > -1)
                {
                    outputColumn.Precision = overrideNode.Precision;
                }
                if (overrideNode.Scale > -1)
                {
                    outputColumn.Scale = overrideNode.Scale;
                }
                if (overrideNode.SortKeyPosition > -1)
                {
                    outputColumn.SortKeyPosition = overrideNode.SortKeyPosition;
                }
                if (overrideNode.ComparisonFlags > -1)
                {
                    outputColumn.ComparisonFlags = overrideNode.ComparisonFlags;
                }
                if (overrideNode.SpecialFlags > -1)
                {
                    outputColumn.SpecialFlags = overrideNode.SpecialFlags;
                }
                if (overrideNode.CodePage > -1)
                {
                    outputColumn.CodePage = overrideNode.CodePage;
                }
                if (!String.IsNullOrEmpty(overrideNode.ErrorOrTruncationOperation))
                {
                    outputColumn.ErrorOrTruncationOperation = overrideNode.ErrorOrTruncationOperation;
                }
                if (overrideNode.IsErrorRowDispositionExplicitlySet)
                {
                    outputColumn.ErrorRowDisposition = EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(overrideNode.ErrorRowDisposition);
                }
                if (overrideNode.IsTruncationRowDispositionExplicitlySet)
                {
                    outputColumn.TruncationRowDisposition = EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(overrideNode.TruncationRowDisposition);
                }

                // Handle raw properties
                foreach (var outputProperty in overrideNode.Properties)
                {
                    // Raw properties run after the typed overrides, so a raw property with the
                    // same target wins. Entries with an empty name are ignored.
                    if (!string.IsNullOrEmpty(outputProperty.PropertyName))
                    {
                        // The lookup is by exact, case-sensitive public property name on
                        // OutputColumn. A name that matches no property is skipped without any
                        // report.
                        var property = typeof(OutputColumn).GetProperty(outputProperty.PropertyName);
                        if (property != null)
                        {
                            property.SetValue(outputColumn, ParsePropertyValue(outputProperty.Value, property.PropertyType), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the text of a raw property to the target property type. Conversion failures
        /// throw out of here to the caller.
        /// </summary>
        private static object ParsePropertyValue(string propertyValue, Type propertyType)
        {
            int convertedInt;
            // Lets booleans be written as numbers: "0" becomes false and any other integer, such
            // as "2" or "-1", becomes true. Text like "True" is not a number and goes straight to
            // the conversion below.
            if (propertyType == typeof(bool) && int.TryParse(propertyValue, out convertedInt))
            {
                propertyValue = convertedInt == 0 ? "false" : "true";
            }

            // Enum names are matched ignoring case.
            if (propertyType.IsEnum)
                return Enum.Parse(propertyType, propertyValue, true);

            // Guids use the Guid constructor, because Convert.ChangeType cannot produce a Guid
            // from text.
            if (propertyType == typeof(Guid))
                return new Guid(propertyValue);

            return Convert.ChangeType(propertyValue, propertyType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps the newer date and time types to older ones for SSIS versions below Katmai. It also
        /// returns through ref whatever precision and scale the older type needs.
        /// </summary>
        private static SsisDataType DowngradeDataType(SsisDataType dataType, string columnName, Ixvatro.Biml.SsisEmitter.IR.Context context, ref int precision, ref int scale)
        {
            var newType = dataType;

            switch (dataType)
            {
                // DT_DBTIME2 becomes DT_DBTIME, and both precision and scale are reset to 0.
                case SsisDataType.DT_DBTIME2:
                    newType = SsisDataType.DT_DBTIME;
                    precision = 0;
                    scale = 0;
                    break;
                case SsisDataType.DT_DBTIMESTAMP2:
                    newType = SsisDataType.DT_DBTIMESTAMP;
                    precision = 0;
                    scale = 0;
                    break;
                // The offset type loses its offset and becomes DT_DBTIMESTAMP. Precision is always
                // cleared, but scale only below Denali.
                case SsisDataType.DT_DBTIMESTAMPOFFSET:
                    newType = SsisDataType.DT_DBTIMESTAMP;
                    precision = 0;
                    if (context.SsisVersion < ModelIteration.Denali)
                        scale = 0;
                    break;
            }

            // A warning is reported only when the type actually changed. Types not listed in the
            // switch pass through silently.
            if (dataType != newType)
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "Output Column {0} uses data type {1}, which is not supported for the selected version of SSIS. The data type has been changed to {2}.", columnName, dataType, newType);

            return newType;
        }

        /// <summary>
        /// Makes sure the error output used the required output error columns.
        /// </summary>
        /// <param name="errorOutput">The error output.</param>
        public static void AddDefaultErrorOutputColumns(AstTransformationNode node, AstDataflowOutputPathNode errorPathNode, Output errorOutput, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // SpecialFlags 1 marks the ErrorCode column. It is added only when no column carries
            // that flag, so repeated calls or user-defined columns never produce a duplicate. Its
            // override node is looked up by the name "ErrorCode".
            if (!errorOutput.outputColumns.Any(i => i.SpecialFlags == 1))
            {
                errorOutput.outputColumns.Add(CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, errorPathNode, "ErrorCode"), errorOutput, "ErrorCode", string.Empty, 0, 0, 0, SsisDataType.DT_I4, 0, 0, 0, 1, String.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, "0", 0, context));
            }

            // SpecialFlags 2 marks the ErrorColumn column, with the same add-if-missing rule. Both
            // default columns are DT_I4 with zero length, precision and scale.
            if (!errorOutput.outputColumns.Any(i => i.SpecialFlags == 2))
            {
                errorOutput.outputColumns.Add(CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, errorPathNode, "ErrorColumn"), errorOutput, "ErrorColumn", string.Empty, 0, 0, 0, SsisDataType.DT_I4, 0, 0, 0, 2, String.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, "0", 0, context));
            }
        }

        /// <summary>
        /// Builds a column for an external metadata collection. Type and code page are always set,
        /// while length, precision and scale depend on the flags and version checked below.
        /// </summary>
        public static ExternalMetadataColumn CreateExternalColumn(IFrameworkItem parentItem, string name, string description, int precision, int scale, int length, SsisDataType dataType, int codePage, int mappedColumnId, Ixvatro.Biml.SsisEmitter.IR.Context context, bool doNotEmitOutputColumn, bool useAllDataTypeModifiers)
        {
            var toReturn = new ExternalMetadataColumn(parentItem, context)
            {
                Name = name,

                Description = description,

                SsisDataType = dataType,
                CodePage = codePage,

                MappedColumnId = mappedColumnId,

                DoNotEmitOutputColumn = doNotEmitOutputColumn,
            };

            // With useAllDataTypeModifiers, precision and scale are always written, but length
            // only when it differs from the type's default. For example, DT_I4 with length 4
            // leaves Length unset, while DT_WSTR with 50 sets it. A type missing from
            // _defaultLengths throws KeyNotFoundException.
            if (useAllDataTypeModifiers)
            {
                if (_defaultLengths[dataType] != length)
                {
                    toReturn.Length = length;
                }

                toReturn.Precision = precision;
                toReturn.Scale = scale;
            }
            else
            {
                // Before Denali, precision and scale are always written. From Denali on, only the
                // listed date, time, decimal, numeric, floating-point and DT_BSTR types carry
                // them.
                if (context.SsisVersion < ModelIteration.Denali ||
                    dataType == SsisDataType.DT_BYREF_DBDATE ||
                    dataType == SsisDataType.DT_BYREF_DBTIME ||
                    dataType == SsisDataType.DT_BYREF_DBTIME2 ||
                    dataType == SsisDataType.DT_BYREF_DBTIMESTAMP ||
                    dataType == SsisDataType.DT_BYREF_DBTIMESTAMP2 ||
                    dataType == SsisDataType.DT_BYREF_DBTIMESTAMPOFFSET ||
                    dataType == SsisDataType.DT_BYREF_DECIMAL ||
                    dataType == SsisDataType.DT_BYREF_FILETIME ||
                    dataType == SsisDataType.DT_BYREF_NUMERIC ||
                    dataType == SsisDataType.DT_BYREF_R4 ||
                    dataType == SsisDataType.DT_BYREF_R8 ||
                    dataType == SsisDataType.DT_DBDATE ||
                    dataType == SsisDataType.DT_DBTIME ||
                    dataType == SsisDataType.DT_DBTIME2 ||
                    dataType == SsisDataType.DT_DBTIMESTAMP ||
                    dataType == SsisDataType.DT_DBTIMESTAMP2 ||
                    dataType == SsisDataType.DT_DBTIMESTAMPOFFSET ||
                    dataType == SsisDataType.DT_DECIMAL ||
                    dataType == SsisDataType.DT_FILETIME ||
                    dataType == SsisDataType.DT_NUMERIC ||
                    dataType == SsisDataType.DT_R4 ||
                    dataType == SsisDataType.DT_R8 ||
                    dataType == SsisDataType.DT_BSTR)
                {
                    toReturn.Precision = precision;
                    toReturn.Scale = scale;
                }

                // Likewise, length is written for every type before Denali. From Denali on, only
                // the listed string, binary, text and null types carry it, and DT_BSTR appears in
                // both lists.
                if (context.SsisVersion < ModelIteration.Denali ||
                    dataType == SsisDataType.DT_WSTR ||
                    dataType == SsisDataType.DT_STR ||
                    dataType == SsisDataType.DT_BYTES ||
                    dataType == SsisDataType.DT_IMAGE ||
                    dataType == SsisDataType.DT_TEXT ||
                    dataType == SsisDataType.DT_NTEXT ||
                    dataType == SsisDataType.DT_NULL ||
                    dataType == SsisDataType.DT_BSTR)
                {
                    toReturn.Length = length;
                }
            }

            // External columns follow the same identity rule as the other objects: a ref id on
            // Denali and later, a numeric ID before it.
            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.EmitRefId = toReturn.RefId;
            }
            else
            {
                toReturn.ID = context.DataflowManager.NextId;
            }

            return toReturn;
        }

        /// <summary>
        /// AddNullableProperty forms default the expression type to None and the state to
        /// "default". They always create a non-array property with no type converter or editor and
        /// containsId false.
        /// </summary>
        public static void AddNullableProperty(PipelinePropertyProvider pipelinePropertyProvider, string name, TypeCode dataType, object value, string description, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            AddNullableProperty(pipelinePropertyProvider, name, dataType, value, description, SsisCustomPropertyExpressionType.None, context);
        }

        public static void AddNullableProperty(PipelinePropertyProvider pipelinePropertyProvider, string name, TypeCode dataType, object value, string description, SsisCustomPropertyExpressionType expressionType, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            AddNullableProperty(pipelinePropertyProvider, name, dataType, "default", value, description, expressionType, context);
        }

        public static void AddNullableProperty(PipelinePropertyProvider pipelinePropertyProvider, string name, TypeCode dataType, string propertyState, object value, string description, SsisCustomPropertyExpressionType expressionType, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // A null value is allowed here; CreatePropertyNode then types the property as
            // System.Null.
            var propertyNode = CreatePropertyNode(pipelinePropertyProvider, name, dataType, propertyState, false, value, description, string.Empty, string.Empty, false, expressionType, context);
            pipelinePropertyProvider.properties.Add(propertyNode);
        }

        /// <summary>
        /// Non-array property with state "default" and no converter or editor, but with the
        /// caller's containsId and expression type.
        /// </summary>
        public static void AddPropertyNode(PipelinePropertyProvider propertyProvider, string name, TypeCode dataType, object value, string description, bool containsId, SsisCustomPropertyExpressionType expressionType, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            propertyProvider.properties.Add(CreatePropertyNode(propertyProvider, name, dataType, "default", false, value, description, string.Empty, string.Empty, containsId, expressionType, context));
        }

        /// <summary>
        /// Short form for plain properties: no id, no expression notification, and the type
        /// converter and editor only when given.
        /// </summary>
        public static void AddPropertyNode(this PipelinePropertyProvider propertyProvider, string name, TypeCode dataType, bool isArray, object value, string description, string typeConverter = "", string editor = "", bool containsId = false, Ixvatro.Biml.SsisEmitter.IR.Context context = null)
        {
            AddPropertyNode(propertyProvider, name, dataType, isArray, value, description, typeConverter, editor, containsId, SsisCustomPropertyExpressionType.None, context);
        }

        public static void AddPropertyNode(PipelinePropertyProvider propertyProvider, string name, TypeCode dataType, bool isArray, object value, string description, string typeConverter, string uiTypeEditor, bool containsId, SsisCustomPropertyExpressionType expressionType, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            propertyProvider.properties.Add(CreatePropertyNode(propertyProvider, name, dataType, "default", isArray, value, description, typeConverter, uiTypeEditor, containsId, expressionType, context));
        }

        public static void AddPropertyNode(PipelinePropertyProvider propertyProvider, string name, TypeCode dataType, bool isArray, object value, string description, string typeConverter, string uiTypeEditor, bool containsId, SsisCustomPropertyExpressionType expressionType, bool isUnencodedXml, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // With no explicit escapeIds, ids are escaped exactly when the property is declared to
            // contain an id.
            AddPropertyNode(propertyProvider, name, dataType, isArray, value, description, typeConverter, uiTypeEditor, containsId, expressionType, isUnencodedXml, containsId, context);
        }

        public static void AddPropertyNode(PipelinePropertyProvider propertyProvider, string name, TypeCode dataType, bool isArray, object value, string description, string typeConverter, string uiTypeEditor, bool containsId, SsisCustomPropertyExpressionType expressionType, bool isUnencodedXml, bool escapeIds, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // The TypeCode is turned into its name, for example TypeCode.Int32 gives "Int32".
            // CreatePropertyNode then prefixes it with "System.".
            propertyProvider.properties.Add(CreatePropertyNode(propertyProvider, name, dataType.ToString(), "default", isArray, value, description, typeConverter, uiTypeEditor, containsId, expressionType, isUnencodedXml, escapeIds, context));
        }

        public static PipelineProperty CreatePropertyNode(IFrameworkItem parentItem, string name, TypeCode dataType, string propertyState, bool isArray, object value, string description, string typeConverter, string uiTypeEditor, bool containsId, SsisCustomPropertyExpressionType expressionType, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // Passes isUnencodedXml false, so the value is wrapped as ordinary encoded XML.
            return CreatePropertyNode(parentItem, name, dataType, propertyState, isArray, value, description, typeConverter, uiTypeEditor, containsId, expressionType, false, context);
        }

        public static PipelineProperty CreatePropertyNode(IFrameworkItem parentItem, string name, TypeCode dataType, string propertyState, bool isArray, object value, string description, string typeConverter, string uiTypeEditor, bool containsId, SsisCustomPropertyExpressionType expressionType, bool isUnencodedXml, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // escapeIds again follows containsId, as in the AddPropertyNode overloads.
            return CreatePropertyNode(parentItem, name, dataType.ToString(), propertyState, isArray, value, description, typeConverter, uiTypeEditor, containsId, expressionType, isUnencodedXml, containsId, context);
        }

        /// <summary>
        /// The final property factory. It normalises the type name, renders the value as text,
        /// escapes id references for Denali, and builds the PipelineProperty.
        /// </summary>
        public static PipelineProperty CreatePropertyNode(IFrameworkItem parentItem, string name, string dataType, string propertyState, bool isArray, object value, string description, string typeConverter, string uiTypeEditor, bool containsId, SsisCustomPropertyExpressionType expressionType, bool isUnencodedXml, bool escapeIds, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            // Strips a leading "System." so that "System.Int32" and "Int32" both end up as
            // "Int32". The prefix is added back exactly once when DataType is set below.
            if (dataType != null && dataType.StartsWith("System.", StringComparison.Ordinal))
            {
                if (dataType.Length > "System.".Length)
                {
                    dataType = dataType.Substring("System.".Length);
                }
            }

            string valueString;
            // Boolean values are written in lowercase. A null value converts to false here, giving
            // "false", though the type is still reset to System.Null further down.
            if (string.Equals(dataType, "Boolean", StringComparison.OrdinalIgnoreCase))
            {
                valueString = ConvertBoolean(Convert.ToBoolean(value, CultureInfo.CurrentCulture));
            }
            else
            {
                // Other values use their own ToString, and null becomes an empty string.
                valueString = value == null ? string.Empty : value.ToString();
            }

            // From Denali on, id-bearing values are written as a reference wrapped in "#{" and
            // "}". Empty values are never wrapped.
            if (context.SsisVersion >= ModelIteration.Denali && escapeIds && !string.IsNullOrEmpty(valueString))
            {
                // The placeholder ids "0" and "-1" are first turned into an invalid reference
                // under the enclosing pipeline. For example, with a pipeline ref id P, "0" becomes
                // "#{P\0:invalid}". This needs a Pipeline at or above parentItem.
                if (valueString == "0" || valueString == "-1")
                {
                    valueString = parentItem.FirstThisOrParent<Pipeline>().RefId + "\\" + valueString + ":invalid";
                }
                valueString = "#{" + valueString + "}";
            }
            var toReturn = new PipelineProperty(parentItem, context)
            {
                Name = name,

                DataType = string.Format(CultureInfo.InvariantCulture, "System.{0}", dataType),

                State = propertyState,

                IsArray = isArray,

                Description = description,

                TypeConverter = typeConverter ?? string.Empty,
                UITypeEditor = uiTypeEditor ?? string.Empty,

                ContainsId = containsId,

                ExpressionType = expressionType,

                Value = new UnencodedXml(valueString, isUnencodedXml),
            };

            // Properties get a numeric ID only before Denali. From Denali on, no identity is
            // assigned to them here.
            if (context.SsisVersion < ModelIteration.Denali)
            {
                toReturn.ID = context.DataflowManager.NextId;
            }

            // The null check uses the original value, not valueString, so an empty string value
            // keeps its declared type.
            if (value == null)
            {
                // If the value is null, then we need to make sure the type makes sense with the null value...
                toReturn.DataType = "System.Null";
            }

            return toReturn;
        }

        /// <summary>
        /// Produces "true" or "false" rather than .NET's "True" or "False".
        /// </summary>
        private static string ConvertBoolean(bool value)
        {
            return value.ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
        }

        /// <summary>
        /// Applies error-handling settings in three layers, where each later layer overwrites the
        /// earlier one. Component-wide values go on every input, input column, non-error output and
        /// output column; then per-input or per-output entries apply; then per-column entries. A
        /// null errorHandling node leaves everything unchanged.
        /// </summary>
        public static void ProcessErrorHandling(AstComponentErrorHandlingNode errorHandling, Component component, Ixvatro.Biml.SsisEmitter.IR.Context context)
        {
            if (errorHandling == null)
                return;

            foreach (var input in component.inputs)
            {
                ProcessErrorHandling(input, errorHandling.ErrorRowDisposition, errorHandling.TruncationRowDisposition);

                foreach (var column in input.inputColumns)
                {
                    ProcessErrorHandling(column, errorHandling.ErrorRowDisposition, errorHandling.TruncationRowDisposition);
                }

                var inputName = input.Name;
                // Inputs are matched to their error-handling entry by exact name, and with
                // duplicate entries the first one wins.
                var inputError = errorHandling.Inputs.FirstOrDefault(item => item.InputName == inputName);
                if (inputError != null)
                {
                    ProcessErrorHandling(input, inputError.ErrorRowDisposition, inputError.TruncationRowDisposition);

                    foreach (var column in input.inputColumns)
                    {
                        ProcessErrorHandling(column, inputError.ErrorRowDisposition, inputError.TruncationRowDisposition);
                    }
                    // Per-column entries for inputs are matched through lineage. Each input
                    // column's LineageId is looked up among the output columns available to this
                    // input.
                    var lineages = context.DataflowManager.GetAvailableOutputColumns(input);

                    foreach (var inputColumn in input.inputColumns)
                    {
                        var lineageId = inputColumn.LineageId;
                        var lineageColumn = lineages.FirstOrDefault(item => item.LineageId == lineageId);
                        if (lineageColumn != null)
                        {
                            // The upstream column's name is tried first, then the input column's
                            // own Name. For example, a column with an empty name reading lineage
                            // column "CustName" is found only through "CustName".
                            var lineageColumnError = inputError.Columns.FirstOrDefault(item => item.ColumnName == lineageColumn.Name);
                            if (lineageColumnError == null)
                            {
                                lineageColumnError = inputError.Columns.FirstOrDefault(item => item.ColumnName == inputColumn.Name);
                            }

                            if (lineageColumnError != null)
                            {
                                ProcessErrorHandling(inputColumn, lineageColumnError.ErrorRowDisposition, lineageColumnError.TruncationRowDisposition);
                            }
                        }
                    }
                }
            }

            // Error outputs are skipped entirely, so their dispositions are never changed here.
            foreach (var output in component.outputs.Where(item => !item.IsErrorOut))
            {
                ProcessErrorHandling(output, errorHandling.ErrorRowDisposition, errorHandling.TruncationRowDisposition);

                foreach (var column in output.outputColumns)
                {
                    ProcessErrorHandling(column, errorHandling.ErrorRowDisposition, errorHandling.TruncationRowDisposition);
                }

                var outputName = output.Name;
                // Unlike inputs, output entries are matched through their referenced Output's name
                // rather than a stored name string.
                var outputError = errorHandling.Outputs.FirstOrDefault(item => item.Output.Name == outputName);
                if (outputError != null)
                {
                    ProcessErrorHandling(output, outputError.ErrorRowDisposition, outputError.TruncationRowDisposition);

                    foreach (var column in output.outputColumns)
                    {
                        ProcessErrorHandling(column, outputError.ErrorRowDisposition, outputError.TruncationRowDisposition);
                    }

                    // Output columns are matched by their own name only; there is no lineage step
                    // as there is for inputs.
                    foreach (var column in output.outputColumns)
                    {
                        var columnName = column.Name;
                        var columnError = outputError.Columns.FirstOrDefault(item => item.ColumnName == columnName);
                        if (columnError != null)
                        {
                            ProcessErrorHandling(column, columnError.ErrorRowDisposition, columnError.TruncationRowDisposition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three private overloads share one rule: a disposition still NotSet is left alone,
        /// and anything else, including NotUsed, is replaced with the converted Biml value. Error
        /// and truncation dispositions are handled independently.
        /// </summary>
        private static void ProcessErrorHandling(InputOutputColumnBase outputColumn, ErrorRowDisposition errorRowDisposition, TruncationRowDisposition truncationRowDisposition)
        {
            if (outputColumn.ErrorRowDisposition != SsisRowDisposition.NotSet)
            {
                outputColumn.ErrorRowDisposition = EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(errorRowDisposition);
            }

            if (outputColumn.TruncationRowDisposition != SsisRowDisposition.NotSet)
            {
                outputColumn.TruncationRowDisposition = EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(truncationRowDisposition);
            }


        }
        /// <summary>
        /// Same rule for input columns.
        /// </summary>
        private static void ProcessErrorHandling(InputColumn inputColumn, ErrorRowDisposition errorRowDisposition, TruncationRowDisposition truncationRowDisposition)
        {
            if (inputColumn.ErrorRowDisposition != SsisRowDisposition.NotSet)
            {
                inputColumn.ErrorRowDisposition = EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(errorRowDisposition);
            }

            if (inputColumn.TruncationRowDisposition != SsisRowDisposition.NotSet)
            {
                inputColumn.TruncationRowDisposition = EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(truncationRowDisposition);
            }
        }

        /// <summary>
        /// Same rule for the input or output object itself.
        /// </summary>
        private static void ProcessErrorHandling(InputOutputBase input, ErrorRowDisposition errorRowDisposition, TruncationRowDisposition truncationRowDisposition)
        {
            if (input.ErrorRowDisposition != SsisRowDisposition.NotSet)
            {
                input.ErrorRowDisposition = EnumTranslator.Convert<ErrorRowDisposition, SsisRowDisposition>(errorRowDisposition);
            }

            if (input.TruncationRowDisposition != SsisRowDisposition.NotSet)
            {
                input.TruncationRowDisposition = EnumTranslator.Convert<TruncationRowDisposition, SsisRowDisposition>(truncationRowDisposition);
            }
        }

        /// <summary>
        /// Copies the type, precision, scale, length, code page and flags of an existing column
        /// under a new name. Sort position, dispositions and the error operation are not copied but
        /// come from the arguments or reset to NotUsed and empty. No type downgrade or overrides
        /// are applied, and identity is assigned as in CreateOutputColumn.
        /// </summary>
        public static OutputColumn CreateOutputColumnFromExisting(Output parentItem, string name, OutputColumn existingColumn, Ixvatro.Biml.SsisEmitter.IR.Context context, int sortKeyPosition = 0, string externalMetadataColumnId = "0", int mappedColumnId = 0)
        {
            var toReturn = new OutputColumn(parentItem, context)
            {
                // Copy over everything from the old column
                Name = name,

                Description = existingColumn.Description,

                Precision = existingColumn.Precision,
                Scale = existingColumn.Scale,
                Length = existingColumn.Length,
                DataType = existingColumn.DataType,
                CodePage = existingColumn.CodePage,

                SortKeyPosition = sortKeyPosition,

                ComparisonFlags = existingColumn.ComparisonFlags,
                SpecialFlags = existingColumn.SpecialFlags,

                ErrorOrTruncationOperation = String.Empty,
                ErrorRowDisposition = SsisRowDisposition.NotUsed,
                TruncationRowDisposition = SsisRowDisposition.NotUsed,

                ExternalMetadataColumnId = externalMetadataColumnId,
                MappedColumnId = mappedColumnId,
            };

            if (context.SsisVersion >= ModelIteration.Denali)
            {
                toReturn.LineageId = toReturn.RefId;
                toReturn.EmitRefId = toReturn.RefId;
            }
            else
            {
                var id = context.DataflowManager.NextId;
                toReturn.ID = id;
                toReturn.LineageId = id.ToString(CultureInfo.InvariantCulture);
            }

            // The copy is registered as a column in its own right, with its own lineage id, not
            // the source column's.
            context.DataflowManager.RegisterMapping(toReturn);

            // As in CreateOutputColumn, only a positive sortKeyPosition argument marks the output
            // as sorted.
            if (sortKeyPosition > 0)
            {
                // If we are adding a column with a non-zero sort position we need it to indicate
                // that the output the column is associated with is sorted.
                parentItem.IsSorted = true;
            }

            return toReturn;
        }

        /// <summary>
        /// Reports a mapping whose source column is missing from the available lineage. The message
        /// is filled with the source column, the node name and the node's runtime type.
        /// </summary>
        public static void AddLineageColumnNotFoundError(Ixvatro.Biml.SsisEmitter.IR.Context context, AstTransformationNode node, AstDataflowColumnMappingNode localColumn)
        {
            context.RunnableContext.ValidationReporter.Report(localColumn, "Column", Severity.Error, ValidationCode.BimlCompiler, String.Format(CultureInfo.InvariantCulture, Resources.ErrorSourceColumnNotFound, localColumn.SourceColumn, node.Name, node.GetType()), Resources.ErrorSourceColumnNotFoundRecommendation);
        }

        public static void AddExternalColumnNotFoundError(Ixvatro.Biml.SsisEmitter.IR.Context context, AstTransformationNode node, AstDataflowColumnMappingNode column, string propertyName, bool useSourceColumn)
        {
            // useSourceColumn picks which side of the mapping is named in the message. The error
            // is attached to the given property name of the mapping node.
            context.RunnableContext.ValidationReporter.Report(column, propertyName, Severity.Error, ValidationCode.BimlCompiler, String.Format(CultureInfo.InvariantCulture, Resources.ErrorExternalColumnNotFound, useSourceColumn ? column.SourceColumn : column.TargetColumn, node.Name, node.GetType()), Resources.ErrorExternalColumnNotFoundRecommendation);
        }

        public static void AddColumnMappingMismatchedDataTypes(Ixvatro.Biml.SsisEmitter.IR.Context context, AstTransformationNode node, AstDataflowColumnMappingNode localColumn, string sourceDataType, string targetDataType)
        {
            // The message names the source and target columns along with both data type strings,
            // exactly as the caller passes them.
            context.RunnableContext.ValidationReporter.Report(localColumn, "DataflowColumn", Severity.Error, ValidationCode.BimlCompiler, String.Format(CultureInfo.InvariantCulture, Resources.ErrorColumnMismatchedDataTypes, localColumn.SourceColumn, node.Name, node.GetType(), localColumn.TargetColumn, sourceDataType, targetDataType), Resources.ErrorColumnMismatchedDataTypesRecommendation);
        }

        /// <summary>
        /// The default length of each data type.
        /// </summary>
        private static Dictionary<SsisDataType, int> _defaultLengths = new Dictionary<SsisDataType, int>
        {
            { SsisDataType.DT_BOOL, 1 },
            { SsisDataType.DT_BYREF_BOOL, 0 },
            { SsisDataType.DT_BYREF_CY, 0 },
            { SsisDataType.DT_BYREF_DATE, 0 },
            { SsisDataType.DT_BYREF_DBDATE, 0 },
            { SsisDataType.DT_BYREF_DBTIME, 0 },
            { SsisDataType.DT_BYREF_DBTIME2, 0 },
            { SsisDataType.DT_BYREF_DBTIMESTAMP, 0 },
            { SsisDataType.DT_BYREF_DBTIMESTAMP2, 0 },
            { SsisDataType.DT_BYREF_DBTIMESTAMPOFFSET, 0 },
            { SsisDataType.DT_BYREF_DECIMAL, 0 },
            { SsisDataType.DT_BYREF_FILETIME, 0 },
            { SsisDataType.DT_BYREF_GUID, 0 },
            { SsisDataType.DT_BYREF_I1, 0 },
            { SsisDataType.DT_BYREF_I2, 0 },
            { SsisDataType.DT_BYREF_I4, 0 },
            { SsisDataType.DT_BYREF_I8, 0 },
            { SsisDataType.DT_BYREF_NUMERIC, 0 },
            { SsisDataType.DT_BYREF_R4, 0 },
            { SsisDataType.DT_BYREF_R8, 0 },
            { SsisDataType.DT_BYREF_UI1, 0 },
            { SsisDataType.DT_BYREF_UI2, 0 },
            { SsisDataType.DT_BYREF_UI4, 0 },
            { SsisDataType.DT_BYREF_UI8, 0 },
            { SsisDataType.DT_BYTES, 0 },
            { SsisDataType.DT_CY, 8 },
            { SsisDataType.DT_DATE, 0 },
            { SsisDataType.DT_DBDATE, 0 },
            { SsisDataType.DT_DBTIME, 0 },
            { SsisDataType.DT_DBTIME2, 0 },
            { SsisDataType.DT_DBTIMESTAMP, 0 },
            { SsisDataType.DT_DBTIMESTAMP2, 0 },
            { SsisDataType.DT_DBTIMESTAMPOFFSET, 0 },
            { SsisDataType.DT_DECIMAL, 12 },
            { SsisDataType.DT_EMPTY, 0 },
            { SsisDataType.DT_FILETIME, 0 },
            { SsisDataType.DT_GUID, 0 },
            { SsisDataType.DT_I1, 1},
            { SsisDataType.DT_I2, 2},
            { SsisDataType.DT_I4, 4},
            { SsisDataType.DT_I8, 8},
            { SsisDataType.DT_IMAGE, 0},
            { SsisDataType.DT_NTEXT, 0},
            { SsisDataType.DT_NULL, 0},
            { SsisDataType.DT_NUMERIC, 16},
            { SsisDataType.DT_R4, 4},
            { SsisDataType.DT_R8, 8},
            { SsisDataType.DT_STR, 0},
            { SsisDataType.DT_TEXT, 0},
            { SsisDataType.DT_UI1, 1},
            { SsisDataType.DT_UI2, 2},
            { SsisDataType.DT_UI4, 4},
            { SsisDataType.DT_UI8, 8},
            { SsisDataType.DT_WSTR, 0},
            { SsisDataType.DT_BSTR, 0},
        };

        /// <summary>
        /// A lazy iterator: no lookup, error report or mutation happens until the result is
        /// enumerated, and each new enumeration repeats them. Only mappings with IsUsed are
        /// considered, and each mapping found yields one (lineage column, mapping) pair.
        /// </summary>
        internal static IEnumerable<Tuple<OutputColumn, TColumnMappingType>> ProcessMappings<TColumnMappingType>(IEnumerable<TColumnMappingType> mappings, IEnumerable<OutputColumn> lineageColumns, AstTransformationNode node, bool caseSensitive, Ixvatro.Biml.SsisEmitter.IR.Context context)
            where TColumnMappingType : AstDataflowColumnMappingNode
        {
            // Check if any source columns weren't found in the output lineages
            foreach (var mapping in mappings.Where(item => item.IsUsed))
            {
                var lineageColumnName = mapping.SourceColumn;
                // Names are compared ordinally, with or without case as requested, and the first
                // match wins. For example, SourceColumn "id" matches lineage column "ID" only when
                // caseSensitive is false.
                var lineageColumn = lineageColumns.FirstOrDefault(item => item.Name.Equals(lineageColumnName, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
                if (lineageColumn == null)
                {
                    // A missing source column is reported and that mapping is left out of the
                    // results; enumeration continues with the next mapping.
                    AddLineageColumnNotFoundError(context, node, mapping);
                    continue;
                }

                // An empty or whitespace-only target is filled with the matched lineage column's
                // name. This changes the mapping node itself, so the fill persists after
                // enumeration.
                if (String.IsNullOrWhiteSpace(mapping.TargetColumn))
                {
                    mapping.TargetColumn = lineageColumn.Name;
                }
                yield return new Tuple<OutputColumn, TColumnMappingType>(lineageColumn, mapping);
            }
        }
    }
}

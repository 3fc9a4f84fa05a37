/*
 * Turns a transfer-SQL-Server-objects node into an SSIS executable. The shared task translator
 * builds the executable, and a settings element is then filled with connection IDs resolved
 * through the enclosing package, both database names, the CopyAll flags, the object lists, the
 * option flags and the existing-data mode, before being stored as the executable's object data.
 * context.SsisVersion decides whether a value is written, and boolean flags go through the private
 * AddBoolObjectData helper. CopySchema is the exception, because its default is true. Translate is
 * the untyped entry point and returns null for any other node type.
 */
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Builds the settings element for a transfer-SQL-Server-objects task. Older formats get every
    /// attribute, while Ssis2012 and later keep only values that differ from their defaults.
    /// </summary>
    internal static class TransferSqlServerObjectsTranslator
    {
        /// <summary>
        /// The attribute names the node type this method handles. The parameter is typed as
        /// AstNode, so the type test below is still needed.
        /// </summary>
        [AstToSsisTranslator(typeof(AstTransferSqlServerObjectsTaskNode))]
        public static IAstNode Translate(AstNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            // A node of any other type falls through to the null return rather than throwing.
            if (node is AstTransferSqlServerObjectsTaskNode transferTask)
            {
                return TranslateTransferSqlServerObjectsTask(transferTask, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Returns the executable from ExecutableTranslator.TranslateTaskNode with its ObjectData
        /// set to the settings element built here. The log event is closed in finally, whether the
        /// steps succeed or throw.
        /// </summary>
        public static IExecutable TranslateTransferSqlServerObjectsTask(AstTransferSqlServerObjectsTaskNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            // Declared before the try so that the finally block can reach it.
            LogEvent eventInfo = null;
            try
            {
                // Starts a log event labelled with the node's scoped name. It is ended in the
                // finally block.
                eventInfo = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", nameof(AstTransferSqlServerObjectsTaskNode), node.ScopedName);
                // The common task properties come from the shared translator, so this method only
                // adds the task-specific settings.
                IExecutable exe = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                // The nearest package, this item or an ancestor, is the source of connection
                // manager IDs for the two connections below.
                var package = parentItem.FirstThisOrParent<IPackage>();

                XElement objectData = new XElement("TransferSqlServerObjectsTaskData");

                // Both connections are written as the IDs the package returns for each name, not
                // as the names themselves.
                objectData.Add(new XAttribute("SourceConnection", package.GetConnectionManagerId(context, node.SourceConnection.Name)));
                objectData.Add(new XAttribute("DestinationConnection", package.GetConnectionManagerId(context, node.DestinationConnection.Name)));
                // Database names are written as they stand in every format, with no default check.
                objectData.Add(new XAttribute("SourceDatabase", node.SourceDatabase));
                objectData.Add(new XAttribute("DestinationDatabase", node.DestinationDatabase));

                // Each CopyAll flag defaults to false, so from Ssis2012 it appears only when true.
                AddBoolObjectData(objectData, "CopyAllObjects", node.CopyAllObjects, context);
                AddBoolObjectData(objectData, "CopyAllRules", node.CopyAllRules, context);
                AddBoolObjectData(objectData, "CopyAllTables", node.CopyAllTables, context);
                AddBoolObjectData(objectData, "CopyAllViews", node.CopyAllViews, context);
                AddBoolObjectData(objectData, "CopyAllStoredProcedures", node.CopyAllStoredProcedures, context);
                AddBoolObjectData(objectData, "CopyAllUserDefinedFunctions", node.CopyAllUserDefinedFunctions, context);
                AddBoolObjectData(objectData, "CopyAllDefaults", node.CopyAllDefaults, context);
                AddBoolObjectData(objectData, "CopyAllUserDefinedDataTypes", node.CopyAllUserDefinedDataTypes, context);
                AddBoolObjectData(objectData, "CopyAllPartitionFunctions", node.CopyAllPartitionFunctions, context);
                AddBoolObjectData(objectData, "CopyAllPartitionSchemes", node.CopyAllPartitionSchemes, context);
                AddBoolObjectData(objectData, "CopyAllSchemas", node.CopyAllSchemas, context);
                AddBoolObjectData(objectData, "CopyAllSqlAssemblies", node.CopyAllSqlAssemblies, context);
                AddBoolObjectData(objectData, "CopyAllUserDefinedAggregates", node.CopyAllUserDefinedAggregates, context);
                AddBoolObjectData(objectData, "CopyAllUserDefinedTypes", node.CopyAllUserDefinedTypes, context);
                AddBoolObjectData(objectData, "CopyAllXmlSchemaCollections", node.CopyAllXmlSchemaCollections, context);

                // Every object list below follows one rule. It is written in full for older
                // formats, and from Ssis2012 it is omitted when it formats as "0", the default.
                string loginsList = Utility.CreateSafeArrayFormat(node.Logins);
                // Example: under Ssis2008R2, LoginsList is added even when the list formats as
                // "0". Under Ssis2012, that "0" adds nothing, while any other string is added.
                if (context.SsisVersion < SsisVersion.Ssis2012 || loginsList != "0")
                {
                    objectData.Add(new XAttribute("LoginsList", loginsList));
                }

                string usersList = Utility.CreateSafeArrayFormat(node.Users);
                if (context.SsisVersion < SsisVersion.Ssis2012 || usersList != "0")
                {
                    objectData.Add(new XAttribute("UsersList", usersList));
                }

                string rulesList = Utility.CreateSafeArrayFormat(node.Rules);
                if (context.SsisVersion < SsisVersion.Ssis2012 || rulesList != "0")
                {
                    objectData.Add(new XAttribute("RulesList", rulesList));
                }

                // Tables follow the same rule: below Ssis2012 TablesList is always present, and
                // from Ssis2012 only a non-"0" string is added.
                string tablesList = Utility.CreateSafeArrayFormat(node.Tables);
                if (context.SsisVersion < SsisVersion.Ssis2012 || tablesList != "0")
                {
                    objectData.Add(new XAttribute("TablesList", tablesList));
                }

                string viewsList = Utility.CreateSafeArrayFormat(node.Views);
                if (context.SsisVersion < SsisVersion.Ssis2012 || viewsList != "0")
                {
                    objectData.Add(new XAttribute("ViewsList", viewsList));
                }

                // The StoredProcedures list is written under the attribute StoredProceduresList.
                string storedProcedureList = Utility.CreateSafeArrayFormat(node.StoredProcedures);
                if (context.SsisVersion < SsisVersion.Ssis2012 || storedProcedureList != "0")
                {
                    objectData.Add(new XAttribute("StoredProceduresList", storedProcedureList));
                }

                string userDefinedFunctionsList = Utility.CreateSafeArrayFormat(node.UserDefinedFunctions);
                if (context.SsisVersion < SsisVersion.Ssis2012 || userDefinedFunctionsList != "0")
                {
                    objectData.Add(new XAttribute("UserDefinedFunctionsList", userDefinedFunctionsList));
                }

                string defaultsList = Utility.CreateSafeArrayFormat(node.Defaults);
                if (context.SsisVersion < SsisVersion.Ssis2012 || defaultsList != "0")
                {
                    objectData.Add(new XAttribute("DefaultsList", defaultsList));
                }

                string userDefinedDataTypesList = Utility.CreateSafeArrayFormat(node.UserDefinedDataTypes);
                if (context.SsisVersion < SsisVersion.Ssis2012 || userDefinedDataTypesList != "0")
                {
                    objectData.Add(new XAttribute("UserDefinedDataTypesList", userDefinedDataTypesList));
                }

                string partitionFunctionsList = Utility.CreateSafeArrayFormat(node.PartitionFunctions);
                if (context.SsisVersion < SsisVersion.Ssis2012 || partitionFunctionsList != "0")
                {
                    objectData.Add(new XAttribute("PartitionFunctionsList", partitionFunctionsList));
                }

                string partitionSchemesList = Utility.CreateSafeArrayFormat(node.PartitionSchemes);
                if (context.SsisVersion < SsisVersion.Ssis2012 || partitionSchemesList != "0")
                {
                    objectData.Add(new XAttribute("PartitionSchemesList", partitionSchemesList));
                }

                string schemasList = Utility.CreateSafeArrayFormat(node.Schemas);
                if (context.SsisVersion < SsisVersion.Ssis2012 || schemasList != "0")
                {
                    objectData.Add(new XAttribute("SchemasList", schemasList));
                }

                string sqlAssembliesList = Utility.CreateSafeArrayFormat(node.SqlAssemblies);
                if (context.SsisVersion < SsisVersion.Ssis2012 || sqlAssembliesList != "0")
                {
                    objectData.Add(new XAttribute("SqlAssembliesList", sqlAssembliesList));
                }

                string userDefinedAggregatesList = Utility.CreateSafeArrayFormat(node.UserDefinedAggregates);
                if (context.SsisVersion < SsisVersion.Ssis2012 || userDefinedAggregatesList != "0")
                {
                    objectData.Add(new XAttribute("UserDefinedAggregatesList", userDefinedAggregatesList));
                }

                string userDefinedTypesList = Utility.CreateSafeArrayFormat(node.UserDefinedTypes);
                if (context.SsisVersion < SsisVersion.Ssis2012 || userDefinedTypesList != "0")
                {
                    objectData.Add(new XAttribute("UserDefinedTypesList", userDefinedTypesList));
                }

                string xmlSchemaCollectionsList = Utility.CreateSafeArrayFormat(node.XmlSchemaCollections);
                if (context.SsisVersion < SsisVersion.Ssis2012 || xmlSchemaCollectionsList != "0")
                {
                    objectData.Add(new XAttribute("XmlSchemaCollectionsList", xmlSchemaCollectionsList));
                }

                // These four flags use the false-default rule. Under Ssis2012, a true CopyData
                // adds CopyData="True" and a false one adds nothing.
                AddBoolObjectData(objectData, "DropObjectsFirst", node.DropObjectsFirst, context);
                AddBoolObjectData(objectData, "IncludeDependentObjects", node.IncludeDependentObjects, context);
                AddBoolObjectData(objectData, "IncludeExtendedProperties", node.IncludeExtendedProperties, context);
                AddBoolObjectData(objectData, "CopyData", node.CopyData, context);

                // Replace is the default for existing data and is left out from Ssis2012.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.ExistingData != TransferSqlServerObjectTaskExistingDataOption.Replace)
                {
                    // XAttribute writes the enum through its string form, so the member name
                    // appears as the attribute value.
                    objectData.Add(new XAttribute("ExistingData", node.ExistingData));
                }

                // CopySchema is the one flag here whose default is true, so Ssis2012 writes it
                // only when false. It cannot go through AddBoolObjectData, which never writes a
                // false value from Ssis2012.
                if (context.SsisVersion < SsisVersion.Ssis2012 || !node.CopySchema)
                {
                    // From Ssis2012 only a false CopySchema reaches this point, so the value
                    // written is "False". Older formats get "true" or "false" from the bool
                    // overload.
                    objectData.Add((context.SsisVersion >= SsisVersion.Ssis2012)
                        ? new XAttribute("CopySchema", node.CopySchema.ToString())
                        : new XAttribute("CopySchema", node.CopySchema)
                    );
                }

                // The remaining flags all default to false, so from Ssis2012 each one appears only
                // when it is set.
                AddBoolObjectData(objectData, "UseCollation", node.UseCollation, context);
                AddBoolObjectData(objectData, "CopyDatabaseUsers", node.CopyDatabaseUsers, context);
                AddBoolObjectData(objectData, "CopyDatabaseRoles", node.CopyDatabaseRoles, context);
                AddBoolObjectData(objectData, "CopySqlServerLogins", node.CopySqlServerLogins, context);
                AddBoolObjectData(objectData, "CopyObjectLevelPermissions", node.CopyObjectLevelPermissions, context);
                AddBoolObjectData(objectData, "CopyIndexes", node.CopyIndexes, context);
                AddBoolObjectData(objectData, "CopyTriggers", node.CopyTriggers, context);
                AddBoolObjectData(objectData, "CopyFullTextIndexes", node.CopyFullTextIndexes, context);
                AddBoolObjectData(objectData, "CopyPrimaryKeys", node.CopyPrimaryKeys, context);
                AddBoolObjectData(objectData, "CopyForeignKeys", node.CopyForeignKeys, context);
                AddBoolObjectData(objectData, "GenerateScriptsInUnicode", node.GenerateScriptsInUnicode, context);
                AddBoolObjectData(objectData, "SourceTranslateChar", node.SourceTranslateChar, context);
                AddBoolObjectData(objectData, "DestinationTranslateChar", node.DestinationTranslateChar, context);
                // The node property CopyAllDriObjects is written under the attribute name
                // CopyAllDRIObjects, so the two spellings differ.
                AddBoolObjectData(objectData, "CopyAllDRIObjects", node.CopyAllDriObjects, context);

                // ObjectData is set only after every attribute has been added.
                exe.ObjectData = new UnencodedXml(objectData);

                return exe;
            }
            finally
            {
                // Runs both on return and on exception, so the event started above is ended either
                // way.
                eventInfo.LogEnd();
            }
        }

        /// <summary>
        /// Adds a flag whose default is false. Older formats always get it, as lowercase
        /// "true"/"false" from XAttribute. From Ssis2012 it is added only when true, as "True" from
        /// bool.ToString. Example: false under Ssis2012 adds nothing, while true under Ssis2008R2
        /// adds name="true".
        /// </summary>
        private static void AddBoolObjectData(XElement objectData, string name, bool val, IR.Context context)
        {
            // Example: val true under Ssis2012 passes this test, and the ternary picks
            // val.ToString(), which gives "True". Under Ssis2008R2 the test always passes, and
            // XAttribute converts the bool to lowercase text.
            if (context.SsisVersion < SsisVersion.Ssis2012 || val)
            {
                objectData.Add((context.SsisVersion >= SsisVersion.Ssis2012)
                    ? new XAttribute(name, val.ToString())
                    : new XAttribute(name, val)
                );
            }
        }
    }
}

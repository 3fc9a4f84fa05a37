/*
 * Turns a flat-file connection node into an SSIS connection manager. The manager's object data is
 * XML built from a name/value dictionary. Translate is the entry point. It matches the node and
 * hands the reference and node to TranslateFlatFileConnection. That method builds the base manager
 * and fills the dictionary. The keys, value types and optional entries in it depend on whether the
 * target is before SQL 2012 or later. It then renders the dictionary to XML and inserts one
 * element per column, each built by CreateFlatFileColumn. Finally, GenerateConnectionParameters
 * stores a separate parameter fragment for the same manager in the shared Context.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    using AstNode = Ixvatro.Languages.Biml.AstNode;
    using Model.Interfaces;
    using Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Connection;
    using Ixvatro.Languages.Biml.FileFormat;
    using Ixvatro.Languages.Biml.Platform;
    using Ixvatro.Utility.Database;
    using Ixvatro.Utility.Database.Providers;
    using Ixvatro.Flow.FlowFramework.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Xml;
    using Translator.PlugIns;
    using Ixvatro.Utility.Logging;

    static class FlatFileConnectionTranslator
    {
        /// <summary>
        /// The attribute ties this method to AstFlatFileConnectionNode. When TryMatch reports no
        /// match, null is returned and nothing is emitted.
        /// </summary>
        [AstToSsisTranslator(typeof(AstFlatFileConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (ConnectionManagerTranslator.TryMatch<AstFlatFileConnectionNode>(node, out AstConnectionReferenceBaseNode connectionReferenceBaseNode, out AstFlatFileConnectionNode connectionNode))
            {
                return TranslateFlatFileConnection(connectionReferenceBaseNode, connectionNode, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Returns the populated manager. The log event started here is ended in the finally block
        /// whether translation completes or throws.
        /// </summary>
        public static IConnectionManager TranslateFlatFileConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstFlatFileConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager",
                    "AstFlatFileConnectionNode", node.ScopedName);

                // TranslateConnectionBase supplies the manager built from the reference.
                // CreationName is MULTIFLATFILE when the node spans several files and FLATFILE
                // otherwise.
                IConnectionManager package = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                package.Properties.Add(Utility.CreateProperty(context, package, "CreationName", node.HasMultipleFiles ? "MULTIFLATFILE" : "FLATFILE"));

                // These entries are written for every version. Delimiters are hex-encoded with the
                // flag set only for targets before 2012. A CodePage of 0 falls back to
                // Encoding.Default.CodePage. ColumnNamesInFirstDataRow is stored as an SsisBoolean
                // value here.
                Dictionary<string, object> namedValues = new Dictionary<string, object>
                {
                    { "Format", node.FileFormat.FlatFileType },
                    { "LocaleID", LanguageTranslator.ToEmitterModel(node.FileFormat.Locale) },
                    { "HeaderRowDelimiter", Utility.ConvertDelimiterToHexString(node.FileFormat.HeaderRowDelimiter, context.SsisVersion < SsisVersion.Sql2012) },
                    { "ColumnNamesInFirstDataRow", node.FileFormat.ColumnNamesInFirstDataRow ? SsisBoolean.True : SsisBoolean.False },
                    { "RowDelimiter", Utility.ConvertDelimiterToHexString(node.FileFormat.RowDelimiter, context.SsisVersion < SsisVersion.Sql2012) },
                    { "CodePage", node.FileFormat.CodePage == 0 ? Encoding.Default.CodePage : node.FileFormat.CodePage },
                    { "ConnectionString", node.RenderedConnectionString }
                };

                // From 2012 on, the optional entries are added only when they differ from their
                // defaults. A zero skip count or a non-Unicode file leaves that key out entirely.
                if (context.SsisVersion >= SsisVersion.Sql2012)
                {
                    namedValues.Add("TextQualifier", Utility.ConvertDelimiterToHexString(node.FileFormat.TextQualifier.IsNullOrWhiteSpace() ? "<none>" : node.FileFormat.TextQualifier, context.SsisVersion < SsisVersion.Sql2012));
                    // Unicode is written as the string True, and only for Unicode files.
                    if (node.FileFormat.IsUnicode)
                        namedValues.Add("Unicode", node.FileFormat.IsUnicode ? bool.TrueString : bool.FalseString);
                    if(node.FileFormat.DataRowsToSkip != 0)
                        namedValues.Add("DataRowsToSkip", node.FileFormat.DataRowsToSkip);
                    if(node.FileFormat.HeaderRowsToSkip != 0)
                        namedValues.Add("HeaderRowsToSkip", node.FileFormat.HeaderRowsToSkip);
                }
                else
                {
                    // Before 2012 every entry is written unconditionally. The qualifier is not
                    // hex-encoded, and booleans become integers taken from SsisBoolean.
                    namedValues.Add("TextQualifier", node.FileFormat.TextQualifier.IsNullOrWhiteSpace() ? "<none>" : node.FileFormat.TextQualifier);
                    namedValues.Add("Unicode", node.FileFormat.IsUnicode ? (int)SsisBoolean.True : (int)SsisBoolean.False);
                    namedValues.Add("DataRowsToSkip", node.FileFormat.DataRowsToSkip);
                    namedValues.Add("HeaderRowsToSkip", node.FileFormat.HeaderRowsToSkip);
                    // The entry was stored above as a boxed SsisBoolean. Unboxing it to int
                    // replaces it with its numeric value, so the older format receives a number.
                    if (namedValues.ContainsKey("ColumnNamesInFirstDataRow"))
                        namedValues["ColumnNamesInFirstDataRow"] = (int)namedValues["ColumnNamesInFirstDataRow"];
                    // FileUsageType is fixed at 0 for the pre-2012 layout.
                    namedValues.Add("FileUsageType", 0);
                }

                // CreateGenericObjectData renders the dictionary as a ConnectionManager element
                // string for the target version. It is parsed into an XElement so that column
                // elements can be inserted.
                XElement XMLValue = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("ConnectionManager", namedValues, context.SsisVersion));

                //If version is greater than 2008 then need to add 'FlatFileColumns'
                //node to XML tree. Otherwise must add columns after the 'CodePage'
                //property listed directly inside 'ConnectionManger'
                if (context.SsisVersion >= SsisVersion.Sql2012)
                {
                    // Columns are appended in node order under a single FlatFileColumns element in
                    // the DTS namespace.
                    XElement flatFileColumnsXML = new XElement(XName.Get("{www.microsoft.com/SqlServer/Dts}FlatFileColumns"));

                    foreach (AstFlatFileColumnNode column in node.FileFormat.Columns)
                    {
                        flatFileColumnsXML.Add(CreateFlatFileColumn(column, context));
                    }

                    XMLValue.Add(flatFileColumnsXML);
                }
                else
                {
                    // Adds xml:space=preserve to the HeaderRowDelimiter property, so its
                    // whitespace content is kept as written. If the property is absent, nothing is
                    // added.
                    XElement codePageXml = XMLValue.Descendants("{www.microsoft.com/SqlServer/Dts}Property").FirstOrDefault(item => item.Attribute("{www.microsoft.com/SqlServer/Dts}Name").Value == "HeaderRowDelimiter");
                    if (codePageXml != null)
                        codePageXml.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));

                    XElement rowDelimiterXml = XMLValue.Descendants("{www.microsoft.com/SqlServer/Dts}Property").FirstOrDefault(item => item.Attribute("{www.microsoft.com/SqlServer/Dts}Name").Value == "RowDelimiter");
                    if (rowDelimiterXml != null)
                        rowDelimiterXml.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));

                    // Columns are chained directly after the CodePage property. Each new column
                    // becomes the anchor for the next one, which keeps node order. For example,
                    // columns A and B yield CodePage, A, B. If no CodePage property exists, no
                    // columns are written.
                    XElement dataTypeXml = XMLValue.Descendants("{www.microsoft.com/SqlServer/Dts}Property").FirstOrDefault(item => item.Attribute("{www.microsoft.com/SqlServer/Dts}Name").Value == "CodePage");
                    if (dataTypeXml != null)
                    {
                        foreach (AstFlatFileColumnNode column in node.FileFormat.Columns)
                        {
                            XElement flatFileColumn = CreateFlatFileColumn(column, context);
                            dataTypeXml.AddAfterSelf(flatFileColumn);
                            dataTypeXml = flatFileColumn;
                        }

                    }
                }

                package.ObjectData = new UnencodedXml(XMLValue);

                // The parameter fragment is built from the node's file format, not from the XML
                // above. It therefore does not carry the version-specific conversions.
                GenerateConnectionParameters(context, node, package);

                return package;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Builds one FlatFileColumn element. Length, precision and scale are copied to locals
        /// because the provider conversion receives them by reference. The values it leaves in the
        /// locals then drive the width, precision and scale properties below.
        /// </summary>
        private static XElement CreateFlatFileColumn(AstFlatFileColumnNode columnNode, Context context)
        {
            int inputLength = columnNode.Length;
            int precision = columnNode.Precision;
            int scale = columnNode.Scale;
            SsisDataType type = DatabaseProvider.ProviderAgnosticConvertToSsisDataType(columnNode.DataType,
                ref inputLength,
                ref precision,
                ref scale,
                false,
                false,
                null);

            // A non-empty override replaces only the type. The locals keep whatever the conversion
            // produced.
            if (columnNode.SsisDataTypeOverride != SsisDataType.Empty)
                type = columnNode.SsisDataTypeOverride;

            // Every column receives a newly generated DTSID and an empty CreationName.
            Dictionary<string, object> properties = new Dictionary<string, object>()
            {
                { "ColumnDelimiter", Utility.ConvertDelimiterToHexString(columnNode.Delimiter, context.SsisVersion < SsisVersion.Sql2012) },
                { "DataType", (int) type },
                { "ObjectName", columnNode.Name },
                { "DTSID", Utility.CreateSsisFormattedGuid() },
                { "CreationName", string.Empty }
            };

            // From 2012 on, ColumnType is left out for fixed-width columns.
            if (context.SsisVersion < SsisVersion.Sql2012 || columnNode.ColumnType != FlatFileColumnType.Fixed)
                properties.Add("ColumnType", columnNode.ColumnType);

            // Takes the larger of the declared maximum width and the converted length. For
            // example, a MaximumWidth of 10 with a length of 50 gives 50.
            int maxWidth = columnNode.MaximumWidth > inputLength ? columnNode.MaximumWidth : inputLength;
            // Only string types, and Binary before 2012, keep that width. Every other type gets 0,
            // which from 2012 on omits MaximumWidth.
            int maxWidthNVal = (columnNode.DataType == System.Data.DbType.String ||
                columnNode.DataType == System.Data.DbType.StringFixedLength ||
                columnNode.DataType == System.Data.DbType.AnsiStringFixedLength ||
                columnNode.DataType == System.Data.DbType.AnsiString ||
                (columnNode.DataType == System.Data.DbType.Binary && context.SsisVersion < SsisVersion.Sql2012)) ?
                maxWidth : 0;

            // Before 2012 each numeric property is written even when it is 0. From 2012 on, zero
            // values are omitted.
            if (context.SsisVersion < SsisVersion.Sql2012 || maxWidthNVal != 0)
                properties.Add("MaximumWidth", maxWidthNVal);

            // A fixed-width column with no InputLength takes the converted length as its width.
            // For example, a Fixed column with InputLength 0 and length 8 gets 8. Non-fixed
            // columns keep their InputLength, so 0 stays 0.
            int inputLengthNVal = ((columnNode.InputLength == 0) && (columnNode.ColumnType == FlatFileColumnType.Fixed)) ? inputLength : columnNode.InputLength;
            if (context.SsisVersion < SsisVersion.Sql2012 || inputLengthNVal != 0)
                properties.Add("ColumnWidth", inputLengthNVal);

            // Precision is not inputLength, so it's not used in converting to ssis datatype. This is just pulled from the col.Precision.
            if (context.SsisVersion < SsisVersion.Sql2012 || precision != 0)
                properties.Add("DataPrecision", precision);

            if (context.SsisVersion < SsisVersion.Sql2012 || scale != 0)
                properties.Add("DataScale", scale);

            // Ssis throws an exception if the default is added on 2008 Text Qualified File.
            // Ssis silently fails to add this regardless on versions lower than 2008.
            if (context.SsisVersion < SsisVersion.Sql2012 || columnNode.TextQualified)
            {
                // TextQualified is written only when the column's parent is a delimited flat-file
                // format. A parent of another type, or a fixed-width format, skips it even when
                // the version test passed.
                AstFlatFileFormatNode ff = columnNode.ParentItem as AstFlatFileFormatNode;
                if (ff != null && ff.FlatFileType == FlatFileType.Delimited) 
                {
                    properties.Add("TextQualified", Utility.BoolNum(context, columnNode.TextQualified));
                }
            }

            // Joins the column's description annotations. From 2012 on, an empty result leaves
            // Description out.
            string annotations = columnNode.CombineAnnotations(AnnotationType.Description);
            if (context.SsisVersion < SsisVersion.Sql2012 || !string.IsNullOrEmpty(annotations))
                properties.Add("Description", annotations);

            XElement flatFileColumn = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("FlatFileColumn", properties, context.SsisVersion));
            // The column delimiter gets xml:space=preserve, matching what the row delimiters
            // receive on older targets.
            XElement delimiterXml = flatFileColumn.Descendants("{www.microsoft.com/SqlServer/Dts}Property").FirstOrDefault(item => item.Attribute("{www.microsoft.com/SqlServer/Dts}Name").Value == "ColumnDelimiter");
            if (delimiterXml != null)
                delimiterXml.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));

            return flatFileColumn;
        }

        /// <summary>
        /// Stores a fragment of parameter elements in context.ConnectionParameters, keyed by the
        /// manager, and replaces any earlier entry. Nothing is stored when the node has no file
        /// format.
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstFlatFileConnectionNode node, IConnectionManager connectionManager)
        {
            AstFlatFileFormatNode fileFormatNode = node.FileFormat;
            if (fileFormatNode == null)
                return;

            StringBuilder builder = new StringBuilder();
            // Fragment conformance lets the writer emit several sibling parameter elements without
            // a single root.
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // Values come straight from the file format node, not from the version-specific
                // dictionary. CodePage stays 0 when unset, both delimiters are hex-encoded with
                // the flag false, and ConnectionString is the node's FilePath.
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "AlwaysCheckForRowDelimiters", true);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "CodePage", fileFormatNode.CodePage);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ColumnNamesInFirstDataRow", fileFormatNode.ColumnNamesInFirstDataRow);
				ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ConnectionString", node.FilePath);
				ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "DataRowsToSkip", fileFormatNode.DataRowsToSkip);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Format", fileFormatNode.FlatFileType.ToString());
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "HeaderRowDelimiter", Utility.ConvertDelimiterToHexString(fileFormatNode.HeaderRowDelimiter, false));
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "HeaderRowsToSkip", fileFormatNode.HeaderRowsToSkip);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "LocaleID", LanguageTranslator.ToEmitterModel(fileFormatNode.Locale));
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "RowDelimiter", Utility.ConvertDelimiterToHexString(fileFormatNode.RowDelimiter, false));
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "TextQualifier", fileFormatNode.TextQualifier);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Unicode", fileFormatNode.IsUnicode);
                
                context.ConnectionParameters[connectionManager] = builder.ToString();
            }
        }
    }
}

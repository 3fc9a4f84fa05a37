/*
 * Builds the SSIS Bulk Insert task for an AstBulkInsertTaskNode and attaches its
 * BulkInsertTaskData element as ObjectData. The element is assembled as text in a StringBuilder.
 * Before Ssis2014 every attribute is written. From Ssis2014 on, most attributes appear only when
 * their value differs from the one each check treats as the default. Field and row terminators are
 * converted to the task's display text before that comparison.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using System.Text;
using System.Globalization;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    internal static class BulkInsertTranslator
    {
        /// <summary>
        /// The attribute ties this entry point to AstBulkInsertTaskNode; other node types return
        /// null.
        /// </summary>
        [AstToSsisTranslator(typeof(AstBulkInsertTaskNode))]
        static public IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (!(node is AstBulkInsertTaskNode))
            {
                return null;
            }

            return TranslateAnalysisServicesExecuteDdlTask(((AstBulkInsertTaskNode)node), parentItem, context);
        }

        /// <summary>
        /// Resolves the source, destination and format file references, then writes one attribute
        /// per setting into a single self-closing element.
        /// </summary>
        static private IExecutable TranslateAnalysisServicesExecuteDdlTask(AstBulkInsertTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstBulkInsertTaskNode", node.ScopedName);

                var executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                // The source is resolved with ReturnName from Ssis2014 on and with
                // ReturnValue before that. The destination uses the default return type.
                var source = TaskResourceTranslator.ToTaskSource(context, node.Source, executable, context.SsisVersion >= Context.PackageVersion.Ssis2014 ? ObjectReturnType.ReturnName : ObjectReturnType.ReturnValue);
                var destination = TaskResourceTranslator.ToTaskSource(context, node.Destination, executable);
                // The format file is always resolved with ReturnValue, whatever the package
                // version.
                var formatFile = TaskResourceTranslator.ToTaskSource(context, node.FormatFile, executable, ObjectReturnType.ReturnValue);

                StringBuilder sb = new StringBuilder();

                // The BulkInsertTask prefix used here is declared by the xmlns attribute appended
                // last, which also closes the element.
                sb.Append("<BulkInsertTask:BulkInsertTaskData ");
                // Example: BatchSize 0 is written before Ssis2014 and omitted from Ssis2014 on.
                // Booleans format as True or False.
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.BatchSize != 0)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:BatchSize=\"{0}\" ", node.BatchSize);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || !node.CheckConstraints)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:CheckConstraints=\"{0}\" ", node.CheckConstraints);
                // Code page, source connection, destination connection and destination table are
                // written for every version.
                sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:CodePage=\"{0}\" ", node.CodePage);
                sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:SourceConnectionName=\"{0}\" ", source.ResourceValue);
                sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:DestinationConnectionName=\"{0}\" ", Utility.LookupConnection(context, parentItem, node.Connection.Name));
                // The node's data file type goes to its string form and then through the
                // SsisBulkInsertDataFileType friendly-name lookup; Char is omitted from Ssis2014
                // on.
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.DataFileType != BulkInsertTaskDataFileType.Char)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:DataFileType=\"{0}\" ",
                        EnumTranslator.ConvertFromFriendlyName<SsisBulkInsertDataFileType>(EnumTranslator.ConvertToString(node.DataFileType)));
                sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:DestinationTableName=\"{0}\" ", destination.ResourceValue);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.FirstRow != 1)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:FirstRow=\"{0}\" ", node.FirstRow);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.LastRow != 0)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:LastRow=\"{0}\" ", node.LastRow);
                // UseFormatFile reflects whether FormatFile is set, so from Ssis2014 on it only
                // ever appears as True.
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.FormatFile != null)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:UseFormatFile=\"{0}\" ", node.FormatFile != null);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || !String.IsNullOrEmpty(formatFile.ResourceValue))
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:FormatFile=\"{0}\" ", formatFile.ResourceValue);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || !String.IsNullOrEmpty(node.SortedData))
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:SortedData=\"{0}\" ", node.SortedData);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.TableLock)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:TableLock=\"{0}\" ", node.TableLock);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.KeepIdentity)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:KeepIdentity=\"{0}\" ", node.KeepIdentity);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.KeepNulls)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:KeepNulls=\"{0}\" ", node.KeepNulls);

                // The comparisons use the converted text. For example "tab" becomes "Tab" and is
                // omitted from Ssis2014 on, while "comma" becomes "Comma {,}" and is written. An
                // empty terminator becomes an empty string, which is not "Tab", so it is still
                // written as empty.
                var fieldTerminator = ConvertDelimiterToBulkInsertDelimiterString(node.FieldTerminator);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || fieldTerminator != "Tab")
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:FieldTerminator=\"{0}\" ", fieldTerminator);
                var rowTerminator = ConvertDelimiterToBulkInsertDelimiterString(node.RowTerminator);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || rowTerminator != "{CR}{LF}")
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:RowTerminator=\"{0}\" ", rowTerminator);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.FireTriggers)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:FireTriggers=\"{0}\" ", node.FireTriggers);
                if (context.SsisVersion < Context.PackageVersion.Ssis2014 || node.MaximumErrors != 0)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "BulkInsertTask:MaximumErrors=\"{0}\" ", node.MaximumErrors);

                // This closes the element and declares the namespace for the BulkInsertTask
                // prefix.
                sb.AppendFormat(CultureInfo.InvariantCulture, "xmlns:BulkInsertTask=\"www.microsoft.com/sqlserver/dts/tasks/bulkinserttask\"/>");

                // The built text is wrapped as UnencodedXml and becomes the task's object data.
                executable.ObjectData = new UnencodedXml(sb.ToString());

                return executable;
            }
            finally
            {
                // The log event is ended even when translation throws.
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Null or whitespace gives an empty string. Names that parse as a Delimiter, in any case, map to the
        /// task's display text, for example Comma to "Comma {,}". Anything else is returned as
        /// given.
        /// </summary>
        static private string ConvertDelimiterToBulkInsertDelimiterString(string delimiter)
        {
            if (delimiter.IsNullOrWhiteSpace())
            {
                return string.Empty;
            }

            // Example: "crlf" parses as CrLf and becomes "{CR}{LF}".
            if (delimiter.TryParse(true, out Delimiter possibleEnumMatch))
            {
                switch (possibleEnumMatch)
                {
                    case Delimiter.CrLf:
                        delimiter = "{CR}{LF}";
                        break;
                    case Delimiter.Cr:
                        delimiter = "{CR}";
                        break;
                    case Delimiter.Lf:
                        delimiter = "{LF}";
                        break;
                    case Delimiter.Semicolon:
                        delimiter = "Semicolon {;}";
                        break;
                    case Delimiter.Comma:
                        delimiter = "Comma {,}";
                        break;
                    case Delimiter.Tab:
                        delimiter = "Tab";
                        break;
                    case Delimiter.VerticalBar:
                        delimiter = "Vertical Bar {|}";
                        break;
                    // A Delimiter value with no case here throws, passing the input text as the
                    // parameter name.
                    default:
                        throw new ArgumentOutOfRangeException(delimiter);
                }
            }

            // Text that does not parse as a Delimiter is returned unchanged, so a custom
            // terminator such as "~" passes straight through.
            return delimiter;
        }
    }
}

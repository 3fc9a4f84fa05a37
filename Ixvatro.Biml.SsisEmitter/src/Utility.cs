using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Antlr.Runtime.Tree;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.ANTLR;
using Ixvatro.Languages.SsisGrammar;
using Ixvatro.Stubs.SourceMetadata;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Encryption;

namespace Ixvatro.Biml.SsisEmitter
{
    /// <summary>
    /// Helpers shared by the translators and the model: DTS property creation, value formatting
    /// per SSIS version, type conversions, connection lookups, XML post-processing and file output.
    /// </summary>
    internal static class Utility
    {
        #region Version constants

        /// <summary>
        /// Target SQL Server releases of the maintenance and SQL Server tasks.
        /// </summary>
        internal static class TargetSqlServer
        {
            public const SsisVersion Sql2012 = SsisVersion.Ssis2012;
        }

        #endregion

        #region DTS properties and values

        /// <summary>
        /// Creates a DTS property of the given name whose value is formatted for the target version.
        /// The data type stays DT_WSTR, which is not written.
        /// </summary>
        public static DtsProperty CreateProperty(Context context, IFrameworkItem parentItem, string name, object value)
        {
            return CreateProperty(context, parentItem, name, value, SsisDataType.DT_WSTR);
        }

        /// <summary>
        /// Creates a DTS property of the given name and data type whose value is formatted for the
        /// target version. A null value is written as an empty value.
        /// </summary>
        public static DtsProperty CreateProperty(Context context, IFrameworkItem parentItem, string name, object value, SsisDataType dataType)
        {
            return new DtsProperty(parentItem)
            {
                Name = name,
                DataType = dataType,
                Value = value == null ? string.Empty : ConvertValue(value, context.SsisVersion),
            };
        }

        /// <summary>
        /// Creates an empty DTS property bound to one event, used for the per-event logging filters.
        /// </summary>
        public static DtsProperty CreatePropertyWithEventName(Context context, IFrameworkItem parentItem, string name, string eventName)
        {
            return new DtsProperty(parentItem)
            {
                Name = name,
                EventName = eventName,
            };
        }

        /// <summary>
        /// Formats a value as SSIS stores it. Booleans are -1/0 before the 2012 format and True/False
        /// from it on; dates use the designer's month/day/year form; enumerations by member name (callers
        /// cast to int where SSIS wants the number); everything else is written with
        /// the invariant culture.
        /// </summary>
        public static string ConvertValue(object value, SsisVersion ssisVersion)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool boolValue:
                    if (ssisVersion < ModelIteration.Denali)
                    {
                        return boolValue ? "-1" : "0";
                    }

                    return boolValue ? "True" : "False";
                case DateTime dateValue:
                    return dateValue.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                case Enum enumValue:
                    return enumValue.ToString();
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// True/False text, as task object data writes its flags in every version.
        /// </summary>
        public static string BoolString(Context context, bool value)
        {
            return value ? "True" : "False";
        }

        /// <summary>
        /// A flag as a DTS property value of the target version (see ConvertValue).
        /// </summary>
        public static string BoolNum(Context context, bool value)
        {
            return ConvertValue(value, context.SsisVersion);
        }

        /// <summary>
        /// A new identifier in the braced upper-case form SSIS uses, for example
        /// {0A1B2C3D-0000-0000-0000-000000000000}.
        /// </summary>
        public static string CreateSsisFormattedGuid()
        {
            return Guid.NewGuid().ToString("B").ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a list of names in the safe-array text form of task data: the count, then the
        /// length and text of each entry, all separated by commas. For example Sales and HR give
        /// "2,5,Sales,2,HR"; an empty or missing list gives "0".
        /// </summary>
        public static string CreateSafeArrayFormat(IEnumerable items)
        {
            var names = new List<string>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    names.Add(item is AstNamedNode namedNode ? namedNode.Name : Convert.ToString(item, CultureInfo.InvariantCulture));
                }
            }

            var builder = new StringBuilder(names.Count.ToString(CultureInfo.InvariantCulture));
            foreach (string name in names)
            {
                builder.Append(',').Append((name ?? string.Empty).Length.ToString(CultureInfo.InvariantCulture)).Append(',').Append(name);
            }

            return builder.ToString();
        }

        /// <summary>
        /// The characters a Biml delimiter name stands for: CRLF gives "_x000D__x000A_".
        /// </summary>
        private static readonly Dictionary<string, string> DelimiterCharacters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Comma", "," }, { "CR", "\r" }, { "CRLF", "\r\n" }, { "LF", "\n" }, { "Semicolon", ";" }, { "Tab", "\t" }, { "VerticalBar", "|" },
        };

        /// <summary>
        /// Writes a flat file delimiter as the connection manager stores it. Control characters
        /// become _x000D_ style escapes; before the 2012 format the whole text is escaped this way.
        /// </summary>
        public static string ConvertDelimiterToHexString(string delimiter, bool escapeAllCharacters)
        {
            if (delimiter == null)
            {
                return null;
            }

            DelimiterCharacters.TryGetValue(delimiter, out string characters);
            delimiter = characters ?? delimiter;

            var builder = new StringBuilder();
            foreach (char character in delimiter)
            {
                if (escapeAllCharacters || char.IsControl(character))
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, "_x{0:X4}_", (int)character);
                }
                else
                {
                    builder.Append(character);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Takes the value of the first of the given keys out of a connection string and returns it.
        /// The key is removed from the string; null is returned when none of the keys is present.
        /// </summary>
        public static object GetAndClearConnectionStringValue(string[] keys, ref string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
            foreach (string key in keys)
            {
                if (builder.TryGetValue(key, out object value))
                {
                    builder.Remove(key);
                    connectionString = builder.ConnectionString;
                    return value;
                }
            }

            return null;
        }

        #endregion

        #region Type conversions

        public static SsisVariableDataType ConvertToVariableDataType(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Boolean: return SsisVariableDataType.VT_BOOL;
                case TypeCode.Byte: return SsisVariableDataType.VT_UI1;
                case TypeCode.Char: return SsisVariableDataType.VT_UI2;
                case TypeCode.DateTime: return SsisVariableDataType.VT_DATE;
                case TypeCode.DBNull: return SsisVariableDataType.VT_NULL;
                case TypeCode.Decimal: return SsisVariableDataType.VT_DECIMAL;
                case TypeCode.Double: return SsisVariableDataType.VT_R8;
                case TypeCode.Empty: return SsisVariableDataType.VT_EMPTY;
                case TypeCode.Int16: return SsisVariableDataType.VT_I2;
                case TypeCode.Int32: return SsisVariableDataType.VT_I4;
                case TypeCode.Int64: return SsisVariableDataType.VT_I8;
                case TypeCode.Object: return SsisVariableDataType.VT_UNKNOWN;
                case TypeCode.SByte: return SsisVariableDataType.VT_I1;
                case TypeCode.Single: return SsisVariableDataType.VT_R4;
                case TypeCode.String: return SsisVariableDataType.VT_BSTR;
                case TypeCode.UInt16: return SsisVariableDataType.VT_UI2;
                case TypeCode.UInt32: return SsisVariableDataType.VT_UI4;
                case TypeCode.UInt64: return SsisVariableDataType.VT_UI8;
                default: return SsisVariableDataType.VT_EMPTY;
            }
        }

        public static TypeCode ConvertToTypeCode(SsisVariableDataType dataType)
        {
            switch (dataType)
            {
                case SsisVariableDataType.VT_BOOL: return TypeCode.Boolean;
                case SsisVariableDataType.VT_UI1: return TypeCode.Byte;
                case SsisVariableDataType.VT_DATE: return TypeCode.DateTime;
                case SsisVariableDataType.VT_NULL: return TypeCode.DBNull;
                case SsisVariableDataType.VT_DECIMAL: return TypeCode.Decimal;
                case SsisVariableDataType.VT_R8: return TypeCode.Double;
                case SsisVariableDataType.VT_EMPTY: return TypeCode.Empty;
                case SsisVariableDataType.VT_I2: return TypeCode.Int16;
                case SsisVariableDataType.VT_I4: return TypeCode.Int32;
                case SsisVariableDataType.VT_INT: return TypeCode.Int32;
                case SsisVariableDataType.VT_I8: return TypeCode.Int64;
                case SsisVariableDataType.VT_I1: return TypeCode.SByte;
                case SsisVariableDataType.VT_R4: return TypeCode.Single;
                case SsisVariableDataType.VT_BSTR: return TypeCode.String;
                case SsisVariableDataType.VT_LPWSTR: return TypeCode.String;
                case SsisVariableDataType.VT_UI2: return TypeCode.UInt16;
                case SsisVariableDataType.VT_UI4: return TypeCode.UInt32;
                case SsisVariableDataType.VT_UINT: return TypeCode.UInt32;
                case SsisVariableDataType.VT_UI8: return TypeCode.UInt64;
                default: return TypeCode.Object;
            }
        }

        public static TypeCode ConvertToTypeCode(SsisDataType dataType)
        {
            switch (dataType)
            {
                case SsisDataType.DT_BOOL: return TypeCode.Boolean;
                case SsisDataType.DT_UI1: return TypeCode.Byte;
                case SsisDataType.DT_I1: return TypeCode.SByte;
                case SsisDataType.DT_I2: return TypeCode.Int16;
                case SsisDataType.DT_UI2: return TypeCode.UInt16;
                case SsisDataType.DT_I4: return TypeCode.Int32;
                case SsisDataType.DT_UI4: return TypeCode.UInt32;
                case SsisDataType.DT_I8: return TypeCode.Int64;
                case SsisDataType.DT_UI8: return TypeCode.UInt64;
                case SsisDataType.DT_R4: return TypeCode.Single;
                case SsisDataType.DT_R8: return TypeCode.Double;
                case SsisDataType.DT_CY:
                case SsisDataType.DT_DECIMAL:
                case SsisDataType.DT_NUMERIC: return TypeCode.Decimal;
                case SsisDataType.DT_DATE:
                case SsisDataType.DT_DBDATE:
                case SsisDataType.DT_DBTIME:
                case SsisDataType.DT_DBTIME2:
                case SsisDataType.DT_DBTIMESTAMP:
                case SsisDataType.DT_DBTIMESTAMP2:
                case SsisDataType.DT_FILETIME: return TypeCode.DateTime;
                case SsisDataType.DT_STR:
                case SsisDataType.DT_WSTR:
                case SsisDataType.DT_TEXT:
                case SsisDataType.DT_NTEXT:
                case SsisDataType.DT_BSTR: return TypeCode.String;
                case SsisDataType.DT_NULL: return TypeCode.DBNull;
                case SsisDataType.DT_EMPTY: return TypeCode.Empty;
                default: return TypeCode.Object;
            }
        }

        public static SsisDataType ConvertToSsisDataType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength: return SsisDataType.DT_STR;
                case DbType.String:
                case DbType.StringFixedLength: return SsisDataType.DT_WSTR;
                case DbType.Binary: return SsisDataType.DT_BYTES;
                case DbType.Boolean: return SsisDataType.DT_BOOL;
                case DbType.Byte: return SsisDataType.DT_UI1;
                case DbType.SByte: return SsisDataType.DT_I1;
                case DbType.Int16: return SsisDataType.DT_I2;
                case DbType.UInt16: return SsisDataType.DT_UI2;
                case DbType.Int32: return SsisDataType.DT_I4;
                case DbType.UInt32: return SsisDataType.DT_UI4;
                case DbType.Int64: return SsisDataType.DT_I8;
                case DbType.UInt64: return SsisDataType.DT_UI8;
                case DbType.Single: return SsisDataType.DT_R4;
                case DbType.Double: return SsisDataType.DT_R8;
                case DbType.Currency: return SsisDataType.DT_CY;
                case DbType.Decimal: return SsisDataType.DT_NUMERIC;
                case DbType.VarNumeric: return SsisDataType.DT_NUMERIC;
                case DbType.Date: return SsisDataType.DT_DBDATE;
                case DbType.Time: return SsisDataType.DT_DBTIME2;
                case DbType.DateTime: return SsisDataType.DT_DBTIMESTAMP;
                case DbType.DateTime2: return SsisDataType.DT_DBTIMESTAMP2;
                case DbType.DateTimeOffset: return SsisDataType.DT_DBTIMESTAMPOFFSET;
                case DbType.Guid: return SsisDataType.DT_GUID;
                case DbType.Xml: return SsisDataType.DT_NTEXT;
                default: return SsisDataType.DT_WSTR;
            }
        }

        /// <summary>
        /// The value a variable of this type holds when it is left unset, formatted like ConvertValue
        /// so it compares with a formatted current value. DBNull and Object give null.
        /// </summary>
        public static string GetDefaultValueForType(AstVariableNode variable, Context context)
        {
            if (variable.DataType == TypeCode.DBNull || variable.DataType == TypeCode.Object || variable.DataType == TypeCode.Empty)
            {
                return null;
            }

            object defaultValue = variable.DataType == TypeCode.String
                ? string.Empty
                : variable.DataType == TypeCode.DateTime ? DateTime.MinValue : Activator.CreateInstance(Type.GetType("System." + variable.DataType));
            return ConvertValue(defaultValue, context.SsisVersion);
        }

        #endregion

        #region Expressions

        /// <summary>
        /// Evaluates a variable's expression against the variables and parameters of its package and
        /// returns the value. An expression that reads a System variable is evaluated by SSIS when
        /// the package runs; until then the variable holds its type's default.
        /// </summary>
        public static object EvaluateVariableExpression(AstVariableNode variableNode, Context context)
        {
            var expression = new Expression(variableNode.Value);
            EvaluationContext evaluationContext = CreateEvaluationContext(variableNode, context);
            return ReadsSystemVariable(expression, evaluationContext, new HashSet<string>())
                ? DataTypeConversion.CalculateDefaultValue(variableNode.DataType)
                : expression.Evaluate(evaluationContext).Value;
        }

        /// <summary>
        /// Evaluates a property expression against the variables and parameters in scope of its task.
        /// Gives no result for an expression that reads a System variable, which SSIS evaluates when
        /// the package runs. An expression that does not parse or evaluate is reported at its node.
        /// </summary>
        public static EvaluationResult? EvaluatePropertyExpression(AstPropertyExpressionNode propertyExpressionNode, AstTaskNode taskNode, Context context)
        {
            try
            {
                var expression = new Expression(propertyExpressionNode.Expression);
                EvaluationContext evaluationContext = CreateEvaluationContext((Languages.Biml.AstNode)taskNode ?? propertyExpressionNode, context);
                return ReadsSystemVariable(expression, evaluationContext, new HashSet<string>()) ? null : expression.Evaluate(evaluationContext);
            }
            catch (Exception e)
            {
                context.RunnableContext.ValidationReporter.Report(propertyExpressionNode, "Expression", Severity.Error, ValidationCode.BimlCompiler, GetExpressionErrorMessage(e), "Correct the expression.");
                throw new AlreadyReportedValidationException(e);
            }
        }

        /// <summary>
        /// The exception's message followed by the lexer and parser errors that an
        /// ExpressionSyntaxException carries in Data, e.g. "line 1:4 no viable alternative at
        /// input '&lt;EOF&gt;'".
        /// </summary>
        public static string GetExpressionErrorMessage(Exception exception)
        {
            string[] errors = exception.Data.Keys.Cast<object>().Select(key => key.ToString()).ToArray();
            return errors.Length == 0 ? exception.Message : exception.Message + ": " + string.Join("; ", errors);
        }

        /// <summary>
        /// Whether the expression reads a System variable the package does not declare, itself or
        /// through the expressions of the variables it reads: such a variable has a value only
        /// when the package runs.
        /// </summary>
        private static bool ReadsSystemVariable(Expression expression, EvaluationContext evaluationContext, ISet<string> visited)
        {
            foreach (ITree node in ANTLRTreeNavigator.Search(expression.Parse()).Where(item => item.Type == SsisGrammarParser.SSIS_VARIABLE))
            {
                // Named as the evaluator names it: "User::Count", "System::PackageName".
                string name = (node.GetChild(0).Type == SsisGrammarLexer.USER ? "User" : node.GetChild(0).Text) + "::" + node.GetChild(1).Text;
                SsisVariable variable;
                if (evaluationContext.Variables.TryGetValue(name, out variable)
                    ? variable.Expression != null && visited.Add(name) && ReadsSystemVariable(variable.Expression, evaluationContext, visited)
                    : name.StartsWith("System::", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static EvaluationContext CreateEvaluationContext(Languages.Biml.AstNode node, Context context)
        {
            var evaluationContext = new EvaluationContext();
            var packageNode = node.FirstThisOrParent<AstPackageNode>();
            IEnumerable<IFrameworkItem> scope = packageNode != null ? packageNode.AllDefinedSuccessors() : node.AllDefinedSuccessors();
            PublicUtility.PopulateEvaluationContextVariables(
                evaluationContext,
                scope.OfType<AstVariableNode>(),
                context.AstRootNode?.Projects.OfType<AstPackageProjectNode>().SelectMany(project => project.Parameters.OfType<AstParameterNode>()),
                packageNode?.Parameters.OfType<AstParameterNode>());
            return evaluationContext;
        }

        /// <summary>
        /// Reports an exception raised while a node was translated, at the node when there is one and
        /// otherwise at the given source position.
        /// </summary>
        public static void HandleEmitterException(Context context, Languages.Biml.AstNode node, Exception exception, int lineNumber, int linePosition)
        {
            string message = string.Format(CultureInfo.InvariantCulture, "An error occurred while emitting SSIS: {0}", exception is ExpressionSyntaxException ? GetExpressionErrorMessage(exception) : exception.Message);
            const string recommendation = "Review the item and its property values.";
            if (node != null)
            {
                context.RunnableContext.ValidationReporter.Report(node, Severity.Error, message, recommendation);
            }
            else
            {
                context.RunnableContext.ValidationReporter.Report(null, null, lineNumber, linePosition, Severity.Error, exception, message, recommendation);
            }
        }

        #endregion

        #region Connections and columns

        /// <summary>
        /// The DTSID of the named connection, looked up in the package that holds parentItem and then
        /// in the project. An empty string means it was not found.
        /// </summary>
        public static string LookupConnection(Context context, IFrameworkItem parentItem, string connectionName)
        {
            IPackage package = (parentItem as Model.AstNode)?.FirstThisOrParent<IPackage>();
            return package == null ? string.Empty : package.GetConnectionManagerId(context, connectionName);
        }

        /// <summary>
        /// The column override declared for columnName on the given output path of node, or null.
        /// </summary>
        public static AstDataflowColumnOverrideNode GetDataflowColumnOverrideNode(AstTransformationNode node, AstDataflowOutputPathNode outputPath, string columnName)
        {
            if (node == null || outputPath == null)
            {
                return null;
            }

            foreach (var pathOverride in node.AllDefinedSuccessors().OfType<AstDataflowOutputPathOverrideNode>().Where(item => item.OutputPath == outputPath))
            {
                var columnOverride = pathOverride.AllDefinedSuccessors().OfType<AstDataflowColumnOverrideNode>()
                    .FirstOrDefault(item => string.Equals(item.Name, columnName, StringComparison.OrdinalIgnoreCase));
                if (columnOverride != null)
                {
                    return columnOverride;
                }
            }

            return null;
        }

        /// <summary>
        /// The columns a query without parameters returns.
        /// </summary>
        public static IList<ExternalColumnInfo> GetExternalColumns(Component component, AstConnectionNode connection, string sql, Context context)
        {
            return GetExternalColumns(component, connection, sql, null, context);
        }

        /// <summary>
        /// The columns the source query returns, read from the source database's metadata.
        /// </summary>
        public static IList<ExternalColumnInfo> GetExternalColumns(Component component, AstConnectionNode connection, string sql, IEnumerable<AstVariableParameterMappingNode> parameters, Context context, bool isSqlClient = false)
        {
            var externalColumns = new List<ExternalColumnInfo>();
            if (connection == null || string.IsNullOrWhiteSpace(sql))
            {
                return externalColumns;
            }

            foreach (SourceColumn sourceColumn in SourceColumnCatalog.GetColumns(connection.RenderedConnectionString, sql, context.ExternalColumnsQueryTimeout))
            {
                var typeInformation = SsisDataTypeInformation.ConvertFromDbType(sourceColumn.DbType, sourceColumn.Length, sourceColumn.CodePage, sourceColumn.Precision, sourceColumn.Scale, isSqlClient, false);
                var columnNode = new AstDataflowExternalColumnNode(null)
                {
                    Name = sourceColumn.Name,
                    DataType = sourceColumn.DbType,
                    Length = typeInformation.Length,
                    Precision = typeInformation.Precision,
                    Scale = typeInformation.Scale,
                    CodePage = typeInformation.CodePage,
                };
                // The column's type as the source reports it, as a schema query would describe it.
                var columnTypeSpecification = new ColumnTypeSpecification(null, sourceColumn.Name, externalColumns.Count, null, 0, false,
                    sourceColumn.Length, sourceColumn.Precision, sourceColumn.Scale, true, false, false, false, false, false, false, null, null)
                {
                    DataType = sourceColumn.DbType,
                    RawLength = sourceColumn.Length,
                };
                externalColumns.Add(new ExternalColumnInfo(columnNode, typeInformation.SsisDataType, columnTypeSpecification));
            }

            return externalColumns;
        }

        /// <summary>
        /// Applies the package's or project's protection level to a sensitive value element: it is
        /// marked Sensitive, then encrypted with the password or the user key, or emptied when
        /// sensitive data is not saved. Whole-package encryption leaves it as it is.
        /// </summary>
        public static XElement ProcessSensitiveData(Context context, Languages.Biml.AstNode node, XElement element, bool isProjectItem = false, XNamespace ns = null)
        {
            ProtectionLevel protectionLevel;
            string password;
            var projectNode = node as AstPackageProjectNode ?? node?.FirstThisOrParent<AstPackageProjectNode>();
            var packageNode = node?.FirstThisOrParent<AstPackageNode>();
            if (isProjectItem || packageNode == null)
            {
                protectionLevel = projectNode != null ? projectNode.ProtectionLevel : ProtectionLevel.EncryptSensitiveWithUserKey;
                password = context.SsisEncryptionPassword;
            }
            else
            {
                protectionLevel = packageNode.ProtectionLevel;
                password = string.IsNullOrWhiteSpace(packageNode.PackagePassword) ? context.SsisEncryptionPassword : packageNode.PackagePassword;
            }

            element.SetAttributeValue(ns == null ? (XName)"Sensitive" : ns + "Sensitive", 1);
            switch (protectionLevel)
            {
                case ProtectionLevel.DontSaveSensitive:
                    element.SetValue(string.Empty);
                    return element;
                case ProtectionLevel.EncryptSensitiveWithPassword:
                    return string.IsNullOrEmpty(password) ? element : Xml.EncryptWithPassword(element, password);
                case ProtectionLevel.EncryptSensitiveWithUserKey:
                    string encrypted = Xml.EncryptWithUserKey(element, Encoding.Unicode, false);
                    element.SetAttributeValue(ns == null ? (XName)"Encrypted" : ns + "Encrypted", 1);
                    element.SetValue(encrypted);
                    return element;
                default:
                    return element;
            }
        }

        #endregion

        #region XML post-processing and output

        // The Properties.Resources markers stand for the XML special characters of embedded CDATA
        // text until the package text is final.
        private static readonly KeyValuePair<string, string>[] ProtectedCharacters =
        {
            new KeyValuePair<string, string>("&", Properties.Resources.AmpersandReplacement),
            new KeyValuePair<string, string>("'", Properties.Resources.ApostropheReplacement),
            new KeyValuePair<string, string>(">", Properties.Resources.GreaterThanReplacement),
            new KeyValuePair<string, string>("<", Properties.Resources.LessThanReplacement),
            new KeyValuePair<string, string>("\"", Properties.Resources.QuotationReplacement),
        };

        /// <summary>
        /// Replaces the XML special characters of a text (such as a CDATA section with source code)
        /// by markers, so it passes serialization and the XSLT passes untouched and comes back
        /// verbatim through UnprotectXmlFromEscapeCharacters.
        /// </summary>
        public static string ProtectXmlFromEscapeCharacters(string text)
        {
            if (text == null)
            {
                return null;
            }

            foreach (var pair in ProtectedCharacters)
            {
                text = text.Replace(pair.Key, pair.Value);
            }

            return text;
        }

        /// <summary>
        /// Turns the markers of ProtectXmlFromEscapeCharacters back into their characters.
        /// </summary>
        public static string UnprotectXmlFromEscapeCharacters(string text)
        {
            if (text == null)
            {
                return null;
            }

            foreach (var pair in Enumerable.Reverse(ProtectedCharacters))
            {
                text = text.Replace(pair.Value, pair.Key);
            }

            return text;
        }

        public static string ApplyXsltToString(string xml, XslCompiledTransform transform)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var xmlWriter = XmlWriter.Create(writer, transform.OutputSettings))
                {
                    transform.Transform(reader, xmlWriter);
                }

                return writer.ToString();
            }
        }

        /// <summary>
        /// Indents the package text into a UTF-8 stream. The 2012 format also puts each attribute on
        /// its own line.
        /// </summary>
        public static Stream PrettyPrintXml(string xml, bool newLineOnAttributes)
        {
            var document = new XmlDocument { PreserveWhitespace = false };
            document.LoadXml(xml);

            var stream = new MemoryStream();
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineOnAttributes = newLineOnAttributes,
                Encoding = new UTF8Encoding(false),
            };

            using (var writer = XmlWriter.Create(stream, settings))
            {
                document.Save(writer);
            }

            return new MemoryStream(stream.ToArray());
        }

        /// <summary>
        /// Writes text to a file as UTF-8, creating its folder first.
        /// </summary>
        public static void WriteFile(string content, string filePath)
        {
            string directory = System.IO.Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(filePath, content ?? string.Empty, new UTF8Encoding(false));
        }

        #endregion
    }
}

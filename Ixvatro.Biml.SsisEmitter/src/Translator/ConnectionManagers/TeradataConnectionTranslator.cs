/*
 * Turns a connection node into an SSIS connection manager with CreationName MSTERA.
 * TranslateConnection parses the node's connection string and reads each field under one or more
 * alternative keywords. It removes the password from the string, writes the remaining values as
 * elements of a TeradataXMLPackage, and appends the password separately through
 * ProcessSensitiveData. GenerateConnectionParameters then parses the same connection string again,
 * using other keyword spellings and some bool lookups. It stores the resulting parameter fragment
 * for the manager in the shared Context.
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
    using Ixvatro.Languages.Biml.Platform;
    using Ixvatro.Utility.Database;
    using Ixvatro.Utility.Database.Providers;
    using Ixvatro.Flow.FlowFramework.Model;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Xml;
    using Translator.PlugIns;
    using System.Data.Common;
    using Ixvatro.Utility.Logging;
    using System.IO;

    static class TeradataConnectionTranslator
    {
        /// <summary>
        /// The attribute ties this method to AstTeradataConnectionNode. Null is returned when
        /// TryMatch reports no match.
        /// </summary>
        [AstToSsisTranslator(typeof(AstTeradataConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (ConnectionManagerTranslator.TryMatch<AstTeradataConnectionNode>(node, out AstConnectionReferenceBaseNode connectionReferenceBaseNode, out AstTeradataConnectionNode connectionNode))
            {
                return TranslateConnection(connectionReferenceBaseNode, connectionNode, parentItem, context);
            }

            return null;
        }
        /// <summary>
        /// Returns the populated manager. The log event is ended in the finally block on both
        /// success and exception.
        /// </summary>
        private static IConnectionManager TranslateConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstTeradataConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager",
                    "AstTeradataConnectionNode", node.ScopedName);

                // TranslateConnectionBase supplies the manager built from the reference.
                // CreationName fixes its type as MSTERA.
                IConnectionManager package = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                package.Properties.Add(Utility.CreateProperty(context, package, "CreationName", "MSTERA"));

                // A generic DbConnectionStringBuilder splits the string into keyword/value pairs,
                // with no provider-specific keywords.
                DbConnectionStringBuilder connBuilder = new DbConnectionStringBuilder()
                {
                    ConnectionString = node.ConnectionString
                };
                // Each lookup is given the keywords listed for its field. Values that come back
                // null are replaced with empty strings when the dictionary is filled.
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "DBCNAME", "Data Source" }, connBuilder, out string server);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "UID", "User ID" }, connBuilder, out string userName);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "PWD", "Password" }, connBuilder, out string password);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "DATABASE" }, connBuilder, out string database);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "CHARSET" }, connBuilder, out string charSet);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "AUTHENTICATION" }, connBuilder, out string authentication);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "ACCOUNT" }, connBuilder, out string account);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Initial Catalog" }, connBuilder, out string catalog);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "WINAUTH" }, connBuilder, out string winAuth);
                // The password is removed under both spellings so that it does not appear in
                // TeraConnectionString. When it is empty, the string is left unchanged.
                if (!string.IsNullOrEmpty(password))
                {
                    connBuilder.Remove("PWD");
                    connBuilder.Remove("Password");
                }
                // Capacity 8 is only an initial size, since eleven entries end up in the
                // dictionary. TeraWinAuthentication is True only when WINAUTH is 1 or true in any
                // case. TeraUseUTF8CharSet is True only when CHARSET is UTF8, so CHARSET=ASCII
                // gives False.
                Dictionary<string, object> namedValues = new Dictionary<string, object>(8)
                {
                    { "TeraConnectionString", connBuilder.ConnectionString },
                    { "TeraInitialCatalog", catalog ?? string.Empty }, 
                    { "TeraServerName", server ?? string.Empty },
                    { "TeraUserName", userName ?? String.Empty }, 
                    { "TeraDatabase", database ?? String.Empty }, 
                    { "TeraAccount", account ?? String.Empty }, 
                    { "TeraAuthentication", authentication ?? String.Empty }, 
                    { "TeraWinAuthentication", string.Equals(winAuth, "1", StringComparison.OrdinalIgnoreCase) || string.Equals(winAuth, "true", StringComparison.OrdinalIgnoreCase) ? "True" : "False" }, 
                    { "TeraUseUTF8CharSet", string.Equals(charSet, "UTF8", StringComparison.OrdinalIgnoreCase) ? "True":"False" }, 
                    { "TeraAuthenticationParam", string.Empty } 
                };

                // The reference's RetainSameConnection is written as a bool only when the
                // reference is an AstConnectionReferenceNode and either the target is not 2012 or
                // the flag is set. For example, a 2012 target with the flag false falls to the
                // else branch and gets the string False.
                if (connectionReferenceBaseNode is AstConnectionReferenceNode conRefNode &&
                    (context.SsisVersion != SsisVersion.Sql2012 || conRefNode.RetainSameConnection))
                {
                    namedValues.Add("TeraRetain", conRefNode.RetainSameConnection);
                }
                else
                {
                    // Sql 2012 added an extra Property of type Boolean called 'TeraRetain' that we need to
                    // set to false since it appears to defualt to Null in the ExpressionEmitter
                    namedValues.Add("TeraRetain", false.ToString());
                }
                
                // The dictionary is rendered under a TeradataXMLPackage root and parsed so that
                // the password element can be appended.
                XElement xmlValue = XElement.Parse(ConnectionManagerTranslator.CreateFlatElementContainer("TeradataXMLPackage", namedValues));
                // The password goes into its own TeraPassword element, passed through
                // ProcessSensitiveData with the reference. When no password is found, the element
                // is created empty before that processing.
                xmlValue.Add(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, new XElement("TeraPassword", password ?? string.Empty)));
                package.ObjectData = new UnencodedXml(xmlValue);

                GenerateConnectionParameters(context, node, package);

                return package;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Parses the node's connection string again, this time with one keyword per value.
        /// UseUTF8CharSet and Winauth are read as bools here rather than compared as strings.
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstTeradataConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Account", node.ConnectionString, out string account);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Authentication", node.ConnectionString, out string authentication);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Authentication Parameter", node.ConnectionString, out string authParam);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Database", node.ConnectionString, out string database);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("InitialCatalog", node.ConnectionString, out string initialCatalog);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Pwd", node.ConnectionString, out string password);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Dbcname", node.ConnectionString, out string serverName);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Uid", node.ConnectionString, out string userName);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<bool>("UseUTF8CharSet", node.ConnectionString, out bool useUTF8);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<bool>("Winauth", node.ConnectionString, out bool winAuth);

                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Account", account);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Authentication", authentication);
                // AuthenticationParam and Password are the only parameters written with the extra
                // true argument.
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "AuthenticationParam", authParam, true);
                // The local copy is cleared of PWD and Password through the ref parameter. The
                // node's own ConnectionString is not changed.
                string connectionString = node.ConnectionString;
                Utility.GetAndClearConnectionStringValue(new string[] { "PWD", "Password" }, ref connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ConnectionString", connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Database", database);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "InitialCatalog", initialCatalog);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Password", password, true);
                // RetainSameConnection comes from the connection node here, not from the reference
                // that TranslateConnection checks.
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "RetainSameConnection", node.RetainSameConnection);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ServerName", serverName);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "UserName", userName);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "UseUTF8CharSet", useUTF8);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "WinAuth", winAuth);

                // Replaces any fragment previously stored for this manager.
                context.ConnectionParameters[connectionManager] = builder.ToString();
            }
        }
    }
}

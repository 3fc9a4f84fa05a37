/*
 * Emits an ODBC connection manager from an ODBC connection node, in two outputs.
 * TranslateOdbcConnection builds the shared base manager and fixes CreationName to ODBC. It writes
 * ObjectData from the connection string left after the password lookup, an optional Retain flag
 * and, when a password was returned, a separate Password element passed through
 * ProcessSensitiveData. It then calls GenerateConnectionParameters, which re-reads the original
 * connection string and stores an XML fragment of named parameters in context.ConnectionParameters
 * under the same manager.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
	internal static class OdbcConnectionTranslator
	{
		[AstToSsisTranslator(typeof(AstOdbcConnectionNode))]
		public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
		{
			AstConnectionReferenceBaseNode connectionReferenceBaseNode;
			AstOdbcConnectionNode odbcConnectionNode;
			if (ConnectionManagerTranslator.TryMatch<AstOdbcConnectionNode>(node, out connectionReferenceBaseNode, out odbcConnectionNode))
			{
				return OdbcConnectionTranslator.TranslateOdbcConnection(connectionReferenceBaseNode, odbcConnectionNode, parentItem, context);
			}
			return null;
		}

		private static IConnectionManager TranslateOdbcConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstOdbcConnectionNode node, IFrameworkItem parentItem, Context context)
		{
			LogEvent logEvent = null;
			try
			{
				logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", new string[]
				{
					"AstOdbcConnectionNode",
					node.ScopedName
				});
				IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
				connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "ODBC"));
				string connectionString = node.ConnectionString;
				// The connection string is passed by ref, so the ConnectionString value stored
				// below is the string as this call leaves it. The returned object decides whether
				// a Password element is written later.
				object password = Utility.GetAndClearConnectionStringValue(new string[]
				{
					"Password",
					"Pwd"
				}, ref connectionString);
				// Capacity 2 covers ConnectionString plus the optional Retain entry.
				Dictionary<string, object> namedValues = new Dictionary<string, object>(2)
				{
					{
						"ConnectionString",
						connectionString
					}
				};
				// Retain is considered only when the reference is an AstConnectionReferenceNode;
				// for any other reference type the entry is never added. The value is the OR of
				// both flags, so a reference with false and a connection with true gives true.
				AstConnectionReferenceNode astConnectionReferenceNode = connectionReferenceBaseNode as AstConnectionReferenceNode;
				if (astConnectionReferenceNode != null)
				{
					bool retainSameConnection = astConnectionReferenceNode.RetainSameConnection;
					if (node != null)
					{
						retainSameConnection = (retainSameConnection || node.RetainSameConnection);
					}
					// Below Ssis2012, Retain is always written. From Ssis2012 on it is written only
					// when either flag is true.
					if (context.SsisVersion < SsisVersion.Ssis2012 || retainSameConnection)
					{
						namedValues.Add("Retain", retainSameConnection);
					}
				}
				XElement xmlValue = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("ConnectionManager", namedValues, context.SsisVersion));
				// When no password is returned, ObjectData carries no Password element at all.
				if (password != null)
				{
					XElement xmlPassword = new XElement("{www.microsoft.com/SqlServer/Dts}Password", new object[]
					{
						new XAttribute("{www.microsoft.com/SqlServer/Dts}Name", "Password"),
						password ?? string.Empty
					});
					xmlValue.Add(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, xmlPassword));
				}
				connectionManager.ObjectData = new UnencodedXml(xmlValue);
				OdbcConnectionTranslator.GenerateConnectionParameters(context, node, connectionManager);
				return connectionManager;
			}
			finally
			{
				logEvent.LogEnd();
			}
		}

		/// <summary>
		/// Builds the parameter fragment from node.ConnectionString itself, not from the copy used
		/// for ObjectData. Fragment conformance lets several sibling parameter elements be written
		/// without a single root. Each lookup tries the listed alternative key names.
		/// </summary>
		private static void GenerateConnectionParameters(Context context, AstOdbcConnectionNode node, IConnectionManager connectionManager)
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings
				{
					ConformanceLevel = ConformanceLevel.Fragment
				}))
				{
					string initialCatalog;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Database", "Initial Catalog" }, node.ConnectionString, out initialCatalog);
					string password;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Pwd", "Password" }, node.ConnectionString, out password);
					string serverName;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Server", "Data Source" }, node.ConnectionString, out serverName);
					string userName;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Uid", "User ID" }, node.ConnectionString, out userName);
					string connectionString = node.ConnectionString;
					// A fresh copy goes through the Password/Pwd removal before it is written as
					// the ConnectionString parameter. The password has its own parameter, the only
					// call here whose fifth argument is true.
					Utility.GetAndClearConnectionStringValue(new string[] { "Password", "Pwd" }, ref connectionString);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "ConnectionString", connectionString, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "InitialCatalog", initialCatalog, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "Password", password, true, false);
					// Unlike Retain in ObjectData, this uses only the connection node's flag, not
					// the reference flag.
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "RetainSameConnection", node.RetainSameConnection, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "ServerName", serverName, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "UserName", userName, false, false);
					// The indexer assignment replaces any fragment already stored for this
					// manager.
					context.ConnectionParameters[connectionManager] = stringWriter.ToString();
				}
			}
		}
	}
}

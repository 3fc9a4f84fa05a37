/*
 * Emits an Oracle connection manager with CreationName MSORA. TranslateConnection parses the
 * connection string once and pulls server, user, password, Oracle home and Windows-auth values
 * from it. It writes ObjectData as a flat OracleXMLPackage element of Ora-prefixed values, plus an
 * OraPassword element passed through ProcessSensitiveData. GenerateConnectionParameters then reads
 * the same connection string again with a different set of key names and stores an XML parameter
 * fragment in context.ConnectionParameters under the manager. The two outputs are built
 * independently, so a key read for one is not necessarily read for the other.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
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
	internal static class OracleConnectionTranslator
	{
		[AstToSsisTranslator(typeof(AstOracleConnectionNode))]
		public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
		{
			AstConnectionReferenceBaseNode connectionReferenceBaseNode;
			AstOracleConnectionNode oracleConnectionNode;
			if (ConnectionManagerTranslator.TryMatch<AstOracleConnectionNode>(node, out connectionReferenceBaseNode, out oracleConnectionNode))
			{
				return OracleConnectionTranslator.TranslateConnection(connectionReferenceBaseNode, oracleConnectionNode, parentItem, context);
			}
			return null;
		}

		private static IConnectionManager TranslateConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstOracleConnectionNode node, IFrameworkItem parentItem, Context context)
		{
			LogEvent logEvent = null;
			try
			{
				logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", new string[]
				{
					"AstOracleConnectionNode",
					node.ScopedName
				});
				IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
				connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "MSORA"));
				// Parsing once here lets all six lookups below share one builder. A lookup that
				// yields null becomes an empty string in the dictionary.
				DbConnectionStringBuilder dbConnectionStringBuilder = new DbConnectionStringBuilder
				{
					ConnectionString = node.ConnectionString
				};
				string source;
				DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "SERVER", "Data Source" }, dbConnectionStringBuilder, out source);
				string userId;
				DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "USERNAME", "User ID" }, dbConnectionStringBuilder, out userId);
				string password;
				DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "PASSWORD" }, dbConnectionStringBuilder, out password);
				string oracleHome;
				DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "ORACLEHOME" }, dbConnectionStringBuilder, out oracleHome);
				string oracleHome64;
				DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "ORACLEHOME64" }, dbConnectionStringBuilder, out oracleHome64);
				string winAuth;
				DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "WINAUTH" }, dbConnectionStringBuilder, out winAuth);
				// The password is kept out of OraConnectionString and written only as OraPassword,
				// through ProcessSensitiveData.
				string connectionString = node.ConnectionString;
				Utility.GetAndClearConnectionStringValue(new string[] { "PASSWORD" }, ref connectionString);
				// OraRetain is always the string False and OraInitialCatalog always empty,
				// whatever the connection string holds; a Retain entry may still be added below.
				// OraWinAuthentication is True only when WINAUTH is 1 or true in any case:
				// WINAUTH=TRUE gives True, while WINAUTH=yes or a missing key gives False.
				// Capacity 10 fits these nine entries plus the optional Retain.
				Dictionary<string, object> namedValues = new Dictionary<string, object>(10)
				{
					{
						"OraConnectionString",
						connectionString
					},
					{
						"OraRetain",
						"False"
					},
					{
						"OraInitialCatalog",
						string.Empty
					},
					{
						"OraServerName",
						source ?? string.Empty
					},
					{
						"OraUserName",
						userId ?? string.Empty
					},
					{
						"OraOracleHome",
						oracleHome ?? string.Empty
					},
					{
						"OraOracleHome64",
						oracleHome64 ?? string.Empty
					},
					{
						"OraWinAuthentication",
						(string.Equals(winAuth, "1", StringComparison.OrdinalIgnoreCase) || string.Equals(winAuth, "true", StringComparison.OrdinalIgnoreCase)) ? "True" : "False"
					},
					{
						"OraEnableDetailedTracing",
						"False"
					}
				};
				// Only an AstConnectionReferenceNode reference can contribute a Retain entry, and
				// its flag is ORed with the Oracle node's flag.
				AstConnectionReferenceNode astConnectionReferenceNode = connectionReferenceBaseNode as AstConnectionReferenceNode;
				if (astConnectionReferenceNode != null)
				{
					bool retainSameConnection = astConnectionReferenceNode.RetainSameConnection;
					if (node != null)
					{
						retainSameConnection = (retainSameConnection || node.RetainSameConnection);
					}
					// This follows the same Retain rule as the other translators: always written
					// below Ssis2012, otherwise only when true.
					if (context.SsisVersion < SsisVersion.Ssis2012 || retainSameConnection)
					{
						namedValues.Add("Retain", retainSameConnection);
					}
				}
				// Uses CreateFlatElementContainer rather than CreateGenericObjectData, with
				// OracleXMLPackage as the root. Parsing the result gives an element the password
				// can be appended to.
				XElement xmlValue = XElement.Parse(ConnectionManagerTranslator.CreateFlatElementContainer("OracleXMLPackage", namedValues));
				// OraPassword is always appended and holds an empty string when no PASSWORD key
				// was found.
				xmlValue.Add(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, new XElement("OraPassword", password ?? string.Empty)));
				connectionManager.ObjectData = new UnencodedXml(xmlValue);
				OracleConnectionTranslator.GenerateConnectionParameters(context, node, connectionManager);
				return connectionManager;
			}
			finally
			{
				logEvent.LogEnd();
			}
		}

		/// <summary>
		/// Reads node.ConnectionString with the key pairs Data Source/Server, User ID/Uid and
		/// Password/Pwd. Windows authentication is read as a bool from Integrated Security or
		/// Trusted_Connection, not from WINAUTH as in ObjectData.
		/// </summary>
		private static void GenerateConnectionParameters(Context context, AstOracleConnectionNode node, IConnectionManager connectionManager)
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings
				{
					ConformanceLevel = ConformanceLevel.Fragment
				}))
				{
					string initialCatalog;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Initial Catalog", "Database" }, node.ConnectionString, out initialCatalog);
					string password;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Password", "Pwd" }, node.ConnectionString, out password);
					string serverName;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Data Source", "Server" }, node.ConnectionString, out serverName);
					string userName;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "User ID", "Uid" }, node.ConnectionString, out userName);
					bool winAuth;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<bool>(new string[] { "Integrated Security", "Trusted_Connection" }, node.ConnectionString, out winAuth);
					string connectionString = node.ConnectionString;
					// Here the lookup covers both Password and Pwd, while the ObjectData path
					// covers only PASSWORD.
					Utility.GetAndClearConnectionStringValue(new string[] { "Password", "Pwd" }, ref connectionString);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "ConnectionString", connectionString, false, false);
					// EnableDetailedTracing is always false, as is the constant
					// OraEnableDetailedTracing in ObjectData.
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "EnableDetailedTracing", false, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "InitialCatalog", initialCatalog, false, false);
					// OracleHome and OracleHome64 are written as empty strings even when
					// ORACLEHOME or ORACLEHOME64 appears in the connection string.
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "OracleHome", string.Empty, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "OracleHome64", string.Empty, false, false);
					// Password is the only parameter written with the fifth argument true.
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "Password", password, true, false);
					// Only the connection node's flag is used here; the reference's
					// RetainSameConnection plays no part.
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "RetainSameConnection", node.RetainSameConnection, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "ServerName", serverName, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "UserName", userName, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "WinAuth", winAuth, false, false);
					// Stored under the manager, replacing any earlier fragment for it.
					context.ConnectionParameters[connectionManager] = stringWriter.ToString();
				}
			}
		}
	}
}

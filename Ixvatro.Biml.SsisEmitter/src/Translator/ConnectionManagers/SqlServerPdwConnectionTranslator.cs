/*
 * Emits a SQL Server PDW connection manager. TranslateSqlServerPdwConnection builds the shared
 * base manager and sets a CreationName of SQLPDW, optionally suffixed with the node's qualifier.
 * It writes ObjectData under a SQLPDWConnectionManager root from the connection string, staging
 * database, loader port and optional Retain, then appends a PassWord element through
 * ProcessSensitiveData. GenerateConnectionParameters re-reads the original connection string,
 * splits its server value into host and metadata port, and stores the resulting parameter fragment
 * in context.ConnectionParameters under the manager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
	internal static class SqlServerPdwConnectionTranslator
	{
		[AstToSsisTranslator(typeof(AstSqlServerPdwConnectionNode))]
		public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
		{
			AstConnectionReferenceBaseNode connectionReferenceBaseNode;
			AstSqlServerPdwConnectionNode sqlServerPdwConnectionNode;
			if (ConnectionManagerTranslator.TryMatch<AstSqlServerPdwConnectionNode>(node, out connectionReferenceBaseNode, out sqlServerPdwConnectionNode))
			{
				return SqlServerPdwConnectionTranslator.TranslateSqlServerPdwConnection(connectionReferenceBaseNode, sqlServerPdwConnectionNode, parentItem, context);
			}
			return null;
		}

		private static IConnectionManager TranslateSqlServerPdwConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstSqlServerPdwConnectionNode node, IFrameworkItem parentItem, Context context)
		{
			LogEvent logEvent = null;
			try
			{
				logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", new string[]
				{
					"AstSqlServerPdwConnectionNode",
					node.ScopedName
				});
				IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
				// A blank or whitespace-only qualifier counts as absent. Qualifier X gives
				// SQLPDW:X, while an empty or space-only qualifier gives plain SQLPDW.
				if (!node.Qualifier.IsNullOrWhiteSpace())
				{
					connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "SQLPDW:" + node.Qualifier));
				}
				else
				{
					connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "SQLPDW"));
				}
				string connectionString = node.ConnectionString;
				// connectionString is passed by ref, so the ConnectionString entry below gets the
				// string as this call leaves it. The returned value becomes the PassWord element's
				// content.
				object password = Utility.GetAndClearConnectionStringValue(new string[]
				{
					"Password",
					"Pwd"
				}, ref connectionString);
				// The initial capacity of 1 is only a starting size; the dictionary grows to hold
				// these three entries and the optional Retain.
				Dictionary<string, object> namedValues = new Dictionary<string, object>(1)
				{
					{
						"ConnectionString",
						connectionString
					},
					{
						"StagingDatabase",
						node.StagingDatabase
					},
					{
						"LoaderPort",
						node.LoaderPort
					}
				};
				AstConnectionReferenceNode astConnectionReferenceNode = connectionReferenceBaseNode as AstConnectionReferenceNode;
				if (astConnectionReferenceNode != null)
				{
					bool retainSameConnection = astConnectionReferenceNode.RetainSameConnection;
					if (node != null)
					{
						retainSameConnection = (retainSameConnection || node.RetainSameConnection);
					}
					// Retain is the OR of the reference flag and the connection flag. Below
					// Ssis2012 it is always written, even when false. From Ssis2012 on it is written
					// only when true.
					if (context.SsisVersion < SsisVersion.Ssis2012 || retainSameConnection)
					{
						namedValues.Add("Retain", retainSameConnection);
					}
				}
				// The root is SQLPDWConnectionManager. Parsing the generated string yields an
				// element the password can be appended to.
				XElement xmlValue = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("SQLPDWConnectionManager", namedValues, string.Empty, null, context.SsisVersion, false));
				// PassWord, spelled this way, is always appended and holds an empty string when no
				// password was returned.
				xmlValue.Add(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, new XElement("PassWord", password ?? string.Empty)));
				connectionManager.ObjectData = new UnencodedXml(xmlValue);
				SqlServerPdwConnectionTranslator.GenerateConnectionParameters(context, node, connectionManager);
				return connectionManager;
			}
			finally
			{
				logEvent.LogEnd();
			}
		}

		/// <summary>
		/// Writes the parameters from node.ConnectionString and from the node's own properties. The
		/// ConnectionString parameter comes from a copy that has been through the Password/Pwd
		/// removal. The password appears in the Password parameter, the only call here whose fifth
		/// argument is true.
		/// </summary>
		private static void GenerateConnectionParameters(Context context, AstSqlServerPdwConnectionNode node, IConnectionManager connectionManager)
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings
				{
					ConformanceLevel = ConformanceLevel.Fragment
				}))
				{
					string databaseName;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Initial Catalog", "Database" }, node.ConnectionString, out databaseName);
					string password;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Password", "Pwd" }, node.ConnectionString, out password);
					string server;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Data Source", "Server" }, node.ConnectionString, out server);
					string serverUsername;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "User ID", "Uid" }, node.ConnectionString, out serverUsername);
					bool serverWindowsAuth;
					DatabaseHelpers.DbConnectionStringBuilderSafeSearch<bool>(new string[] { "Integrated Security", "Trusted_Connection" }, node.ConnectionString, out serverWindowsAuth);
					// Host and metadata port both start null and are set only when the server
					// value contains a comma.
					string serverName = null;
					string metadataPort = null;
					if (server != null)
					{
						// The last comma splits the value. pdwhost,17001 gives Server pdwhost and
						// MetadataPort 17001, and a,b,17001 gives a,b and 17001. With no comma,
						// Server and MetadataPort are written as null even though a server was
						// found.
						int commaIndex = server.LastIndexOf(",", StringComparison.OrdinalIgnoreCase);
						if (commaIndex > -1)
						{
							serverName = server.Substring(0, commaIndex);
							metadataPort = server.Substring(commaIndex + 1);
						}
					}
					string connectionString = node.ConnectionString;
					Utility.GetAndClearConnectionStringValue(new string[] { "Password", "Pwd" }, ref connectionString);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "ConnectionString", connectionString, false, false);
					// EncryptData, and below HostNameInCertificate, UseSystemCertificateStore and
					// VerifyServerCertificate, come from node properties, not from the connection
					// string.
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "EncryptData", node.EncryptData, false, false);
					// FinalDatabase comes from Initial Catalog or Database in the connection
					// string, while StagingDatabase comes from the node.
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "FinalDatabase", databaseName, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "HostNameInCertificate", node.HostNameInCertificate, false, false);
					// Invariant culture keeps the port digits free of culture-specific formatting
					// such as group separators.
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "LoaderPort", node.LoaderPort.ToString(CultureInfo.InvariantCulture), false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "MetadataPort", metadataPort, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "Password", password, true, false);
					// Server is the host part before the last comma, not the full server value.
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "Server", serverName, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "StagingDatabase", node.StagingDatabase, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<string>(xmlWriter, connectionManager, "UserName", serverUsername, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "UseSystemCertificateStore", node.UseSystemCertificateStore, false, false);
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "VerifyServerCertificate", node.VerifyServerCertificate, false, false);
					// WindowsAuthentication is read as a bool from Integrated Security or
					// Trusted_Connection.
					ConnectionManagerTranslator.WriteConnectionParameter<bool>(xmlWriter, connectionManager, "WindowsAuthentication", serverWindowsAuth, false, false);
					// Stored under the manager, replacing any earlier fragment for it.
					context.ConnectionParameters[connectionManager] = stringWriter.ToString();
				}
			}
		}
	}
}

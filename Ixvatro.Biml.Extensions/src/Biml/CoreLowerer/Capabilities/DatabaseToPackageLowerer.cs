/*
 * Turns a Biml database node into T-SQL text and derives a connection string that names no
 * database. EmitDatabaseScript joins two parts. The first is the creation script: the emitter's
 * CREATE DATABASE text, then the PRIMARY, other and LOG filegroup file lists, then an optional
 * ALTER DATABASE that sets the default filegroup. The second is the partition script: every
 * partition function, then every scheme, each passed to PartitionTSqlEmitter. The class keeps no
 * state, and each method builds its text in its own StringBuilder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data.OleDb;
using Microsoft.Data.SqlClient;
using Ixvatro.Biml.CoreLowerer.SchemaManagement;
using Ixvatro.Biml.CoreLowerer.TSqlEmitter;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Extensions;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Specification;
namespace Ixvatro.Biml.CoreLowerer.Capabilities{
    public static class DatabaseToPackageLowerer {
        #region Database Script Emitters

        /// <summary>
        /// Callers that give no version get SqlServerVersion.Sql2016.
        /// </summary>
        public static string EmitDatabaseScript(AstDatabaseNode databaseNode) {
            return EmitDatabaseScript(databaseNode, SqlServerVersion.Sql2016);
        }
        /// <summary>
        /// Emits the CREATE DATABASE statement, then filegroup and file clauses, then partition
        /// functions and the schemes that use them.
        /// </summary>
        public static string EmitDatabaseScript(AstDatabaseNode databaseNode, SqlServerVersion sqlServerVersion) {
            // The creation text comes first, so the database exists before the partition objects
            // are made in it.
            return EmitDatabaseCreationScript(databaseNode, sqlServerVersion) + EmitDatabasePartitionScript(databaseNode, sqlServerVersion);
        }
        /// <summary>
        /// Emits the CREATE DATABASE statement with its filegroup and file clauses, which run on a
        /// connection to the server.
        /// </summary>
        public static string EmitDatabaseCreationScript(AstDatabaseNode databaseNode, SqlServerVersion sqlServerVersion) {
            // The emitter writes only the start of the statement; the ON, FILEGROUP and LOG ON
            // clauses below are appended straight after its output.
            DatabaseTSqlEmitter emitter = new DatabaseTSqlEmitter(databaseNode.Name, sqlServerVersion);

            StringBuilder script = new StringBuilder(emitter.Emit());

            // With no filegroups the result is just the emitter's output, and no default-filegroup
            // statement is written even if a group could be marked default.
            if (databaseNode.FileGroups.Count > 0) {
                script.AppendLine("ON PRIMARY");

                // "ON PRIMARY" is written whenever any filegroup exists; files follow it only when
                // this lookup returns a group.
                AstDatabaseFileGroupNode primaryGroup = databaseNode.FileGroups["PRIMARY"];
                if (primaryGroup != null) {
                    script.Append(EmitFileGroupFiles(primaryGroup));
                }
                // Names are compared ignoring case, so "primary" or "Log" are left out here too;
                // each other group adds " ,FILEGROUP name" and its files, in collection order.
                foreach (AstDatabaseFileGroupNode fileGroup in databaseNode.FileGroups.Where(i => string.Equals(i.Name, "PRIMARY", StringComparison.OrdinalIgnoreCase) == false && string.Equals(i.Name, "LOG", StringComparison.OrdinalIgnoreCase) == false)) {
                    script.AppendLine(string.Format(CultureInfo.InvariantCulture, " ,FILEGROUP {0}", fileGroup.Name));
                    script.Append(EmitFileGroupFiles(fileGroup));
                }
                // The log files go after all data filegroups, since LOG ON closes the CREATE
                // DATABASE file list.
                AstDatabaseFileGroupNode logGroup = databaseNode.FileGroups["LOG"];
                if (logGroup != null) {
                    script.AppendLine(" LOG ON ");
                    script.Append(EmitFileGroupFiles(logGroup));
                }
                // Only the first group marked default is used; it becomes a separate ALTER
                // DATABASE ... MODIFY FILEGROUP ... DEFAULT statement after the CREATE.
                AstDatabaseFileGroupNode defaultGroup = databaseNode.FileGroups.FirstOrDefault(i => i.IsDefault);
                if (defaultGroup != null) {
                    script.AppendLine();
                    script.AppendLine(string.Format(CultureInfo.InvariantCulture, "ALTER DATABASE {0}", databaseNode.Name));
                    script.AppendLine(string.Format(CultureInfo.InvariantCulture, "MODIFY FILEGROUP {0} DEFAULT;", defaultGroup.Name));
                }
            }

            return script.ToString();
        }
        /// <summary>
        /// Emits the partition functions and the schemes that use them, which are made in the
        /// database the connection is in, so they run on a connection to the database itself.
        /// </summary>
        public static string EmitDatabasePartitionScript(AstDatabaseNode databaseNode, SqlServerVersion sqlServerVersion) {
            var script = new StringBuilder();
            if (databaseNode.PartitionFunctions.Count > 0) {
                foreach (AstPartitionFunctionNode partitionFunction in databaseNode.PartitionFunctions) {
                    script.Append(EmitPartitionFunctionScript(partitionFunction, sqlServerVersion));
                }
            }
            if (databaseNode.PartitionSchemes.Count > 0) {
                foreach (AstPartitionSchemeNode partitionScheme in databaseNode.PartitionSchemes) {
                    script.Append(EmitPartitionSchemeScript(partitionScheme, sqlServerVersion));
                }
            }

            return script.ToString();
        }
        /// <summary>
        /// Each property is optional and written only when non-empty; the name and path are
        /// emitted as quoted string literals, the sizes as written (50MB, UNLIMITED, 10%).
        /// </summary>
        private static string EmitFileGroupFile(AstDatabaseFileNode file) {
            var scriptBuilder = new StringBuilder();
            scriptBuilder.Append("( ");
            // For Name "Data1", Size "50MB" and the rest empty, this writes "( NAME='Data1'", then
            // ",SIZE=50MB", then " )", each on its own line.
            if (!String.IsNullOrEmpty(file.Name)) {
                scriptBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "NAME='{0}'", file.Name));
            }

            if (!String.IsNullOrEmpty(file.FilePath)) {
                scriptBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, ",FILENAME='{0}'", file.FilePath));
            }
            if (!String.IsNullOrEmpty(file.Size)) {
                scriptBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, ",SIZE={0}", file.Size));
            }
            if (!String.IsNullOrEmpty(file.MaximumSize)) {
                scriptBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, ",MAXSIZE={0}", file.MaximumSize));
            }
            if (!String.IsNullOrEmpty(file.FileGrowth)) {
                scriptBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, ",FILEGROWTH={0}", file.FileGrowth));
            }
            scriptBuilder.AppendLine(" )");
            return scriptBuilder.ToString();
        }
        /// <summary>
        /// A null group or a group with no files gives an empty string, so the caller writes its
        /// header with nothing after it.
        /// </summary>
        private static string EmitFileGroupFiles(AstDatabaseFileGroupNode fileGroup) {
            var scriptBuilder = new StringBuilder();
            if (fileGroup != null) {
                
                // The comma goes before every file except the first; three files give "( ... )",
                // ",( ... )", ",( ... )".
                bool first = true;
                foreach (AstDatabaseFileNode file in fileGroup.Files) {
                    if (first) {
                        first = false;
                    } else {
                        scriptBuilder.Append(",");

                    }
                    scriptBuilder.Append(EmitFileGroupFile(file));
                }
            }
            return scriptBuilder.ToString();
        }

        #endregion

        #region Partition Script Creation
        /// <summary>
        /// The output depends only on the node; the version argument is not handed to
        /// PartitionTSqlEmitter.
        /// </summary>
        public static string EmitPartitionFunctionScript(AstPartitionFunctionNode partitionFunction, SqlServerVersion sqlServerVersion) {
            return PartitionTSqlEmitter.EmitPartitionFunction(partitionFunction);
        }

        public static string EmitPartitionSchemeScript(AstPartitionSchemeNode partitionScheme, SqlServerVersion sqlServerVersion) {
            return PartitionTSqlEmitter.EmitPartitionScheme(partitionScheme);
        }
        #endregion
        /// <summary>
        /// Gives the node's connection string without its database keys, so the connection lands on
        /// the server's default database and the CREATE DATABASE script can run there.
        /// </summary>
        public static string RetrieveServerConnectionString(AstDbConnectionNode connectionNode) {
            string result = connectionNode.ConnectionString;

            // The provider's factory decides which builder parses the string; with no factory, the
            // base builder treats the string as plain key/value pairs.
            var factory = DatabaseProviderSelector.GetDatabaseProvider(connectionNode).ProviderFactory;
            DbConnectionStringBuilder connectionStringBuilder = factory != null ? factory.CreateConnectionStringBuilder() : new DbConnectionStringBuilder();
            if (connectionNode is AstOleDbConnectionNode) {
                // The SQL client builder rejects OLE DB keywords such as Provider, so OLE DB
                // connections on a SQL client provider are parsed with the base builder instead,
                // which reads the same keys (Mono does not implement the OLE DB builder).
                if ((factory as SqlClientFactory) != null || (factory as System.Data.SqlClient.SqlClientFactory) != null) {
                    connectionStringBuilder = new DbConnectionStringBuilder();
                }
            }

            // A factory may return no builder from CreateConnectionStringBuilder; in that case the
            // original connection string is returned unchanged.
            if (connectionStringBuilder != null) {
                connectionStringBuilder.ConnectionString = connectionNode.ConnectionString;
                // Remove the names of all known databases attributes
                connectionStringBuilder.Remove("Database");
                connectionStringBuilder.Remove("Initial Catalog");

                // The string is rebuilt by the builder, so key order, casing or quoting can differ
                // from the input even when no key was removed.
                result = connectionStringBuilder.ConnectionString;
            }
            return result;
        }
    }

}

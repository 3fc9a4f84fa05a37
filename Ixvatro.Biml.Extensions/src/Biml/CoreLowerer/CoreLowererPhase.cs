using System;
using System.Linq;
using Ixvatro.Biml.CoreLowerer.Capabilities;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Biml.CoreLowerer
{
    /// <summary>
    /// Lowers the Biml databases and tables of the AST into packages, so the SSIS emitter that
    /// follows in the workflow writes them (those of included files are only referenced, as their
    /// packages are, and get none): a database with a connection gets a package that
    /// creates it through a server-level connection, and a table with a connection gets a package
    /// that creates it and then inserts the rows of its static sources. Every node made here is
    /// tagged _CreatedByLowerer.
    /// </summary>
    [PhaseFriendlyName("CoreLowererPhase")]
    public class CoreLowererPhase : BasicPhase
    {
        public const string CreatedByLowererTag = "_CreatedByLowerer";

        public CoreLowererPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
            : base(workflowUniqueName, runnableContext, condition)
        {
        }

        public CoreLowererPhase(string workflowUniqueName, RunnableContext runnableContext)
            : this(workflowUniqueName, runnableContext, null)
        {
        }

        public override Type InputIRType => typeof(AstIR);

        public override string Name => "CoreLowererPhase";

        public override IIR Execute(IIR predecessorIR)
        {
            var rootNode = (predecessorIR as AstIR)?.RootItem as AstRootNode;
            if (rootNode == null || !EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
            {
                return predecessorIR;
            }

            foreach (AstDatabaseNode databaseNode in rootNode.Databases.Where(item => item.Connection != null && IsFromSource(item)).ToList())
            {
                // The server-level connection string comes from the connection's schema provider,
                // which may not load here (OLE DB outside Windows): the database then gets no
                // package, with a warning, and the compilation goes on.
                try
                {
                    rootNode.Packages.Add(LowerDatabase(rootNode, databaseNode));
                }
                catch (Exception ex)
                {
                    RunnableContext?.ValidationReporter.Report(Name, databaseNode, Severity.Warning, "No package creates database {0}: {1}", databaseNode.Name, ex.Message);
                }
            }

            foreach (AstTableNode tableNode in rootNode.Tables.Where(item => item.Connection != null && IsFromSource(item)).ToList())
            {
                rootNode.Packages.Add(LowerTable(tableNode));
            }

            return predecessorIR;
        }

        /// <summary>
        /// CREATE DATABASE cannot run inside the database it creates, so the package gets its own
        /// connection, of the same kind, to the server alone. The partition functions and schemes
        /// are made in the current database, so they follow on the database's own connection.
        /// </summary>
        private static AstPackageNode LowerDatabase(AstRootNode rootNode, AstDatabaseNode databaseNode)
        {
            var serverConnection = (AstDbConnectionNode)Activator.CreateInstance(databaseNode.Connection.GetType(), new object[] { null });
            serverConnection.Name = databaseNode.Connection.Name + "_Server";
            serverConnection.ConnectionString = DatabaseToPackageLowerer.RetrieveServerConnectionString(databaseNode.Connection);
            Tag(serverConnection);
            rootNode.Connections.Add(serverConnection);

            var packageNode = CreatePackage(databaseNode.Name, serverConnection);
            packageNode.Tasks.Add(CreateExecuteSql("Create " + databaseNode.Name, serverConnection, DatabaseToPackageLowerer.EmitDatabaseCreationScript(databaseNode, SqlServerVersion.Sql2016)));
            if (databaseNode.PartitionFunctions.Count > 0 || databaseNode.PartitionSchemes.Count > 0)
            {
                packageNode.Connections.Add(new AstConnectionReferenceNode(null) { Connection = databaseNode.Connection });
                packageNode.Tasks.Add(CreateExecuteSql("Partition " + databaseNode.Name, databaseNode.Connection, DatabaseToPackageLowerer.EmitDatabasePartitionScript(databaseNode, SqlServerVersion.Sql2016)));
            }

            return packageNode;
        }

        /// <summary>
        /// The tasks run one after another: the table is created before its rows are inserted.
        /// The package is named after the database, schema and table (Sales_dbo_Customer), so
        /// tables of the same name in two databases get packages of their own.
        /// </summary>
        private static AstPackageNode LowerTable(AstTableNode tableNode)
        {
            var packageNode = CreatePackage(TableToPackageLowerer.NameCleaner(tableNode.ScopedName), tableNode.Connection);
            packageNode.Tasks.Add(CreateExecuteSql("Create " + tableNode.Name, tableNode.Connection, TableToPackageLowerer.EmitTableScript(tableNode)));

            bool hasIdentity = tableNode.Columns.Any(item => item.IsIdentityColumn);
            foreach (AstTableStaticSourceNode staticSource in tableNode.StaticSources)
            {
                packageNode.Tasks.Add(CreateExecuteSql("Load " + staticSource.Name, tableNode.Connection, TableToPackageLowerer.GetStaticSourceInsertStatements(tableNode.SchemaQualifiedName, hasIdentity, staticSource)));
            }

            return packageNode;
        }

        /// <summary>
        /// The package lists the connection its tasks use, as the SSIS emitter writes only the
        /// connections a package lists.
        /// </summary>
        private static AstPackageNode CreatePackage(string name, AstConnectionBaseNode connectionNode)
        {
            var packageNode = new AstPackageNode(null) { Name = name, ConstraintMode = ContainerConstraintMode.Linear };
            packageNode.Connections.Add(new AstConnectionReferenceNode(null) { Connection = connectionNode });
            Tag(packageNode);
            return packageNode;
        }

        private static AstExecuteSqlTaskNode CreateExecuteSql(string name, AstConnectionBaseNode connectionNode, string sql)
        {
            return new AstExecuteSqlTaskNode(null) { Name = name, Connection = connectionNode, DirectInput = sql };
        }

        private static bool IsFromSource(AstNode node)
        {
            return node.BimlFile == null || node.BimlFile.EmitType == XmlIRDocumentType.Source;
        }

        private static void Tag(AstNode node)
        {
            node.Annotations.Add(new AstAnnotationNode(null) { AnnotationType = AnnotationType.Tag, Tag = CreatedByLowererTag });
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Ixvatro.Biml.CoreLowerer.SchemaManagement;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.RemoteExecution;

namespace Ixvatro.Biml.Extensions
{
   /// <summary>
   /// Contains extension methods for the <see cref="AstDbConnectionNode"/> class.
   /// </summary>
   public static class ConnectionExtensions
   {
      /// <summary>
      /// Generates a table node from the current database using the provided schema and table names.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The schema name to import.</param>
      /// <param name="tableNames">The table names to import.</param>
      /// <returns>A collection of one or more table nodes.</returns>
      public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, string schemaName, IEnumerable<string> tableNames)
      {
         // Every wrapper builds a new parentless database node named after the connection to hold
         // the imported schemas and tables. Results from separate calls therefore never share a
         // database node.
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNodes(connectionNode, database, schemaName, tableNames);
      }

      /// <summary>
      /// Generates a collection of table nodes for a given schema name.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The schema name to import.</param>
      /// <returns>Collection of table nodes for the given schema name.</returns>
      public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, string schemaName)
      {
         // Without table names, this imports every table in the named schema.
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNodes(connectionNode, database, schemaName);
      }

      /// <summary>
      /// Generates a table node from the current database using the provided schema and table names.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The schema name to import.</param>
      /// <param name="tableNames">The table names to import.</param>
      /// <param name="importOptions">Sets options for importing tables. Requires SQL 2005 or higher.</param>
      /// <returns>A collection of one or more table nodes.</returns>
      public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, string schemaName, IEnumerable<string> tableNames, ImportOptions importOptions)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNodes(connectionNode, database, schemaName, tableNames, importOptions);
      }

      /// <summary>
      /// Generates a collection of table nodes for the current database.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <returns>The collection of table nodes for the current database.</returns>
      public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         // Without a schema or table argument, this imports tables from every schema the
         // connection exposes.
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNodes(connectionNode, database);
      }

      /// <summary>
      /// Generates collection of table nodes from the current database using the provided schema names.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaNames">The schemas to import.</param>
      /// <returns>A collection of one or more AstTableNode.</returns>
      public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, IEnumerable<string> schemaNames)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNodes(connectionNode, database, schemaNames);
      }

      /// <summary>
      /// Generates collection of <see cref="AstTableNode"/> from the current database using the provided schema names.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaNames">The schemas to import.</param>
      /// <param name="importOptions">Sets options for importing tables. Requires SQL 2005 or higher.</param>
      /// <returns>A collection of one or more AstTableNode.</returns>
      public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, IEnumerable<string> schemaNames, ImportOptions importOptions)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNodes(connectionNode, database, schemaNames, importOptions);
      }

      /// <summary>
      /// Builds a Biml object representing a database, all schemas and all tables contained within the database.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <returns>An <see cref="ImportResults"/> instance containing a collection of all tables and schemas and a collection of <see cref="ImportError"/>.</returns>
      public static ImportResults ImportDB(this AstDbConnectionNode connectionNode)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         // Unlike the GenerateTableNodes overloads, this returns an ImportResults holding tables,
         // schemas and import errors together.
         return CoreLowerer.SchemaManagement.ConnectionExtensions.ImportDb(connectionNode, database);
      }

      /// <summary>
      /// Builds a Biml object representing a database, schemas and tables (that match the supplied search criteria) contained within the database.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaFilter">Formattable.ToString(); filter using SQL LIKE semantics based on <see cref="AstSchemaNode.Name"/> to retrieve only a subset of tables</param>
      /// <param name="tableFilter">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstTableNode.Name"/> to retrieve only a subset of tables.</param>
      /// <returns>An <see cref="ImportResults"/> instance containing a collection of all tables and schemas and a collection of <see cref="ImportError"/>.</returns>
      public static ImportResults ImportDB(this AstDbConnectionNode connectionNode, string schemaFilter, string tableFilter)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         // The filters use SQL LIKE semantics, so "%" and "_" act as wildcards within the schema
         // and table names.
         return CoreLowerer.SchemaManagement.ConnectionExtensions.ImportDb(connectionNode, database, schemaFilter, tableFilter);
      }

      /// <summary>
      /// Builds a Biml object representing a database, schemas and tables (that match the supplied search criteria) contained within the database.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaFilter">Formattable.ToString(); filter using SQL LIKE semantics based on <see cref="AstSchemaNode.Name"/> to retrieve only a subset of tables</param>
      /// <param name="tableFilter">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstTableNode.Name"/> to retrieve only a subset of tables.</param>
      /// <param name="importOptions">Sets options for importing tables. Requires SQL 2005 or higher.</param>
      /// <returns>An <see cref="ImportResults"/> instance containing a collection of all tables and schemas and a collection of <see cref="ImportError"/>.</returns>
      public static ImportResults ImportDB(this AstDbConnectionNode connectionNode, string schemaFilter, string tableFilter, ImportOptions importOptions)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.ImportDb(connectionNode, database, schemaFilter, tableFilter, importOptions);
      }

      /// <summary>
      /// Builds a Biml object representing a database, schemas and tables (that match the supplied search criteria) contained within the database.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="remoteExecutionContext">The execution context to use when calling a remote service.</param>
      /// <param name="schemaFilter">Formattable.ToString(); filter using SQL LIKE semantics based on <see cref="AstSchemaNode.Name"/> to retrieve only a subset of tables</param>
      /// <param name="tableFilter">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstTableNode.Name"/> to retrieve only a subset of tables.</param>
      /// <param name="importOptions">Sets options for importing tables. Requires SQL 2005 or higher.</param>
      /// <returns>An <see cref="ImportResults"/> instance containing a collection of all tables and schemas and a collection of <see cref="ImportError"/>.</returns>
      public static ImportResults ImportDB(this AstDbConnectionNode connectionNode, RemoteExecutionContext remoteExecutionContext, string schemaFilter, string tableFilter, ImportOptions importOptions)
      {
         // The arguments are passed by position in the order the remote "ImportDB" call receives
         // them. The reply must be a Biml string, or the cast throws InvalidCastException.
         string biml = (string)remoteExecutionContext.Call("ImportDB", new object[] { connectionNode, schemaFilter, tableFilter, importOptions });
         // The returned Biml is parsed locally into a fresh root node, so the tables and schemas
         // belong to that root and not to the caller's model.
         var node = ParseBiml(biml);

         // The error list is always empty here, so import errors from the remote side are not
         // reported through this result.
         return new ImportResults(node.Tables, node.Schemas, new List<ImportError>());
      }

      /// <summary>
      /// Parses the biml code and returns it as a <see cref="AstRootNode"/>
      /// </summary>
      internal static AstRootNode ParseBiml(string biml)
      {
         // The root node has no parent and acts as the symbol scope for references resolved from
         // this text alone.
         var rootNode = new AstRootNode(null);
         var unboundReferences = new UnboundReferences();
         // The language settings make AstRootNode the root type that the parsed document builds.
         var languageSettings = new LanguageSettings("http://schemas.ixvatro.com/biml.xsd", typeof(AstRootNode));
         // The Biml content is supplied in memory through StaticText.
         var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = biml };
         bimlFile.FilePath = "PLACEHOLDER";

         // Side effects stay disabled across both parsing and reference resolution and are
         // switched on only once both are done. The mode is set to Enabled afterwards no matter
         // what it was before the call.
         SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
         AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, languageSettings);
         // Resolution must follow parsing, because ParseDocument collects the unbound references
         // that ResolveAll then binds against the root's symbol table.
         unboundReferences.ResolveAll(rootNode.SymbolTable);
         SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;

         return rootNode;
      }

      /// <summary>
      /// Builds a Biml representation of a database, schemas and tables (that match the supplied search criteria) using
      /// the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schema">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstSchemaNode.Name"/> to retrieve only a subset of tables.</param>
      /// <param name="tableFilter">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstTableNode.Name"/> to retrieve only a subset of tables.</param>
      /// <param name="importOptions">Sets options for importing tables. Requires SQL 2005 or higher.</param>
      /// <returns>An <see cref="ImportResults"/> instance containing a collection of all tables and schemas and a collection of <see cref="ImportError"/>.</returns>
      public static ImportResults ImportTableNodes(this AstDbConnectionNode connectionNode, string schema, string tableFilter, ImportOptions importOptions)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         // This takes the same arguments as ImportDB, but the call goes to ImportTableNodes in the
         // lowerer.
         return CoreLowerer.SchemaManagement.ConnectionExtensions.ImportTableNodes(connectionNode, database, schema, tableFilter, importOptions);
      }

      /// <summary>
      /// Builds a Biml representation of a database, schemas and tables (that match the supplied search criteria) using
      /// the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schema">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstSchemaNode.Name"/> to retrieve only a subset of tables.</param>
      /// <param name="tableFilter">Formattable.ToString();filter using SQL LIKE semantics based on <see cref="AstTableNode.Name"/> to retrieve only a subset of tables.</param>
      /// <returns>An <see cref="ImportResults"/> instance containing a collection of all tables and schemas and a collection of <see cref="ImportError"/>.</returns>
      public static ImportResults ImportTableNodes(this AstDbConnectionNode connectionNode, string schema, string tableFilter)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.ImportTableNodes(connectionNode, database, schema, tableFilter);
      }

      /// <summary>
      /// Builds a Biml representation of a table using the supplied parameters and the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The name of the schema this table reside in.</param>
      /// <param name="tableName">The name of the specific table.</param>
      /// <returns>An <see cref="AstTableNode"/> that represents a single table.</returns>
      public static AstTableNode GenerateTableNode(this AstDbConnectionNode connectionNode, string schemaName, string tableName)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         // This returns a single table node, not a collection, for one exact schema and table
         // name.
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNode(connectionNode, database, schemaName, tableName);
      }

      /// <summary>
      /// Builds a Biml representation of a table using the supplied parameters and the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The name of the schema this table reside in.</param>
      /// <param name="tableName">The name of the specific table.</param>
      /// <param name="importOptions">Sets options for importing tables. Requires SQL 2005 or higher.</param>
      /// <returns>An <see cref="AstTableNode"/> that represents a single table.</returns>
      public static AstTableNode GenerateTableNode(this AstDbConnectionNode connectionNode, string schemaName, string tableName, ImportOptions importOptions)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateTableNode(connectionNode, database, schemaName, tableName, importOptions);
      }

      /// <summary>
      /// Builds a Biml representation of a schema using the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The schemas to use to generate the code.</param>
      /// <returns>Biml representation of database and schema</returns>
      public static string GenerateSchemaBiml(this AstDbConnectionNode connectionNode, string schemaName)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         // The schema node is serialized straight to Biml text, so the caller never gets the node
         // itself.
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateSchemaNode(connectionNode, database, schemaName).GetBiml();
      }

      /// <summary>
      /// Builds a collection of Biml representations of a database and schema using the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaName">The schemas to use to generate the code.</param>
      /// <returns><see cref="AstDatabaseNode"/> containing an <see cref="AstSchemaNode"/></returns>
      public static AstSchemaNode GenerateSchemaNode(this AstDbConnectionNode connectionNode, string schemaName)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;
         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateSchemaNode(connectionNode, database, schemaName);
      }

      /// <summary>
      /// Builds a collection of Biml representations of a database and schema using the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaNames">The schemas to use to generate the code.</param>
      /// <returns>Biml representation of database and schema</returns>
      public static IEnumerable<string> GenerateSchemasBiml(this AstDbConnectionNode connectionNode, IEnumerable<string> schemaNames)
      {
         // One database node is shared by every schema produced in this loop.
         AstDatabaseNode databaseNode = new AstDatabaseNode(null);
         databaseNode.Name = connectionNode.Name;

         // The sequence is lazy: each schema is imported only when the result is enumerated, and
         // enumerating it again repeats the imports.
         foreach (var schemaName in schemaNames)
         {
            var schemaNode = CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateSchemaNode(connectionNode, databaseNode, schemaName);
            yield return schemaNode.GetBiml();
         }
      }

      /// <summary>
      /// Builds a collection of Biml representations of a database and schema using the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <param name="schemaNames">The schemas to use to generate the code.</param>
      /// <returns><see cref="AstDatabaseNode"/> containing an IEnumerable of <see cref="AstSchemaNode"/></returns>
      public static IEnumerable<AstSchemaNode> GenerateSchemaNodes(this AstDbConnectionNode connectionNode, IEnumerable<string> schemaNames)
      {
         AstDatabaseNode database = new AstDatabaseNode(null);
         database.Name = connectionNode.Name;

         return CoreLowerer.SchemaManagement.ConnectionExtensions.GenerateSchemaNodes(connectionNode, database, schemaNames);
      }

      /// <summary>
      /// Builds a collection of Biml representations of a database and schema using the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      public static IEnumerable<string> GenerateSchemasBiml(this AstDbConnectionNode connectionNode)
      {
         // The schema list is read from the connection first, and then each schema is imported
         // through the overload above.
         return connectionNode.GenerateSchemasBiml(CoreLowerer.SchemaManagement.ConnectionExtensions.GetSchemaList(connectionNode));
      }

      /// <summary>
      /// Builds a collection of Biml representations of a database and schema using the provided connection.
      /// </summary>
      /// <param name="connectionNode">The database connection to use.</param>
      /// <returns><see cref="AstDatabaseNode"/> containing an IEnumerable of <see cref="AstSchemaNode"/></returns>
      public static IEnumerable<AstSchemaNode> GenerateSchemaNodes(this AstDbConnectionNode connectionNode)
      {
         // This uses the same schema list as GenerateSchemasBiml, but returns nodes instead of
         // Biml text.
         return connectionNode.GenerateSchemaNodes(CoreLowerer.SchemaManagement.ConnectionExtensions.GetSchemaList(connectionNode));
      }
   }
}

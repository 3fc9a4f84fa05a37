/*
 * Bundles the table nodes, schema nodes and errors from one import, and groups the tables under
 * their schemas on demand.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.CoreLowerer.SchemaManagement
{
    public class ImportResults
    {
        public ImportResults(IEnumerable<AstTableNode> tableNodes, IEnumerable<AstSchemaNode> schemaNodes, IList<ImportError> schemaErrors)
        {
            ImportErrors = schemaErrors;
            TableNodes = tableNodes;
            SchemaNodes = schemaNodes;
        }

        public IList<ImportError> ImportErrors
        {
            get;
            private set;
        }

        public IEnumerable<ImportedSchema> ImportedSchemas
        {
            get
            {
                // Recomputed on every enumeration: each pass creates new ImportedSchema objects
                // and scans all TableNodes once per schema, so 3 schemas and 100 tables cost 300
                // checks.
                foreach (var schemaNode in SchemaNodes)
                {
                    var schema = new ImportedSchema(schemaNode);

                    // Tables are matched by comparing their Schema with this schema node using ==;
                    // a table whose schema is not in SchemaNodes appears in no group.
                    foreach (var table in TableNodes.Where(delegate (AstTableNode table) { return table.Schema == schema.SchemaNode; }))
                    {
                        schema.TableNodes.Add(table);
                    }

                    yield return schema;
                }
            }
        }
        
        public IEnumerable<AstTableNode> TableNodes
        {
            get;
            private set;
        }

        public IEnumerable<AstSchemaNode> SchemaNodes
        {
            get;
            private set;
        }
    }
}

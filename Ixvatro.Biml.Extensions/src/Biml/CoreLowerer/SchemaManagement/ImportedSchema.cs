/*
 * Pairs one schema node with a list of its table nodes; the internal constructor starts the list
 * empty, and ImportResults fills it when grouping.
 */
using System.Collections.Generic;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.CoreLowerer.SchemaManagement
{
    public class ImportedSchema
    {
        public AstSchemaNode SchemaNode 
        { 
            get; 
            private set; 
        }

        public IList<AstTableNode> TableNodes
        {
            get;
            private set;
        }

        internal ImportedSchema(AstSchemaNode schemaNode)
        {
            SchemaNode = schemaNode;

            TableNodes = new List<AstTableNode>();
        }
    }
}

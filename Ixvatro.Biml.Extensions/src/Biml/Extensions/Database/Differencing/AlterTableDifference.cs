/*
 * Holds the result of comparing two table nodes. It keeps both tables plus lists of added, dropped
 * and altered columns. The constructor creates every list empty, so callers can add to them
 * without null checks.
 */
namespace Ixvatro.Biml.Extensions.Database.Differencing
{
    using System.Collections.Generic;
    using Ixvatro.Languages.Biml.Table;

    public class AlterTableDifference
    {
        public AstTableNode OldTable { get; set; }
        public AstTableNode NewTable { get; set; }

        public List<string> AlteredPropertyNames { get; set; }
        public List<AstTableColumnBaseNode> AddColumns { get; private set; }
        public List<AstTableColumnBaseNode> DropColumns { get; private set; }
        public List<AlterColumnDifference> AlterColumns { get; private set; }

        public bool HasDifferences
        {
            get 
            { 
                // Any one non-empty list is enough; for example, a single dropped column and
                // nothing else still counts as a difference.
                return AlteredPropertyNames.Count > 0 || AddColumns.Count > 0 || DropColumns.Count > 0 || AlterColumns.Count > 0;
            }
        }

        public AlterTableDifference(AstTableNode oldTable, AstTableNode newTable)
        {
            OldTable = oldTable;
            NewTable = newTable;
            AlteredPropertyNames = new List<string>();
            AddColumns = new List<AstTableColumnBaseNode>();
            DropColumns = new List<AstTableColumnBaseNode>();
            AlterColumns = new List<AlterColumnDifference>();
        }
    }
}

/*
 * Holds the result of comparing one table column with another: both column nodes and the names of
 * the properties whose values differ.
 */
namespace Ixvatro.Biml.Extensions.Database.Differencing
{
    using System.Collections.Generic;
    using Ixvatro.Languages.Biml.Table;

    public class AlterColumnDifference
    {
        public AstTableColumnBaseNode OldColumn { get; set; }

        public AstTableColumnBaseNode NewColumn { get; set; }

        /// <summary>
        /// Created empty by the constructor; the comparer adds one entry per differing property,
        /// such as "Length".
        /// </summary>
        public List<string> AlteredPropertyNames { get; set; }

        public bool HasDifferences
        {
            get
            {
                return AlteredPropertyNames.Count > 0;
            }
        }

        public AlterColumnDifference(AstTableColumnBaseNode oldColumn, AstTableColumnBaseNode newColumn)
        {
            OldColumn = oldColumn;
            NewColumn = newColumn;
            AlteredPropertyNames = new List<string>();
        }
    }
}

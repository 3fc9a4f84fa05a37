/*
 * Computes the difference between an old and a new table definition by matching columns on name.
 * The table comparison builds an AlterTableDifference, walks the old columns to find drops, then
 * walks the new columns to find adds and alterations. Each matched pair goes to the column
 * comparison, which checks a fixed set of properties in turn and records each one whose values are
 * unequal. The table result keeps only those column results that recorded something.
 */
namespace Ixvatro.Biml.Extensions.Database.Differencing
{
    using System.Linq;
    using Ixvatro.Languages.Biml.Table;

    public static class DifferencingExtensions
    {
        public static AlterTableDifference Compare(this AstTableNode oldTable, AstTableNode newTable)
        {
            var alterTableDifference = new AlterTableDifference(oldTable, newTable);
            CompareColumns(oldTable, newTable, alterTableDifference);
            return alterTableDifference;
        }

        private static void CompareColumns(AstTableNode oldTable, AstTableNode newTable, AlterTableDifference alterTableDifference)
        {
            // Old columns whose name no new column has are recorded as dropped, in their old order.
            foreach (var oldColumn in oldTable.Columns)
            {
                // Names are compared with string ==, which is ordinal and case-sensitive, so a
                // column renamed from Id to ID shows up as one drop plus one add.
                if (!newTable.Columns.Any(item => item.Name == oldColumn.Name))
                    alterTableDifference.DropColumns.Add(oldColumn);
            }

            foreach (var column in newTable.Columns)
            {
                // Each new column is compared with the old column of its name, wherever either
                // stands; one whose name no old column has is recorded as added.
                var oldColumn = oldTable.Columns.FirstOrDefault(item => item.Name == column.Name);
                if (oldColumn == null)
                {
                    alterTableDifference.AddColumns.Add(column);
                }
                else if (oldColumn.GetType() == column.GetType())
                {
                    // Only pairs of the same node type are compared; a same-named column whose
                    // node type differs gets no entry in any of the three lists.
                    var alterColumnDifference = oldColumn.Compare(column);
                    if (alterColumnDifference !=  null &&alterColumnDifference.HasDifferences)
                        alterTableDifference.AlterColumns.Add(alterColumnDifference);
                }
            }
        }

        public static AlterColumnDifference Compare(this AstTableColumnBaseNode oldColumn, AstTableColumnBaseNode newColumn)
        {
            // Each property is compared with != and recorded in the order checked here; for
            // example, a pair differing only in Length 50 versus 100 and IsNullable true versus
            // false yields ["Length", "IsNullable"].
            var alterColumnDifference = new AlterColumnDifference(oldColumn, newColumn);

            // Under the table comparison the names always match, so this entry appears only when
            // two columns are compared directly.
            if (oldColumn.Name != newColumn.Name)
                alterColumnDifference.AlteredPropertyNames.Add("Name");

            if (oldColumn.DataType != newColumn.DataType)
                alterColumnDifference.AlteredPropertyNames.Add("DataType");

            if (oldColumn.Length != newColumn.Length)
                alterColumnDifference.AlteredPropertyNames.Add("Length");

            if (oldColumn.Precision != newColumn.Precision)
                alterColumnDifference.AlteredPropertyNames.Add("Precision");

            if (oldColumn.Scale != newColumn.Scale)
                alterColumnDifference.AlteredPropertyNames.Add("Scale");

            if (oldColumn.CustomType != newColumn.CustomType)
                alterColumnDifference.AlteredPropertyNames.Add("CustomType");

            if (oldColumn.Computed != newColumn.Computed)
                alterColumnDifference.AlteredPropertyNames.Add("Computed");

            if (oldColumn.Default != newColumn.Default)
                alterColumnDifference.AlteredPropertyNames.Add("Default");

            if (oldColumn.ScdType != newColumn.ScdType)
                alterColumnDifference.AlteredPropertyNames.Add("ScdType");

            if (oldColumn.IsNullable != newColumn.IsNullable)
                alterColumnDifference.AlteredPropertyNames.Add("IsNullable");

            if (oldColumn.ReadOnly != newColumn.ReadOnly)
                alterColumnDifference.AlteredPropertyNames.Add("ReadOnly");

            if (oldColumn.IdentitySeed != newColumn.IdentitySeed)
                alterColumnDifference.AlteredPropertyNames.Add("IdentitySeed");

            if (oldColumn.IdentityIncrement != newColumn.IdentityIncrement)
                alterColumnDifference.AlteredPropertyNames.Add("IdentityIncrement");

            if (oldColumn.DefaultConstraintName != newColumn.DefaultConstraintName)
                alterColumnDifference.AlteredPropertyNames.Add("DefaultConstraintName");

            if (oldColumn.CodePage != newColumn.CodePage)
                alterColumnDifference.AlteredPropertyNames.Add("CodePage");

            if (oldColumn.FriendlyName != newColumn.FriendlyName)
                alterColumnDifference.AlteredPropertyNames.Add("FriendlyName");

            // The result is returned even when nothing differed; callers check HasDifferences.
            return alterColumnDifference;
        }
    }
}

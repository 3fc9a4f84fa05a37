namespace Ixvatro.Biml.Extensions.Database.Differencing
{
    using Ixvatro.Languages.Biml.Table;

    public static class DifferencingExtensions
    {
        /// <summary>
        /// Only columns are compared. Table-level properties are left unchecked.
        /// </summary>
        public static AlterTableDifference Compare(this AstTableNode oldTable, AstTableNode newTable)
        {
            var alterTableDifference = new AlterTableDifference(oldTable, newTable);
            CompareColumns(oldTable, newTable, alterTableDifference);
            return alterTableDifference;
        }

        private static void CompareColumns(AstTableNode oldTable, AstTableNode newTable, AlterTableDifference alterTableDifference)
        {
            // A positive value is the number of columns still to report as added, and a negative
            // value the number still to report as dropped. For example, 5 new and 3 old columns
            // start at 2.
            int currentCount = newTable.Columns.Count - oldTable.Columns.Count;
            int currentIdx = 0;
            foreach (var column in newTable.Columns)
            {
                // A new column counts as added only while additions are pending and the old column
                // at the same position differs by name. Positions are not shifted, so after an
                // insert the later columns are compared against different old columns.
                if (currentCount > 0 && (currentIdx >= oldTable.Columns.Count || oldTable.Columns[currentIdx].Name != column.Name))
                {
                    alterTableDifference.AddColumns.Add(column);
                    currentCount--;
                }

                // Drops old columns while they do not match, moving on to the next old column
                // each time, so the new column is compared with the old one of its name.
                while (currentCount < 0 && (currentIdx >= oldTable.Columns.Count || oldTable.Columns[currentIdx].Name != column.Name))
                {
                    alterTableDifference.DropColumns.Add(oldTable.Columns[currentIdx++]);
                    currentCount++;
                }

                // An old and new column pair is compared only when both are the same concrete node
                // type. A column appended past the end of the old list has no pair.
                if (currentIdx < oldTable.Columns.Count && oldTable.Columns[currentIdx].GetType() == column.GetType())
                {
                    var alterColumnDifference = oldTable.Columns[currentIdx].Compare(column);
                    if (alterColumnDifference !=  null &&alterColumnDifference.HasDifferences)
                        alterTableDifference.AlterColumns.Add(alterColumnDifference);
                }

                currentIdx++;
            }

            // Any old columns left after the new list ends are recorded as dropped.
            while (currentCount < 0)
            {
                alterTableDifference.DropColumns.Add(oldTable.Columns[currentIdx++]);
                currentCount++;
            }
        }

        /// <summary>
        /// Always returns an instance. Check HasDifferences to see whether anything changed.
        /// </summary>
        public static AlterColumnDifference Compare(this AstTableColumnBaseNode oldColumn, AstTableColumnBaseNode newColumn)
        {
            var alterColumnDifference = new AlterColumnDifference(oldColumn, newColumn);

            // Properties are compared with != and are added in a fixed order, so the list order
            // stays stable.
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

            return alterColumnDifference;
        }
    }
}

using System.Collections.Generic;

namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the specification of a table
    /// </summary>
    public class TableSpecification
    {
        public IList<IColumnTypeSpecification> Columns { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// The level of compression that this table has
        /// </summary>
        public TableCompressionType CompressionLevel { get; set; }

        public TableSpecification()
        {
            // Columns starts empty and is never null; callers add to it. CompressionLevel keeps
            // the enum default until set.
            Columns = new List<IColumnTypeSpecification>();
        }
    }
}

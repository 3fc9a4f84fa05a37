using System.Collections.Generic;

namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the specification of a schema
    /// </summary>
    public class SchemaSpecification
    {
        public IList<TableSpecification> Tables { get; private set; }

        public string Name { get; set; }

        public SchemaSpecification()
        {
            // Tables is never null and cannot be replaced from outside; callers add to it.
            Tables = new List<TableSpecification>();
        }
    }
}

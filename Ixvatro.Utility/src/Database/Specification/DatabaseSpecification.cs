using System.Collections.Generic;

namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the specification of a database
    /// </summary>
    public class DatabaseSpecification
    {
        public IList<SchemaSpecification> Schemas { get; private set; }

        public string Name { get; set; }

        public DatabaseSpecification()
        {
            // Schemas is never null. Its setter is private, so callers add to this list instead of
            // replacing it.
            Schemas = new List<SchemaSpecification>();
        }
    }
}

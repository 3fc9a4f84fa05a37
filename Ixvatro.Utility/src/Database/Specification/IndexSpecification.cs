/*
 * Describes one index: its fill factor, duplicate-key and uniqueness options, clustering, owning
 * table and schema, and an optional filter predicate, all set once in the constructor.
 */
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// An object that defines an index
    /// </summary>
    public class IndexSpecification
    {
        #region Constructor

        public IndexSpecification(string indexName, int indexFillFactor, bool indexIgnoreDupKey, bool indexIsUnique, bool indexIsClustered, string tableName, string schemaName, string filterPredicate)
        {
            IndexName = indexName;
            IndexFillFactor = indexFillFactor;
            IndexIgnoreDupKey = indexIgnoreDupKey;
            // The parameters list indexIsUnique before indexIsClustered, and both are bool, so
            // swapped arguments at a call site would compile without any error.
            IndexIsClustered = indexIsClustered;
            IndexIsUnique = indexIsUnique;
            TableName = tableName;
            SchemaName = schemaName;
            // A predicate that StringChecker.IsNullOrWhiteSpace accepts is stored as null, so a
            // null FilterPredicate means the index has no usable filter.
            FilterPredicate = StringChecker.IsNullOrWhiteSpace(filterPredicate) ? null : filterPredicate;
        }

        #endregion

        public string IndexName { get; private set; }

        public int IndexFillFactor { get; private set; }

        public bool IndexIgnoreDupKey { get; private set; }

        public bool IndexIsUnique { get; private set; }

        public bool IndexIsClustered { get; private set; }

        public string TableName { get; private set; }

        public string SchemaName { get; private set; }

        public string FilterPredicate { get; private set; }
    }
}

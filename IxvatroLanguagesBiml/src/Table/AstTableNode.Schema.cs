using System.Linq;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Languages.Biml.Table
{
    /// <summary>
    /// A table is named within its schema: "Db.dbo" and "Customer" give the scoped name
    /// "Db.dbo.Customer", and its columns are scoped below that.
    /// </summary>
    public partial class AstTableNode
    {
        /// <summary>
        /// The schema and table names in brackets, as T-SQL writes them: [dbo].[Customer].
        /// </summary>
        public string SchemaQualifiedName
        {
            get { return Schema == null ? "[" + Name + "]" : "[" + Schema.Name + "].[" + Name + "]"; }
        }

        /// <summary>
        /// The connection of the table's database, through its schema; null while either is
        /// unbound.
        /// </summary>
        public AstDbConnectionNode Connection
        {
            get { return Schema == null || Schema.Database == null ? null : Schema.Database.Connection; }
        }

        /// <summary>
        /// The columns the table has in the database, in declaration order.
        /// </summary>
        public VulcanCollection<AstTableColumnBaseNode> AllRelationalColumns
        {
            get { return Copy(Columns); }
        }

        /// <summary>
        /// Every declared column; a table has no columns other than the ones it declares.
        /// </summary>
        public VulcanCollection<AstTableColumnBaseNode> AllMergedColumns
        {
            get { return Copy(Columns); }
        }

        public VulcanCollection<AstTableKeyBaseNode> AllMergedKeys
        {
            get { return Copy(Keys); }
        }

        public VulcanCollection<AstTableIndexNode> AllMergedIndexes
        {
            get { return Copy(Indexes); }
        }

        /// <summary>
        /// The key that identifies a row: the primary key, else the identity (also a PRIMARY KEY
        /// in T-SQL), else the first unique key; null for a table with none of these.
        /// </summary>
        public AstTableKeyBaseNode PreferredKey
        {
            get
            {
                return (AstTableKeyBaseNode)Keys.OfType<AstTablePrimaryKeyNode>().FirstOrDefault()
                    ?? (AstTableKeyBaseNode)Keys.OfType<AstTableIdentityNode>().FirstOrDefault()
                    ?? Keys.OfType<AstTableUniqueKeyNode>().FirstOrDefault();
            }
        }

        partial void OnSchemaChanged()
        {
            SetScopedNamePrefix(Schema == null ? null : Schema.ScopedName);
        }

        private static VulcanCollection<T> Copy<T>(VulcanCollection<T> source)
        {
            var list = new VulcanCollection<T>();
            foreach (T item in source)
            {
                list.Add(item);
            }

            return list;
        }
    }
}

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

        partial void OnSchemaChanged()
        {
            SetScopedNamePrefix(Schema == null ? null : Schema.ScopedName);
        }
    }
}

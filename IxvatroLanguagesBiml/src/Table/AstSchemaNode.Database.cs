namespace Ixvatro.Languages.Biml.Table
{
    /// <summary>
    /// A schema is named within its database: "Db" and "dbo" give the scoped name "Db.dbo".
    /// </summary>
    public partial class AstSchemaNode
    {
        partial void OnDatabaseChanged()
        {
            SetScopedNamePrefix(Database == null ? null : Database.ScopedName);
        }
    }
}

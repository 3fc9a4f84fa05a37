namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstSqlServerDqsConnectionNode
    {
        /// <summary>
        /// The connection string as given, or else one to the server's DQS_MAIN database, where the
        /// cleansing translator reads the knowledge bases (DQS takes Windows authentication only).
        /// </summary>
        public override string RenderedConnectionString
        {
            get { return string.IsNullOrEmpty(ConnectionString) && Server != null ? "Data Source=" + Server + ";Initial Catalog=DQS_MAIN;Integrated Security=True;" : ConnectionString; }
        }
    }
}

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstFlatFileConnectionNode
    {
        /// <summary>
        /// A file connection manager's connection string is the path of its file.
        /// </summary>
        public override string RenderedConnectionString
        {
            get { return FilePath; }
        }
    }
}

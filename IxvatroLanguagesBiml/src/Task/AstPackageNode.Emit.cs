namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstPackageNode
    {
        private bool _emit = true;

        /// <summary>
        /// Whether the compiler writes the package out; packages read from included files are
        /// only referenced. A package is emitted unless told otherwise.
        /// </summary>
        public bool Emit
        {
            get { return _emit; }
            set { _emit = value; }
        }
    }
}

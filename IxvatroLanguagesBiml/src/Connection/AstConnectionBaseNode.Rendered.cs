using System.Globalization;

namespace Ixvatro.Languages.Biml.Connection
{
    public abstract partial class AstConnectionBaseNode
    {
        /// <summary>
        /// The connection string as the connection manager receives it.
        /// </summary>
        public virtual string RenderedConnectionString
        {
            get { return ConnectionString; }
        }

        /// <summary>
        /// The SSIS reference path of the connection manager: project connections live on the
        /// project, all others on the package, as in "Package.ConnectionManagers[Source]".
        /// </summary>
        public string RefId
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.ConnectionManagers[{1}]", CreateInProject ? "Project" : "Package", Name); }
        }
    }
}

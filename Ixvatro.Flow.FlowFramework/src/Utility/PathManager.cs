using System.IO;

namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// Builds paths relative to the program's folder and to other folders.
    /// </summary>
    public static class PathManager
    {
        /// <summary>
        /// The folder this program's assemblies were loaded from.
        /// </summary>
        public static string ToolPath
        {
            get { return Path.GetDirectoryName(typeof(PathManager).Assembly.Location); }
        }

        public static string GetToolSubpath(string subpath)
        {
            return AddSubpath(ToolPath, subpath);
        }

        public static string AddSubpath(string path, string subpath)
        {
            return Path.Combine(path ?? string.Empty, subpath ?? string.Empty);
        }
    }
}

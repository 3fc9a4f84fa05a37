using System.IO;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Files
{
    /// <summary>
    /// Opens the bundle that ships with the program. In debug mode the given path is opened as it
    /// is; otherwise the bundle of that file name is taken from the program's folder.
    /// </summary>
    public static class BimlFlexBundleProvider
    {
        public const string BundleFileName = "BimlFlex.bimlb";

        /// <summary>
        /// Returns null when no such bundle exists.
        /// </summary>
        public static Stream GetStream(string filePath, bool isDebug)
        {
            if (isDebug && !string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                return File.OpenRead(filePath);
            }

            string fileName = string.IsNullOrEmpty(filePath) ? BundleFileName : Path.GetFileName(filePath);
            string shippedPath = PathManager.GetToolSubpath(fileName);
            return File.Exists(shippedPath) ? File.OpenRead(shippedPath) : null;
        }
    }
}

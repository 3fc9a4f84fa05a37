using System.IO;

namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// File writes that accept paths longer than MAX_PATH on Windows, through the "\\?\" prefix.
    /// </summary>
    public static class LongPath
    {
        private const int MaxPath = 260;
        private const string LongPathPrefix = @"\\?\";

        /// <summary>
        /// Writes the whole content of <paramref name="stream"/> (from its start when it can seek) to the file at
        /// <paramref name="path"/>, creating missing directories.
        /// </summary>
        public static void WriteFile(string path, Stream stream)
        {
            string fullPath = GetUsablePath(Path.GetFullPath(path));
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (var fileStream = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
        }

        private static string GetUsablePath(string fullPath)
        {
            bool isWindows = Path.DirectorySeparatorChar == '\\';
            return isWindows && fullPath.Length >= MaxPath && !fullPath.StartsWith(LongPathPrefix) ? LongPathPrefix + fullPath : fullPath;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Paths are split only on Path.DirectorySeparatorChar, and segments are compared ignoring
    /// case, so paths written with the alternate separator are treated as a single segment.
    /// </summary>
    public static class PathFunctions
    {
        #region Public Methods

        /// <summary>
        /// Given a parent short file name (path.A) whose contents contain relative references to
        /// path.B, make the path.B exactly relative to path.A.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string TryMakePathRelativeTo(string filePath, string path)
        {
            // The path is returned unchanged unless both paths are rooted and share at least their
            // first segment (usually the drive), because a relative path cannot cross from one
            // root to another.
            if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(path)
                && Path.IsPathRooted(filePath) && Path.IsPathRooted(path) && PathsHaveCommonRoot(filePath, path))
            {
                // GetRelativePath checks the file system: only an existing file at filePath has
                // its last segment left out of the ".." count.
                path = GetRelativePath(filePath, path);
            }

            return path;
        }

        public static void MakePathsRelativeTo(string filePath, IList<string> paths)
        {
            string parentDirectory = filePath;

            // If this has a filename, make the parent directory.
            if (!string.IsNullOrEmpty(Path.GetFileName(filePath)))
            {
                // Any non-empty last segment counts as a file name here, so only a trailing
                // separator keeps filePath itself as the base directory.
                parentDirectory = Directory.GetParent(filePath).FullName;
            }

            for (int i = 0; i < paths.Count; i++)
            {
                paths[i] = TryMakePathRelativeTo(parentDirectory, paths[i]);
            }
        }

        /// <summary>
        /// Counts only the leading ".." segments, so "..\a\..\b" gives 1. A rooted, null or empty
        /// path gives 0.
        /// </summary>
        public static int GetLeadingBackDirectoryCount(string relativePath)
        {
            int currentIndex = 0;

            if (!string.IsNullOrEmpty(relativePath) && !Path.IsPathRooted(relativePath))
            {
                char[] pathSeparator = new char[] { Path.DirectorySeparatorChar };
                string[] directories = relativePath.Split(pathSeparator);

                // Run up through the relative directories as long as they are .., keeping track
                // of how many we've found.
                while (currentIndex < directories.Length && directories[currentIndex] == "..")
                {
                    currentIndex += 1;
                }
            }

            return currentIndex;
        }

        public static string MakePathAbsoluteFrom(string filePath, string relativePath)
        {
            // A null, empty or rooted relativePath, or an empty filePath, is returned unchanged.
            if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(relativePath) && !Path.IsPathRooted(relativePath))
            {
                char[] pathSeparator = new char[] { Path.DirectorySeparatorChar };
                string[] directories = relativePath.Split(pathSeparator);

                // Run up through the relative directories as long as they are .., keeping track
                // of how many we've found.
                int currentIndex = GetLeadingBackDirectoryCount(relativePath);

                // With the remaining directories, make a new relative directory out of the
                // remaining tokens to be concatenated later to the found root.
                string pathRemainder = string.Empty;
                // Rejoins the segments after the leading "..", e.g. "..\..\x\y.txt" gives
                // "x\y.txt".
                for (int i = currentIndex; i < directories.Length; i++)
                {
                    pathRemainder += directories[i];

                    if (i < directories.Length - 1)
                    {
                        pathRemainder += Path.DirectorySeparatorChar.ToString();
                    }
                }

                // Use the file path passed in to create a mutable string that is the parent directory,
                // or exactly this directory.
                string parentDirectory = filePath;

                // If this is a file path, trim back any filename and use only the parent directory to
                // compute going up the root levels.
                if (Path.HasExtension(filePath) && !new DirectoryInfo(filePath).Exists)
                {
                    // Only a path with an extension that is not an existing directory counts as a
                    // file, so an existing folder named like "v1.0" stays the base.
                    parentDirectory = Directory.GetParent(filePath).FullName;
                }

                // Then for each of the "..", go up one parent directory, if possible.
                for (int i = 0; i < currentIndex; i++)
                {
                    // Extra ".." steps stop at the root instead of failing: "..\..\a" resolved
                    // from "C:\x" gives "C:\a".
                    DirectoryInfo parentDirectoryinfo = Directory.GetParent(parentDirectory);

                    if (parentDirectoryinfo != null)
                    {
                        parentDirectory = parentDirectoryinfo.FullName;
                    }
                    else
                    {
                        break;
                    }
                }

                // The new absolute path is the combination of the walked-up root and the directories
                // trimmed off the relative directory found passed in.
                relativePath = Path.Combine(parentDirectory, pathRemainder);


            }

            // Take the results of the above, or pass back the path unchanged.
            return relativePath;
        }

        public static void MakePathsAbsoluteFrom(string filePath, IList<string> paths)
        {
            for (int i = 0; i < paths.Count; i++)
            {
                paths[i] = MakePathAbsoluteFrom(filePath, paths[i]);
            }
        }

        /// <summary>
        /// Compares segment by segment ignoring case and keeps path1's casing, e.g. "C:\a\b" and
        /// "c:\A\c" give "C:\a". Differing first segments give an empty string.
        /// </summary>
        public static string GetCommonRoot(string path1, string path2)
        {
            string commonRoot = string.Empty;

            char[] pathSeparator = new char[] { Path.DirectorySeparatorChar };

            string[] path1Directories = path1.Split(pathSeparator);
            string[] path2Directories = path2.Split(pathSeparator);

            for (int i = 0; i < Math.Min(path1Directories.Length, path2Directories.Length); i++)
            {
                if (!string.Equals(path1Directories[i], path2Directories[i], StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                if (i > 0)
                {
                    commonRoot += Path.DirectorySeparatorChar.ToString();
                }
                commonRoot += path1Directories[i];
            }

            return commonRoot;
        }

        #endregion

        // ---------------------------------------------------------------------
        // Private members
        // ---------------------------------------------------------------------
        #region Private Methods

        static private bool PathsHaveCommonRoot(string absolutePath, string relativePath)
        {
            char[] pathSeparator = new char[] { Path.DirectorySeparatorChar };

            string[] absoluteDirectories = absolutePath.Split(pathSeparator);
            string[] relativeDirectories = relativePath.Split(pathSeparator);

            return !(GetSharedPathLength(absoluteDirectories, relativeDirectories) <= 0);
        }

        /// <summary>
        /// Returns the number of leading segments that match ignoring case; 0 means the paths share
        /// no root.
        /// </summary>
        static private int GetSharedPathLength(string[] absoluteDirectories, string[] relativeDirectories)
        {
            int minDirectories = absoluteDirectories.Length < relativeDirectories.Length
                ? absoluteDirectories.Length
                : relativeDirectories.Length;

            int sharedPathIndex = -1;

            for (int i = 0; i < minDirectories; i++)
            {
                if (!string.Equals(absoluteDirectories[i], relativeDirectories[i], System.StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                sharedPathIndex = i;
            }
            return sharedPathIndex + 1;
        }


        static private string GetRelativePath(string absolutePath, string relativeTo)
        {
            char[] pathSeparator = new char[] { Path.DirectorySeparatorChar };

            string[] absoluteDirectories = absolutePath.Split(pathSeparator);
            string[] relativeDirectories = relativeTo.Split(pathSeparator);

            // Reads the file system, so the same strings can give different results depending on
            // whether the file exists.
            bool absIsFile = System.IO.File.Exists(absolutePath);

            int lastCommonRoot = GetSharedPathLength(absoluteDirectories, relativeDirectories);

            if (lastCommonRoot <= 0)
            {
                return string.Empty;
            }

            StringBuilder relativePath = new StringBuilder();

            for (int i = lastCommonRoot; i < absoluteDirectories.Length; i++)
            {
                bool lastIsFilename = absIsFile && i == absoluteDirectories.Length - 1;

                // Empty segments left by a trailing separator add no ".." step, e.g. "C:\a\b\"
                // relative to "C:\a\c\d.txt" gives "..\c\d.txt".
                if (absoluteDirectories[i].Length > 0 && !lastIsFilename)
                {
                    relativePath.Append(".." + Path.DirectorySeparatorChar);
                }
            }

            for (int i = lastCommonRoot; i <= relativeDirectories.Length - 1; i++)
            {
                relativePath.Append(relativeDirectories[i]);

                if (i < relativeDirectories.Length - 1)
                {
                    relativePath.Append(Path.DirectorySeparatorChar);
                }
            }

            return relativePath.ToString();
        }

        #endregion
    }
}

/*
 * Walks two directory trees side by side and records each difference it finds in the shared
 * ComparisonSummary. For each '|'-separated search pattern, it lists the matching entries on both
 * sides and reports when the counts differ. It then pairs the entries by position and reports
 * mismatched types or names. Each file pair's text goes to an XmlComparer. Subdirectories of the
 * first tree are then looked up by name in the second tree and compared recursively.
 */
using System;
using System.IO;

namespace Ixvatro.Utility.Compare
{
    public class DirectoryComparer
    {
        public DirectoryComparer(SsasComparerOptions ssasComparerOptions)
        {
            ComparisonSummary = new Engine.ComparisonSummary();
        }

        public Engine.ComparisonSummary ComparisonSummary { get; private set; }

        /// <summary>
        /// Splitting an empty string with RemoveEmptyEntries gives no patterns, so this overload
        /// only walks the subdirectories and never reads a file.
        /// </summary>
        private Engine.ComparisonSummary Compare(string left, string right)
        {
            return Compare(left, right, string.Empty);
        }

        private Engine.ComparisonSummary Compare(string directoryPath1, string directoryPath2, string fileExtensions)
        {
            DirectoryInfo directoryInfo1 = new DirectoryInfo(directoryPath1);
            DirectoryInfo directoryInfo2 = new DirectoryInfo(directoryPath2);

            return CompareDirectories(directoryInfo1, directoryInfo2, fileExtensions);
        }

        private Engine.ComparisonSummary CompareDirectories(DirectoryInfo directoryInfo1, DirectoryInfo directoryInfo2, string fileExtensions)
        {
            // Splitting "*.xml|*.cube" gives two patterns, and each is listed and compared on its
            // own; GetFileSystemInfos can match directories as well as files.
            foreach (string extension in fileExtensions.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                FileSystemInfo[] childInfos1 = directoryInfo1.GetFileSystemInfos(extension);
                FileSystemInfo[] childInfos2 = directoryInfo2.GetFileSystemInfos(extension);

                // A count mismatch is reported, but the loop below still pairs up entries up to
                // the shorter length.
                if (childInfos1.Length != childInfos2.Length)
                {
                    ComparisonSummary.Report(directoryInfo1.FullName, directoryInfo2.FullName, null, childInfos1, childInfos2, childInfos1, childInfos2, "Directories do not have matching child counts: '{0}'(Count {1}) and '{2}'(Count {3}) Extension {4}",
                        directoryInfo1.FullName, childInfos1.Length, directoryInfo2.FullName, childInfos2.Length, extension);
                }

                // Entries are paired by index, so the listing order decides the pairing; with 3
                // and 5 entries, only the first 3 pairs are checked.
                for (int childIndex = 0; childIndex < Math.Min(childInfos1.Length, childInfos2.Length); childIndex++)
                {
                    FileSystemInfo child1 = childInfos1[childIndex];
                    FileSystemInfo child2 = childInfos2[childIndex];

                    Type child1Type = child1.GetType();
                    Type child2Type = child2.GetType();

                    if (child1Type != child2Type)
                    {
                        ComparisonSummary.Report(child1.FullName, child2.FullName, null, child1Type, child2Type, child1Type, child2Type, "Directory child types do not match: '{0}'", child1.Name);
                    }

                    FileInfo fileInfo1 = child1 as FileInfo;

                    // Only files have their content compared; a matched directory is handled by
                    // the subdirectory loop below.
                    if (fileInfo1 != null)
                    {
                        FileInfo fileInfo2 = child2 as FileInfo;

                        if (child1.Name != child2.Name)
                        {
                            ComparisonSummary.Report(child1.Name, child2.Name, null, child1.Name, child2.Name, child1.Name, child2.Name, "File names do not match: '{0}' and '{1}'", child1.Name, child2.Name);
                        }

                        // The content is compared only when both sides are files, even if the
                        // names already differed.
                        if (fileInfo2 != null)
                        {
                            CompareSsasContent(File.ReadAllText(fileInfo1.FullName), File.ReadAllText(fileInfo2.FullName));
                        }
                    }
                }

                // This case is reported only for a folder with no matches and no subdirectories,
                // so a folder that merely holds subfolders is not flagged.
                if (childInfos1.Length == 0 && directoryInfo1.GetDirectories().Length == 0)
                {
                    ComparisonSummary.Report(directoryInfo1.FullName, directoryInfo2.FullName, null, 0, 0, 0, 0, "No files to test were found in {0} using search condition {1}.", directoryInfo1.FullName, extension);
                }
            }

            // Only the first tree's subdirectories drive the recursion, so a folder found only in
            // the second tree is not reported here.
            foreach (DirectoryInfo directory1 in directoryInfo1.GetDirectories())
            {
                // The folder name is used as a search pattern, and the first match is taken as its
                // counterpart.
                DirectoryInfo[] matchingDirectories2 = directoryInfo2.GetDirectories(directory1.Name);

                if (matchingDirectories2.Length == 0)
                {
                    ComparisonSummary.Report(directory1.FullName, directoryInfo2.FullName, null, directory1.Name, string.Empty, directory1.Name, string.Empty, "Directory '{0}' was not found in '{1}'", directory1.Name, directoryInfo2.FullName);
                    continue;
                }

                DirectoryInfo directory2 = matchingDirectories2[0];

                CompareDirectories(directory1, directory2, fileExtensions);
            }

            return null;
        }

        /// <summary>
        /// A new XmlComparer is created for each file pair, and its result is merged into the
        /// running summary.
        /// </summary>
        private void CompareSsasContent(string content1, string content2)
        {
            XmlComparer xmlComparer = new XmlComparer();

            ComparisonSummary.Report(xmlComparer.Compare(content1, content2));
        }

        private bool HasComparerOption(SsasComparerOptions ssasComparerOption)
        {
            return false;
        }
    }
}

using System.IO;
using Ixvatro.Utility.Compare.Engine;

namespace Ixvatro.Utility.Compare
{
    /// <summary>
    /// Compares two files or two texts of a kind it can handle and reports their differences.
    /// </summary>
    public interface IComparer
    {
        bool CanCompare(FileSystemInfo left, FileSystemInfo right);

        bool CanCompare(string left, string right);

        ComparisonSummary Compare(FileSystemInfo left, FileSystemInfo right);

        ComparisonSummary Compare(string left, string right);
    }
}

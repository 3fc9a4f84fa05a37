using System;

namespace Ixvatro.Utility.Validation
{
    /// <summary>
    /// Receives errors found while resolving files, types and resources.
    /// </summary>
    public interface IReporter
    {
        void ReportError(string fileName, string filePath, int line, int offset, Exception exception, string message, string recommendation);
    }
}

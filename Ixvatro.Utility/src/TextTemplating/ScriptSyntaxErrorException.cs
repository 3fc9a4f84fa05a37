using System;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// A template whose BimlScript syntax cannot be read, with the file and position of the fault.
    /// </summary>
    public class ScriptSyntaxErrorException : Exception
    {
        public ScriptSyntaxErrorException(string message, string filePath, int line, int column)
            : base(message)
        {
            this.FilePath = filePath;
            this.Line = line;
            this.Column = column;
        }

        public string FilePath { get; private set; }

        public int Line { get; private set; }

        public int Column { get; private set; }
    }
}

using System;

namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// A position in a template file. Lines and columns start at 1. It is a value type, so a
    /// location that was never set is Empty (no file, line 0, column 0) rather than null.
    /// </summary>
    public struct Location : IEquatable<Location>
    {
        public static readonly Location Empty = new Location();

        public Location(string fileName, int line, int column)
            : this()
        {
            this.FileName = fileName;
            this.Line = line;
            this.Column = column;
        }

        public string FileName { get; private set; }

        public int Line { get; private set; }

        public int Column { get; private set; }

        /// <summary>
        /// Moves to the first column of the next line.
        /// </summary>
        public Location AddLine()
        {
            return new Location(this.FileName, this.Line + 1, 1);
        }

        public Location AddCol()
        {
            return this.AddCols(1);
        }

        public Location AddCols(int number)
        {
            return new Location(this.FileName, this.Line, this.Column + number);
        }

        public bool Equals(Location other)
        {
            return other.Line == this.Line && other.Column == this.Column && other.FileName == this.FileName;
        }

        public override bool Equals(object obj)
        {
            return obj is Location && this.Equals((Location)obj);
        }

        public override int GetHashCode()
        {
            return ((this.FileName == null ? 0 : this.FileName.GetHashCode()) * 31 + this.Line) * 31 + this.Column;
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1},{2})", this.FileName, this.Line, this.Column);
        }
    }
}

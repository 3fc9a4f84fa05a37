using System;
using System.Collections.Generic;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// Pairs of positions that correspond between two texts, such as template text and the
    /// generated code, or the output of a run and the template text. Each pair marks where a run
    /// of copied text starts; positions after it are found by counting on from the nearest pair
    /// before them.
    /// </summary>
    [Serializable]
    public class TranslatedTextMappings
    {
        private readonly List<Mapping> _mappings = new List<Mapping>();

        /// <summary>
        /// The number of using lines at the top of the generated code. It is added to every mapped
        /// line.
        /// </summary>
        public int ImportLineCount { get; set; }

        /// <summary>
        /// The number of generated lines the template's inline code takes, so a template that
        /// includes this one can count past them.
        /// </summary>
        public int InlineCountLineCount { get; set; }

        public void Add(int sourceLine, int sourceColumn, int transformedLine, int transformedColumn)
        {
            this.Add(sourceLine, sourceColumn, transformedLine, transformedColumn, false);
        }

        /// <summary>
        /// With isFixed, every position from this pair up to the next maps to the transformed
        /// position itself, as for the output of an expression, which has no text of its own in
        /// the source.
        /// </summary>
        internal void Add(int sourceLine, int sourceColumn, int transformedLine, int transformedColumn, bool isFixed)
        {
            this._mappings.Add(new Mapping(sourceLine, sourceColumn, transformedLine, transformedColumn, isFixed));
        }

        /// <summary>
        /// Maps a position in the first text to the second. A position before every pair comes
        /// back unchanged.
        /// </summary>
        public TextPosition GetTextPosition(int line, int column)
        {
            Mapping nearest = null;
            foreach (var mapping in this._mappings)
            {
                bool isAtOrBefore = mapping.SourceLine < line || (mapping.SourceLine == line && mapping.SourceColumn <= column);
                bool isAfterNearest = nearest == null || mapping.SourceLine > nearest.SourceLine || (mapping.SourceLine == nearest.SourceLine && mapping.SourceColumn >= nearest.SourceColumn);
                if (isAtOrBefore && isAfterNearest)
                {
                    nearest = mapping;
                }
            }

            if (nearest == null)
            {
                return new TextPosition(line, column);
            }

            if (nearest.IsFixed)
            {
                return new TextPosition(nearest.TransformedLine + this.ImportLineCount, nearest.TransformedColumn);
            }

            // On the pair's own line the column moves with the pair; on later lines the text was
            // copied line for line, so the column stays.
            if (nearest.SourceLine == line)
            {
                return new TextPosition(nearest.TransformedLine + this.ImportLineCount, nearest.TransformedColumn + column - nearest.SourceColumn);
            }

            return new TextPosition(nearest.TransformedLine + line - nearest.SourceLine + this.ImportLineCount, column);
        }

        [Serializable]
        private class Mapping
        {
            public Mapping(int sourceLine, int sourceColumn, int transformedLine, int transformedColumn, bool isFixed)
            {
                this.SourceLine = sourceLine;
                this.SourceColumn = sourceColumn;
                this.TransformedLine = transformedLine;
                this.TransformedColumn = transformedColumn;
                this.IsFixed = isFixed;
            }

            public int SourceLine { get; private set; }

            public int SourceColumn { get; private set; }

            public int TransformedLine { get; private set; }

            public int TransformedColumn { get; private set; }

            public bool IsFixed { get; private set; }
        }
    }
}

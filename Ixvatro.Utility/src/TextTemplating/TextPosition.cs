using System;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// A line and character offset, both starting at 1, as TranslatedTextMappings returns them.
    /// </summary>
    [Serializable]
    public struct TextPosition
    {
        public TextPosition(int line, int offset)
            : this()
        {
            this.Line = line;
            this.Offset = offset;
        }

        public int Line { get; private set; }

        public int Offset { get; private set; }
    }
}

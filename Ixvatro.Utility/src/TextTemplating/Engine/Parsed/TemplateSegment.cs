namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// A content, block, expression, helper or comment segment. Text excludes the tag markers.
    /// </summary>
    public class TemplateSegment : ISegment
    {
        public TemplateSegment(SegmentType segmentType, string text, Location start)
        {
            this.SegmentType = segmentType;
            this.Text = text;
            this.StartLocation = start;
        }

        public SegmentType SegmentType { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// Where the text itself starts, after the opening marker.
        /// </summary>
        public Location StartLocation { get; private set; }

        /// <summary>
        /// Where the opening "&lt;#" is.
        /// </summary>
        public Location TagStartLocation { get; set; }

        public Location EndLocation { get; set; }

        /// <summary>
        /// For content, where the literal text starts, after any line feed the previous tag ate.
        /// </summary>
        public Location ContentStartLocation { get; set; }
    }
}

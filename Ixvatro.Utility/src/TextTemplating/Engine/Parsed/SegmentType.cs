namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// The kind of a non-directive template segment: literal content, &lt;# block #&gt;, &lt;#=
    /// expression #&gt;, &lt;#+ helper #&gt; or &lt;#* comment *#&gt;.
    /// </summary>
    public enum SegmentType
    {
        Block,
        Comment,
        Content,
        Expression,
        Helper
    }
}

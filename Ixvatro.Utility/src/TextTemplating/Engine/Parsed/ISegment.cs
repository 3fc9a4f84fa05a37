namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// One piece of a parsed template, either a TemplateSegment or a Directive, with where its
    /// tag starts and ends.
    /// </summary>
    public interface ISegment
    {
        Location StartLocation { get; }

        Location TagStartLocation { get; set; }

        Location EndLocation { get; set; }
    }
}

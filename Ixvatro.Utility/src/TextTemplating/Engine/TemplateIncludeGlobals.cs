namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Whether global include files are added to a template (template directive
    /// "includeglobals"). NotSpecified leaves the choice to the host.
    /// </summary>
    public enum TemplateIncludeGlobals
    {
        NotSpecified = 0,
        Inherit,
        CallResource,
        Automatic,
        All,
        None
    }
}

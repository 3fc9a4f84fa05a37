namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Where a global include goes in the templates it applies to (global directive
    /// "location"). BeforeCallBimlScript and PreIncludes are the names file metadata uses for Top.
    /// </summary>
    public enum GlobalIncludeLocation
    {
        Top = 0,
        BeforeCallBimlScript = Top,
        PreIncludes = Top,
        Bottom
    }
}

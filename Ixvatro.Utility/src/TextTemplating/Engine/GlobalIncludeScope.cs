namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Which templates a global include applies to (global directive "scope"). Global, All and
    /// Solution are other names for Everywhere.
    /// </summary>
    public enum GlobalIncludeScope
    {
        Everywhere = 0,
        Global = Everywhere,
        All = Everywhere,
        Solution = Everywhere,
        Bundle,
        NoBundle,
        Folder,
        NestedFolder,
        SameLogicalDisplayName,
        NestedLogicalDisplayName
    }
}

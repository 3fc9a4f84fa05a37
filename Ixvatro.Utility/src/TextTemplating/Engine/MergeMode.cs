namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// How a template's output is merged into the model (template directive "mergemode"). Merge
    /// and RootMerge are the names the editor and the file metadata use for RootAdd and
    /// RootLocalMerge. Target and Template mark templates whose output is not merged through a
    /// typed target.
    /// </summary>
    public enum MergeMode
    {
        RootAdd = 0,
        Merge = RootAdd,
        RootLocalMerge,
        RootMerge = RootLocalMerge,
        LocalMerge,
        LocalMergeAndTypeReplace,
        LocalReplace,
        Target,
        Template
    }
}

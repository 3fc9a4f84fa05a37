namespace Ixvatro.Utility.Gac.NativeData
{
    /// <summary>
    /// Fusion's ASM_NAME property ids that <see cref="AssemblyInfo"/> reads.
    /// </summary>
    internal enum AssemblyNameProperty
    {
        MajorVersion = 4,
        MinorVersion = 5,
        BuildNumber = 6,
        RevisionNumber = 7,
        Alias = 12,
    }

    /// <summary>
    /// Fusion's ASM_CACHE_FLAGS.
    /// </summary>
    internal enum AssemblyCacheFlags
    {
        Gac = 2,
    }
}

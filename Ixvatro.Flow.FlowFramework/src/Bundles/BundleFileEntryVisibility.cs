/*
 * Lists how a bundle file entry is exposed: Public, Private or FileNameOnly.
 */
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    public enum BundleFileEntryVisibility
    {
        Public,
        Private,
        FileNameOnly
    }
}

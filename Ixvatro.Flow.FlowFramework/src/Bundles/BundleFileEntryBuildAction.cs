/*
 * Lists the three build actions a bundle file entry can carry: Live, Reference or Inherited.
 */
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility;
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    public enum BundleFileEntryBuildAction
    {
        Live,
        Reference,
        Inherited
    }
}

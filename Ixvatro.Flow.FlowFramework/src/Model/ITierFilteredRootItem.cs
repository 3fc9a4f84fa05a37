/*
 * Pairs a settable integer Tier with a read-only IRootItem.
 */
using Ixvatro.Utility.Collections;
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface ITierFilteredRootItem
    {
        int Tier { get; set; }
        
        IRootItem RootItem { get; } 
    }
}

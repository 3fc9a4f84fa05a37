/*
 * A named, untyped ICollection of properties.
 */
using System.Collections;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface INameValueMappingCollection
    {
        string Name { get; set; }
        
        ICollection Properties { get; }
    }
}

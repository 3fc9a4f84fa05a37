/*
 * A flag set whose only option beyond None is ExactCount.
 */
using System;
namespace Ixvatro.Flow.FlowFramework.Compare
{
    [Flags]
    public enum ValidationItemComparerOptions
    {
        None = 0x0,
        ExactCount = 0x1
    }
}

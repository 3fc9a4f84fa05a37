/*
 * Constraint modes for a container; the members are declared alphabetically, so their implicit
 * values 0 to 6 follow that order.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum ContainerConstraintMode
    {
        AND_OR,
        Linear,
        MultipleUnconstrained,
        NotSpecified,
        OR,
        Parallel,
        ParallelStrict
    }
}

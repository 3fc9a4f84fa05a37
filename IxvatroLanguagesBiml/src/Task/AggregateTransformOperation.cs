/*
 * Eight aggregate operations; GroupBy is 0, so an unset field holds GroupBy.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum AggregateTransformOperation
    {
        GroupBy,
        Count,
        CountAll,
        CountDistinct,
        Sum,
        Average,
        Minimum,
        Maximum
    }
}

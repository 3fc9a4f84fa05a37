/*
 * Lists the aggregation functions a measure can use.
 */
using System;

namespace Ixvatro.Languages.Biml.Fact
{
    public enum SsasAggregationFunction
    {
        AverageOfChildren,
        Count,
        CountRows,
        FirstChild,
        FirstNonEmpty,
        LastChild,
        LastNonEmpty,
        /// <summary>
        /// Declared eighth, so its implicit value is 7, not 0.
        /// </summary>
        None,
        Sum
    }
}

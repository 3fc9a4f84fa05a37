/*
 * Names a sort direction: ascending, descending, or no order.
 */
using System;

namespace Ixvatro.Languages.Biml.Table
{
    public enum SortOrder
    {
        Asc,
        Desc,
        None
    }
}

/*
 * Two sort directions; Ascending is the zero value and so the default.
 */
using System;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public enum AdfDataflowWindowSortDirection
    {
        Ascending,
        Descending
    }
}

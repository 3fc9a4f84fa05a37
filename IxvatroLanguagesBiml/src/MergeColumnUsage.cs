/*
 * Column usage choice for merges, with Ignore as its one member.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum MergeColumnUsage
    {
        Ignore
    }
}

/*
 * Join type for the merge join transform, holding only Inner.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum MergeJoinTransformJoinType
    {
        Inner
    }
}

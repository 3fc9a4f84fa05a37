/*
 * Five isolation-level choices; None is the zero value, so it is the default.
 */
using System;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public enum AdfDataflowSourceIsolationLevel
    {
        None,
        ReadUncommitted,
        ReadCommitted,
        RepeatableRead,
        Serializable
    }
}

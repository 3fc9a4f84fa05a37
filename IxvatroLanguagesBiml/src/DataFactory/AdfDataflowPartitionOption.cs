/*
 * Partitioning choices for a dataflow; None is zero, the default value.
 */
using System;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public enum AdfDataflowPartitionOption
    {
        None,
        SinglePartition,
        RoundRobin,
        Hash
    }
}

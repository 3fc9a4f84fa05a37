/*
 * Isolation levels with explicit values; Unspecified is -1, and the values rise from Chaos to
 * Snapshot.
 */
using System;

namespace Ixvatro.Languages.Biml.Connection
{
    public enum IsolationLevel
    {
        Unspecified = -1,
        Chaos = 16,
        ReadUncommitted = 256,
        ReadCommitted = 4096,
        RepeatableRead = 65536,
        Serializable = 1048576,
        Snapshot = 16777216
    }
}

/*
 * When checkpoints are used: never, if one exists, or always.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum CheckpointUsage
    {
        Never,
        IfExists,
        Always
    }
}

/*
 * Bit flags naming which line ends carry an arrow; Both is Start | End.
 */
using System;

namespace Ixvatro.Windows.Controls.ArrowLine
{
    [Flags]
    public enum ArrowEnds
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = 3
    }
}

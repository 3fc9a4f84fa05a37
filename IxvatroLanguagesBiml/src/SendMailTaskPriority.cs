/*
 * Three mail priorities; Normal is 0, so it is the default value.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum SendMailTaskPriority
    {
        Normal,
        High,
        Low
    }
}

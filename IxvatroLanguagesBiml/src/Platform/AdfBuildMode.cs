/*
 * Single member JsonFiles, pinned to zero, so default values select it.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum AdfBuildMode
    {
        JsonFiles = 0
    }
}

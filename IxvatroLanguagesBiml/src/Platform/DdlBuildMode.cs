/*
 * Single member SsisPackages, pinned to zero, so default values select it.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum DdlBuildMode
    {
        SsisPackages = 0
    }
}

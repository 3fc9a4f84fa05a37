/*
 * Logging states; UseParentSetting is zero, so it is the default.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum LoggingMode
    {
        UseParentSetting,
        Enabled,
        Disabled
    }
}

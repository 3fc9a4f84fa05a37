/*
 * Data file formats for a bulk insert task, with Char first at zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum BulkInsertTaskDataFileType
    {
        Char,
        Native,
        WideChar,
        WideNative
    }
}

using System;

namespace Ixvatro.Languages.Biml
{
    public enum RawFileDestinationWriteOption
    {
        Append,
        TruncateAppend
    }
}

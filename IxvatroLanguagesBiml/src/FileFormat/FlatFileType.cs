/*
 * Layout of a whole flat file: delimited, fixed width or ragged right.
 */
using System;

namespace Ixvatro.Languages.Biml.FileFormat
{
    public enum FlatFileType
    {
        Delimited,
        FixedWidth,
        RaggedRight
    }
}

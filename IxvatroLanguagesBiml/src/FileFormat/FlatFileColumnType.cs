/*
 * Tells whether one flat-file column is delimited or fixed width.
 */
using System;

namespace Ixvatro.Languages.Biml.FileFormat
{
    public enum FlatFileColumnType
    {
        Delimited,
        Fixed
    }
}

/*
 * Four file types numbered 0 to 3; Text is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum FlexibleFileType
    {
        Text,
        Avro,
        Orc,
        Parquet
    }
}

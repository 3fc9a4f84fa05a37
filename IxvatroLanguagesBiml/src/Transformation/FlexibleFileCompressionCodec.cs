/*
 * Five codecs numbered 0 to 4 in order; None is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    public enum FlexibleFileCompressionCodec
    {
        None,
        GZip,
        Deflate,
        BZip2,
        Snappy
    }
}

/*
 * Lists three compression types; None comes first, so it is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public enum AzureBlobCompressionType
    {
        None,
        GZip,
        Deflate
    }
}

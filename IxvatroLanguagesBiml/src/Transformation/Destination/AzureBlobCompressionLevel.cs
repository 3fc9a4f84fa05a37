/*
 * Lists three compression levels; None comes first, so it is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public enum AzureBlobCompressionLevel
    {
        None,
        Fastest,
        Optimal
    }
}

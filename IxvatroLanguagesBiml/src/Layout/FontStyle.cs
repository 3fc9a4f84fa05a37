/*
 * Font styles for layout text; Regular comes first, so it is the default value.
 */
using System;

namespace Ixvatro.Languages.Biml.Layout
{
    public enum FontStyle
    {
        Regular,
        Bold,
        Italic,
        BoldItalic
    }
}

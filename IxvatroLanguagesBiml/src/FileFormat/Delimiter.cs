/*
 * Names the separators a flat file may use, including three line-ending forms.
 */
using System;

namespace Ixvatro.Languages.Biml.FileFormat
{
    public enum Delimiter
    {
        Comma,
        Cr,
        CrLf,
        Lf,
        Semicolon,
        Tab,
        VerticalBar
    }
}

/*
 * Lists the three ScdType values: Update, Historical and Other.
 */
using System;

namespace Ixvatro.Languages.Biml.Table
{
    public enum ScdType
    {
        Update,
        Historical,
        Other
    }
}

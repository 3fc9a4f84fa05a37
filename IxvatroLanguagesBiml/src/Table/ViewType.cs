/*
 * Names two view kinds; AstViewNode starts every view as Regular.
 */
using System;

namespace Ixvatro.Languages.Biml.Table
{
    public enum ViewType
    {
        Regular,
        Indexed
    }
}

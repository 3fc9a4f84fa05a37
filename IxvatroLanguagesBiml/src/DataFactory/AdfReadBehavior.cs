/*
 * Two read behaviors; Query has value zero and is the default.
 */
using System;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public enum AdfReadBehavior
    {
        Query,
        QueryAll
    }
}

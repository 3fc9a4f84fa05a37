/*
 * Two tabular data view choices; DefaultValue is 0, so an unset field holds it.
 */
using System;

namespace Ixvatro.Languages.Biml.Tabular
{
    public enum TabularDataViewType
    {
        DefaultValue,
        Full
    }
}

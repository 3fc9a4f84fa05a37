/*
 * Four versions numbered zero to three; SsasTabular2012 is the default.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum SsasTabularVersion
    {
        SsasTabular2012 = 0,
        SsasTabular2014 = 1,
        SsasTabular2016 = 2,
        SsasTabular2017 = 3
    }
}

/*
 * Seven versions numbered zero to six in order; Ssas2005 is the default value.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum SsasVersion
    {
        Ssas2005 = 0,
        Ssas2008 = 1,
        Ssas2008R2 = 2,
        Ssas2012 = 3,
        Ssas2014 = 4,
        Ssas2016 = 5,
        Ssas2017 = 6
    }
}

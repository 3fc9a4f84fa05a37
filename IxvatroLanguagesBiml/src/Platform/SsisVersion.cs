/*
 * The distinct versions run from Ssis2005 at one to Ssis2019 at eight, plus SQLNext at nine; each
 * other name is an alias sharing one of these values, so aliases compare equal, and ToString may
 * print any name of a shared value. Zero, which default(SsisVersion) yields, matches no member.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum SsisVersion
    {
        Ssis2005 = 1,
        SQL2005 = Ssis2005,
        V2005 = Ssis2005,
        Ssis2008 = 2,
        SQL2008 = Ssis2008,
        SqlServer2008 = Ssis2008,
        Ssis10 = Ssis2008,
        Ssis2008R2 = 3,
        Ssis2012 = 4,
        SQL2012 = Ssis2012,
        Sql2012 = Ssis2012,
        SSIS2012 = Ssis2012,
        SqlServer2012 = Ssis2012,
        Denali = Ssis2012,
        V2012 = Ssis2012,
        Version11 = Ssis2012,
        Version2012 = Ssis2012,
        Ssis2010 = Ssis2012,
        Version4 = Ssis2012,
        Ssis2014 = 5,
        SQL2014 = Ssis2014,
        Version12 = Ssis2014,
        Ssis2016 = 6,
        V2016 = Ssis2016,
        Version13 = Ssis2016,
        Version6 = Ssis2016,
        Ssis2017 = 7,
        SQL2017 = Ssis2017,
        SQL17 = Ssis2017,
        Version14 = Ssis2017,
        SQLv14X = Ssis2017,
        Ssis2019 = 8,
        Version15 = Ssis2019,
        SQLNext = 9
    }
}

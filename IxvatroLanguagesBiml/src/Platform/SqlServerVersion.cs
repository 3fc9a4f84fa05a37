/*
 * Versions numbered zero to six; Yukon and SQLServer2014 are aliases sharing the values of Sql2005
 * and Sql2014.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum SqlServerVersion
    {
        Sql2005 = 0,
        Yukon = Sql2005,
        Sql2008 = 1,
        Sql2008R2 = 2,
        Sql2012 = 3,
        Sql2014 = 4,
        SQLServer2014 = Sql2014,
        Sql2016 = 5,
        Sql2017 = 6
    }
}

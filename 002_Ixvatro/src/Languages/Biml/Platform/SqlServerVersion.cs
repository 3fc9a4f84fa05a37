namespace Ixvatro.Languages.Biml.Platform
{
    /// <summary>
    /// The SQL Server release that emitted T-SQL targets. Callers spell some releases by their
    /// code name or long form; those spellings are aliases of the one value. Values rise with
    /// the release.
    /// </summary>
    public enum SqlServerVersion
    {
        Sql2005 = 1,
        Yukon = Sql2005,
        Sql2008 = 2,
        Sql2008R2 = 3,
        Sql2012 = 4,
        Sql2014 = 5,
        SQLServer2014 = Sql2014,
        Sql2016 = 6,
        Sql2017 = 7,
    }
}

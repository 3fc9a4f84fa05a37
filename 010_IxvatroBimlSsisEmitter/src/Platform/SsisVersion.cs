namespace Ixvatro.Languages.Biml.Platform
{
    /// <summary>
    /// The SSIS release a build targets. Callers spell each release several ways, so every release
    /// has one value and its other spellings are aliases of it. Values rise with the release, since
    /// callers compare versions with &lt; and &gt;= and through (int) casts; the value is the format
    /// generation, so 4 is the 2012 format (Version4) and 6 the 2016 one (Version6).
    /// </summary>
    public enum SsisVersion
    {
        /// <summary>SQL Server 2005 Integration Services (9.0).</summary>
        Ssis2005 = 1,
        V2005 = Ssis2005,
        SQL2005 = Ssis2005,

        /// <summary>SQL Server 2008 Integration Services (10.0).</summary>
        Ssis2008 = 2,
        SQL2008 = Ssis2008,
        SqlServer2008 = Ssis2008,
        Katmai = Ssis2008,

        /// <summary>SQL Server 2008 R2 Integration Services (10.50).</summary>
        Ssis2008R2 = 3,

        /// <summary>SQL Server 2012 Integration Services (11.0), the first release of the 2012 package format.</summary>
        Ssis2012 = 4,
        SSIS2012 = Ssis2012,
        SQL2012 = Ssis2012,
        Sql2012 = Ssis2012,
        SqlServer2012 = Ssis2012,
        V2012 = Ssis2012,
        Version2012 = Ssis2012,
        Version11 = Ssis2012,
        Denali = Ssis2012,
        /// <summary>The Visual Studio 2010 designer release, which writes the 11.0 assemblies.</summary>
        Ssis2010 = Ssis2012,
        Ssis10 = Ssis2012,
        /// <summary>Fourth pipeline generation (the 2012 pipeline, version="1").</summary>
        Version4 = Ssis2012,

        /// <summary>SQL Server 2014 Integration Services (12.0).</summary>
        Ssis2014 = 5,
        SQL2014 = Ssis2014,
        Version12 = Ssis2014,
        Version5 = Ssis2014,

        /// <summary>SQL Server 2016 Integration Services (13.0).</summary>
        Ssis2016 = 6,
        V2016 = Ssis2016,
        Version13 = Ssis2016,
        /// <summary>Sixth pipeline generation: AutoAdjustBufferSize and the error description columns.</summary>
        Version6 = Ssis2016,
        SQL17 = Ssis2016,
        SQLNext = Ssis2016,

        /// <summary>SQL Server 2017 Integration Services (14.0).</summary>
        Ssis2017 = 7,
        SQL2017 = Ssis2017,
        Version14 = Ssis2017,

        /// <summary>SQL Server 2019 Integration Services (15.0).</summary>
        Ssis2019 = 8,
        Version15 = Ssis2019,
        SQLv14X = Ssis2019,
    }
}

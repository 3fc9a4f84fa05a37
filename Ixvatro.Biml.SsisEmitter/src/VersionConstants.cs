namespace Ixvatro.Biml.SsisEmitter
{
    using Ixvatro.Languages.Biml.Platform;

    /// <summary>
    /// Model generations by code name: Katmai is the 2008 object model, Denali the 2012 one
    /// (ref ids instead of numeric ids).
    /// </summary>
    internal static class ModelIteration
    {
        public const SsisVersion Katmai = SsisVersion.Ssis2008;
        public const SsisVersion Denali = SsisVersion.Ssis2012;
    }

    /// <summary>
    /// Target releases by SQL Server major version.
    /// </summary>
    internal static class SsisTargetVersion
    {
        public const SsisVersion Sql11 = SsisVersion.Ssis2012;
        public const SsisVersion Sql12 = SsisVersion.Ssis2014;
    }

    /// <summary>
    /// Package file formats by the release that introduced them.
    /// </summary>
    internal static class SsisTargetFormatVersion
    {
        public const SsisVersion Ssis2012 = SsisVersion.Ssis2012;
    }

    /// <summary>
    /// Releases as named in Biml.
    /// </summary>
    internal static class BimlVersion
    {
        public const SsisVersion Ssis2016 = SsisVersion.Ssis2016;
    }
}

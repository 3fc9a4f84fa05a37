namespace Ixvatro.Windows.Controls.Biml.BimlFlexUtility.Interfaces
{
    /// <summary>
    /// Opens the host's configuration of the BimlFlex databases (the upgrade-assets dialog's Configure buttons).
    /// </summary>
    public interface IBimlFlexDatabaseConfigurationProvider
    {
        void ConfigureBimlFlexDatabases();
    }
}

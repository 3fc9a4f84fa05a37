namespace Ixvatro.Windows.Controls.Biml.Dialogs
{
    /// <summary>
    /// Where an asset upgrade is applied.
    /// </summary>
    public enum BimlFlexBundleUpgradeLocation
    {
        BimlStudioBundle,
        CurrentProjectBundle,
        BimlFlexDatabase,
        BimlCatalogDatabase
    }
}

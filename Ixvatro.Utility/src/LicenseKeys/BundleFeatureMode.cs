namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// How a licence key lets a bundle run. LicenseKey.BimlFlexFeatureMode parses the value of the
    /// key's "FeatureMode" product feature by these names.
    /// </summary>
    public enum BundleFeatureMode
    {
        None,
        Unlicensed,
        Disabled,
        Trial,
        FullTrial,
        Licensed
    }
}

namespace Ixvatro.Windows.Controls.Biml.MetadataConnection
{
    /// <summary>
    /// The host's list of bundles in use, updated when the metadata connection's bundle path changes.
    /// </summary>
    public interface IBundleManager
    {
        /// <summary>
        /// Set when a bundle path was accepted but the new bundle is not applied yet.
        /// </summary>
        bool HasNewBundleNotAppliedWarning { get; set; }

        void AddBundle(string bundlePath);

        void RemoveBundle(string bundlePath);
    }
}

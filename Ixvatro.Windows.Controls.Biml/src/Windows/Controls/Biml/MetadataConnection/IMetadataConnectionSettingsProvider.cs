using System.ComponentModel;

namespace Ixvatro.Windows.Controls.Biml.MetadataConnection
{
    /// <summary>
    /// The host's store of the metadata connection settings (Server, Database, Provider, UserId, Password,
    /// Authentication, RememberPassword, CustomerUid, Version, BundlePath, ...), read and written by key.
    /// </summary>
    public interface IMetadataConnectionSettingsProvider
    {
        /// <summary>
        /// Raised with the key as PropertyName when a stored setting changes.
        /// </summary>
        event PropertyChangedEventHandler SettingChanged;

        object Get(string key);

        void Set(string key, object value);

        /// <summary>
        /// The metadata database connection string built from the stored settings. The task pane passes true when
        /// it lists the server's databases and false when it queries the metadata database (customers, versions).
        /// </summary>
        string GetConnectionString(bool serverLevel);
    }
}

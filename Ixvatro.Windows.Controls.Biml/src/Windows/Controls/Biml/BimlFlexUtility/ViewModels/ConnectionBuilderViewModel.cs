/*
 * Splits a connection string into server, database, login and authentication mode for editing, and
 * rebuilds it on demand. The constructor parses the string once and copies each part into a field.
 * Each property setter updates its field and also announces ConnectionString. The ConnectionString
 * getter starts again from the untouched original text and writes the current parts over it, so
 * keys this class never edits survive and repeated reads give the same result.
 */
using System;
using System.Data.Common;
using Ixvatro.Utility.Extensions;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Biml.BimlFlexUtility.ViewModels
{
    /// <summary>
    /// Edits a SQL Server connection string by its parts: server, database, and either Windows authentication or a
    /// SQL login. Keys it does not edit (e.g. Provider) are kept as they were.
    /// </summary>
    public class ConnectionBuilderViewModel : ViewModelBase
    {
        /// <summary>
        /// Each list holds the alternative key names for one part; the first name is the one
        /// written back, and all of them are removed before writing so no alias is left behind.
        /// </summary>
        private static readonly string[] ServerKeys = { "Data Source", "Server" };
        private static readonly string[] DatabaseKeys = { "Initial Catalog", "Database" };
        private static readonly string[] UserNameKeys = { "User ID", "Uid" };
        private static readonly string[] PasswordKeys = { "Password", "Pwd" };
        private static readonly string[] IntegratedSecurityKeys = { "Integrated Security", "Trusted_Connection" };

        private readonly string _originalConnectionString;
        private string _server;
        private string _database;
        private string _userName;
        private string _password;
        private bool _isSqlAuth;

        public ConnectionBuilderViewModel(string connectionString)
            : base(null)
        {
            // A null input is treated as empty, which gives no parts and SQL authentication. A
            // malformed string makes DbConnectionStringBuilder throw here.
            _originalConnectionString = connectionString ?? string.Empty;
            var builder = new DbConnectionStringBuilder { ConnectionString = _originalConnectionString };
            _server = builder.GetConnectionStringValueText(ServerKeys);
            _database = builder.GetConnectionStringValueText(DatabaseKeys);
            _userName = builder.GetConnectionStringValueText(UserNameKeys);
            _password = builder.GetConnectionStringValueText(PasswordKeys);
            string integratedSecurity = builder.GetConnectionStringValueText(IntegratedSecurityKeys);
            // Only SSPI, true or yes, in any case, select Windows authentication; anything else,
            // including a missing key or False, selects a SQL login. Example:
            // Trusted_Connection=Yes gives false.
            _isSqlAuth = !(string.Equals(integratedSecurity, "SSPI", StringComparison.OrdinalIgnoreCase)
                || string.Equals(integratedSecurity, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(integratedSecurity, "yes", StringComparison.OrdinalIgnoreCase));
        }

        public string Server
        {
            get { return _server; }
            // Raising ConnectionString as well keeps bindings to the computed string current,
            // since it has no field of its own.
            set { _server = value; OnPropertyChanged("Server"); OnPropertyChanged("ConnectionString"); }
        }

        public string Database
        {
            get { return _database; }
            set { _database = value; OnPropertyChanged("Database"); OnPropertyChanged("ConnectionString"); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); OnPropertyChanged("ConnectionString"); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); OnPropertyChanged("ConnectionString"); }
        }

        /// <summary>
        /// True for a SQL login (user name and password), false for Windows authentication.
        /// </summary>
        public bool IsSqlAuth
        {
            get { return _isSqlAuth; }
            set { _isSqlAuth = value; OnPropertyChanged("IsSqlAuth"); OnPropertyChanged("ConnectionString"); }
        }

        /// <summary>
        /// The original connection string with the edited parts written under their first key names.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = _originalConnectionString };
                Write(builder, ServerKeys, Server);
                Write(builder, DatabaseKeys, Database);
                // Example: with IsSqlAuth false, Integrated Security=SSPI is written and both
                // login keys are removed, while the typed user name and password stay in their
                // fields for a later switch back.
                Write(builder, IntegratedSecurityKeys, IsSqlAuth ? null : "SSPI");
                Write(builder, UserNameKeys, IsSqlAuth ? UserName : null);
                Write(builder, PasswordKeys, IsSqlAuth ? Password : null);
                return builder.ConnectionString;
            }
        }

        private static void Write(DbConnectionStringBuilder builder, string[] keys, string value)
        {
            foreach (string key in keys)
            {
                builder.Remove(key);
            }

            // An empty or null value leaves the part absent, so clearing Server drops both Data
            // Source and Server from the result.
            if (!string.IsNullOrEmpty(value))
            {
                builder[keys[0]] = value;
            }
        }
    }
}

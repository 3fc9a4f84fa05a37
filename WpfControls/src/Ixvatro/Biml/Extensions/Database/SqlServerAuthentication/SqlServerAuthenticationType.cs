/*
 * Lists the SQL Server authentication modes, each carrying a Description attribute with its
 * display text.
 */
using System.ComponentModel;

namespace Ixvatro.Biml.Extensions.Database.SqlServerAuthentication
{
    /// <summary>
    /// Type conversions for this enum go through SqlAuthTypeToFriendlyNameConverter.
    /// </summary>
    [TypeConverter(typeof(SqlAuthTypeToFriendlyNameConverter))]
    public enum SqlServerAuthenticationType
    {
        /// <summary>
        /// Values are set explicitly from 0 to 4, so reordering members leaves stored numbers
        /// unchanged.
        /// </summary>
        [Description("Windows Authentication")]
        WindowsAuthentication = 0x00,

        [Description("SQL Server Authentication")]
        SqlServerAuthentication = 0x01,

        [Description("Azure Active Directory - Universal with MFA")]
        AadMultiFactorAuthentication = 0x02,

        [Description("Azure Active Directory - Password")]
        AadPasswordAuthentication = 0x03,

        [Description("Azure Active Directory - Integrated")]
        AadIntegratedAuthentication = 0x04
    }
}

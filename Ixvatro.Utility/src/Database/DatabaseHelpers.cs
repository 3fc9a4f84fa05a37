using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Text;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database
{
    /// <summary>
    /// Provides common methods/properties needed to work with IDbConnections
    /// </summary>
    public static class DatabaseHelpers
    {
        // Cached System.Data.DataTable of all available ADO.NET providers
        private static readonly DataTable providers = DbProviderFactories.GetFactoryClasses();

        /// <summary>
        /// Adds or removes a 'safe' key/value pair to a DbConnectionStringBuilder
        /// </summary>
        /// <param name="key">The new connection string key.</param>
        /// <param name="value">The new connection string value.</param>
        /// <param name="connectionStringBuilder">The source connection string builder.</param>
        public static void DbConnectionStringBuilderSafeAddRemove(string key, object value, DbConnectionStringBuilder connectionStringBuilder)
        {
            // A null value, or one whose ToString() is empty or whitespace, removes the key
            // instead of storing a blank entry. Passing "" for "Password" drops that key from the
            // string. Removing a key that is absent does nothing.
            if (value == null || StringChecker.IsNullOrWhiteSpace(value.ToString()))
            {
                connectionStringBuilder.Remove(key);
                return;
            }

            connectionStringBuilder[key] = value;
        }

        /// <summary>
        /// Searches a DbConnectionStringBuilder for a 'safe' connection string parameter.
        /// </summary>
        /// <typeparam name="TConversionType">The expected type of the connection string value.</typeparam>
        /// <param name="key">The connection string key to search for (ex. 'Data Source')</param>
        /// <param name="connectionString">The connection string to search.</param>
        /// <param name="value">The value in the connection string separated by the key parameter (ex. 'Data Source=Value')</param>
        /// <returns>
        /// 		<c>true</c> if a matching connection string key was found with a value that could be converted.
        /// A Boolean value cannot be converted to an Integer; therefore, a matching key cannot have a Boolean value.
        /// 	</returns>
        /// <remarks>SafeSearch will traverse an object hierarchy looking for a value and subsequently returning false if not found.</remarks>
        public static bool DbConnectionStringBuilderSafeSearch<TConversionType>(string key, string connectionString, out TConversionType value)
        {
            // The ArgumentException from an unparsable connection string is swallowed. The search
            // still runs and reports through its return value instead of throwing.
            DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
            try
            {
                connectionStringBuilder.ConnectionString = connectionString;
            }
            catch (ArgumentException)
            {
                // if the connection string contained provider/engine-specific
                // values that could not be parsed, then set the value to empty
            }
            return DbConnectionStringBuilderSafeSearch<TConversionType>(new[] { key }, connectionStringBuilder, out value);
        }

        /// <summary>
        /// Searches a DbConnectionStringBuilder for a 'safe' connection string parameter.
        /// </summary>
        /// <typeparam name="TConversionType">The expected type of the connection string value.</typeparam>
        /// <param name="keysToSearch">The connection string keys to search for in order (ex. 'Data Source')</param>
        /// <param name="connectionString">The connection string to search.</param>
        /// <param name="value">The value in the connection string separated by the key parameter (ex. 'Data Source=Value')</param>
        /// <returns>
        /// 		<c>true</c> if any matching connection string key was found with a value that could be converted.
        /// A Boolean value cannot be converted to an Integer; therefore, the matching key cannot have a Boolean value.
        /// 	</returns>
        /// <remarks>SafeSearch will traverse an object hierarchy looking for a value and subsequently returning false if not found.</remarks>
        public static bool DbConnectionStringBuilderSafeSearch<TConversionType>(IEnumerable<string> keysToSearch, string connectionString, out TConversionType value)
        {
            // Swallows parse errors the same way as the single-key overload; the keys are then
            // tried in the order given.
            DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
            try
            {
                connectionStringBuilder.ConnectionString = connectionString;
            }
            catch (ArgumentException)
            {
                // if the connection string contained provider/engine-specific
                // values that could not be parsed, then set the value to empty
            }
            return DbConnectionStringBuilderSafeSearch(keysToSearch, connectionStringBuilder, out value);
        }

        /// <summary>
        /// Searches a DbConnectionStringBuilder for a 'safe' connection string parameter.
        /// </summary>
        /// <typeparam name="TConversionType">The expected type of the connection string value.</typeparam>
        /// <param name="keyToSearch">The connection string key to search for (ex. 'Data Source')</param>
        /// <param name="connectionStringBuilder">The connection string builder containing the connection string to search.</param>
        /// <param name="value">The value in the connection string separated by the key parameter (ex. 'Data Source=Value')</param>
        /// <returns>
        /// 		<c>true</c> if a matching connection string key was found with a value that could be converted.
        /// A Boolean value cannot be converted to an Integer; therefore, a matching key cannot have a Boolean value.
        /// 	</returns>
        /// <remarks>SafeSearch will traverse an object hierarchy looking for a value and subsequently returning false if not found.</remarks>
        public static bool DbConnectionStringBuilderSafeSearch<TConversionType>(string keyToSearch, DbConnectionStringBuilder connectionStringBuilder, out TConversionType value)
        {
            return DbConnectionStringBuilderSafeSearch(new[] { keyToSearch }, connectionStringBuilder, out value);
        }

        /// <summary>
        /// Searches a DbConnectionStringBuilder for a 'safe' connection string parameter.
        /// </summary>
        /// <typeparam name="TConversionType">The expected type of the connection string value.</typeparam>
        /// <param name="keysToSearch">The connection string key to search for (ex. 'Data Source')</param>
        /// <param name="connectionStringBuilder">The connection string builder containing the connection string to search.</param>
        /// <param name="value">The value in the connection string separated by the key parameter (ex. 'Data Source=Value')</param>
        /// <returns>
        /// 		<c>true</c> if any matching connection string key was found with a value that could be converted.
        /// A Boolean value cannot be converted to an Integer; therefore, a matching key cannot have a Boolean value.
        /// 	</returns>
        /// <remarks>SafeSearch will traverse an object hierarchy looking for a value and subsequently returning false if not found.</remarks>
        public static bool DbConnectionStringBuilderSafeSearch<TConversionType>(IEnumerable<string> keysToSearch, DbConnectionStringBuilder connectionStringBuilder, out TConversionType value)
        {
            // A null key list yields false, with value set to default. Keys are tried in order and
            // the first one that exists and converts wins. A key that exists but does not convert
            // is skipped. For int, searching "Timeout" then "Connect Timeout" in
            // "Timeout=abc;Connect Timeout=30" gives 30.
            if (keysToSearch != null)
            {
                foreach (string key in keysToSearch)
                {
                    object tryValue;
                    if (connectionStringBuilder.TryGetValue(key, out tryValue))
                    {
                        try
                        {
                            // Invariant culture keeps parsing independent of the machine locale,
                            // so "1.5" converts to the double 1.5 everywhere. Any conversion
                            // failure, such as "True" read as int, is caught and the next key is
                            // tried.
                            value = (TConversionType)Convert.ChangeType(tryValue, typeof(TConversionType), CultureInfo.InvariantCulture);
                            return true;
                        }
                        catch { }
                    }
                }
            }
            // Every failure path leaves value at its default, for example 0 for int, so callers
            // must check the return value.
            value = default(TConversionType);
            return false;
        }

        /// <summary>
        /// Returns a new System.Data.IDbConnection based on the assembly qualified type name specified.
        /// </summary>
        /// <param name="invariantOrAssemblyQualifiedName">The assembly qualified name of the connection type (ex. 'System.Data.SqlClient.SqlConnection, System.Data.SqlClient')</param>
        /// <returns>A System.Data.IDbConnection instance or null if an error occured</returns>
        public static IDbConnection GetDbConnection(string invariantOrAssemblyQualifiedName)
        {
            // Null or empty names return null. A registered provider factory is preferred. Only
            // when none is found is the name loaded as a connection type and constructed directly.
            if (!string.IsNullOrEmpty(invariantOrAssemblyQualifiedName))
            {
                var dbProviderFactory = GetDbProviderFactory(invariantOrAssemblyQualifiedName);
                if (dbProviderFactory != null)
                    return dbProviderFactory.CreateConnection();
                return GetDbConnection(Type.GetType(invariantOrAssemblyQualifiedName, false));
            }
            return null;
        }

        /// <summary>
        /// Returns a new System.Data.IDbConnection based on the type specified.
        /// </summary>
        /// <param name="connectionType">The connection type</param>
        /// <returns>A System.Data.IDbConnection instance or null if an error occured</returns>
        public static IDbConnection GetDbConnection(Type connectionType)
        {
            try
            {
                // A null type, or one not implementing IDbConnection, returns null. Without a
                // public parameterless constructor, GetConstructor gives null and the resulting
                // exception is swallowed, so that case also returns null. The same holds when the
                // constructor itself throws.
                if (typeof(IDbConnection).IsAssignableFrom(connectionType))
                    return (IDbConnection)connectionType.GetConstructor(Type.EmptyTypes).Invoke(null);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns a new System.Data.Common.DbProviderFactory based on the type specified.
        /// </summary>
        /// <param name="invariantOrAssemblyQualifiedName">The assembly qualified name of the connection type (ex. 'System.Data.SqlClient.SqlProviderFactory, System.Data.SqlClient')</param>
        /// <returns>A System.Data.Common.DbProviderFactory instance or null if an error occured</returns>
        public static DbProviderFactory GetDbProviderFactory(string invariantOrAssemblyQualifiedName)
        {
            // Any exception from the lookup or from reflection ends in a null result; none reaches
            // the caller.
            DbProviderFactory dbProviderFactory = null;
            try
            {
                if (!string.IsNullOrEmpty(invariantOrAssemblyQualifiedName))
                {
                    // "SQL" matches in any letter case and becomes the System.Data.SqlClient
                    // invariant name.
                    if (string.Equals(invariantOrAssemblyQualifiedName, "SQL", StringComparison.OrdinalIgnoreCase))
                        invariantOrAssemblyQualifiedName = "System.Data.SqlClient"; //for compatibility with previous tools

                    // The provider table is read once when this class initializes, so providers
                    // registered later are not seen. A row matches on either column, compared
                    // case-sensitively. The loop does not stop at a match, so when several rows
                    // match, the last one wins.
                    foreach (DataRow row in providers.Rows)
                        if (row["InvariantName"].ToString() == invariantOrAssemblyQualifiedName || row["AssemblyQualifiedName"].ToString() == invariantOrAssemblyQualifiedName) //the InvariantName and AssemblyQualifiedName columns
                            dbProviderFactory = DbProviderFactories.GetFactory(row);

                    if (dbProviderFactory == null)
                    {
                        // Fallback for factories missing from the provider table: the name is
                        // loaded as a type, and a public static field named Instance is read.
                        Type dbConnectionType = Type.GetType(invariantOrAssemblyQualifiedName, false);
                        if (dbConnectionType != null)
                        {
                            if (dbConnectionType.TypeInitializer != null)
                                dbConnectionType.TypeInitializer.Invoke(null, null); //this brute-forces a class to be loaded so that static code is loaded
                            // A field that holds something other than a DbProviderFactory makes
                            // the cast throw, and the outer catch turns that into null.
                            FieldInfo fieldInfo = dbConnectionType.GetField("Instance"); //used by ODP.NET; we can use the Type object to invoke the default constructor in the GetConnection method
                            if (fieldInfo != null)
                                dbProviderFactory = (DbProviderFactory)fieldInfo.GetValue(null);
                        }
                    }
                }
            }
            catch { }
            return dbProviderFactory;
        }

        /// <summary>
        /// Replaces query question marks which are acceptable to ODBC but not ADO.NET
        /// </summary>
        /// <param name="query">The query with possible question marks to be replaced</param>
        /// <returns>Passed in query with "?" replaced with "@Param0" ... "@ParamN" where N is the number of question marks not inside special characters</returns>
        /// <remarks>Uses a 'finite-state machine' to parse...don't get too excited</remarks>
        public static string ParseAndReplaceQuestionMarksInSqlQuery(string query)
        {
            // Scans once, tracking whether the current character is inside [ ], " " or ' '
            // quoting. Only question marks outside quoting are numbered, from 0 in order of
            // appearance. Example: "a = ? AND b = '?' AND c = ?" becomes "a = @Param0 AND b = '?'
            // AND c = @Param1". Null or empty input returns an empty string.
            int questionMarkCounter = 0;
            StringBuilder queryBuilder = new StringBuilder();
            bool insideSpecialCharacter = false;
            bool skipNextCharacter = false;
            string matchingEndSpecialCharacter = string.Empty;

            if (!string.IsNullOrEmpty(query))
            {
                foreach (char t in query)
                {
                    // A backslash copies itself and the next character unchanged, inside or
                    // outside quoting. So \? stays a literal ?, and \' neither opens nor closes a
                    // quoted section.
                    if (skipNextCharacter)
                    {
                        queryBuilder.Append(t);
                        skipNextCharacter = false;
                    }
                    else if (t.ToString().Equals("\\", StringComparison.OrdinalIgnoreCase))
                    {
                        queryBuilder.Append(t);
                        skipNextCharacter = true;
                    }
                    else
                    {
                        // This logic will properly handle '[name'']]]' and [name'''']. It detects if a special character is opened
                        // within a special character and will also properly detect the end
                        if (!insideSpecialCharacter)
                        {
                            // Note: To speed this up string[] would be better, but string values are much easier to understand
                            switch (t.ToString().ToUpperInvariant())
                            {
                                // Openers are recognised only outside quoting, so a ' inside [ ]
                                // or inside " " is ordinary text.
                                case "[":
                                    insideSpecialCharacter = true;
                                    matchingEndSpecialCharacter = "]";
                                    break;
                                case "\"":
                                    insideSpecialCharacter = true;
                                    matchingEndSpecialCharacter = "\"";
                                    break;
                                case "'":
                                    insideSpecialCharacter = true;
                                    matchingEndSpecialCharacter = "'";
                                    break;
                            }
                        }
                        else
                        {
                            // A doubled quote such as '' closes and immediately reopens the
                            // section, so the state stays correct across quotes written twice
                            // inside a literal.
                            if (t.ToString().Equals(matchingEndSpecialCharacter, StringComparison.OrdinalIgnoreCase))
                            {
                                insideSpecialCharacter = false;
                            }
                        }

                        if (!insideSpecialCharacter && t.ToString().Equals("?", StringComparison.Ordinal))
                            queryBuilder.Append("@Param" + questionMarkCounter++);
                        else
                            queryBuilder.Append(t);
                    }
                }
            }
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Converts an Object to a bool
        /// </summary>
        /// <param name="value">The object to be converted.</param>
        /// <returns>
        /// Returns the converted value false in the case of FormatException or InvalidCastException
        /// </returns>
        /// <remarks>This method allows you to convert a System.Object to a value type when you do not know
        /// in advance whether value can be converted.</remarks>
        public static bool SafeConvertBoolean(this object value)
        {
            try
            {
                // Null converts to false. "true" and "false" match in any case, and any nonzero
                // number is true. Other exception types still propagate. false is also the failure
                // result, so a failed conversion looks the same as a real false.
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException){ }
            catch (InvalidCastException){ }
            return false;
        }

        /// <summary>
        /// Converts an Object to a int
        /// </summary>
        /// <param name="value">The object to be converted.</param>
        /// <returns>
        /// Returns the converted value or -1 in the case of FormatException, InvalidCastException or OverflowException
        /// </returns>
        /// <remarks>This method allows you to convert a System.Object to a value type when you do not know
        /// in advance whether value can be converted.</remarks>
        public static int SafeConvertInt32(this object value)
        {
            try
            {
                // Null converts to 0. Fractional numbers round to the nearest even integer: 2.5
                // gives 2 and 3.5 gives 4. The string "2.5" fails to parse and gives -1. A failure
                // cannot be told apart from a real -1.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException){ }
            catch (InvalidCastException){ }
            catch (OverflowException){ }
            return -1;
        }

        /// <summary>
        /// Removes the Provider from a connection string
        /// </summary>
        /// <param name="connectionString">The connection string to strip the provider from</param>
        /// <returns>A connection string without the provider</returns>
        public static string StripProvider(string connectionString)
        {
            try
            {
                // Any parse error returns the input unchanged. On success the result is the
                // builder's rebuilt string, so spacing and quoting can differ from the input even
                // when no Provider key was present.
                DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                connectionStringBuilder.Remove("Provider");
                return connectionStringBuilder.ToString();
            }
            catch (Exception)
            {
                return connectionString;
            }
        }
    }
}

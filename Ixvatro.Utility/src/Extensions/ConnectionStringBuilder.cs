/*
 * Reads or removes the first present key in a DbConnectionStringBuilder, trying the given keys in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Ixvatro.Utility.Extensions
{
	public static class ConnectionStringBuilder
	{
		public static string GetConnectionStringValueText(this DbConnectionStringBuilder dbConnectionStringBuilder, IEnumerable<string> keys)
		{
			foreach (string key in keys)
			{
				if (dbConnectionStringBuilder.ContainsKey(key))
				{
					object value = dbConnectionStringBuilder[key];
					// A key that is present with a null value gives an empty string, while no
					// matching key gives null.
					return value == null ? String.Empty : value.ToString();
				}
			}

			return null;
		}

		public static object GetAndClearConnectionStringValue(this DbConnectionStringBuilder dbConnectionStringBuilder, IEnumerable<string> keys, out string connectionString)
		{
			// Set before the search so that, when no key matches, the out value is the unchanged
			// connection string.
			connectionString = dbConnectionStringBuilder.ConnectionString;

			foreach (string key in keys)
			{
				if (dbConnectionStringBuilder.ContainsKey(key))
				{
					var v = dbConnectionStringBuilder[key];
					dbConnectionStringBuilder.Remove(key);
					connectionString = dbConnectionStringBuilder.ConnectionString;
					return v;
				}
			}

			return null;
		}
	}
}

/*
 * Picks and builds the database provider for a connection. On first use it scans the executing
 * assembly for types carrying DbProviderAttribute and records each registered identifier against
 * its type. The shorter GetDatabasePlugin overloads fill in defaults and call the five-argument
 * one. That overload scores every entry, keeps the highest positive score and creates the matching
 * type by reflection, returning a GenericProvider when nothing scores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixvatro.Utility.Database.Providers
{
    public static class SchemaProviderFactory
    {
        /// <summary>
        /// Built once when the class is first touched and only read afterwards.
        /// </summary>
        private static readonly IDictionary<DbConnectionIdentifier, Type> ProviderMapping = InitializeProviderMapping();

        private static Dictionary<DbConnectionIdentifier, Type> InitializeProviderMapping()
        {
            var pluginMapping = new Dictionary<DbConnectionIdentifier, Type>();

            var potentialPlugins = Assembly.GetExecutingAssembly().GetTypes();

            foreach (var candidateType in potentialPlugins)
            {
                // Inherited attributes count, and a type with several attributes adds one entry
                // per identifier.
                var maps = candidateType.GetCustomAttributes(typeof(DbProviderAttribute), true);
                foreach (DbProviderAttribute map in maps)
                {
                    // When two types register the same identifier, the first one found keeps it.
                    if (!pluginMapping.ContainsKey(map.RegisteredType))
                    {
                        pluginMapping[map.RegisteredType] = candidateType;
                    }
                }
            }

            return pluginMapping;
        }

        public static DatabaseProvider GetDatabasePlugin(string adoNetIdentifier, ConsumerType consumerType)
        {
            // Uses an empty connection string.
            return GetDatabasePlugin(adoNetIdentifier, string.Empty, consumerType);
        }

        public static DatabaseProvider GetDatabasePlugin(string adoNetIdentifier, string connectionString, ConsumerType consumerType)
        {
            // Uses an empty OLE DB provider name and ProviderType.Any.
            return GetDatabasePlugin(adoNetIdentifier, string.Empty, connectionString, ProviderType.Any, consumerType);
        }

        public static DatabaseProvider GetDatabasePlugin(string adoNetIdentifier, string oleDbProvider, string connectionString, ProviderType providerType, ConsumerType consumerType)
        {
            Type databaseProviderType = null;
            var selectedMatchScore = 0;

            foreach (var kvp in ProviderMapping)
            {
                // At this point, we have a mapping and we want to pick the best one
                var matchScore = kvp.Key.ScoreMatch(adoNetIdentifier, oleDbProvider, providerType);
                // Scores of zero or less never match, and on a tie the entry seen first stays
                // selected.
                if (matchScore > 0 && matchScore > selectedMatchScore)
                {
                    databaseProviderType = kvp.Value;
                    selectedMatchScore = matchScore;
                }
            }

            if (databaseProviderType == null)
            {
                return new GenericProvider(connectionString, adoNetIdentifier, consumerType);
            }

            object plugin = null;

            // Only a constructor taking (string, string, ConsumerType) is used; if none is found
            // the method returns null rather than a GenericProvider.
            var dbProviderConstructor = databaseProviderType.GetConstructor(new[] { typeof(string), typeof(string), typeof(ConsumerType) });

            if (dbProviderConstructor != null)
            {
                plugin = dbProviderConstructor.Invoke(new object[] { connectionString, adoNetIdentifier, consumerType });
            }

            return plugin as DatabaseProvider;
        }
    }
}

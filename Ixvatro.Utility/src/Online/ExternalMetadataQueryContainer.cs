using System;
using System.Collections.Generic;

namespace Ixvatro.Utility.Online
{
    /// <summary>
    /// Raw metadata represents communication with a data source and specific
    /// query to perform and results to capture from that query.
    /// </summary>
    public class ExternalMetadataQueryContainer : MarshalByRefObject
    {
        /// <summary>
        /// Gets or sets the connection name.
        /// </summary>
        /// <value>
        /// The connection name.
        /// </value>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the type of the connection.
        /// </summary>
        /// <value>
        /// The type of the connection.
        /// </value>
        public string ConnectionTypeName { get; set; }

        /// <summary>
        /// Gets or sets the queries.
        /// </summary>
        /// <value>
        /// The queries.
        /// </value>
        public List<string> Queries { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalMetadataQueryContainer"/> class.
        /// </summary>
        public ExternalMetadataQueryContainer()
        {
            // Queries starts as an empty list rather than null, so callers can add to it at once;
            // the other constructor chains here to get the same list.
            Queries = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalMetadataQueryContainer"/> class.
        /// </summary>
        /// <param name="connectionName">Name of the connection.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="connectionTypeName">Name of the connection type.</param>
        public ExternalMetadataQueryContainer(string connectionName, string connectionString, string connectionTypeName) : this()
        {
            // The three values are stored as given, with no checks, so any of them may be null or
            // empty when read back. Instances derive from MarshalByRefObject, so other domains
            // reach them through a proxy.
            ConnectionName = connectionName;
            ConnectionString = connectionString;
            ConnectionTypeName = connectionTypeName;
        }
    }
}
